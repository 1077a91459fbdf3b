// Stands in for the Office add-in runtime's ribbon objects: plain in-memory tabs, groups and controls that the
// ribbon factory makes; a host shows them and raises their Click, ItemsLoading and the ribbon's Load.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Model
{
    public sealed class RibbonEventArgs : EventArgs, RibbonControlEventArgs, RibbonUIEventArgs
    {
        public RibbonEventArgs(RibbonBase ribbon, RibbonControl control)
        {
            Ribbon = ribbon;
            Control = control;
        }

        public RibbonBase Ribbon { get; }

        public RibbonControl Control { get; }
    }

    public sealed class RibbonObjectFactory : RibbonFactory
    {
        public RibbonTab CreateRibbonTab() => new Tab();
        public RibbonGroup CreateRibbonGroup() => new Group();
        public RibbonButton CreateRibbonButton() => new Button();
        public RibbonToggleButton CreateRibbonToggleButton() => new ToggleButton();
        public RibbonCheckBox CreateRibbonCheckBox() => new CheckBox();
        public RibbonMenu CreateRibbonMenu() => new Menu();
        public RibbonSplitButton CreateRibbonSplitButton() => new SplitButton();
        public RibbonGallery CreateRibbonGallery() => new Gallery();
        public RibbonDropDownItem CreateRibbonDropDownItem() => new DropDownItem();
        public RibbonSeparator CreateRibbonSeparator() => new Separator();

        /// <summary>A ribbon component; the layout calls only bracket changes, as in the designer's code.</summary>
        public abstract class Component : System.ComponentModel.Component, RibbonComponent
        {
            public string Name { get; set; }
            public RibbonComponent Parent { get; internal set; }
            /// <summary>
            /// A tab has no parent here, so this is null for every component, unlike the add-in
            /// runtime, which gives the ribbon that holds it.
            /// </summary>
            public RibbonBase Ribbon => Parent?.Ribbon;
            public object Tag { get; set; }
            public void SuspendLayout() { }
            public void ResumeLayout(bool performLayout) { }
            public void PerformLayout() { }
        }

        public abstract class Control : Component, RibbonControl
        {
            public string Id => Name;
            public bool Enabled { get; set; } = true;
            public bool Visible { get; set; } = true;
        }

        public abstract class LabeledControl : Control, RibbonLabeledControl
        {
            public string Label { get; set; }
            public Image Image { get; set; }
            public string OfficeImageId { get; set; }
            public string ScreenTip { get; set; }
            public string SuperTip { get; set; }
            public bool ShowImage { get; set; }
            public bool ShowLabel { get; set; } = true;
            public RibbonControlSize ControlSize { get; set; }
            public event RibbonControlEventHandler Click;

            /// <summary>Raises Click as a user's press does (a toggle button's press first turns it over).</summary>
            public void PerformClick()
            {
                if (this is ToggleButton toggle) toggle.Checked = !toggle.Checked;
                Click?.Invoke(this, new RibbonEventArgs(Ribbon, this));
            }
        }

        /// <summary>Keeps the parent of every child added, so a control knows its ribbon.</summary>
        public sealed class ChildList<T> : System.Collections.ObjectModel.Collection<T> where T : RibbonComponent
        {
            private readonly Component _owner;
            public ChildList(Component owner) { _owner = owner; }
            protected override void InsertItem(int index, T item)
            {
                if (item is Component child) child.Parent = _owner;
                base.InsertItem(index, item);
            }
        }

        public sealed class Tab : Component, RibbonTab
        {
            public Tab() { Groups = new ChildList<RibbonGroup>(this); }
            public string Label { get; set; }
            public bool Visible { get; set; } = true;
            public RibbonControlId ControlId { get; } = new ControlIdentifier();
            public IList<RibbonGroup> Groups { get; }
        }

        public sealed class ControlIdentifier : RibbonControlId
        {
            public RibbonControlIdType ControlIdType { get; set; }
            public string OfficeId { get; set; }
        }

        public sealed class Group : Component, RibbonGroup
        {
            public Group() { Items = new ChildList<RibbonControl>(this); }
            public string Id => Name;
            public string Label { get; set; }
            public bool Visible { get; set; } = true;
            public IList<RibbonControl> Items { get; }
        }

        public sealed class Button : LabeledControl, RibbonButton { }

        public sealed class ToggleButton : LabeledControl, RibbonToggleButton
        {
            public bool Checked { get; set; }
        }

        public sealed class CheckBox : Control, RibbonCheckBox
        {
            public string Label { get; set; }
            public string ScreenTip { get; set; }
            public bool Checked { get; set; }
            /// <summary>
            /// Nothing here raises this event, so it never fires, unlike the add-in runtime, which
            /// raises it when the box is clicked.
            /// </summary>
            public event RibbonControlEventHandler Click;
        }

        public sealed class Menu : LabeledControl, RibbonMenu
        {
            public Menu() { Items = new ChildList<RibbonControl>(this); }
            public bool Dynamic { get; set; }
            public IList<RibbonControl> Items { get; }
            public event RibbonControlEventHandler ItemsLoading;

            /// <summary>Raises ItemsLoading as opening the menu does.</summary>
            public void PerformItemsLoading() => ItemsLoading?.Invoke(this, new RibbonEventArgs(Ribbon, this));
        }

        public sealed class SplitButton : LabeledControl, RibbonSplitButton
        {
            public SplitButton() { Items = new ChildList<RibbonControl>(this); }
            public IList<RibbonControl> Items { get; }
        }

        public sealed class Gallery : LabeledControl, RibbonGallery
        {
            public Gallery() { Items = new ChildList<RibbonDropDownItem>(this); }
            public IList<RibbonDropDownItem> Items { get; }
            public RibbonDropDownItem SelectedItem { get; set; }
            /// <summary>
            /// No method here raises this either, while the runtime raises it as the gallery opens.
            /// </summary>
            public event RibbonControlEventHandler ItemsLoading;
        }

        public sealed class DropDownItem : Component, RibbonDropDownItem
        {
            public string Label { get; set; }
        }

        public sealed class Separator : Control, RibbonSeparator { }
    }
}

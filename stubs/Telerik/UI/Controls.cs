// Stands in for the Telerik WinForms controls the code uses (Telerik.WinControls.UI: RadButton,
// RadToggleButton, RadDropDownList, RadRating, RadPageView, RadListView, RadTreeView, ...), each built on the
// matching plain WinForms control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI.Data;

namespace Telerik.WinControls.UI
{
    public class FillPrimitive : RadElement
    {
    }

    public class RadButtonElement : RadItem
    {
        public FillPrimitive ButtonFillElement { get; } = new FillPrimitive();
    }

    public class RadButton : Button, ISupportInitialize
    {
        public RadButtonElement ButtonElement { get; } = new RadButtonElement();

        public RootRadElement RootElement { get; } = new RootRadElement();

        public string ThemeName { get; set; }

        public bool EnableTheming { get; set; }

        public DisplayStyle DisplayStyle { get; set; }

        public ContentAlignment ImageAlignment
        {
            get => ImageAlign;
            set => ImageAlign = value;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs args);

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(ToggleState toggleState)
        {
            ToggleState = toggleState;
        }

        public ToggleState ToggleState { get; }
    }

    /// <summary>A button that switches between On and Off on each click.</summary>
    public class RadToggleButton : RadButton
    {
        private ToggleState toggleState;

        public event StateChangedEventHandler ToggleStateChanged;

        /// <summary>
        /// There is no ToggleStateChanging event here, so a change cannot be cancelled as it can in
        /// Telerik. Setting the current state again raises nothing.
        /// </summary>
        public ToggleState ToggleState
        {
            get => toggleState;
            set
            {
                if (toggleState == value)
                {
                    return;
                }

                toggleState = value;
                ToggleStateChanged?.Invoke(this, new StateChangedEventArgs(value));
            }
        }

        protected override void OnClick(EventArgs e)
        {
            ToggleState = ToggleState == ToggleState.On ? ToggleState.Off : ToggleState.On;
            base.OnClick(e);
        }
    }

    public class RadListDataItem
    {
        public RadListDataItem()
        {
        }

        public RadListDataItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public object Value { get; set; }

        public bool TextWrap { get; set; }

        /// <summary>Position of the item in its list.</summary>
        public int RowIndex { get; internal set; } = -1;

        public override string ToString() => Text;
    }

    public class RadListDataItemCollection : IEnumerable<RadListDataItem>
    {
        private readonly RadDropDownList owner;

        internal RadListDataItemCollection(RadDropDownList owner)
        {
            this.owner = owner;
        }

        public int Count => owner.Items.Count;

        public RadListDataItem this[int index] => (RadListDataItem)owner.BaseItems[index];

        public void Add(RadListDataItem item)
        {
            item.RowIndex = owner.BaseItems.Count;
            owner.BaseItems.Add(item);
        }

        public void Add(string text) => Add(new RadListDataItem(text));

        public IEnumerator<RadListDataItem> GetEnumerator() => owner.BaseItems.OfType<RadListDataItem>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A drop-down list of RadListDataItem entries, or of a data source's values.</summary>
    public class RadDropDownList : ComboBox, ISupportInitialize
    {
        public RadDropDownList()
        {
            Items = new RadListDataItemCollection(this);
        }

        internal ObjectCollection BaseItems => base.Items;

        public new RadListDataItemCollection Items { get; }

        public RootRadElement RootElement { get; } = new RootRadElement();

        public string ThemeName { get; set; }

        public new RadListDataItem SelectedItem
        {
            get
            {
                var item = base.SelectedItem;
                return item as RadListDataItem ?? (item == null ? null : new RadListDataItem(item.ToString()) { Value = item, RowIndex = SelectedIndex });
            }
        }

        public new event PositionChangedEventHandler SelectedIndexChanged;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedIndexChanged?.Invoke(this, new PositionChangedEventArgs(SelectedIndex));
        }

        public void CloseDropDown()
        {
            DroppedDown = false;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public enum RatingSelectionMode
    {
        FullItem,
        HalfItem,
        Precise
    }

    public class RatingStarVisualElement : RadItem
    {
        public System.Drawing.Drawing2D.DashStyle BorderDashStyle { get; set; }

        public bool DrawBorder { get; set; }

        public bool EnableImageTransparency { get; set; }

        public bool FlipText { get; set; }
    }

    public class RadRatingElement : RadItem
    {
        public double? SelectedValue { get; set; }
    }

    public class RadItemOwnerCollection : List<RadItem>
    {
    }

    /// <summary>A row of stars showing a value between 0 and Maximum.</summary>
    public class RadRating : Control, ISupportInitialize
    {
        private double value;

        public RadRating()
        {
            DoubleBuffered = true;
        }

        public RadItemOwnerCollection Items { get; } = new RadItemOwnerCollection();

        public RadRatingElement RatingElement { get; } = new RadRatingElement();

        public RootRadElement RootElement { get; } = new RootRadElement();

        public string ThemeName { get; set; }

        public double Maximum { get; set; } = 5;

        public bool ReadOnly { get; set; }

        public RatingSelectionMode SelectionMode { get; set; }

        public double Value
        {
            get => value;
            set
            {
                this.value = Math.Max(0, Math.Min(Maximum, value));
                Invalidate();
            }
        }

        /// <summary>
        /// SelectionMode is ignored, so only whole stars are filled. Star i is filled once Value
        /// reaches (i+1)*Maximum/count, so with Maximum 5 and Value 2.7 two stars are filled.
        /// Telerik draws part of a star in HalfItem and Precise modes.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var count = Math.Max(1, Items.Count == 0 ? (int)Maximum : Items.Count);
            var size = Math.Min(Height, Width / count);
            for (var i = 0; i < count; i++)
            {
                var star = new Rectangle(i * size, 0, size - 1, size - 1);
                e.Graphics.DrawRectangle(Pens.Gray, star);
                if (value * count / Maximum >= i + 1)
                {
                    e.Graphics.FillRectangle(Brushes.Gold, star);
                }
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public enum PageViewMode
    {
        Strip,
        Stack,
        Outlook,
        ExplorerBar,
        Backstage
    }

    public class RadPageViewElementHeader : RadElement
    {
    }

    public class RadPageViewElement : RadElement
    {
        public RadPageViewElementHeader Header { get; } = new RadPageViewElementHeader();
    }

    public class RadPageViewPage : Panel
    {
        public RadPageViewPage()
        {
        }

        public RadPageViewPage(string text)
        {
            Text = text;
        }
    }

    public class RadPageViewPageCollection : IEnumerable<RadPageViewPage>
    {
        private readonly RadPageView owner;

        internal RadPageViewPageCollection(RadPageView owner)
        {
            this.owner = owner;
        }

        public int Count => owner.Controls.Count;

        public RadPageViewPage this[int index] => (RadPageViewPage)owner.Controls[index];

        public void Add(RadPageViewPage page)
        {
            page.Dock = DockStyle.Top;
            owner.Controls.Add(page);
            page.BringToFront();
        }

        public void Remove(RadPageViewPage page) => owner.Controls.Remove(page);

        public void Clear() => owner.Controls.Clear();

        public IEnumerator<RadPageViewPage> GetEnumerator() => owner.Controls.OfType<RadPageViewPage>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Pages stacked one under another, as the explorer-bar view shows them.</summary>
    public class RadPageView : Panel, ISupportInitialize
    {
        public RadPageView()
        {
            Pages = new RadPageViewPageCollection(this);
            AutoScroll = true;
        }

        public RadPageViewPageCollection Pages { get; }

        public RadPageViewElement ViewElement { get; } = new RadPageViewElement();

        public RootRadElement RootElement { get; } = new RootRadElement();

        public string ThemeName { get; set; }

        public bool EnableTheming { get; set; }

        /// <summary>
        /// ViewMode is only stored, and pages are always stacked, while Telerik lays them out by
        /// mode, for example as tabs for Strip.
        /// </summary>
        public PageViewMode ViewMode { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class RadMenuItemBase : RadItem
    {
    }

    public class BaseListViewVisualItem : Control
    {
    }

    public class SimpleListViewVisualItem : BaseListViewVisualItem
    {
    }

    public class ListViewVisualItemCreatingEventArgs : EventArgs
    {
        public BaseListViewVisualItem VisualItem { get; set; }
    }

    public delegate void ListViewVisualItemCreatingEventHandler(object sender, ListViewVisualItemCreatingEventArgs e);

    public class RadListView : ListView, ISupportInitialize
    {
        public event ListViewVisualItemCreatingEventHandler VisualItemCreating;

        public RootRadElement RootElement { get; } = new RootRadElement();

        public string ThemeName { get; set; }

        /// <summary>
        /// Nothing in this class calls this, so VisualItemCreating is never raised by the control
        /// itself. Telerik raises it whenever it creates a visual item.
        /// </summary>
        protected virtual BaseListViewVisualItem OnVisualItemCreating()
        {
            var args = new ListViewVisualItemCreatingEventArgs { VisualItem = new SimpleListViewVisualItem() };
            VisualItemCreating?.Invoke(this, args);
            return args.VisualItem;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace Telerik.WinControls.UI.Data
{
    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int position)
        {
            Position = position;
        }

        public int Position { get; }
    }
}

namespace Telerik.WinControls.UI.Docking
{
    public enum DockState
    {
        Docked,
        TabbedDocument,
        Hidden,
        AutoHide,
        Floating
    }

    public enum ContextMenuType
    {
        DockWindow,
        DocumentTabStrip
    }

    public class DockTabStrip : Control
    {
    }

    public class DocumentTabStrip : DockTabStrip
    {
    }

    public class DockWindow : Panel
    {
        public DockTabStrip DockTabStrip { get; set; }
    }

    public class DockWindowPlaceholder : DockWindow
    {
        public string DockWindowName { get; set; }

        public string DockWindowText { get; set; }

        public DockState PreviousDockState { get; set; }
    }

    public class ContextMenuDisplayingEventArgs : CancelEventArgs
    {
        public ContextMenuDisplayingEventArgs(ContextMenuType menuType, DockWindow dockWindow, List<RadMenuItemBase> menuItems)
        {
            MenuType = menuType;
            DockWindow = dockWindow;
            MenuItems = menuItems;
        }

        public ContextMenuType MenuType { get; }

        public DockWindow DockWindow { get; }

        public List<RadMenuItemBase> MenuItems { get; }
    }

    public class ContextMenuItemClickEventArgs : EventArgs
    {
        public ContextMenuItemClickEventArgs(RadMenuItemBase item)
        {
            Item = item;
        }

        public RadMenuItemBase Item { get; }

        public bool Handled { get; set; }
    }
}

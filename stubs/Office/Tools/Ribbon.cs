// Stands in for the Office add-in runtime's ribbon (Microsoft.Office.Tools.Ribbon): the ribbon base, the factory
// that makes ribbon controls and the controls' interfaces, members called only. Model/Ribbon.cs implements them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public interface RibbonControlEventArgs
    {
        RibbonControl Control { get; }
    }

    public interface RibbonUIEventArgs
    {
        RibbonBase Ribbon { get; }
    }

    public enum RibbonControlIdType { Custom = 0, Office = 1 }

    public interface RibbonControlId
    {
        RibbonControlIdType ControlIdType { get; set; }
        string OfficeId { get; set; }
    }

    public partial interface RibbonComponent
    {
        RibbonComponent Parent { get; }
        RibbonBase Ribbon { get; }
        object Tag { get; set; }
        void SuspendLayout();
        void ResumeLayout(bool performLayout);
        void PerformLayout();
    }

    public interface RibbonControl : RibbonComponent
    {
        string Id { get; }
        bool Enabled { get; set; }
        bool Visible { get; set; }
    }

    public interface RibbonTab : RibbonComponent
    {
        string Label { get; set; }
        bool Visible { get; set; }
        RibbonControlId ControlId { get; }
        IList<RibbonGroup> Groups { get; }
    }

    public interface RibbonGroup : RibbonComponent
    {
        string Id { get; }
        string Label { get; set; }
        bool Visible { get; set; }
        IList<RibbonControl> Items { get; }
    }

    /// <summary>The members the button-like controls share.</summary>
    public interface RibbonLabeledControl : RibbonControl
    {
        string Label { get; set; }
        Image Image { get; set; }
        string OfficeImageId { get; set; }
        string ScreenTip { get; set; }
        string SuperTip { get; set; }
        bool ShowImage { get; set; }
        bool ShowLabel { get; set; }
        RibbonControlSize ControlSize { get; set; }
    }

    public interface RibbonButton : RibbonLabeledControl
    {
        event RibbonControlEventHandler Click;
    }

    public interface RibbonToggleButton : RibbonLabeledControl
    {
        bool Checked { get; set; }
        event RibbonControlEventHandler Click;
    }

    public interface RibbonCheckBox : RibbonControl
    {
        string Label { get; set; }
        string ScreenTip { get; set; }
        bool Checked { get; set; }
        event RibbonControlEventHandler Click;
    }

    public interface RibbonMenu : RibbonLabeledControl
    {
        bool Dynamic { get; set; }
        IList<RibbonControl> Items { get; }
        event RibbonControlEventHandler ItemsLoading;
    }

    public partial interface RibbonSplitButton : RibbonLabeledControl
    {
        IList<RibbonControl> Items { get; }
        event RibbonControlEventHandler Click;
    }

    public interface RibbonGallery : RibbonLabeledControl
    {
        IList<RibbonDropDownItem> Items { get; }
        RibbonDropDownItem SelectedItem { get; set; }
        event RibbonControlEventHandler Click;
        event RibbonControlEventHandler ItemsLoading;
    }

    public interface RibbonDropDownItem : RibbonComponent
    {
        string Label { get; set; }
    }

    public interface RibbonSeparator : RibbonControl
    {
    }

    public interface RibbonFactory
    {
        RibbonTab CreateRibbonTab();
        RibbonGroup CreateRibbonGroup();
        RibbonButton CreateRibbonButton();
        RibbonToggleButton CreateRibbonToggleButton();
        RibbonCheckBox CreateRibbonCheckBox();
        RibbonMenu CreateRibbonMenu();
        RibbonSplitButton CreateRibbonSplitButton();
        RibbonGallery CreateRibbonGallery();
        RibbonDropDownItem CreateRibbonDropDownItem();
        RibbonSeparator CreateRibbonSeparator();
    }

    /// <summary>
    /// The ribbon base a designer-made ribbon derives from: its factory, its tabs, and Load and Close, which the
    /// host raises.
    /// </summary>
    public class RibbonBase : Component
    {
        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            Tabs = new List<RibbonTab>();
        }

        public RibbonFactory Factory { get; }

        private int _layoutSuspended;

        /// <summary>Whether the designer code is between SuspendLayout and ResumeLayout.</summary>
        public bool LayoutSuspended => _layoutSuspended > 0;

        public void SuspendLayout() => _layoutSuspended++;

        public void ResumeLayout(bool performLayout)
        {
            if (_layoutSuspended > 0) _layoutSuspended--;
        }

        public IList<RibbonTab> Tabs { get; }

        public string Name { get; set; }

        public string RibbonType { get; set; }

        public event RibbonUIEventHandler Load;

        public event EventHandler Close;

        /// <summary>Raised by the host when the ribbon is shown.</summary>
        public void OnLoad()
        {
            Load?.Invoke(this, new Microsoft.Office.Model.RibbonEventArgs(this, null));
        }

        /// <summary>Raised by the host when the ribbon is closed.</summary>
        public void OnClose()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }
    }
}

// Stands in for Word's window: the add-in's ribbon tabs, groups and buttons (a click raises the control's Click,
// opening a menu raises its ItemsLoading), the visible custom task panes and the active document's text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Model;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Word = Microsoft.Office.Interop.Word;

namespace WordHost
{
    internal sealed class HostWindow : Form
    {
        private readonly Word.Application _word;
        private readonly AddInBase _addIn;
        private readonly RibbonBase[] _ribbons;
        private readonly TabControl _ribbonTabs = new TabControl { Dock = DockStyle.Top, Height = 150 };
        private readonly TabControl _taskPanes = new TabControl { Dock = DockStyle.Right, Width = 360 };
        private readonly TextBox _documentText = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = true };
        private readonly Dictionary<Control, RibbonControl> _buttons = new Dictionary<Control, RibbonControl>();
        private readonly List<GroupBox> _groups = new List<GroupBox>();
        private readonly List<Tuple<TabPage, RibbonTab>> _tabs = new List<Tuple<TabPage, RibbonTab>>();
        private readonly Timer _refreshTimer = new Timer { Interval = 1000 };
        private List<CustomTaskPane> _shownPanes = new List<CustomTaskPane>();

        public HostWindow(Word.Application word, AddInBase addIn, RibbonBase[] ribbons)
        {
            _word = word;
            _addIn = addIn;
            _ribbons = ribbons;
            Text = "Word";
            ClientSize = new Size(1200, 800);
            Controls.Add(_documentText);
            Controls.Add(new Splitter { Dock = DockStyle.Right });
            Controls.Add(_taskPanes);
            Controls.Add(_ribbonTabs);
            BuildRibbon();
            RefreshState();
            // The add-in's changes to ribbon controls, task panes and the document show here only
            // at the next tick or after a click, up to a second late; Word shows them as they are
            // made.
            _refreshTimer.Tick += (sender, e) => RefreshState();
            _refreshTimer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _refreshTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void BuildRibbon()
        {
            foreach (var tab in _ribbons.SelectMany(ribbon => ribbon.Tabs))
            {
                var page = new TabPage(tab.Label ?? tab.Name);
                var groups = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
                foreach (var group in tab.Groups)
                {
                    var box = new GroupBox { Text = group.Label, AutoSize = true, Tag = group };
                    var items = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = true, MaximumSize = new Size(0, 110) };
                    foreach (var item in group.Items)
                    {
                        var button = CreateButton(item);
                        if (button != null)
                        {
                            items.Controls.Add(button);
                        }
                    }
                    box.Controls.Add(items);
                    _groups.Add(box);
                    groups.Controls.Add(box);
                }
                page.Controls.Add(groups);
                _tabs.Add(Tuple.Create(page, tab));
            }
        }

        private Control CreateButton(RibbonControl item)
        {
            var labeled = item as RibbonLabeledControl;
            if (labeled == null)
            {
                return null;
            }
            var button = new Button { Text = labeled.Label, AutoSize = true, Tag = item };
            var menu = item as RibbonMenu;
            var split = item as RibbonSplitButton;
            if (menu != null)
            {
                button.Text += " \u25BE";
                button.Click += (sender, e) => ShowMenu(button, menu);
            }
            else if (split != null)
            {
                button.Click += (sender, e) => ClickControl(labeled);
                var arrow = new Button { Text = "\u25BE", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                arrow.Click += (sender, e) => ShowItems(arrow, split.Items);
                var both = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
                both.Controls.Add(button);
                both.Controls.Add(arrow);
                _buttons[button] = item;
                return both;
            }
            else
            {
                button.Click += (sender, e) => ClickControl(labeled);
            }
            _buttons[button] = item;
            return button;
        }

        private void ShowMenu(Control owner, RibbonMenu menu)
        {
            (menu as RibbonObjectFactory.Menu)?.PerformItemsLoading();
            ShowItems(owner, menu.Items);
        }

        private void ShowItems(Control owner, IList<RibbonControl> items)
        {
            var strip = new ContextMenuStrip();
            foreach (var item in items)
            {
                strip.Items.Add(CreateMenuItem(item));
            }
            strip.Show(owner, new Point(0, owner.Height));
        }

        private ToolStripItem CreateMenuItem(RibbonControl item)
        {
            if (item is RibbonSeparator)
            {
                return new ToolStripSeparator();
            }
            var labeled = item as RibbonLabeledControl;
            var menuItem = new ToolStripMenuItem(labeled?.Label ?? item.Id) { Enabled = item.Enabled, Visible = item.Visible };
            var subItems = (item as RibbonMenu)?.Items ?? (item as RibbonSplitButton)?.Items;
            // A nested menu's ItemsLoading is raised here when its parent menu is built, before
            // the nested menu opens; Word raises it only when that menu itself opens.
            if (item is RibbonMenu subMenu)
            {
                (subMenu as RibbonObjectFactory.Menu)?.PerformItemsLoading();
            }
            if (subItems != null && subItems.Count > 0)
            {
                foreach (var subItem in subItems)
                {
                    menuItem.DropDownItems.Add(CreateMenuItem(subItem));
                }
            }
            if (labeled != null && !(item is RibbonMenu))
            {
                menuItem.Click += (sender, e) => ClickControl(labeled);
            }
            return menuItem;
        }

        private void ClickControl(RibbonLabeledControl control)
        {
            try
            {
                (control as RibbonObjectFactory.LabeledControl)?.PerformClick();
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.ToString(), control.Label);
            }
            RefreshState();
        }

        /// <summary>
        /// Shows the ribbon's current labels, enabled and visible states, the visible task panes and the text.
        /// </summary>
        private void RefreshState()
        {
            foreach (var pair in _buttons)
            {
                var labeled = pair.Value as RibbonLabeledControl;
                pair.Key.Enabled = pair.Value.Enabled;
                pair.Key.Visible = pair.Value.Visible;
                if (labeled != null)
                {
                    var suffix = pair.Value is RibbonMenu ? " \u25BE" : string.Empty;
                    pair.Key.Text = labeled.Label + suffix;
                }
            }
            foreach (var box in _groups)
            {
                box.Visible = ((RibbonGroup)box.Tag).Visible;
            }

            var visibleTabs = _tabs.Where(tab => tab.Item2.Visible).Select(tab => tab.Item1).ToList();
            if (!visibleTabs.SequenceEqual(_ribbonTabs.TabPages.Cast<TabPage>()))
            {
                _ribbonTabs.TabPages.Clear();
                visibleTabs.ForEach(page => _ribbonTabs.TabPages.Add(page));
            }

            var panes = _addIn.CustomTaskPanes.Where(pane => pane.Visible && pane.Control != null).ToList();
            if (!panes.SequenceEqual(_shownPanes))
            {
                _taskPanes.TabPages.Clear();
                foreach (var pane in panes)
                {
                    var page = new TabPage(pane.Title);
                    pane.Control.Dock = DockStyle.Fill;
                    page.Controls.Add(pane.Control);
                    _taskPanes.TabPages.Add(page);
                }
                _shownPanes = panes;
            }
            _taskPanes.Visible = panes.Count > 0;

            var text = _word.Documents.Count > 0 ? _word.ActiveDocument.Content.Text : string.Empty;
            text = (text ?? string.Empty).Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", Environment.NewLine);
            if (_documentText.Text != text)
            {
                _documentText.Text = text;
            }
            Text = _word.Documents.Count > 0 ? _word.ActiveDocument.Name + " - Word" : "Word";
        }
    }
}

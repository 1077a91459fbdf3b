// Stands in for the Office add-in runtime's custom task panes: a pane holds the add-in's user control, its
// title, its window and whether it is shown; the collection adds and removes panes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Tools;

namespace Microsoft.Office.Model
{
    public sealed class TaskPanes : CustomTaskPaneCollection
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        public int Count => _panes.Count;

        public CustomTaskPane this[int Index] => _panes[Index];

        public CustomTaskPane Add(UserControl control, string title) => Add(control, title, null);

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new Pane(control, title, window);
            _panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            if (!_panes.Remove(customTaskPane))
            {
                return false;
            }
            customTaskPane.Dispose();
            return true;
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => _panes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            foreach (var pane in _panes.ToArray())
            {
                Remove(pane);
            }
        }

        private sealed class Pane : CustomTaskPane
        {
            private bool _visible;

            public Pane(UserControl control, string title, object window)
            {
                Control = control;
                Title = title;
                Window = window;
                Width = control.Width;
                // The pane's window hosts the control from the start, shown or not: its handle is made here.
                control.Handle.ToString();
            }

            public UserControl Control { get; private set; }
            public string Title { get; }
            public int Width { get; set; }
            public object Window { get; }
            public event EventHandler VisibleChanged;

            public bool Visible
            {
                get { return _visible; }
                set
                {
                    if (_visible == value) return;
                    _visible = value;
                    VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            public void Dispose()
            {
                Control?.Dispose();
                Control = null;
            }
        }
    }
}

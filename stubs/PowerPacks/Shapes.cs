// Stands in for the Visual Basic Power Packs shapes (Microsoft.VisualBasic.PowerPacks): a ShapeContainer
// control that paints the shapes added to it; LineShape is a line between two points of the container.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.VisualBasic.PowerPacks
{
    public abstract class Shape
    {
        public string Name { get; set; }

        public Color BorderColor { get; set; } = SystemColors.ControlDark;

        public int BorderWidth { get; set; } = 1;

        public bool Visible { get; set; } = true;

        internal ShapeContainer Parent { get; set; }

        internal abstract void Paint(Graphics graphics);
    }

    public class LineShape : Shape
    {
        private int _x1, _x2, _y1, _y2;

        public int X1 { get { return _x1; } set { _x1 = value; Parent?.Invalidate(); } }

        public int X2 { get { return _x2; } set { _x2 = value; Parent?.Invalidate(); } }

        public int Y1 { get { return _y1; } set { _y1 = value; Parent?.Invalidate(); } }

        public int Y2 { get { return _y2; } set { _y2 = value; Parent?.Invalidate(); } }

        internal override void Paint(Graphics graphics)
        {
            using (var pen = new Pen(BorderColor, BorderWidth))
            {
                graphics.DrawLine(pen, X1, Y1, X2, Y2);
            }
        }
    }

    public class ShapeCollection
    {
        private readonly ShapeContainer _owner;
        private readonly List<Shape> _shapes = new List<Shape>();

        internal ShapeCollection(ShapeContainer owner)
        {
            _owner = owner;
        }

        public int Count => _shapes.Count;

        public Shape this[int index] => _shapes[index];

        public void Add(Shape shape)
        {
            shape.Parent = _owner;
            _shapes.Add(shape);
            _owner.Invalidate();
        }

        public void AddRange(Shape[] shapes)
        {
            foreach (var shape in shapes)
            {
                Add(shape);
            }
        }

        internal IEnumerable<Shape> Items => _shapes;
    }

    /// <summary>
    /// Transparent control over its parent that paints its shapes.
    /// </summary>
    public class ShapeContainer : UserControl
    {
        public ShapeContainer()
        {
            Shapes = new ShapeCollection(this);
            Dock = DockStyle.Fill;
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }

        public ShapeCollection Shapes { get; private set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (var shape in Shapes.Items)
            {
                if (shape.Visible)
                {
                    shape.Paint(e.Graphics);
                }
            }
        }
    }
}

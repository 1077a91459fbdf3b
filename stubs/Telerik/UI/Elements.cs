// Stands in for the element layer of the Telerik WinForms controls (Telerik.WinControls: RadElement,
// RadItem, RootRadElement, shapes and enumerations; Telerik.WinControls.Themes; Telerik.WinControls.Enumerations).
// Elements here hold the values the designer code sets; drawing is left to the plain WinForms controls.
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Telerik.WinControls
{
    public enum ElementVisibility
    {
        Visible,
        Hidden,
        Collapsed
    }

    public enum RadAutoSizeMode
    {
        Auto,
        FitToAvailableSize,
        WrapAroundChildren
    }

    public enum DisplayStyle
    {
        None,
        Text,
        Image,
        ImageAndText
    }

    public enum ClickMode
    {
        Release,
        Press,
        Hover
    }

    public class ElementShape : Component
    {
    }

    public class RadElement
    {
        public string Name { get; set; }

        public ElementVisibility Visibility { get; set; }

        public bool AutoSize { get; set; } = true;

        public RadAutoSizeMode AutoSizeMode { get; set; }

        public Rectangle Bounds { get; set; }

        public bool Enabled { get; set; } = true;

        public Color BackColor { get; set; }

        public Color ForeColor { get; set; }

        public bool StretchHorizontally { get; set; }

        public bool StretchVertically { get; set; }

        public bool ClipDrawing { get; set; }

        public double Opacity { get; set; } = 1;

        public ElementShape Shape { get; set; }

        public bool UseDefaultDisabledPaint { get; set; }

        public ClickMode ClickMode { get; set; }
    }

    public class RadItem : RadElement
    {
        public string Text { get; set; }

        public string AccessibleDescription { get; set; }

        public string AccessibleName { get; set; }
    }

    public class RootRadElement : RadItem
    {
        public Rectangle ControlBounds { get; set; }
    }
}

namespace Telerik.WinControls.OldShapeEditor
{
    public class CustomShape : ElementShape
    {
        public Rectangle Dimension { get; set; }
    }
}

namespace Telerik.WinControls.Themes
{
    /// <summary>A theme component; the plain controls keep their system look.</summary>
    public class Windows8Theme : Component
    {
    }
}

namespace Telerik.WinControls.Enumerations
{
    public enum ToggleState
    {
        Off,
        On,
        Indeterminate
    }
}

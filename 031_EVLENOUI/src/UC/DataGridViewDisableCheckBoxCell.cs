using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace EVLENO.UI.UC
{
    /// <summary>
    /// A check box cell that cannot be changed and is drawn greyed out, for fields that must stay
    /// visible.
    /// </summary>
    public class DataGridViewDisableCheckBoxCell : DataGridViewCheckBoxCell
    {
        public DataGridViewDisableCheckBoxCell()
        {
            ReadOnly = true;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The base class draws everything except the content foreground. This leaves out its
            // enabled check glyph, which is drawn below in a disabled state.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle,
                advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);
            var size = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedDisabled);
            // The glyph is centred with integer division. For example, a cell 20 pixels wide and a
            // 13-pixel glyph give X + 3.
            var location = new Point(cellBounds.X + (cellBounds.Width - size.Width) / 2, cellBounds.Y + (cellBounds.Height - size.Height) / 2);
            // A null or non-bool formatted value, as in a new row, draws unchecked.
            var isChecked = formattedValue is bool && (bool)formattedValue;
            CheckBoxRenderer.DrawCheckBox(graphics, location, isChecked ? CheckBoxState.CheckedDisabled : CheckBoxState.UncheckedDisabled);
        }
    }
}

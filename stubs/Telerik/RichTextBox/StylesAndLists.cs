// Stands in for the style and list types of the Telerik WinForms RichTextBox
// (Telerik.WinControls.RichTextBox.Model.Styles, Telerik.WinControls.RichTextBox.Lists).
using System.Collections.Generic;
using Telerik.WinControls.RichTextBox.Model;

namespace Telerik.WinControls.RichTextBox.Model.Styles
{
    public class StylePropertyDefinition
    {
        public StylePropertyDefinition(string name, object defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        public string Name { get; }

        public object DefaultValue { get; }
    }

    /// <summary>A set of property values; unset properties give their default.</summary>
    public class StyleDefinition
    {
        private readonly Dictionary<StylePropertyDefinition, object> values = new Dictionary<StylePropertyDefinition, object>();

        public object GetPropertyValue(StylePropertyDefinition property)
        {
            return values.TryGetValue(property, out var value) ? value : property.DefaultValue;
        }

        public void SetPropertyValue(StylePropertyDefinition property, object value)
        {
            values[property] = value;
        }
    }
}

namespace Telerik.WinControls.RichTextBox.Lists
{
    public enum ListNumberingFormat
    {
        None,
        Bullet,
        Decimal
    }

    public class ListLevelStyle
    {
        public ListNumberingFormat NumberingFormat { get; set; }
    }

    public class ListStyle
    {
        public ListStyle(ListNumberingFormat format)
        {
            Levels = new List<ListLevelStyle>();
            for (var i = 0; i < 9; i++)
            {
                Levels.Add(new ListLevelStyle { NumberingFormat = format });
            }
        }

        public List<ListLevelStyle> Levels { get; }

        public bool IsNone => Levels[0].NumberingFormat == ListNumberingFormat.None;
    }

    public static class DefaultListStyles
    {
        public static readonly ListStyle None = new ListStyle(ListNumberingFormat.None);
        public static readonly ListStyle Bulleted = new ListStyle(ListNumberingFormat.Bullet);
        public static readonly ListStyle Numbered = new ListStyle(ListNumberingFormat.Decimal);
    }

    /// <summary>A list in a document; its paragraphs point to it through their ListItemInfo.</summary>
    public class DocumentList
    {
        public DocumentList(ListStyle style)
        {
            Style = style;
        }

        public ListStyle Style { get; }
    }
}

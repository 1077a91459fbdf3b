using System.Xml.Serialization;

namespace EVLENO.CustomUI
{
    /// <summary>
    /// A ribbon described in Office CustomUI XML, read by <see cref="XmlSerializer"/>. Only the
    /// elements and attributes the ribbon builder uses are mapped; others are skipped.
    /// </summary>
    [XmlRoot("customUI", Namespace = CustomUiNamespace)]
    [XmlType(Namespace = CustomUiNamespace)]
    public class CustomUI
    {
        /// <summary>
        /// Every mapped type uses this namespace. A root in another namespace makes XmlSerializer
        /// throw, and child elements in another namespace are skipped.
        /// </summary>
        public const string CustomUiNamespace = "http://schemas.microsoft.com/office/2009/07/customui";

        [XmlElement("ribbon")]
        public Ribbon ribbon;
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class Ribbon
    {
        /// <summary>
        /// Tabs sit inside a &lt;tabs&gt; wrapper. Groups below have no wrapper and are direct
        /// children of &lt;tab&gt;.
        /// </summary>
        [XmlArray("tabs")]
        [XmlArrayItem("tab")]
        public Tab[] tabs;
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class Tab
    {
        [XmlAttribute]
        public string id;

        [XmlAttribute]
        public string label;

        [XmlElement("group")]
        public Group[] Groups;
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class Group
    {
        [XmlAttribute]
        public string id;

        [XmlAttribute]
        public string label;

        /// <summary>
        /// An absent attribute keeps the initializer's true. XmlSerializer accepts only true,
        /// false, 1 or 0 here and throws on other text.
        /// </summary>
        [XmlAttribute("visible")]
        public bool Visible = true;

        /// <summary>
        /// The element name picks the type, and one array keeps document order across the kinds.
        /// Controls not listed here are skipped when reading.
        /// </summary>
        [XmlElement("button", typeof(Button))]
        [XmlElement("checkBox", typeof(CheckBox))]
        [XmlElement("dynamicMenu", typeof(DynamicMenu))]
        [XmlElement("gallery", typeof(Gallery))]
        [XmlElement("separator", typeof(Separator))]
        [XmlElement("splitButton", typeof(SplitButton))]
        [XmlElement("toggleButton", typeof(ToggleButton))]
        public BaseControl[] Items;
    }

    /// <summary>
    /// Member names must match the attribute text exactly, and other text throws when read. An
    /// absent size attribute leaves normal, the zero value.
    /// </summary>
    public enum Size
    {
        normal,
        large
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public abstract class BaseControl
    {
        [XmlAttribute]
        public string id;

        [XmlAttribute]
        public string label;

        [XmlAttribute]
        public string screentip;

        [XmlAttribute]
        public string supertip;

        [XmlAttribute]
        public string imageMso;

        [XmlAttribute("image")]
        public string ImageName;

        [XmlAttribute]
        public Size size;

        [XmlAttribute("enabled")]
        public bool Enabled = true;

        [XmlAttribute("visible")]
        public bool Visible = true;

        [XmlAttribute("showImage")]
        public bool ShowImage = true;

        /// <summary>
        /// The lower-case form the menu and gallery entries are read through.
        /// </summary>
        [XmlIgnore]
        public bool showImage
        {
            get { return ShowImage; }
        }
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public abstract class BaseButton : BaseControl
    {
        /// <summary>
        /// Name of the adaptor's public method that handles a click.
        /// </summary>
        [XmlAttribute]
        public string onAction;
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class Button : BaseButton
    {
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class ToggleButton : BaseButton
    {
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class CheckBox : BaseControl
    {
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class DynamicMenu : BaseControl
    {
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class Gallery : BaseControl
    {
        [XmlElement("button")]
        public Button[] Buttons;
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class Separator : BaseControl
    {
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class SplitButton : BaseControl
    {
        [XmlElement("button")]
        public Button button;

        [XmlElement("menu")]
        public Menu menu;
    }

    [XmlType(Namespace = CustomUI.CustomUiNamespace)]
    public class Menu : BaseControl
    {
        /// <summary>
        /// menuSeparator is read as a Separator, the same type as a group separator. The items are
        /// typed object, so callers test each item's type.
        /// </summary>
        [XmlElement("button", typeof(Button))]
        [XmlElement("toggleButton", typeof(ToggleButton))]
        [XmlElement("menuSeparator", typeof(Separator))]
        public object[] Items;
    }
}

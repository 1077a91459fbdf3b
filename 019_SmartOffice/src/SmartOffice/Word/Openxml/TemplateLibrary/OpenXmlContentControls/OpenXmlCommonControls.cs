/*
 * Builds the type-specific Open XML structure for each kind of content control in a template. Each
 * class overrides GetContentControl, and the result is either a bare element or the base class's
 * element with extra parts spliced in. Date, dropdown and multiline controls call
 * base.GetContentControl first and then search and edit its descendants, so what they produce
 * depends on which elements the base builder emits. Combo box and dropdown controls also override
 * the placeholder text, using the element's complex type name and simple name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Windows.Forms;
using DocumentFormat.OpenXml;

namespace SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls
{
    /// <summary>
    /// Builds a checkbox control whose only child is a properties element carrying the placeholder
    /// text as its alias.
    /// </summary>
    public class CheckBoxContentControl : BaseContentControl
    {
        public CheckBoxContentControl(EVLENO.XSD.Element element) :
            base(element)
        {

        }

        /// <summary>
        /// Does not call the base builder, so nothing the base element would contain is present
        /// here. PlaceHolderText is read at build time.
        /// </summary>
        protected override DocumentFormat.OpenXml.OpenXmlElement GetContentControl()
        {
            return new DocumentFormat.OpenXml.Office2010.Word.SdtContentCheckBox(
                    new DocumentFormat.OpenXml.OpenXmlElement[]
                            {
                                new SdtProperties(
                                                       new DocumentFormat.OpenXml.OpenXmlElement[]
                                                                        {
                                                                            new SdtAlias() { Val = PlaceHolderText },
                                                                        }
                                                      )
                            }
                  );
        }

    }

    class ComboBoxContentControl : BaseContentControl
    {
        public ComboBoxContentControl(EVLENO.XSD.Element element) :
            base(element)
        {

        }

        /// <summary>
        /// Returns an empty combo box element with no list items, without the base element.
        /// </summary>
        protected override DocumentFormat.OpenXml.OpenXmlElement GetContentControl()
        {
            return new DocumentFormat.OpenXml.Wordprocessing.SdtContentComboBox();
        }

        /// <summary>
        /// A non-empty cached text takes precedence, and a null element yields an empty string. For
        /// example, a normalized list name "Items" and an element name "Code" give the start text
        /// followed by "Items Code&gt;". An empty list name gives the start text followed by
        /// "Code&gt;".
        /// </summary>
        public override string GetPlaceholderTextForContentControl(EVLENO.XSD.Element element)
        {
            if (!string.IsNullOrEmpty(_placeHolderText))
                return _placeHolderText;

            var e = element;
            if (e == null)
                return string.Empty;

            var listName = EVLENO.Utility.GeneralUtitlity.NormalizeByUpperCase(e.ComplexType.Name);
            var simpName = e.Name;
            string placeholders = !string.IsNullOrEmpty(listName) ? listName + " " + simpName : e.Name; // this is the appoach that we use for most of the other cc except the date, checkbox, etc...
            placeholders = DropDownPlaceHolerStart + placeholders + ">";

            return placeholders;
        }

    }
    //* Date Content Control
    public class DateContentControl : BaseContentControl
    {
        public DateContentControl(EVLENO.XSD.Element element) :
            base(element)
        {

        }

        /// <summary>
        /// The date settings take their format from the current culture's short date pattern, while
        /// the language stays fixed to en-US. The date maps as a full DateTime on the Gregorian
        /// calendar.
        /// </summary>
        protected override DocumentFormat.OpenXml.OpenXmlElement GetContentControl()
        {
            var sdtContentDate = new DocumentFormat.OpenXml.Wordprocessing.SdtContentDate(
                                    new List<DocumentFormat.OpenXml.OpenXmlElement>()
                                    { 
                                        new DocumentFormat.OpenXml.Wordprocessing.DateFormat() { Val = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern },
                                        new DocumentFormat.OpenXml.Wordprocessing.LanguageId() { Val = "en-US" },
                                        new DocumentFormat.OpenXml.Wordprocessing.SdtDateMappingType() { Val = DocumentFormat.OpenXml.Wordprocessing.DateFormatValues.DateTime },
                                        new DocumentFormat.OpenXml.Wordprocessing.Calendar() { Val = DocumentFormat.OpenXml.Wordprocessing.CalendarValues.Gregorian },
                                    }
                               );

            var baseContentControl = base.GetContentControl();
            var showPlaceholderElement = baseContentControl.Descendants<DocumentFormat.OpenXml.Wordprocessing.ShowingPlaceholder>().FirstOrDefault();

            // If the base element has no ShowingPlaceholder, the date settings are dropped and the
            // base element is returned without them.
            if (showPlaceholderElement != null)
            {
                //* show placeholder should be followed by the content-control, please read microsoft MSDN "ShowingPlaceholderElement" for more clearance.
                showPlaceholderElement.InsertAfterSelf(sdtContentDate);
            }

            return baseContentControl;
        }
    }
    //* Dropdown Content Control
    public class DropdownContentControl : BaseContentControl
    {
        public DropdownContentControl(EVLENO.XSD.Element element) :
            base(element)
        {

        }

        /// <summary>
        /// Converts the base element into a dropdown by removing its plain-text markers and adding
        /// an empty list to the properties. If a Run exists, the base element must also contain an
        /// SdtProperties, because First throws when none is found.
        /// </summary>
        protected override DocumentFormat.OpenXml.OpenXmlElement GetContentControl()
        {
            var sdtContentDropDownList = new DocumentFormat.OpenXml.Wordprocessing.SdtContentDropDownList();
            var defaultContentControlTemplate = base.GetContentControl();
            //* 1.if your contentcontrol is a plain text cc, remove corresponding texts, placeholder, etc.
            defaultContentControlTemplate.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtContentText>().ToList().ForEach(t => t.Remove());

            //* 2.extract the first text segment
            var firstRun = defaultContentControlTemplate.Descendants<DocumentFormat.OpenXml.Wordprocessing.Run>().FirstOrDefault();
            // Without a Run, the text markers are still removed, but no list is added.
            if (firstRun != null)
            {
                //* 3.the list goes into the control's properties; the content keeps the placeholder run.
                defaultContentControlTemplate.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtProperties>().First().AppendChild(sdtContentDropDownList);
            }
            return defaultContentControlTemplate;
        }

        /// <summary>
        /// Uses the same placeholder rule as the combo box: cached text first, empty for a null
        /// element, otherwise the start text, the names, and a closing "&gt;".
        /// </summary>
        public override string GetPlaceholderTextForContentControl(EVLENO.XSD.Element element)
        {
            if (!string.IsNullOrEmpty(_placeHolderText))
                return _placeHolderText;

            var e = element;
            if (e == null)
                return string.Empty;

            var listName = EVLENO.Utility.GeneralUtitlity.NormalizeByUpperCase(e.ComplexType.Name);
            var simpName = e.Name;
            string placeholders = !string.IsNullOrEmpty(listName) ? listName + " " + simpName : e.Name; // this is the appoach that we use for most of the other cc except the date, checkbox, etc...
            placeholders = DropDownPlaceHolerStart + placeholders + ">";

            return placeholders;
        }
    }

    class MultilineTextContentControl : BaseContentControl
    {
        public MultilineTextContentControl(EVLENO.XSD.Element element) :
            base(element)
        {

        }

        /// <summary>
        /// Changes only block-level controls, meaning those whose base element contains an
        /// SdtContentBlock. An existing text marker is switched to multiline. Otherwise a new
        /// multiline marker is appended to the first properties element. If neither is present, the
        /// base element is returned unchanged.
        /// </summary>
        protected override DocumentFormat.OpenXml.OpenXmlElement GetContentControl()
        {
            var contentControlTemplate = base.GetContentControl();
            var block = contentControlTemplate.Descendants<SdtContentBlock>().FirstOrDefault();
            if (block != null)
            {
                var run = contentControlTemplate.Descendants<SdtContentText>().FirstOrDefault();
                if (run != null)
                {
                    run.MultiLine = true;
                }
                else
                {
                    var properties = contentControlTemplate.Descendants<SdtProperties>().FirstOrDefault();
                    if (properties != null)
                        properties.Append(new SdtContentText() { MultiLine = true });
                }
            }
            return contentControlTemplate;
        }
    }

    //* Picture Content Control

    public class PictureContentControl : BaseContentControl
    {
        public PictureContentControl(EVLENO.XSD.Element element) :
            base(element)
        {

        }

        /// <summary>
        /// Returns a bare picture element, without the base element or placeholder.
        /// </summary>
        protected override DocumentFormat.OpenXml.OpenXmlElement GetContentControl()
        {
            return
                new SdtContentPicture();
        }
    }
}

#region

using System;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using SmartWordInterface;
using EVLENO.Utility;
using EVLENO.XSD;

#endregion

namespace SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls
{
    /// <summary>
    /// A content control for one schema element, built as OpenXml: a block-level sdt whose
    /// properties carry title, tag, id and a placeholder kept in the glossary document.
    /// </summary>
    public abstract class BaseContentControl
    {
        #region Fields

        protected const string DropDownPlaceHolerStart = "<Select ";
        protected const string EntityNameSeperator = " ";
        private const string PlaceholderTextStyle = "PlaceholderText";

        private static int _lastId = new Random().Next(1, int.MaxValue / 2);

        protected string _placeHolderText;
        private string _tag;
        private string _controlTitle;
        private OpenXmlElement _control;

        #endregion

        #region Constructors

        protected BaseContentControl(Element element)
        {
            Element = element;
            Id = Interlocked.Increment(ref _lastId).ToString();
        }

        protected BaseContentControl(Element element, WordprocessingDocument document)
            : this(element)
        {
            Document = document;
        }

        #endregion

        #region Properties

        public Element Element { get; private set; }

        public WordprocessingDocument Document { get; private set; }

        public GenericControlRepository Repository { get; set; }

        /// <summary>
        /// Unique sdt id of the control in the document.
        /// </summary>
        public string Id { get; private set; }

        public string TargetUri { get; set; }

        public bool IsTableTemplate { get; set; }

        /// <summary>
        /// Whether a rich-text control wraps its placeholder run in a paragraph inside the block
        /// content; a plain control keeps a bare run for the paragraph or cell it is put in.
        /// </summary>
        public bool CreateParaInControl { get; set; }

        /// <summary>
        /// The built control; made on first use from <see cref="GetContentControl"/>.
        /// </summary>
        public OpenXmlElement Control
        {
            get { return _control ?? (_control = GetContentControl()); }
        }

        public string Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                SetProperty(new Tag { Val = value });
            }
        }

        public string ControlTitle
        {
            get { return _controlTitle ?? GeneralUtitlity.NormalizeByUpperCase(Element.Name); }
            set
            {
                _controlTitle = value;
                SetProperty(new SdtAlias { Val = ControlTitle });
            }
        }

        public string PlaceHolderText
        {
            get { return GetPlaceholderTextForContentControl(Element); }
            set { _placeHolderText = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The prompt shown while the control is empty: the entity name of the element's type and
        /// the element name, or the bare element name.
        /// </summary>
        public virtual string GetPlaceholderTextForContentControl(Element element)
        {
            if (!string.IsNullOrEmpty(_placeHolderText))
                return _placeHolderText;
            if (element == null)
                return string.Empty;

            var entityNamePrefix = element.ComplexType == null ? string.Empty : GeneralUtitlity.NormalizeByUpperCase(element.ComplexType.AppInfo);
            var entityName = GeneralUtitlity.NormalizeByUpperCase(element.Name);
            return string.IsNullOrEmpty(entityNamePrefix)
                       ? element.Name
                       : entityNamePrefix + EntityNameSeperator + entityName;
        }

        /// <summary>
        /// The sdt with its properties (title, tag, id, showing placeholder, plain text) and no
        /// content yet.
        /// </summary>
        protected OpenXmlElement GetSdtContentBlockContainer()
        {
            return new SdtBlock(
                new SdtProperties(
                    new SdtAlias { Val = ControlTitle },
                    new Tag { Val = Tag ?? string.Empty },
                    new SdtId { Val = int.Parse(Id) },
                    new ShowingPlaceholder(),
                    new SdtContentText()));
        }

        /// <summary>
        /// A plain text control: the container with a block content holding the placeholder run.
        /// </summary>
        protected virtual OpenXmlElement GetContentControl()
        {
            OpenXmlElement container = GetSdtContentBlockContainer();
            OpenXmlElement run = new Run(new RunProperties(new RunStyle { Val = PlaceholderTextStyle }), new Text(PlaceHolderText));
            container.Append(new SdtContentBlock(run));
            return container;
        }

        /// <summary>
        /// Puts the placeholder text into the document's glossary as a doc part named after the
        /// control id, points the control at it and shows it as the control's text.
        /// </summary>
        public void SetPlaceHolder(WordprocessingDocument document)
        {
            document = document ?? Document;
            string text = PlaceHolderText;
            var placeholderText = Control.Descendants<Text>().FirstOrDefault();
            if (placeholderText != null && Control.Descendants<ShowingPlaceholder>().Any())
            {
                placeholderText.Text = text;
            }
            if (document == null || document.MainDocumentPart == null)
                return;

            var glossaryPart = document.MainDocumentPart.GlossaryDocumentPart ?? document.MainDocumentPart.AddNewPart<GlossaryDocumentPart>();
            if (glossaryPart.GlossaryDocument == null)
                glossaryPart.GlossaryDocument = new GlossaryDocument();
            if (glossaryPart.GlossaryDocument.DocParts == null)
                glossaryPart.GlossaryDocument.DocParts = new DocParts();

            string docPartName = "DefaultPlaceholder_" + Id;
            var docParts = glossaryPart.GlossaryDocument.DocParts;
            docParts.Elements<DocPart>().Where(part => part.Descendants<DocPartName>().Any(name => name.Val == docPartName)).ToList().ForEach(part => part.Remove());
            docParts.Append(new DocPart(
                new DocPartProperties(
                    new DocPartName { Val = docPartName },
                    new Category(new Name { Val = "General" }, new Gallery { Val = DocPartGalleryValues.Placeholder }),
                    new Behaviors(new Behavior { Val = DocPartBehaviorValues.Content })),
                new DocPartBody(new Paragraph(new Run(new RunProperties(new RunStyle { Val = PlaceholderTextStyle }), new Text(text))))));

            SetProperty(new SdtPlaceholder(new DocPartReference { Val = docPartName }));
        }

        /// <summary>
        /// Default values are only set by controls that hold rich text.
        /// </summary>
        public virtual void SetControlDefaultValue(string defaultValue, float pageWidth)
        {
        }

        /// <summary>
        /// The control without its placeholder, ready to take a value.
        /// </summary>
        public virtual OpenXmlElement GetEmptyControlForValue()
        {
            var showingPlaceholder = Control.Descendants<ShowingPlaceholder>().FirstOrDefault();
            if (showingPlaceholder != null)
            {
                showingPlaceholder.Remove();
                Control.Descendants<SdtContentBlock>().ToList().ForEach(block => block.Descendants<Run>().ToList().ForEach(run => run.Remove()));
            }
            return Control;
        }

        /// <summary>
        /// Replaces the property of the same kind in the built control's properties, when the
        /// control is built and has properties.
        /// </summary>
        private void SetProperty<T>(T property) where T : OpenXmlElement
        {
            var sdtProperties = _control == null ? null : _control.Descendants<SdtProperties>().FirstOrDefault();
            if (sdtProperties == null)
                return;
            var existing = sdtProperties.GetFirstChild<T>();
            if (existing != null)
                existing.InsertAfterSelf(property);
            else
                sdtProperties.Append(property);
            if (existing != null)
                existing.Remove();
        }

        #endregion
    }
}

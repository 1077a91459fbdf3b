namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using SmartOffice.TFSLibrary;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EVLENO.Domain.ContentControl.Word;

    /// <summary>
    /// Context which contains data required while performing auto tagging.
    /// </summary>
    public partial class AutoTagContext
    {
        #region Public properties

        /// <summary>
        /// Range Start of Range selected by user from Microsoft Word.
        /// </summary>
        public int userselectedRangeStart { get; set; }

        /// <summary>
        /// Range End of Range selected by user from Microsoft Word.
        /// </summary>
        public int userselectedRangeEnd { get; set; }

        /// <summary>
        /// Tagging Type of a given template.
        /// </summary>
        public TaggingTypes TaggingType { get; set; }

        /// <summary>
        /// User selected range of Microsoft Word object.
        /// </summary>
        public Microsoft.Office.Interop.Word.Range UserSelectedRange { get; set; }

        /// <summary>
        /// Document Format open xml Wordprocessing Document.
        /// </summary>
        public WordprocessingDocument WordprocessingDocument
        {
            get
            {
                return _wordprocessingDocument;
            }
            set
            {
                _wordprocessingDocument = value;
            }
        }

        /// <summary>
        /// Document Package Body
        /// </summary>
        public Body Body
        {
            get
            {
                // Throws when no document has been assigned, or when the package has no main
                // document part.
                return WordprocessingDocument.MainDocumentPart.Document.Body;
            }
        }

        /// <summary>
        /// Process Template
        /// </summary>
        public ProcessTemplate ProcessTemplate { get; private set; }

        /// <summary>
        /// Untaggable Headings Key is Heading and Value is OpenXml
        /// </summary>
        public Dictionary<string, string> UnTaggableHeadings
        {
            get
            {
                // The list and dictionary properties create an empty collection on first read, so
                // callers never receive null. Setting one to null resets it to a new empty
                // collection on the next read.
                return _unTaggableHeadings ?? (_unTaggableHeadings = new Dictionary<string, string>());
            }
            set
            {
                _unTaggableHeadings = value;
            }
        }

        /// <summary>
        /// Headings Which Exits in selected Range.
        /// </summary>
        public Dictionary<DocumentFormat.OpenXml.OpenXmlElement, int> HeadingParagraphsLevels
        {
            get
            {
                return _headingParagraphsLevels ?? (_headingParagraphsLevels = new Dictionary<DocumentFormat.OpenXml.OpenXmlElement, int>());
            }
            set
            {
                _headingParagraphsLevels = value;
            }
        }

        /// <summary>
        /// List of Table Selected by User.
        /// </summary>
        public List<Table> TableList
        {
            get
            {
                return _tableList ?? (_tableList = new List<Table>());
            }
            set
            {
                _tableList = value;
            }
        }

        /// <summary>
        /// Tagged To ProcessTemplateTag
        /// </summary>
        public List<DocumentFormat.OpenXml.OpenXmlElement> TaggedParagraphs
        {
            get
            {
                // These collections have no setter; callers fill the instance returned here, and
                // it stays the same one for the whole lifetime of the context.
                return _taggedParagraphs ?? (_taggedParagraphs = new List<DocumentFormat.OpenXml.OpenXmlElement>());
            }
        }

        /// <summary>
        /// Headings without body text.
        /// </summary>
        public List<DocumentFormat.OpenXml.OpenXmlElement> EmptyHeadingParagraphs
        {
            get
            {
                return _emptyHeadingParagraphs ?? (_emptyHeadingParagraphs = new List<DocumentFormat.OpenXml.OpenXmlElement>());
            }
        }

        /// <summary>
        /// List of Heading Level selected By User.
        /// </summary>
        public List<int> AllSelectedLevels
        {
            get
            {
                return _allSelectedLevels ?? (_allSelectedLevels = new List<int>());
            }
            set
            {
                _allSelectedLevels = value;
            }
        }

        /// <summary>
        /// Microsoft Word Application.
        /// </summary>
        public Microsoft.Office.Interop.Word.Application Application
        {
            get
            {
                // Requires UserSelectedRange to be set. Every Word-based property below goes
                // through it, including DocRangeStart and DocRangeEnd.
                return UserSelectedRange.Application;
            }
        }

        /// <summary>
        /// List of Paragraph to ProcessTemplateTag Mappings done by User.
        /// </summary>
        public List<AutoTagMappingsWrapper> FormMappingList
        {
            get
            {

                return _mappinglist ?? (_mappinglist = new List<AutoTagMappingsWrapper>());
            }
        }

        /// <summary>
        /// List of Table to ProcessTemplateTag Mappings done by User.
        /// </summary>
        public List<AutoTagTableMappingWrapper> TableMappingList
        {
            get
            {
                return _autoTagTableMappings ?? (_autoTagTableMappings
                                                     = new List<AutoTagTableMappingWrapper>());
            }
        }

        #endregion

        private DocumentFormat.OpenXml.Wordprocessing.Styles MainDocumentPartStyles
        {
            get
            {
                try
                {
                    // Returns null instead of throwing when there is no document, no style part or
                    // no styles element.
                    return _wordprocessingDocument.MainDocumentPart.StyleDefinitionsPart.Styles;
                }
                catch
                {
                    return null;
                }
            }
        }


        #region private member

        /// <summary>
        /// List of a tableObject
        /// </summary>
        private List<Table> _tableList;

        /// <summary>
        /// Headings Which Exits in selectedRange gives level of a paragraph.
        /// </summary>
        private Dictionary<DocumentFormat.OpenXml.OpenXmlElement, int> _headingParagraphsLevels;

        /// <summary>
        /// Untaggable Headings Key is Heading and Value is OpenXmlElement of a paragraph.
        /// </summary>
        private Dictionary<string, string> _unTaggableHeadings;

        /// <summary>
        /// Headings withou contents.
        /// </summary>
        private List<DocumentFormat.OpenXml.OpenXmlElement> _emptyHeadingParagraphs;

        /// <summary>
        /// List of a Tagged Paragraphs
        /// </summary>
        private List<DocumentFormat.OpenXml.OpenXmlElement> _taggedParagraphs;

        /// <summary>
        /// List of Heading Level Selected By User.
        /// </summary>
        private List<int> _allSelectedLevels;

        /// <summary>
        /// List of Paragraph to ProcessTemplateTag Mappings done by User.
        /// </summary>
        private List<AutoTagMappingsWrapper> _mappinglist;

        /// <summary>
        /// List of Table to ProcessTemplateTag Mappings done by User.
        /// </summary>
        private List<AutoTagTableMappingWrapper> _autoTagTableMappings;

        /// <summary>
        /// Document Format open xml Wordprocessing Document.
        /// </summary>

        private WordprocessingDocument _wordprocessingDocument;

        #endregion private member

        /// <summary>
        /// Document Range Start Property.
        /// </summary>
        public int DocRangeStart
        {
            get
            {
                // Each read queries Word for the whole range of the active document, so the value
                // reflects any edits made so far. The active document may not be the one this
                // range came from.
                return Application.ActiveDocument.Range().Start;
            }
        }

        /// <summary>
        /// Document Range End Property
        /// </summary>
        public int DocRangeEnd
        {
            get
            {
                return Application.ActiveDocument.Range().End;
            }
        }

        /// <summary>
        /// Message String getting reverse engineered Html.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Flag for Tagging irrelevant Text Body Paragraph.
        /// </summary>
        public bool tagIrrelevantData { get; set; }

        /// <summary>
        /// TrackChanged used during turnOnTrackChanges.
        /// </summary>
        public bool trackChanges { get; set; }

        /// <summary>
        /// tag insert flag.
        /// </summary>
        public bool insertingData { get; set; }

        public int HeadingCount
        {
            get
            {
                // This counts only headings recorded in HeadingParagraphsLevels, one per distinct
                // element key.
                return this.HeadingParagraphsLevels.Count;
            }
        }
        /// <summary>
        /// This constructor should be visible to only BusinessLogic.
        /// </summary>
        /// <param name="repository">Repository of BusinessLogic</param>
        /// <param name="processTemplate"> TFSAssetObject </param>
        /// <param name="userSelectedRange">User Selected Range in Word</param>
        public AutoTagContext(ContentControlRepository repository,
                              ProcessTemplate processTemplate,
                              Microsoft.Office.Interop.Word.Range userSelectedRange)
        {
            // Stores the repository in a member defined in another part of this partial class.
            contentControlRepository = repository;
            ProcessTemplate = processTemplate;
            UserSelectedRange = userSelectedRange;
        }

    }

}

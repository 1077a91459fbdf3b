/*
 * Fills Word content controls in an Open XML package with work item data, and merges generated
 * fragments, with their styles, numbering, glossary entries and images, into the target document.
 * A data XML document is walked group by group, and each group is handed to the virtual
 * ApplyGroupTemplate. The TemplateProcessEnds overloads match content-control tags to
 * DataToTemplateMapping entries and write values through SetControlValue. Plain, date, drop-down
 * and combo box controls are written at once. Rich HTML values are either converted on background
 * tasks that cache WordprocessingML in GenericControlRepository.CachedRichMl, or queued in
 * RichControlValuesCollection and appended after ApplyAllGroupTemplates has waited on taskList.
 * GenericControlRepository, _DataSource and the static BaseTemplate.WordDocument must be set
 * before filling starts; none of them is assigned in this class.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using NTemplate;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using DataContextTag = EVLENO.Domain.ContentControl.Word.DataContextTag;
using EVLENOProperties = EVLENO.Domain.ContentControl.Xml.EVLENOProperties;
using Blip = DocumentFormat.OpenXml.Drawing.Blip;
using ImageData = DocumentFormat.OpenXml.Vml.ImageData;
using Image = System.Drawing.Image;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using System.ServiceModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using JaltaNix.Word.OpenXml.BusinessLogic;
using static Microsoft.Office.Interop.Word.WordPropertyForms;
namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    /// <summary>
    /// Each filled control is recorded as an OpenxmlMapping under the current GroupCounter, and
    /// progress text goes to the IDocumentGeneratorCallBack. The constructor is protected, so
    /// instances come from derived classes. taskList and RichControlValuesCollection are kept per
    /// instance and are not cleared anywhere in this class.
    /// </summary>
    public class OpenXmlDocumentGeneratorBusinessLogic : IDocumentGenerator
    {
        /// <summary>
        /// Name of an embedded resource document that is passed to XmlUtility as the resource path
        /// every time HTML is converted, together with the tabular field columns; the same value is
        /// stored on each queued ControlValueContext so that ApplyAllGroupTemplates can rebuild the
        /// document later.
        /// </summary>
        protected const string TabularFieldDocumentPath = "SmartOffice.Word.OpenXml.BusinessLogic.Resources.TabularContentStructure.docx";

        /// <summary>
        /// The MainDocumentStylesPart path.
        /// </summary>
        private const string MainDocumentStylesPartPath = "/word/styles.xml";

        /// <summary>
        /// The language resource base name.
        /// </summary>
        private const string TFSNames = "SmartOffice.Word.OpenXml.BusinessLogic.Resources.SmartWord";
        
        /// <summary>
        /// The _tabular field numbering code.
        /// </summary>
        private int? tabularFieldNumberingCode;

        protected OpenXmlDocumentProvider DocumentProvider ;

        /// <summary>
        /// Holds the task created most recently; every task is also added to taskList, and the
        /// waits use only that list, so this field does not keep track of earlier work.
        /// </summary>
        public Task task;

        /// <summary>
        /// Shared repository for the run: the Office version, the binding mode, the tabular HTML
        /// flag, the CachedRichMl cache keyed by content-control id, and the OpenxmlMapping
        /// registry keyed by group counter. Task bodies lock CachedRichMl before they read or add
        /// entries.
        /// </summary>
        protected GenericControlRepository GenericControlRepository;

        /// <summary>
        /// Key, as a string, under which AddOpenXmlMapping and AddOpenXmlMappingforNoData register
        /// their mappings; the string-list TemplateProcessEnds raises it by one each time the group
        /// id in the control tags changes.
        /// </summary>
        protected int GroupCounter;

        protected IEnumerable<ITemplate<DataContextTag, string>> AllTemplates;

        protected ConnectionInfo ConnectionInfo;

        /// <summary>
        /// Receives counter and group progress text, and performs the image downloads that
        /// DownloadImage waits for.
        /// </summary>
        protected IDocumentGeneratorCallBack _callBack;

        /// <summary>
        /// WordprocessingML main namespace, used to read the w attribute of a cell width element in
        /// GetWidthFromTableCell.
        /// </summary>
        internal const string XmlNamespaceUri = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>
        /// Rich values waiting to be appended, grouped by their smart part data element;
        /// SetRichTextInOpenXml fills it and ApplyAllGroupTemplates drains it.
        /// </summary>
        private Dictionary<XElement, List<ControlValueContext>> _richControlValuesCollection;

        protected List<DynamicTemplate> DynamicTemplates;

        /// <summary>
        /// Data source whose Schema and GetDataToTemplateMapping lookups are used by
        /// AddOpenXmlMapping, the no-data mapping, TemplateProcessEnds and ImportData.
        /// </summary>
        protected DataSource _DataSource;

        protected bool PreferCursorPosition;

        /// <summary>
        /// Initializes static members of the <see cref="OpenXmlDocumentGeneratorBusinessLogic"/> class.
        /// </summary>
        static OpenXmlDocumentGeneratorBusinessLogic()
        {
            // Runs once, before the type is first used, so the field-name lists read through
            // LanguagePack are available to every instance.
            LanguagePack.InitializeLanguageResource(System.Reflection.Assembly.GetExecutingAssembly(), TFSNames);
        }

        #region return if all smart part template tags identified

        /// <summary>
        /// The restratt progress.
        /// </summary>
        /// <param name="steps">
        /// The steps.
        /// </param>
        public delegate void RestratProgress(int steps);

        /// <summary>
        /// The restart progress.
        /// </summary>
        public event RestratProgress RestartProgress;

        #endregion

        /// <summary>
        /// The UpdateCounter.
        /// </summary>
        public event DlgUpdateCounter UpdateCounter;

        /// <summary>
        /// Gets RichControlValuesCollection.
        /// </summary>
        public Dictionary<XElement, List<ControlValueContext>> RichControlValuesCollection
        {
            get
            {
                // The dictionary is created on first read under a lock on the instance, so
                // concurrent first reads share one dictionary; later additions are serialised by
                // writers locking the dictionary itself.
                lock (this)
                {
                    return _richControlValuesCollection = _richControlValuesCollection ?? new Dictionary<XElement, List<ControlValueContext>>();
                }
            }
        }

        /// <summary>
        /// The on restart progress.
        /// </summary>
        /// <param name="steps">
        /// The steps.
        /// </param>
        protected virtual void OnRestartProgress(int steps)
        {
            // Copying the event into a local before the null test means that a handler removed
            // between the test and the call cannot lead to invoking null.
            RestratProgress restratProgress = RestartProgress;
            if (restratProgress != null)
            {
                restratProgress(steps);
            }
        }

        #region a list of new tasks
        /// <summary>
        /// Every rich-value task started by SetRichControlValue or by ApplyAllGroupTemplates is
        /// added here; ApplyAllGroupTemplates waits on the whole list twice.
        /// </summary>
        protected List<Task> taskList = new List<Task>();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenXmlDocumentGeneratorBusinessLogic"/> class.
        /// </summary>
        /// <param name="dynamicTemplates">
        ///     The dynamic Templates.
        /// </param>
        /// <param name="callBack">
        /// The call Back.
        /// </param>
        protected OpenXmlDocumentGeneratorBusinessLogic(List<DynamicTemplate> dynamicTemplates, IDocumentGeneratorCallBack callBack)
        {
            // Only the templates and the callback are stored here; the repository and the data
            // source are not set by this constructor.
            DynamicTemplates = dynamicTemplates;
            _callBack = callBack;
        }
        #region method to apply template

        /// <summary>
        /// The apply template.
        /// </summary>
        /// <param name="allDynamicTemplates">
        ///     All Templates.
        /// </param>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="dataSource">
        /// The data source.
        /// </param>
        /// <param name="xDocument">
        /// The x document.
        /// </param>
        /// <param name="allDescendents">
        /// The all descendents.
        /// </param>
        /// <param name="pageWidth">
        /// The page Width.
        /// </param>
        /// <returns>
        /// The apply all group templates.
        /// </returns>
        public virtual bool ApplyAllGroupTemplates(List<DynamicTemplate> allDynamicTemplates, WordprocessingDocument document, DataSource dataSource, XDocument xDocument, List<XElement> allDescendents, float pageWidth)
        {
            // A document with no root has nothing to fill and is reported as success.
            if (xDocument.Root == null)
            {
                return true;
            }

            // Each top-level child of the root goes to ApplyTemplate, which passes that child's
            // own children on as the groups to fill; the ToList snapshot keeps the loop
            // independent of changes to the data tree.
            foreach (XElement element in xDocument.Root.Elements().ToList())
            {
                XElement xElement = element;
                {
                    ApplyTemplate(allDynamicTemplates, document, dataSource, xElement, allDescendents, pageWidth);

                }
            }

            // All tasks queued during the group pass finish here, before any queued rich value is
            // read or appended to the document.
            Task.WaitAll(taskList.ToArray());

            // Each entry holds the contexts that SetRichTextInOpenXml queued for one smart part
            // data element, in the order they were queued; progress is reported once per context
            // against that element, so a smart part with three rich fields reports three times.
            foreach (var richControl in RichControlValuesCollection)
            {
                var element = richControl.Key;
                var controlValueContexts = richControl.Value;

                for (int i = 0; i < controlValueContexts.Count; i++)
                {
                    UpdateProgress(element);

                    var controlValueContext = controlValueContexts[i];
                    
                    // A context keeps the document built when it was queued; only when that build
                    // gave null is the HTML converted again here, with the page width of this
                    // call.
                    controlValueContext.Document = controlValueContext.Document ?? XmlUtility.GetDocumentForRichUsingHtml(
                        controlValueContext.ModifiedHtml,
                        controlValueContext.ControlValue,
                        controlValueContext.TabularFieldColumns,
                        controlValueContext.ExecutingAssembly,
                        false,
                        controlValueContext.ResourcePath,
                        GenericControlRepository.IsTabularHtml,
                        controlValueContext.WorkitemId,
                        pageWidth,
                        controlValueContext.ContainerWidth);

                    // The int? work item id and the bool IsTabular bind to the overload taking
                    // referenceElement, document, workitemId and forTestCase, so IsTabular arrives
                    // as forTestCase: a tabular value skips UpdateParagraphsNumbering and has its
                    // numbering part moved by MoveNumberingPart, while any other value is
                    // renumbered and its numbering part is not moved.
                    AppendIntoCurrentPackage(controlValueContext.SdtControl, controlValueContext.Document, controlValueContext.WorkitemId, controlValueContext.IsTabular);

                    // Read-only values are appended but not cached; for the others a task
                    // serialises the finished document for the Office version and caches it once
                    // per control id, with an empty string in the second slot where the other path
                    // stores the HTML.
                    if (!controlValueContext.IsReadOnly)
                    {
                        task = new Task(() =>
                        {
                            string base64String = XmlUtility.GetOpenXmlUsingDocument(controlValueContext.Document, GenericControlRepository.OfficeVersion);
                            // The containment check and the add share one lock, so of two tasks
                            // for the same id only the first to take the lock adds an entry; a
                            // context without an id adds nothing.
                            lock (GenericControlRepository.CachedRichMl)
                            {
                                if (controlValueContext.SdtId != null && !GenericControlRepository.CachedRichMl.ContainsKey(controlValueContext.SdtId.Val))
                                {
                                    List<string> openXmlContent = new List<string> { base64String, string.Empty };
                                    GenericControlRepository.CachedRichMl.Add(controlValueContext.SdtId.Val, openXmlContent);
                                }
                            }
                        });
                        taskList.Add(task);
                        task.Start();
                    }
                }
            }
            // Waits for the caching tasks just started, then resets the counter text on the
            // callback to a single space.
            Task.WaitAll(taskList.ToArray());
            _callBack.OnUpdateCounter(" ");
            return true;
        }

        public void TaskCompleted()
        {
        }
        #endregion

        #region method to get smartPart properties from word and Repository

        /// <summary>
        /// The get pattern identifier.
        /// </summary>
        /// <param name="schema">
        /// The schema.
        /// </param>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <param name="wordApplication">
        /// The word Application.
        /// </param>
        /// <param name="isTemplate">
        /// The is Template.
        /// </param>
        /// <returns>
        /// returns Pattern Identifier
        /// </returns>
        public PatternIdentifier GetPatternIdentifier(Schema schema, ContentControlRepository repository, IWordApplication wordApplication, bool isTemplate)
        {
            // The identifier combines the repository, the schema, the properties chosen by
            // GetSmartPartProperties and the active document.
            var smartPartProperties = GetSmartPartProperties(repository, wordApplication, isTemplate);
            return new PatternIdentifier(repository, schema, smartPartProperties, wordApplication.ActiveDocument);
        }

        /// <summary>
        /// The get smart part properties.
        /// </summary>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <param name="wordApplication">
        /// The word Application.
        /// </param>
        /// <param name="isTemplate">
        /// The is Template.
        /// </param>
        /// <returns>
        ///  Returns EVLENO Properties
        /// </returns>
        public EVLENOProperties GetSmartPartProperties(ContentControlRepository repository, IWordApplication wordApplication, bool isTemplate)
        {
            // Without a repository there are no properties, and callers get null.
            if (repository == null)
            {
                return null;
            }

            // A normal or template document keeps its own properties in the repository, so its
            // attached template is not read.
            if (wordApplication.IsNormalOrTemplateDocument())
            {
                return repository.EvlenoProperty;
            }

            var attachTemplatePath = GetAttachTemplatePath(wordApplication);
            EVLENOProperties smartPartProperties = repository.EvlenoProperty;
            // For an ordinary document the properties are read from the attached template file and
            // replace the repository's own; with isTemplate set, the repository properties are
            // returned unchanged.
            if (!isTemplate)
            {
                smartPartProperties = ContentControlRepository.ContentControlRepositoryProperties(DocumentUtility.ReadWordDocument(attachTemplatePath, wordApplication.Application, wordApplication.PropertyXmlNamespace));
            }

            return smartPartProperties;
        }

        /// <summary>
        /// Gets the attach template path.
        /// </summary>
        /// <param name="wordApplication">
        /// The word Application.
        /// </param>
        /// <returns>
        /// Returns attach template path
        /// </returns>
        protected virtual string GetAttachTemplatePath(IWordApplication wordApplication)
        {
            // The attached template comes through interop; anything that is not a Template gives
            // an empty path.
            var attachTemplate = wordApplication.ActiveDocument.AttachedTemplate as Microsoft.Office.Interop.Word.Template;
            if (attachTemplate == null)
            {
                return string.Empty;
            }

            return attachTemplate.FullName;
        }

        #endregion

        /// <summary>
        /// The reset content control values.
        /// </summary>
        /// <param name="sdtControls">
        /// The content Controls.
        /// </param>
        protected void ResetContentControlValues(List<SdtElement> sdtControls, WordprocessingDocument document)
        {
            // Plain text controls are blanked in place, run by run; every other control that shows
            // some text is rebuilt from its glossary placeholder by SetPlaceHolder, and controls
            // with no Text element are left as they are.
            foreach (var sdtControl in sdtControls)
            {
                var isSimpleText = sdtControl.Descendants<SdtContentText>().FirstOrDefault() != null;

                if (isSimpleText)
                {
                    // The runs are snapshotted so that removing one does not disturb the loop; a
                    // run's first Text child is emptied, and a run without a Text child is
                    // removed.
                    foreach (Run run in sdtControl.Descendants<Run>().ToList())
                    {
                        if (run.ChildElements.First<Text>() != null)
                        {
                            run.ChildElements.First<Text>().Text = string.Empty;
                        }
                        else
                        {
                            run.Remove();
                        }
                    }
                }
                else
                {
                    var controlText = sdtControl.Descendants<Text>().FirstOrDefault();
                    if (controlText != null)
                    {
                        SetPlaceHolder(sdtControl, controlText, document, isSimpleText);
                    }
                }
            }
        }



        /// <summary>
        /// Empties a control's content and refills it with the text of the glossary building block
        /// named by its DocPartReference, styled as PlaceholderText and flagged with
        /// ShowingPlaceholder. The target is the first block, cell or run content, in that order,
        /// or a table cell directly inside it. A control already flagged is left untouched. The
        /// content is cleared before the reference is checked, so a control without a reference, or
        /// without a matching glossary entry, ends up empty. Exceptions are logged and end the
        /// method.
        /// </summary>
        private void SetPlaceHolder(SdtElement sdtControl, Text controlText, WordprocessingDocument document, bool isSimpleText)
        {
            var check = LoggingHelper.LogOperationStart(GetType(), "SetPlaceHolder");

            OpenXmlElement contentElement = sdtControl.Descendants<SdtContentBlock>().FirstOrDefault();

            if (contentElement == null)
            {
                contentElement = sdtControl.Descendants<SdtContentCell>().FirstOrDefault();
                if (contentElement == null)
                {
                    contentElement = sdtControl.Descendants<SdtContentRun>().FirstOrDefault();
                }
            }

            bool isList = sdtControl.Descendants<SdtContentDropDownList>().Any() || sdtControl.Descendants<SdtContentComboBox>().Any();

            bool dropdownCaseInTabularField = false;

            var parent = sdtControl.Parent;

            if (contentElement != null)
            {
                var tablecell = contentElement.ChildElements.OfType<TableCell>().FirstOrDefault();
                if (tablecell != null)
                {
                    contentElement = tablecell;
                    dropdownCaseInTabularField = true;
                }
                else if (parent is TableCell)
                {
                    dropdownCaseInTabularField = true;
                }
            }

            try
            {
                if (sdtControl.Descendants<ShowingPlaceholder>().Any())
                {
                    return;
                }

                if (contentElement != null)
                {
                    // A lone paragraph is kept and loses only its runs, so its paragraph
                    // properties survive and the new run goes into it; any other content is
                    // removed completely.
                    if (contentElement.ChildElements.Count == 1 && contentElement.ChildElements[0] is Paragraph)
                    {
                        var paragraph = contentElement.ChildElements[0];
                        paragraph.RemoveAllChildren<Run>();
                        contentElement = paragraph;
                    }
                    else
                    {
                        contentElement.RemoveAllChildren();
                    }
                }

                DocPartReference placeHolderReference = sdtControl.Descendants<DocPartReference>().FirstOrDefault();

                if (placeHolderReference == null)
                {
                    return;
                }

                if (!placeHolderReference.Val.HasValue)
                {
                    return;
                }

                DocPart docPart = null;
                // The glossary is searched for the first DocPart that has a DocPartName equal to
                // the reference value; that part's first Text supplies the placeholder string.
                foreach (OpenXmlElement element in document.MainDocumentPart.GlossaryDocumentPart.GlossaryDocument.DocParts)
                {
                    DocPartName docPartName = element.Descendants<DocPartName>().FirstOrDefault(n => n.Val == placeHolderReference.Val.Value);
                    if (docPartName != null && docPartName.Val == placeHolderReference.Val.Value)
                    {
                        docPart = element as DocPart;
                        break;
                    }
                }

                Text placeHolderValue = docPart != null ? docPart.Descendants<Text>().FirstOrDefault() : null;

                if (placeHolderValue == null)
                {
                    return;
                }

                controlText = new Text();
                if (contentElement != null)
                {
                    OpenXmlElement el = new Run(controlText);

                    // Block-level content needs a paragraph around the run, unless the target
                    // already is a paragraph or the control itself sits inside one.
                    if (!(contentElement is Paragraph || sdtControl.Ancestors<Paragraph>().Any()))
                    {
                        el = new Paragraph(el);
                    }

                    contentElement.AppendChild(el);
                }

                // The run properties go in front of the Text inside the new run, since run
                // properties lead a run's children.
                controlText.InsertBeforeSelf(new RunProperties(new RunStyle { Val = "PlaceholderText" }));

                var showingPlaceholder = sdtControl.Descendants<SdtProperties>().FirstOrDefault();
                if (showingPlaceholder != null)
                {
                    // ShowingPlaceholder goes first in SdtProperties; SetControlValue removes it
                    // again once a non-empty value is written.
                    showingPlaceholder.PrependChild(new ShowingPlaceholder());
                }

                controlText.Text = placeHolderValue.Text;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), check, "SetPlaceHolder");
            }
        }

        #region method to apply template
        /// <summary>
        /// The apply template.
        /// </summary>
        /// <param name="xElement">
        /// The xelements.
        /// </param>
        /// <param name="dynamicTemplates">
        /// The dynamic Templates.
        /// </param>
        /// <param name="dataSource">
        /// The data source.
        /// </param>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="allDescendents">
        /// The all Descendents.
        /// </param>
        /// <param name="pageWidth">
        /// The page Width.
        /// </param>
        private void ApplyTemplate(
            List<DynamicTemplate> allDynamicTemplates,
            WordprocessingDocument document,
            DataSource dataSource,
            XElement xElement,
            List<XElement> allDescendents,
            float pageWidth)
        {
            // The element's children, not the element itself, are treated as the groups to fill.
            List<XElement> children = xElement.Elements().ToList();
                ApplyTemplateForEachGoupElement(allDynamicTemplates, document, dataSource, children, allDescendents, pageWidth);
        }
        #endregion

        #region method to apply template for each group element

        /// <summary>
        /// This method is used to create Group Template.
        /// </summary>
        /// <param name="unMappedElements">
        /// The xelement.
        /// </param>
        /// <param name="dynamicTemplates">
        /// The templates.
        /// </param>
        /// <param name="document">
        /// The document.
        /// </param>
        private void ApplyTemplateForEachGoupElement(List<DynamicTemplate> dynamicTemplates, WordprocessingDocument document, DataSource dataSource, List<XElement> unMappedElements, List<XElement> allDescendents, float pageWidth)
        {
            foreach (XElement xElement in unMappedElements)
            {
                // A group's mapping is made its own Top, and its Bottom is taken from the data
                // source when one is set; a group without a mapping still reaches
                // ApplyGroupTemplate.
                var dataToTemplateMapping = dataSource.GetDataToTemplateMapping(xElement);
                if (dataToTemplateMapping != null)
                {
                    dataToTemplateMapping.Top = dataToTemplateMapping;
                    if (dataSource.BottomofHeirarchy != null)
                    {
                        dataToTemplateMapping.Bottom = dataSource.BottomofHeirarchy;
                    }
                }

                this.ApplyGroupTemplate(xElement, dynamicTemplates, dataSource, document, allDescendents, pageWidth);
            }
        }
        #endregion

        /// <summary>
        /// The read hierarchy of node.
        /// </summary>
        /// <param name="xElement">
        /// The x element.
        /// </param>
        /// <param name="dataSource">
        /// The data source.
        /// </param>
        /// <param name="dataToTemplateMappings">
        /// The data to template mappings.
        /// </param>
        protected void ReadHierarchyOfNode(XElement xElement, DataSource dataSource, List<DataToTemplateMapping> dataToTemplateMappings)
        {
            // Collects, in pre-order and without duplicates, the mappings of xElement and of every
            // descendant: a child that has children of its own is handled by recursion, which adds
            // the child's mapping first, while a leaf child's mapping is added directly. For a
            // tree a(b(c), d) the list gains a, b, c and d in that order. A null element adds
            // nothing.
            var operationStart = LoggingHelper.LogOperationStart(this.GetType(), "ReadHierarchyOfNode");
            if (xElement == null)
            {
                return;
            }
            LoggingHelper.LogOperationEnd(this.GetType(), operationStart, "ReadHierarchyOfNode");
            var dataToTemplateMapping = dataSource.GetDataToTemplateMapping(xElement);

            if (!dataToTemplateMappings.Contains(dataToTemplateMapping))
            {
                dataToTemplateMappings.Add(dataToTemplateMapping);
            }

            foreach (XElement element in xElement.Elements().ToList())
            {
                if (element.HasElements)
                {
                    this.ReadHierarchyOfNode(element, dataSource, dataToTemplateMappings);
                }
                else
                {
                    var elementDataToTemplateMapping = dataSource.GetDataToTemplateMapping(element);
                    if (!dataToTemplateMappings.Contains(elementDataToTemplateMapping))
                    {
                        dataToTemplateMappings.Add(elementDataToTemplateMapping);
                    }
                }
            }

            LoggingHelper.LogOperationEnd(this.GetType(), operationStart, "ReadHierarchyOfNode");
        }

        /// <summary>
        /// The apply group template.
        /// </summary>
        /// <param name="xElement">
        /// The x element.
        /// </param>
        /// <param name="dynamicTemplates">
        /// The dynamic templates.
        /// </param>
        /// <param name="dataSource">
        /// The data source.
        /// </param>
        /// <param name="wordDocument">
        /// The word document.
        /// </param>
        /// <param name="allDescendents">
        /// The all Desendents.
        /// </param>
        /// <param name="pageWidth">
        /// The page Width.
        /// </param>
        public virtual void ApplyGroupTemplate(XElement xElement, List<DynamicTemplate> dynamicTemplates, DataSource dataSource, WordprocessingDocument wordDocument, List<XElement> allDescendents, float pageWidth)
        {
        }

        /// <summary>
        /// Fills each given control from the first unmapped mapping whose XSD tag string equals the
        /// control's tag. The tag is split on commas and its second field is used when there is
        /// more than one field, so a tag A,B,G matches tag string B, while a tag without commas is
        /// matched whole. Values are written with a page width of zero. AddOpenXmlMapping marks a
        /// mapping as mapped, so a later control with the same tag takes the next value. Only the
        /// SetControlValue result of the last matched control decides whether UpdateProgress runs
        /// at the end.
        /// </summary>
        public virtual void TemplateProcessEnds(
            List<DataToTemplateMapping> dataToTemplateMappings,
            List<SdtElement> controls,
            WordprocessingDocument wordprocessingDocument,
            ConnectionInfo connectionInfo,
            DataContextTag dataContextTag,
            bool enableWorkFlow = false)
        {
            var callStart = LoggingHelper.LogOperationStart(this.GetType(), "TemplateProcessEnds");

            // With no mappings nothing is written and no progress is reported.
            if (dataToTemplateMappings.Count == 0)
            {
                LoggingHelper.LogOperationEnd(this.GetType(), callStart, "TemplateProcessEnds");
                return;
            }

            bool isProgressUpdated = false;
            foreach (SdtElement sdtControl in controls)
            {
                var tag = sdtControl.Descendants<Tag>().FirstOrDefault();
                if (tag == null)
                {
                    continue;
                }

                string xsdTag = tag.Val;
                string[] tags = xsdTag.Split(',');
                if (tags.Length > 1)
                {
                    xsdTag = tags[1];
                }

                DataToTemplateMapping dataToTemplateMapping =
                    dataToTemplateMappings.Find(dataToTemp => dataToTemp.Element.XsdTag.TagString == xsdTag && !dataToTemp.IsMapped);

                if (dataToTemplateMapping == null)
                {
                    continue;
                }

                isProgressUpdated = this.SetControlValue(wordprocessingDocument, sdtControl, dataToTemplateMapping, dataContextTag.SmartPartDataElement, 0, GenericControlRepository.IsReportingProcess);
                // Called for every matched control; it acts only on fields marked as system.id.
                UpdateIdHyperlinkRelationship(wordprocessingDocument, dataContextTag, dataToTemplateMapping, sdtControl);
            }

            if (!isProgressUpdated)
            {
                this.UpdateProgress(dataContextTag.SmartPartDataElement);
            }

            LoggingHelper.LogOperationEnd(this.GetType(), callStart, "TemplateProcessEnds");
        }

        /// <summary>
        /// The add open xml mapping.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="dataToTemplateMapping">
        /// The data to template mapping.
        /// </param>
        protected void AddOpenXmlMapping(SdtId id, DataToTemplateMapping dataToTemplateMapping, XElement smartpartDataElement, bool isValueAlreadySet = false)
        {
            // Records which data element fed a control. The element's parent group must contain an
            // Id field, matched against the language list without regard to case, and a Title or
            // WorkItemType field, matched exactly; otherwise nothing is recorded and the mapping
            // stays unmapped. The OpenxmlMapping is registered under the current GroupCounter, the
            // mapping is marked mapped and attached to the mapping one path level up, and it is
            // linked back through OpenXmlMapping, which SetRichControlValueInParallelTask needs
            // before it queues a rich value.
            var callStart = LoggingHelper.LogOperationStart(this.GetType(), "AddOpenXmlMapping");

            XElement element = dataToTemplateMapping.Xelement;
            if (element == null)
            {
                return;
            }

            XElement groupElement = element.Parent;

            if (groupElement == null)
            {
                return;
            }

            var idsList = LanguagePack.GetList(MyField.Id).Select(x => x.ToLower()).Distinct().ToList();
            var idElement = groupElement.Elements().FirstOrDefault(elem => idsList.Contains(elem.Name.LocalName.ToLower()));
            var workItemElement = groupElement.Elements().FirstOrDefault(elem => LanguagePack.GetList(MyField.Title, MyField.WorkItemType).Contains(elem.Name.LocalName));

            if (idElement == null || workItemElement == null)
            {
                LoggingHelper.LogOperationEnd(this.GetType(), callStart, "AddOpenXmlMapping");
                return;
            }

            string xpath = XmlUtility.GetAbsoluteXPath(element);
            string smartPartDataElementPath = XmlUtility.GetAbsoluteXPath(smartpartDataElement);

            var openXmlMapping = new OpenxmlMapping
                                     {
                                         ControlId = id.Val,
                                         DataElementXPath = xpath,
                                         WorkItemId = idElement.Value,
                                         WorkItemType = workItemElement.Value,
                                         GroupXpath = dataToTemplateMapping.GroupId,
                                         SmartPartDataElementXPath = smartPartDataElementPath,
                                         IsValueAlreadySet = isValueAlreadySet
                                     };
            
            openXmlMapping.SetSdtControlId(id);

            GenericControlRepository.AddOpenXmlMapping(GroupCounter.ToString(), openXmlMapping);

            dataToTemplateMapping.IsMapped = true;

            // Child Cluster templates should use group level parent data.
            var dataElementParentXpath = dataToTemplateMapping.Xpath;
            // Dropping the last path step gives the parent path: /root/group/field becomes
            // /root/group, and the mapping found for that path receives this one as a child.
            var dataElementParentPath = dataElementParentXpath.Substring(0, dataElementParentXpath.LastIndexOf('/'));
            _DataSource.GetDataToTemplateMapping(dataElementParentPath).AddChild(dataToTemplateMapping);

            dataToTemplateMapping.OpenXmlMapping = openXmlMapping;

            LoggingHelper.LogOperationEnd(this.GetType(), callStart, "AddOpenXmlMapping");
        }

        /// <summary>
        /// Registers a control that has no data value, keeping only its id and the smart part path,
        /// with IsNoDataControl set and the optional parent group counter in ParentId. When
        /// smartPartChild is set and the smart part has a mapping, a value-less
        /// DataToTemplateMapping carrying this OpenxmlMapping is added under that mapping with the
        /// same Top, so the empty control sits in the smart part's mapping tree beside the filled
        /// ones.
        /// </summary>
        protected void AddOpenXmlMappingforNoData(SdtId id, XElement smartpartDataElement, bool smartPartChild = false, string parentId = null)
        {
            var callStart = LoggingHelper.LogOperationStart(this.GetType(), "AddOpenXmlMappingforNoData");
            string smartPartDataElementPath = XmlUtility.GetAbsoluteXPath(smartpartDataElement);

            var openXmlMapping = new OpenxmlMapping
            {
                ControlId = id.Val,
                SmartPartDataElementXPath = smartPartDataElementPath,
                IsNoDataControl = true
            };

            openXmlMapping.SetSdtControlId(id);

            openXmlMapping.ParentId = parentId;
            GenericControlRepository.AddOpenXmlMapping(GroupCounter.ToString(), openXmlMapping, true);


            if (smartPartChild && smartpartDataElement != null)
            {
                string parentSmartpartXpath = XmlUtility.GetAbsoluteXPath(smartpartDataElement);
                var parentDataMapping = _DataSource.GetDataToTemplateMapping(parentSmartpartXpath);
                if (parentDataMapping != null)
                {
                    var noDataMapping = new DataToTemplateMapping(null, null, false) { OpenXmlMapping = openXmlMapping };
                    noDataMapping.Top = parentDataMapping.Top;
                    parentDataMapping.AddChild(noDataMapping);
                }
            }

            LoggingHelper.LogOperationEnd(this.GetType(), callStart, "AddOpenXmlMappingforNoData");
        }

        /// <summary>
        /// The template process ends.
        /// </summary>
        /// <param name="dataToTemplateMappings">
        /// The data to template mappings.
        /// </param>
        /// <param name="controls">
        /// The controls.
        /// </param>
        /// <param name="wordprocessingDocument">
        /// The wordprocessingDocument.
        /// </param>
        public virtual void TemplateProcessEnds(List<DataToTemplateMapping> dataToTemplateMappings, List<string> controls, WordprocessingDocument wordprocessingDocument, ConnectionInfo connectionInfo, DataContextTag dataContextTag, bool enableWorkFlow = false)
        {
            // Fills the controls whose ids are listed, reading each tag as comma-separated fields:
            // field 1 is the XSD tag, field 2 the control's group id and field 3 the group id of
            // its parent. Controls are handled in document order. Those in the first group met are
            // filled directly from the mapping groups; controls of other groups are resolved
            // through the control already filled for their parent group. Controls without a usable
            // value are registered as no-data controls.
            var callStart = LoggingHelper.LogOperationStart(this.GetType(), "TemplateProcessEnds");
            XElement smartPartDataElement = dataContextTag.SmartPartDataElement;
            #region ^SmartPartWork
            // An id's parent is SdtProperties and its grandparent is the control, which is how
            // each listed id leads to its SdtElement below.
            IEnumerable<SdtId> sdtContentControls = wordprocessingDocument.MainDocumentPart.Document.Body.Descendants<SdtId>().Where(t => controls.Exists(cc => cc == t.Val.InnerText));
            Dictionary<SdtElement, DataToTemplateMapping> controlWithWITMapping = new Dictionary<SdtElement, DataToTemplateMapping>();
            List<string> groupWithSplitPart = new List<string>();
            List<SdtElement> listOfSdtControls = new List<SdtElement>();
            foreach (SdtId sdtContentControl in sdtContentControls)
            {
                OpenXmlElement controlElement = sdtContentControl;
                SdtElement clonedControlElement = controlElement.Parent.Parent as SdtElement;
                {
                    listOfSdtControls.Add(clonedControlElement);
                    Tag tag = controlElement.Parent.ChildElements.First<Tag>();
                    if (tag != null)
                    {
                        var tags = ((string)tag.Val).Split(',');
                        // Every distinct group id in field 2 is remembered; a control whose field
                        // 3 names one of these ids counts later as a split field.
                        if (tags.Length > 2)
                        {
                            string tagGroupId = tags[2];
                            bool hasGroupWithSplitPart = groupWithSplitPart.Exists(grp => grp == tagGroupId);
                            if (!hasGroupWithSplitPart)
                            {
                                groupWithSplitPart.Add(tagGroupId);
                            }
                        }
                    }
                }
            }

            #endregion

            // With no mappings the method ends here, before any control is written.
            if (dataToTemplateMappings.Count == 0)
            {
                LoggingHelper.LogOperationEnd(this.GetType(), callStart, "TemplateProcessEnds");
                return;
            }

            // Value mappings are grouped by GroupId, leaving out null entries and group mappings;
            // the IsMapped flags are checked inside each lookup below, so mappings filled earlier
            // in the loop are skipped.
            var parentItr =
                dataToTemplateMappings.FindAll(dtm => dtm != null && !dtm.IsGroup).GroupBy(dtm => dtm.GroupId);
            var smartPartDataElementPath = XmlUtility.GetAbsoluteXPath(smartPartDataElement);
            var xpathInsertedIndex = new Dictionary<string, string>();
            // The smart part's schema element supplies the complex type that a value's parent must
            // have on the direct path; without it nothing is filled.
            var smartPartXElement = _DataSource.Schema.GetElementByXpathNew(smartPartDataElementPath);
            if (smartPartXElement == null)
            {
                return;
            }

            string parentTag = null;

            // Sorting by document position makes changes of field 2 follow reading order, which
            // the GroupCounter numbering below depends on.
            listOfSdtControls.Sort(SdtComparer);

            // Starting at 0 means the first tag that has a group id counts as a change, unless
            // that group id is 0 itself.
            string currentIterationTag = "0";
            bool isProgressUpdated = false;
            foreach (SdtElement sdtControlOriginal in listOfSdtControls)
            {
                SdtElement sdtcontrol = sdtControlOriginal;
                // Every Tag under the control, its own and those of any nested controls, is
                // processed against this control.
                var tags = sdtcontrol.Descendants<Tag>().ToList();

                string parentId = null;

                foreach (var tag in tags)
                {
                    bool isSplitedField = false;

                    string tCurrent = tag.Val.Value;
                    var tagString = tCurrent;
                    var tmpTags = tagString.Split(',');
                    int tagCount = tmpTags.Length;
                    if (tagCount > 1)
                    {
                        tagString = tmpTags[1];
                    }

                    // A change of group id raises GroupCounter, and the first counter reached for
                    // each group id is kept. With tags in groups 7, 7 and 9 and a starting counter
                    // of 4, the counter becomes 5 and then 6, and the map holds 7 as 5 and 9 as 6.
                    if (tagCount > 2)
                    {
                        if (currentIterationTag != tmpTags[2])
                        {
                            currentIterationTag = tmpTags[2];
                            GroupCounter++;
                            if (!xpathInsertedIndex.ContainsKey(currentIterationTag))
                            {
                                xpathInsertedIndex.Add(currentIterationTag, this.GroupCounter.ToString(CultureInfo.InvariantCulture));
                            }
                        }
                    }

                    // Field 3 names the parent group; the field counts as split when that parent
                    // id is also some control's own group id.
                    if (tagCount > 3)
                    {
                        parentId = tmpTags[3];
                        isSplitedField = groupWithSplitPart.Exists(grp => grp == parentId);
                    }

                    string mappedGroupId = null;

                    // For a split field, the counter recorded for its parent group is passed on as
                    // the ParentId of a no-data mapping.
                    if (xpathInsertedIndex != null && isSplitedField && parentId != null)
                    {
                        string value;
                        if (xpathInsertedIndex.TryGetValue(parentId, out value))
                        {
                            mappedGroupId = value;
                        }
                    }

                    var xElement = this._DataSource.Schema.GetElementByXsdTag(tagString);

                    string tagGroupId2 = string.Empty;

                    if (tagCount > 2)
                    {
                        tagGroupId2 = tmpTags[2];
                    }

                    // parentTag keeps the first non-empty group id met, so controls of that group
                    // take the direct path below and controls of any other group take the
                    // parent-resolved path; while no group id has been met, every control takes
                    // the direct path.
                    if (string.IsNullOrEmpty(parentTag) || (!string.IsNullOrEmpty(tagGroupId2) && parentTag == tagGroupId2))
                    {
                        parentTag = tagGroupId2;

                        // Get group.
                        IGrouping<string, DataToTemplateMapping> parentElementWiseMapping = parentItr.FirstOrDefault(grp => grp.Any(g => !g.IsMapped && (g.Element == xElement || (g.Element.ComplexType == xElement.ComplexType && g.Element.Name == xElement.Name))));

                        if (parentElementWiseMapping != null)
                        {
                            var parentMappings = parentElementWiseMapping.Where(dataToTemp => !dataToTemp.IsMapped && (dataToTemp.Element == xElement || (dataToTemp.Element.ComplexType == xElement.ComplexType && dataToTemp.Element.Name == xElement.Name))).ToList();
                            foreach (DataToTemplateMapping dataToTemplateMapping in parentMappings)
                            {
                                var dataElement = this._DataSource.Schema.GetElementByXsdTag(dataToTemplateMapping.XsdTag);

                                // Only values whose schema parent has the smart part's complex
                                // type are written; other matches in the group are skipped and
                                // stay unmapped.
                                if (dataElement.ParentElement != null && dataElement.ParentElement.ComplexType == smartPartXElement.ComplexType)
                                {
                                    isProgressUpdated = this.SetControlValue(wordprocessingDocument, sdtcontrol, dataToTemplateMapping, dataContextTag.SmartPartDataElement, dataContextTag.PageWidth, GenericControlRepository.IsReportingProcess);
                                    UpdateIdHyperlinkRelationship(wordprocessingDocument, dataContextTag, dataToTemplateMapping, sdtControlOriginal);

                                    dataToTemplateMapping.IsMapped = true;
                                    controlWithWITMapping.Add(sdtcontrol, dataToTemplateMapping);
                                    bool isLastItem = parentMappings.IndexOf(dataToTemplateMapping) + 1 >= parentMappings.Count;
                                    // An unbounded element, with MaxOccur equal to long.MaxValue,
                                    // that still has values left gets another control: the current
                                    // one is cloned with a fresh id from the repository, inserted
                                    // after itself, and becomes the target for the next value.
                                    // Three values thus fill the original control and two clones,
                                    // in order.
                                    if (dataToTemplateMapping.Element.MaxOccur == long.MaxValue && !isLastItem)
                                    {
                                        // Clone to work with multiple.
                                        SdtElement sdtElement = (SdtElement)sdtcontrol.Clone();
                                        SdtId id = sdtElement.SdtProperties.ChildElements.First<SdtId>();
                                        if (id != null)
                                        {
                                            id.Val = (Int32Value)this.GenericControlRepository.GetNewControlId();
                                        }

                                        sdtcontrol.InsertAfterSelf(sdtElement);

                                        sdtcontrol = sdtElement;
                                    }
                                }
                            }
                        }
                        else
                        {
                            SdtId sdtId = sdtcontrol.SdtProperties.ChildElements.First<SdtId>();
                            // No group holds a value for this control, so it is registered as a
                            // no-data control.
                            AddOpenXmlMappingforNoData(sdtId, smartPartDataElement, isSplitedField, mappedGroupId);
                        }
                    }
                    else
                    {
                        string parentXpath;
                        // A control outside the first group finds its data through the control
                        // already filled for the group named in its field 3.
                        DataToTemplateMapping parentFieldMapping = this.GetParentDataToTemplateMappingForControl(controlWithWITMapping, tag);
                        if (parentFieldMapping == null)
                        {
                            SdtId sdtId = sdtcontrol.SdtProperties.ChildElements.First<SdtId>();
                            AddOpenXmlMappingforNoData(sdtId, smartPartDataElement, isSplitedField, mappedGroupId);
                        }
                        else
                        {
                            List<IGrouping<string, DataToTemplateMapping>> parentItrDub = parentItr.ToList();
                            parentXpath = parentFieldMapping.ParentXpath;

                            // The candidate group's key must start with the parent's ParentXpath
                            // without being equal to it, and the group must hold an unmapped value
                            // for the same element or for one of the same type and name.
                            var parentForSplitData = parentItrDub.FirstOrDefault(
                                grp => grp.Key.StartsWith(parentXpath) && grp.Key != parentXpath
                                       && grp.Any(
                                           g =>
                                           !g.IsMapped
                                           && (g.Element == xElement
                                               || (g.Element.ComplexType == xElement.ComplexType
                                                   && g.Element.Name == xElement.Name)
                                               && g.Element.ParentElement.ParentElement
                                               == parentFieldMapping.Element.ParentElement)));
                            if (parentForSplitData == null)
                            {
                                SdtId sdtId = sdtcontrol.SdtProperties.ChildElements.First<SdtId>();
                                AddOpenXmlMappingforNoData(sdtId, smartPartDataElement, isSplitedField, mappedGroupId);
                            }
                            else
                            {
                                DataToTemplateMapping dataToTemplateMapping = parentForSplitData.FirstOrDefault(
                                    dataToTemp =>
                                    !dataToTemp.IsMapped
                                    && (dataToTemp.Element == xElement
                                        || (dataToTemp.Element.ComplexType == xElement.ComplexType
                                            && dataToTemp.Element.Name == xElement.Name)));

                                // Only split fields are written on this path; a field that is not
                                // split is neither written nor registered as a no-data control
                                // here.
                                if (isSplitedField)
                                {
                                    SdtElement element = sdtcontrol;
                                    isProgressUpdated = this.SetControlValue(wordprocessingDocument, element, dataToTemplateMapping, dataContextTag.SmartPartDataElement, dataContextTag.PageWidth, this.GenericControlRepository.IsReportingProcess);
                                    UpdateIdHyperlinkRelationship(wordprocessingDocument, dataContextTag, dataToTemplateMapping, sdtControlOriginal);
                                    // The value is also attached under the smart part's own
                                    // mapping, when that mapping exists.
                                    _DataSource.GetDataToTemplateMapping(smartPartDataElement)?.AddChild(dataToTemplateMapping);
                                    dataToTemplateMapping.IsMapped = true;
                                    controlWithWITMapping.Add(element, dataToTemplateMapping);
                                }
                            }
                        }
                    }
                }
            }

            if (!isProgressUpdated)
            {
                this.UpdateProgress(smartPartDataElement);
            }

            LoggingHelper.LogOperationEnd(this.GetType(), callStart, "TemplateProcessEnds");
        }

        /// <summary>
        /// Makes an id field's control a link, only for elements whose RefNameAppInfo is system.id,
        /// ignoring case, and only when the repository's import context has a HyperlinkUri. The
        /// value replaces {0} in that URI, so base/{0} with value 42 gives base/42. A control not
        /// inside a Hyperlink goes to QueryImportBusinessLogic.CreateHyperLinkReferenceControl.
        /// Otherwise a new external relationship is added to the main part and the Hyperlink
        /// pointed at it, and, if the control has text, each run's properties are replaced by the
        /// Hyperlink run style alone. Errors, such as a URI that cannot be parsed, are logged.
        /// </summary>
        public static void UpdateIdHyperlinkRelationship(WordprocessingDocument wordprocessingDocument, DataContextTag dataContextTag, DataToTemplateMapping dataToTemplateMapping, SdtElement control)
        {
            try
            {
                if (dataToTemplateMapping.Element.RefNameAppInfo == null || dataToTemplateMapping.Element.RefNameAppInfo.ToLower() != "system.id")
                {
                    return;
                }

                var hyperLinkUir = dataContextTag.Repository?.DataImportContext?.HyperlinkUri;
                if (string.IsNullOrEmpty(hyperLinkUir))
                {
                    return;
                }

                var hyperLink = hyperLinkUir.Replace("{0}", dataToTemplateMapping.Value);
                var hyperlinkElement = control.Parent as Hyperlink;
                if (hyperlinkElement == null)
                {
                   QueryImportBusinessLogic.CreateHyperLinkReferenceControl(wordprocessingDocument, dataContextTag, control, dataToTemplateMapping);
                    return;
                }
                HyperlinkRelationship relationship = wordprocessingDocument.MainDocumentPart.AddHyperlinkRelationship(new Uri(hyperLink), true);
                hyperlinkElement.Id = relationship.Id;

                if (control.Descendants<Text>().FirstOrDefault() == null)
                {
                    return;
                }

                foreach (Run run in control.Descendants<Run>())
                {
                    RunProperties runProps = new RunProperties();
                    runProps.RunStyle = new RunStyle { Val = "Hyperlink" };
                    run.RunProperties = runProps;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(OpenXmlDocumentGeneratorBusinessLogic), ex);
            }
        }


        #region ^SmartPartWork

        /// <summary>
        /// Orders two controls by document position for List.Sort, the earlier one first.
        /// </summary>
        private int SdtComparer(SdtElement x, SdtElement y)
        {
            if (x.IsBefore(y))
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Returns the mapping of the already filled control whose group id in field 2 equals this
        /// tag's parent id in field 3. A tag with fewer than four fields, no such control, or a
        /// null mapping gives null; errors are logged and also give null.
        /// </summary>
        private DataToTemplateMapping GetParentDataToTemplateMappingForControl(Dictionary<SdtElement, DataToTemplateMapping> controlWithMappings, Tag sdtTag)
        {
            try
            {
                string[] sdtTags = this.SplitTag(sdtTag);
                if (sdtTags.Length <= 3)
                {
                    return null;
                }

                string groupId = sdtTags[3];
                SdtElement sdtParentControl = this.GetControlByGroupId(controlWithMappings, groupId);

                if (sdtParentControl == null)
                {
                    return null;
                }

                DataToTemplateMapping mapping = null;
                if (controlWithMappings.TryGetValue(sdtParentControl, out mapping))
                {
                    if (mapping != null)
                    {
                        return mapping;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                return null;
            }
        }

        /// <summary>
        /// Scans a copy of the dictionary's keys, reading each control's first Tag; the first
        /// control whose field 2 equals the group id is returned.
        /// </summary>
        private SdtElement GetControlByGroupId(Dictionary<SdtElement, DataToTemplateMapping> controlsWithMappings, string groupId)
        {
            try
            {
                foreach (var control in controlsWithMappings.Select(i => i.Key).ToList())
                {
                    var tag = control.Descendants<Tag>().FirstOrDefault();

                    string[] sdtTags = this.SplitTag(tag);
                    if (sdtTags.Length > 2 && sdtTags[2] == groupId)
                    {
                        return control;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                return null;
            }
        }

        /// <summary>
        /// A tag A,B,7,3 gives four fields; the callers read fields by position.
        /// </summary>
        private string[] SplitTag(Tag tag)
        {
            return tag.Val.Value.Split(',');
        }
        #endregion

        /// <summary>
        /// The set control value.
        /// </summary>
        /// <param name="sdtElement">
        /// The sdt element.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="dataToTemplateMapping">
        /// The data to template mapping.
        /// </param>
        /// <param name="pageWidth">
        /// The page width.
        /// </param>
        /// <param name="isReadOnly">
        /// The is read only.
        /// </param>
        /// <exception cref="Exception">
        /// </exception>
        protected bool SetControlValue(WordprocessingDocument wordprocessingDocument, SdtElement sdtElement, DataToTemplateMapping dataToTemplateMapping, XElement smartpartDataElement, float pageWidth = 0, bool isReadOnly = false)
        {
            // Writes one mapping's value into a control and records the mapping. A control with
            // none of the text, drop-down, combo box or date content types is treated as rich: if
            // SetRichControlValue takes the value, the method returns true at once; otherwise the
            // value goes through the plain text path as rich text. A true result tells callers
            // that they need not report progress themselves. Any failure is logged and gives
            // false.
            var checkTime = LoggingHelper.LogOperationStart(this.GetType(), "SetControlValue");
            try
            {
                ElementType type = dataToTemplateMapping.Element.Type;

                // Column metadata on the type marks the field as tabular, which keeps it on the
                // rich path even when its value is blank.
                bool isTabularField = type != null && !string.IsNullOrEmpty(type.AppInfoTabularColumns);

                SdtContentText controlText = sdtElement.Descendants<SdtContentText>().FirstOrDefault();
                SdtContentDropDownList dropDown = sdtElement.Descendants<SdtContentDropDownList>().FirstOrDefault();
                SdtContentComboBox comboBOx = sdtElement.Descendants<SdtContentComboBox>().FirstOrDefault();
                SdtContentDate dateControl = sdtElement.Descendants<SdtContentDate>().FirstOrDefault();
                
                string controlValue = null;
                // A string field named history, compared without regard to case, is written as an
                // empty value instead of its data.
                if (!string.IsNullOrEmpty(dataToTemplateMapping.Element.BaseType) && dataToTemplateMapping.Element.BaseType.ToLower() == "string" && dataToTemplateMapping.Element.FieldName.ToLower() == "history")
                {
                    controlValue = string.Empty;
                }
                else
                {
                    controlValue = dataToTemplateMapping.Value;
                }

                var isRichTextControl = false;

                // The nearest enclosing paragraph, if any, lets the rich path move an inline
                // control out of it.
                var firstParagraph = sdtElement.Ancestors<Paragraph>().FirstOrDefault();

                if (controlText == null && dropDown == null && comboBOx == null && dateControl == null)
                {
                    if (SetRichControlValue(wordprocessingDocument, sdtElement, dataToTemplateMapping, smartpartDataElement, pageWidth, firstParagraph, controlValue, isTabularField, type, checkTime, isReadOnly))
                    {
                        return true;
                    }

                    isRichTextControl = true;
                }

                // The first Text in the control is the one that is kept and written; the runs of
                // other Text elements are removed below.
                IEnumerable<Text> textTags = sdtElement.Descendants<Text>();
                Text controlTag = textTags.FirstOrDefault();

                ShowingPlaceholder placeholder = sdtElement.Descendants<ShowingPlaceholder>().FirstOrDefault();
                // The placeholder flag and the first run style are dropped only when there is a
                // value, so an empty value keeps the placeholder look.
                if (placeholder != null && !string.IsNullOrEmpty(controlValue))
                {
                    placeholder.Remove();
                }

                RunStyle runStyle = sdtElement.Descendants<RunStyle>().FirstOrDefault();
                if (runStyle != null && !string.IsNullOrEmpty(controlValue))
                {
                    runStyle.Remove();
                }
                // Extra runs, the first page break of the paragraph and the colour before the kept
                // Text are cleared before the value is written.
                DeleteUnecessaryRunElement(sdtElement, dataToTemplateMapping, textTags, controlTag);

                if (controlText != null || dateControl != null || isRichTextControl)
                {
                    // A rich control that reaches this call is written as a single text, without
                    // date formatting or line splitting.
                    SetPlainTextAndDateControlValue(sdtElement, controlTag, controlValue, isRichTextControl, dateControl,isReadOnly);
                }
                else
                {
                    if (dropDown != null)
                    {
                        SetDropDownControlValue(controlValue, dropDown, controlTag,isReadOnly);
                    }
                    else
                    {
                        if (comboBOx != null)
                        {
                            SetComboboxControlValue(controlValue, comboBOx, controlTag, isReadOnly);
                        }
                    }
                }
                
                SdtId id = sdtElement.Descendants<SdtId>().FirstOrDefault();

                if (id != null)
                {
                    // isValueAlreadySet is true only for a rich control written on this plain
                    // path.
                    this.AddOpenXmlMapping(id, dataToTemplateMapping, smartpartDataElement, isRichTextControl);
                }

                return false;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), checkTime, "SetControlValue");
            }
        }

        protected void UpdateProgress(XElement smartpartDataElement)
        {
            try
            {
                // Reports this smart part's position among all work items: every element in the
                // whole data document whose name is an Id field counts, and this element's own Id
                // child gives the 1-based index. With five items and this one third, the text is
                // Importing work item: 3 of 5; an Id child missing from the list gives index 0. A
                // failure of the first callback is logged; any other failure, such as a missing Id
                // child, ends the method without a message.
                var idsList = new List<string>(LanguagePack.GetList(MyField.Id).Select(x => x.ToLower()).Distinct());
                var parentWorkItems = smartpartDataElement?.Document?.Root?.Descendants().ToList().FindAll(elem => idsList.Contains(elem.Name.LocalName.ToLower()));
                XElement workItemElement = smartpartDataElement?.Elements().FirstOrDefault(elem => idsList.Contains(elem.Name.LocalName.ToLower()));
                var totalWorkItems = parentWorkItems.Count;
                var workItemIndex = parentWorkItems.IndexOf(workItemElement) + 1;
                try
                {
                    _callBack.OnUpdateCounter($"Importing work item: {workItemIndex} of {totalWorkItems}");
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
                _callBack.OnGroupApplied("Importing WorkItem: " + workItemElement.Value);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes a value into the first Text of a plain, date or rich control; a missing Text or
        /// an empty value changes nothing.
        /// </summary>
        private static void SetPlainTextAndDateControlValue(SdtElement sdtElement, Text controlText, string controlValue, bool isRitchText, SdtContentDate dateControl, bool readOnly = false)
        {
            if (controlText == null || string.IsNullOrEmpty(controlValue))
            {
                return;
            }

            // A parsable value in a date control is cut to its date part and formatted with the
            // control's own DateFormat, or with the current culture's short date pattern when the
            // control has none.
            if (!isRitchText && dateControl != null && DateTime.TryParse(controlValue, out DateTime date))
            {
                var dateFormat = sdtElement.Descendants<DateFormat>().FirstOrDefault();
                StringValue dateFormatVal = new StringValue(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                if (dateFormat != null)
                {
                    dateFormatVal = dateFormat.Val;
                }
                DateTime dateTime = date.Date;
                controlValue = dateTime.ToString(dateFormatVal.Value);
            }

            string[] stringSeparators = new string[] { };
            // For values that are not rich, a carriage return takes precedence as line separator
            // and a line feed is used only when there is no carriage return, so a\rb becomes the
            // lines a and b; rich values are never split.
            if (!isRitchText)
            {
                if (controlValue.Contains("\r"))
                {
                    stringSeparators = controlValue.Split(new[] { '\r' });
                }
                else if (controlValue.Contains("\n"))
                {
                    stringSeparators = controlValue.Split(new[] { '\n' });
                }
            }

            // A value without separators leaves the array empty and is written as one text.
            if (stringSeparators.Any())
            {
                HandleMultiLineCases(sdtElement, controlText, stringSeparators);
            }
            else
            {
                var control = sdtElement.Descendants<SdtContentText>().FirstOrDefault();
                controlText.Text = controlValue;
                // For a single-line value, a MultiLine flag present on the text control is set to
                // false.
                if (control != null && control.MultiLine != null)
                {
                    if (control.MultiLine.InnerText == "1" || control.MultiLine != null)
                    {
                        control.MultiLine.InnerText = "false";
                    }
                }
            }
        }

        #region Comboboc - SetComboboxControlValue
        /// <summary>
        /// Empty values are ignored. A value that no item has as its Value, compared exactly, is
        /// appended as a new item whose display text and value both equal it; either way the item's
        /// Value is written into the control's text.
        /// </summary>
        private void SetComboboxControlValue(string controlValue, SdtContentComboBox comboBox, Text controlText, bool isReadOnly=false)
        {
            if (string.IsNullOrEmpty(controlValue))
            {
                return;
            }

            ListItem listItem = null;
            var listItems = comboBox.Descendants<ListItem>().ToList();
            if (!this.ListItemExists(controlValue, listItems))
            {
                var newListItem = new ListItem() { DisplayText = controlValue, Value = controlValue };
                listItem = comboBox.AppendChild(newListItem);
            }
            else
            {
                listItem = GetValue(controlValue, listItems);
            }

            if (controlText != null && listItem != null)
            {
                controlText.Text = listItem.Value;
            }
        }
        #endregion

        #region Drop_Down - SetDropDownControlValue
        /// <summary>
        /// Follows the combo box rule: an empty value is ignored, an unknown value becomes a new
        /// item with matching display text and value, and the chosen item's Value goes into the
        /// control's text.
        /// </summary>
        private void SetDropDownControlValue(string controlValue, SdtContentDropDownList dropDown, Text controlText, bool isReadOnly=false)
        {
            if (string.IsNullOrEmpty(controlValue))
            {
                return;
            }

            ListItem listItem = null;

            var listItems = dropDown.Descendants<ListItem>().ToList();
            if (!this.ListItemExists(controlValue, listItems))
            {
                var newListItem = new ListItem() { DisplayText = controlValue, Value = controlValue };
                listItem = dropDown.AppendChild(newListItem);
            }
            else
            {
                listItem = GetValue(controlValue, listItems);
            }

            if (controlText != null && listItem != null)
            {
                controlText.Text = listItem.Value;
            }
        }
        #endregion

        #region Delete_Tag

        #region To_Delete_Odd_NodeElements... DeleteUnecessaryRunElement
        /// <summary>
        /// Acts only when the mapping has a value. It keeps the run of the given Text and removes
        /// the run of every other Text in the control, removes the first page break found in the
        /// enclosing paragraph, and clears the colour of run properties directly before the kept
        /// Text. Errors are logged.
        /// </summary>
        private static void DeleteUnecessaryRunElement(SdtElement sdtElement, DataToTemplateMapping dataToTemplateMapping, IEnumerable<Text> textTags, Text controlText)
        {
            try
            {
                if (string.IsNullOrEmpty(dataToTemplateMapping.Value))
                {
                    return;
                }

                if (textTags.Count() > 1)
                {
                    // textTags is evaluated lazily; ToList takes a snapshot so that removing runs
                    // does not change the sequence being walked.
                    textTags.ToList().ForEach(text =>
                    {
                                if (text != controlText)
                                {
                                    Run parentRun = text.Ancestors<Run>().FirstOrDefault();
                                    if (parentRun != null)
                                    {
                                        parentRun.Remove();
                                    }
                                }
                            });
                }

                var paragraph = sdtElement.Ancestors<Paragraph>().FirstOrDefault();
                if (paragraph == null)
                {
                    return;
                }

                foreach (Run run in paragraph.Descendants<Run>())
                {
                    Break br = run.Descendants<Break>().FirstOrDefault();
                    if (br != null && br.Type != null && br.Type == BreakValues.Page)
                    {
                        br.Remove();
                        break;
                    }
                }

                if (controlText != null && controlText.ElementsBefore().LastOrDefault() is RunProperties)
                {
                    RunProperties previousRunProperties = controlText.ElementsBefore().LastOrDefault() as RunProperties;

                    if (previousRunProperties != null)
                    {
                        previousRunProperties.Color = null;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(OpenXmlDocumentGeneratorBusinessLogic), ex);
            }
            catch
            {
            }
        }

        
        #endregion

        #endregion
        #region rich_value_insertion_into_WORD - SetRichControlValue
        /// <summary>
        /// Runs the HTML conversion of a rich value as a task and returns true; the task runs on
        /// this thread when it writes into the document. An empty value is cached as empty content
        /// and returns false. A whitespace-only value that is not tabular or read-only is neither
        /// queued nor cached.
        /// </summary>
        private bool SetRichControlValue(WordprocessingDocument document, SdtElement sdtElement, DataToTemplateMapping dataToTemplateMapping, XElement smartpartDataElement, float pageWidth, Paragraph firstParagraph, string controlValue, bool isTabularField, ElementType elementType, long logOperationStart, bool isReadOnly = false)
        {
            if (firstParagraph != null && !string.IsNullOrEmpty(controlValue))
            {
                // Without kept bindings, or with Office 14 or older, a control inside a paragraph
                // is moved to follow that paragraph, so rich block content does not end up inside
                // it.
                if (this.GenericControlRepository.OfficeVersion <= 14 || !this.GenericControlRepository.KeepControlsBinding)
                {
                    firstParagraph.RemoveChild(sdtElement);
                    firstParagraph.Parent.InsertAfter(sdtElement, firstParagraph);
                }
            }

            float containerWidth = 0;
            SdtContentCell sdtContentCell = sdtElement.ChildElements.OfType<SdtContentCell>().FirstOrDefault();
            SdtContentBlock sdtContent = sdtElement.ChildElements.OfType<SdtContentBlock>().FirstOrDefault();
            var parent = sdtElement.Parent;
            // Container width is in points: a cell width in twentieths of a point is divided by
            // 20, so 2880 becomes 144; block content outside a table uses the page width, and run
            // content keeps 0.
            if (sdtContentCell != null)
            {
                TableCell tableCell = sdtContentCell.ChildElements.OfType<TableCell>().FirstOrDefault();
                if (tableCell != null)
                {
                    float tableCellWidth = GetWidthFromTableCell(tableCell);
                    containerWidth = tableCellWidth / 20;
                }
            }
            else
            {
                if (sdtContent != null)
                {
                    if (parent != null && parent is TableCell)
                    {
                        var tableCell = parent as TableCell;
                        float tableCellWidth = GetWidthFromTableCell(tableCell);
                        containerWidth = tableCellWidth / 20;
                    }
                    else
                    {
                        containerWidth = pageWidth;
                    }
                }
            }

            SdtId id = sdtElement.Descendants<SdtId>().FirstOrDefault();

            if (isTabularField || !string.IsNullOrWhiteSpace(controlValue) || isReadOnly)
            {
                if (id != null)
                {
                    // The mapping is recorded before the task runs, so the task finds it through
                    // OpenXmlMapping.
                    this.AddOpenXmlMapping(id, dataToTemplateMapping, smartpartDataElement, false);
                }
                task = new Task(() =>
                {
                    SetRichControlValueInParallelTask(sdtElement, dataToTemplateMapping, pageWidth, controlValue, isTabularField, elementType, isReadOnly, containerWidth, id, smartpartDataElement);
                });
                taskList.Add(task);
                // Without kept bindings, with Office 14 or older, or when read-only, the task clears
                // the control in the document that this thread goes on editing, so it runs here.
                if (!this.GenericControlRepository.KeepControlsBinding || this.GenericControlRepository.OfficeVersion <= 14 || isReadOnly)
                {
                    task.RunSynchronously();
                }
                else
                {
                    task.Start();
                }
                LoggingHelper.LogOperationEnd(this.GetType(), logOperationStart, "SetControlValue");
                return true;
            }

            // Only an exactly empty value is cached, as a single empty entry under the control id.
            if (controlValue == string.Empty && id != null)
            {
                var openXmlContents = new List<string> { controlValue };
                lock (this.GenericControlRepository.CachedRichMl)
                {
                    this.GenericControlRepository.CachedRichMl.Add(id.Val, openXmlContents);
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the conversion by mode. Without kept bindings, with Office 14 or older, or when
        /// read-only, the control is cleared and its value queued through SetRichTextInOpenXml, but
        /// only for mappings that AddOpenXmlMapping recorded. Otherwise the HTML is converted to
        /// WordprocessingML with right-to-left paragraphs checked, and the first result per control
        /// id is cached as the WordprocessingML followed by the cleaned HTML.
        /// </summary>
        private void SetRichControlValueInParallelTask(SdtElement sdtElement, DataToTemplateMapping dataToTemplateMapping, float pageWidth, string controlValue, bool isTabularField, ElementType elementType, bool isReadOnly, float containerWidth, SdtId id, XElement smartDataElement)
        {
            if (!this.GenericControlRepository.KeepControlsBinding || this.GenericControlRepository.OfficeVersion <= 14 || isReadOnly)
            {
                if (dataToTemplateMapping.OpenXmlMapping != null)
                {
                    // The work item number joins the group key and the element's index as text:
                    // key 3 and index 2 give 32; without a key it stays 0.
                    var tempKeyValue = this.GenericControlRepository.GetOpenXmlMapping(dataToTemplateMapping.OpenXmlMapping.ControlId);
                    string tempKey = tempKeyValue.Key;
                    int intTemp = 0;

                    if (tempKey != null)
                    {
                        string indexValue = XmlUtility.GetIndex(dataToTemplateMapping.Xelement).ToString(CultureInfo.InvariantCulture);
                        tempKey = tempKey + indexValue;
                        Int32.TryParse(tempKey, out intTemp);
                    }

                    this.SetRichTextInOpenXml(sdtElement, controlValue, elementType, isTabularField, id, smartDataElement, pageWidth, containerWidth, intTemp, isReadOnly);
                }
            }
            else
            {
                #region Rtl

                // Plain text is wrapped in a paragraph with a fixed font face before the HTML
                // clean-up.
                if (!HtmlUtility.IsValueHtml(controlValue) && !string.IsNullOrEmpty(controlValue))
                {
                    controlValue = HtmlUtility.HandleRichTextIssues(string.Format("<p><span><font face='Segoe UI'>{0}</font></span></p>", controlValue));
                }
                string cValue = controlValue;
                // The clean-up order is: styles checked against the page width, image URLs swapped
                // for local files, the content outside the html tag placed before the body
                // content, blockquotes turned into divs, then rich-text and empty-paragraph fixes.
                cValue = HtmlUtility.HtmlStylesValidation(cValue, pageWidth);
                string htmlWOImgTag = this.GetImageUrlReplacedHtml(cValue);
                string htmlOuterTag = HtmlUtility.GetHtmlOutsideHtmlTag(htmlWOImgTag);
                string htmlBodyTag = HtmlUtility.ExtractBodyTag(htmlWOImgTag);
                htmlBodyTag = htmlOuterTag + htmlBodyTag;
                htmlBodyTag = HtmlUtility.ReplacingBlockquoteTagwithDivTag(htmlBodyTag);
                string modifiedControlHtml = HtmlUtility.HandleRichTextIssues(htmlBodyTag);
                modifiedControlHtml = HtmlUtility.ModifyEmptyParagraph(modifiedControlHtml, true);

                string wordMl = this.GetWordMlUsingHtml(modifiedControlHtml, controlValue, dataToTemplateMapping, pageWidth, containerWidth);
                wordMl = XmlUtility.ValidateRtlParagraphs(wordMl);

                // The first task to cache an id keeps its entry; later results for the same id are
                // dropped under the lock.
                lock (this.GenericControlRepository.CachedRichMl)
                {
                    if (id != null && !this.GenericControlRepository.CachedRichMl.ContainsKey(id.Val))
                    {
                        var openXmlContents = new List<string>();
                        openXmlContents.Add(wordMl);
                        openXmlContents.Add(cValue);
                        this.GenericControlRepository.CachedRichMl.Add(id.Val, openXmlContents);
                    }
                }

                #endregion Rtl
            }
        }

        
        #endregion

        #region setting Width from Cell of Table - GetWidthFromTableCell Method
        
        /// <summary>
        /// Reads the cell's w:w width attribute as an integer; a cell without width properties
        /// gives 0, and a missing or non-integer value is logged and gives 0.
        /// </summary>
        private float GetWidthFromTableCell(TableCell tableCell)
        {
            try
            {
                TableCellWidth width = tableCell.ChildElements.OfType<TableCellProperties>().FirstOrDefault()?.ChildElements.OfType<TableCellWidth>().FirstOrDefault();
                if (width != null)
                {
                    var x = width.GetAttribute("w", XmlNamespaceUri);
                    return Convert.ToInt32(x.Value);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(OpenXmlDocumentGeneratorBusinessLogic), ex);
            }

            return 0;
        }

        #endregion

        #region getting WordMl using Html - GetWordMlUsingHtml

        /// <summary>
        /// Gets WordMl using the Html received
        /// </summary>
        /// <param name="modifiedHtml">Html content</param>
        /// <param name="controlValue"></param>
        /// <param name="dataToTemplateMapping"></param>
        /// <param name="pageWidth"></param>
        /// <param name="containerWidth"> </param>
        /// <returns></returns>
        private string GetWordMlUsingHtml(string modifiedHtml, string controlValue, DataToTemplateMapping dataToTemplateMapping, float pageWidth = 0, float containerWidth = 0)
        {
            // Converts cleaned HTML to WordprocessingML text for one control. The container width
            // is stored on the mapping first, and an element without a type gives an empty result.
            // The work item number is the group key followed by the element's index among its
            // parent's sub-elements: key 5 and index 1 give 51, and no key gives 0. Fields without
            // tabular columns get their numbering processed with that number, and the serialised
            // result passes through InsertExtraPara. A null document gives an empty result.
            var type = dataToTemplateMapping.Element.Type;

            if (dataToTemplateMapping.OpenXmlMapping != null)
            {
                dataToTemplateMapping.OpenXmlMapping.ContainerWidth = containerWidth;
            }
            if (type == null)
            {
                return string.Empty;
            }

            var tabularFieldColumns = type.TabularFieldColumns;
            var executingAssembly = this.GetType().Assembly;

            string tempKey = null;
            if (dataToTemplateMapping.OpenXmlMapping != null)
            {
                var tempKeyValue = this.GenericControlRepository.GetOpenXmlMapping(dataToTemplateMapping.OpenXmlMapping.ControlId);
                tempKey = tempKeyValue.Key;
            }
            int workItemId = 0;
            if (tempKey != null)
            {
                int elementIndex = dataToTemplateMapping.Element.ParentElement.SubElements.IndexOf(dataToTemplateMapping.Element);
                tempKey = tempKey + elementIndex;
                Int32.TryParse(tempKey, out workItemId);
            }

            using (var document = XmlUtility.GetDocumentForRichUsingHtml(
                modifiedHtml,
                controlValue,
                tabularFieldColumns,
                executingAssembly,
                false,
                TabularFieldDocumentPath, this.GenericControlRepository.IsTabularHtml, workItemId, pageWidth, containerWidth))
            {
                if (document == null)
                {
                    return string.Empty;
                }

                if (type.TabularFieldColumns.Count == 0)
                {
                    XmlUtility.DoNumberingProcessing(document, false, workItemId);
                }

                return XmlUtility.InsertExtraPara(XmlUtility.GetOpenXmlUsingDocument(document, GenericControlRepository.OfficeVersion));
            }
        }
        #endregion

        #region To handle multiLine resulted as new Paragraph
        /// <summary>
        /// Turns a value split into lines into one run per line, each followed by a run holding a
        /// line break, so a and b become a, break, b, break. The text control is made multi-line
        /// first, and without a text control nothing happens. The runs go to the first paragraph of
        /// the block content or to the content itself, to the first paragraph of an enclosing cell
        /// or block control, or in place before the original run or Text.
        /// </summary>
        private static void HandleMultiLineCases(SdtElement sdtElement, Text controlText, string[] values)
        {
            var control = sdtElement.Descendants<SdtContentText>().FirstOrDefault();
            if (control != null)
            {
                // A MultiLine flag is added when absent, or set to 1 when it has text.
                if (control.MultiLine == null)
                {
                    control.MultiLine = new OnOffValue(true);
                }
                else
                {
                    if (!string.IsNullOrEmpty(control.MultiLine.InnerText))
                    {
                        control.MultiLine.InnerText = "1";
                    }
                }
            }
            if (control == null)
            {
                return;
            }

            var parentSdtContentBlock = control.Ancestors<SdtContentBlock>().FirstOrDefault();
            if (parentSdtContentBlock != null) 
            {
                OpenXmlElement sdtContentElement = GetContentElement(sdtElement);
                Paragraph sdtParagraph = sdtContentElement.ChildElements.OfType<Paragraph>().FirstOrDefault();
                controlText.Remove();
                if (sdtParagraph != null)
                {
                    foreach (string value in values)
                    {
                        var run = new Run();
                        var text = new Text(value);
                        run.Append(text);
                        sdtParagraph.AppendChild(run);
                        Run runBreak = new Run(new Break());
                        sdtParagraph.AppendChild(runBreak);
                    }
                }
                else
                {
                    foreach (string value in values)
                    {
                        var run = new Run();
                        var text = new Text(value);
                        run.Append(text);
                        sdtContentElement.AppendChild(run);
                        Run runBreak = new Run(new Break());
                        sdtContentElement.AppendChild(runBreak);
                    }
                }
            }
            else
            {
                var parentSdtContentCell = control.Ancestors<SdtCell>().FirstOrDefault();
                if (parentSdtContentCell == null)
                {
                    var parentSdtBlockContentCell = control.Ancestors<SdtBlock>().FirstOrDefault();
                    if (parentSdtBlockContentCell != null)
                    {
                        var parentParagraph = parentSdtBlockContentCell.Descendants<Paragraph>().FirstOrDefault();
                        if (parentParagraph == null)
                        {
                            return;
                        }

                        controlText.Remove();
                        foreach (string value in values)
                        {
                            var run = new Run();
                            var text = new Text(value);
                            run.Append(text);
                            parentParagraph.AppendChild(run);
                            Run runBreak = new Run(new Break());
                            parentParagraph.AppendChild(runBreak);
                        }
                    }
                    else
                    {
                        // Inline case: the new runs go before the run that held the text, and the
                        // original Text is removed afterwards.
                        OpenXmlElement textRun = controlText.Parent;
                        foreach (string value in values)
                        {
                            var run = new Run();
                            var text = new Text(value);
                            run.Append(text);
                            textRun.InsertBeforeSelf(run);
                            Run runBreak = new Run(new Break());
                            textRun.InsertBeforeSelf(runBreak);
                        }

                        if (controlText != null)
                        {
                            controlText.Remove();
                        }
                    }
                }
                else
                {
                    if (parentSdtContentCell.Descendants<Paragraph>().FirstOrDefault() != null)
                    {
                        var parentParagraph = parentSdtContentCell.Descendants<Paragraph>().FirstOrDefault();
                        controlText.Remove();
                        foreach (string value in values)
                        {
                            var run = new Run();
                            var text = new Text(value);
                            run.Append(text);
                            parentParagraph.AppendChild(run);
                            Run runBreak = new Run(new Break());
                            parentParagraph.AppendChild(runBreak);
                        }
                    }
                    else
                    {
                        foreach (string value in values)
                        {
                            var run = new Run();
                            var text = new Text(value);
                            run.Append(text);
                            controlText.InsertBeforeSelf(run);
                            Run runBreak = new Run(new Break());
                            controlText.InsertBeforeSelf(runBreak);
                        }
                    }
                }
            }
        }

        #endregion

        #region to set RichText In OpenXml - SetRichTextInOpenXml Method
        
        /// <summary>
        /// Clears the control's content and placeholder flag, converts the value's HTML into a
        /// temporary document, and queues it, with everything needed to rebuild it, as a
        /// ControlValueContext under the smart part data element; ApplyAllGroupTemplates later
        /// appends it into the cleared content. Returns null once queued or when the control has no
        /// content element, and an empty string after a logged error.
        /// </summary>
        private string SetRichTextInOpenXml(SdtElement sdtElement, string controlValue, ElementType elementType, bool isTabularField, SdtId id, XElement smartDataElement, float pageWidth = 0, float containerWidth = 0, int? workItemId = null, bool isReadOnly = false)
        {
            try
            {
                OpenXmlElement contentElement = GetContentElement(sdtElement);

                if (contentElement == null)
                {
                    return null;
                }

                // The existing content is removed before conversion, so the appended fragment
                // replaces it rather than following it.
                contentElement.RemoveAllChildren();
                var sdtProperties = sdtElement.Descendants<SdtProperties>().FirstOrDefault();
                if (sdtProperties != null)
                {
                    var showingPlaceholder = sdtElement.Descendants<ShowingPlaceholder>().FirstOrDefault();
                    if (showingPlaceholder != null)
                    {
                        sdtProperties.RemoveChild(showingPlaceholder);
                    }
                }

                string cValue = controlValue;
                cValue = HtmlUtility.HtmlStylesValidation(cValue, pageWidth);
                string htmlWOImgTag = this.GetImageUrlReplacedHtml(cValue);
                string htmlOuterTag = HtmlUtility.GetHtmlOutsideHtmlTag(htmlWOImgTag);
                string htmlBodyTag = HtmlUtility.ExtractBodyTag(htmlWOImgTag);
                htmlBodyTag = htmlOuterTag + htmlBodyTag;
                string modifiedControlHtml = HtmlUtility.HandleRichTextIssues(htmlBodyTag);
                modifiedControlHtml = HtmlUtility.ModifyEmptyParagraph(modifiedControlHtml, true);
                // Besides the clean-up of the parallel path, an empty paragraph is added here, and
                // blockquotes are left as they are.
                modifiedControlHtml = HtmlUtility.AddEmptyPara(modifiedControlHtml);

                var tabularFieldColumns = elementType.TabularFieldColumns;

                var executingAssembly = GetType().Assembly;
                string resourcePath = null;

                // The document is built here; ApplyAllGroupTemplates converts again only when this
                // returns null.
                var tempdocument = XmlUtility.GetDocumentForRichUsingHtml(
                    modifiedControlHtml,
                    controlValue,
                    tabularFieldColumns,
                    executingAssembly,
                    false,
                    TabularFieldDocumentPath, this.GenericControlRepository.IsTabularHtml, workItemId, pageWidth, containerWidth);

                var controlValueContext =
                    new ControlValueContext() { SdtControl = contentElement, IsTabular = isTabularField, WorkitemId = workItemId, IsReadOnly = isReadOnly, SdtId = id, ModifiedHtml = modifiedControlHtml, ControlValue = controlValue, ExecutingAssembly = executingAssembly, ResourcePath = TabularFieldDocumentPath, ContainerWidth = containerWidth, TabularFieldColumns = tabularFieldColumns, Document = tempdocument };

                var controlValueContexts = RichControlValuesCollection;

                // The check and the insert happen under one lock, as tasks add to this dictionary.
                lock (controlValueContexts)
                {
                    // Contexts for one smart part data element share one list, in the order the
                    // controls were converted.
                    bool contains = controlValueContexts.ContainsKey(smartDataElement);
                    List<ControlValueContext> controlContexts = contains ? controlValueContexts[smartDataElement] : new List<ControlValueContext>();
                    controlContexts = controlContexts ?? new List<ControlValueContext>();
                    controlContexts.Add(controlValueContext);
                    if (!contains)
                    {
                        controlValueContexts.Add(smartDataElement, controlContexts);
                    }
                }

                return resourcePath;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                return string.Empty;
            }
        }

        #endregion

        #region sdtCell and sdtBlock removal - GetContentElement Method
        /// <summary>
        /// Chooses where rich content goes. Block content holding a table is returned as it is.
        /// Otherwise block content, or run content when there is no block, is narrowed to its first
        /// table cell if it has one. Without block or run content, the first table cell inside cell
        /// content is used; when none of these exist the result is null.
        /// </summary>
        private static OpenXmlElement GetContentElement(OpenXmlElement sdtElement)
        {
            OpenXmlElement contentElement;
            TableCell cellElement = null;
            contentElement = sdtElement.Descendants<SdtContentBlock>().FirstOrDefault();

            if (contentElement != null && contentElement.Descendants<Table>().Any())
            {
                return contentElement;
            }

            if (contentElement == null)
            {
                SdtContentRun run = sdtElement.Descendants<SdtContentRun>().FirstOrDefault();
                if (run != null)
                {
                    contentElement = run;
                }
            }

            SdtContentCell sdtCell = sdtElement.Descendants<SdtContentCell>().FirstOrDefault();

            if (contentElement != null)
            {
                cellElement = contentElement.Descendants<TableCell>().FirstOrDefault();
            }
            else if (sdtCell != null)
            {
                cellElement = sdtCell.Descendants<TableCell>().FirstOrDefault();
            }

            if (cellElement != null)
            {
                contentElement = cellElement;
            }

            return contentElement;
        }
        #endregion

        #region To search if a new list Item exist in the drop down then add it, method name : ListItemExists
        /// <summary>
        /// Compares each item's Value exactly, with case, and stops at the first match.
        /// </summary>
        private bool ListItemExists(string value, List<ListItem> listItems)
        {
            bool returnValue = false;

            foreach (ListItem listItem in listItems)
            {
                returnValue = (string)listItem.Value == value;
                if (returnValue)
                {
                    break;
                }
            }

            return returnValue;
        }
        #endregion

        #region to get Value, method name : GetValue
        /// <summary>
        /// Returns the first item whose Value equals the text exactly, or null when none does.
        /// </summary>
        private ListItem GetValue(string value, List<ListItem> listitems)
        {
            ListItem returnValue = null;

            foreach (ListItem listItem in listitems)
            {
                if ((string)listItem.Value == value)
                {
                    returnValue = listItem;
                    break;
                }
            }

            return returnValue;
        }
        #endregion

        #region to get parts - GetAllParts, GetIdPairParts & AddPart
        /// <summary>
        /// Collects every part reachable from the package by a depth-first walk that skips parts
        /// already collected, so shared parts appear once; the list is sorted by content type, then
        /// by URI.
        /// </summary>
        public static List<OpenXmlPart> GetAllParts(WordprocessingDocument doc)
        {
            var partList = new HashSet<OpenXmlPart>();

            foreach (var idPartPair in doc.Parts)
            {
                AddPart(partList, idPartPair.OpenXmlPart);
            }

            return partList.OrderBy(p => p.ContentType).ThenBy(p => p.Uri.ToString()).ToList();
        }
        /// <summary>
        /// The same walk over relationship pairs instead of parts, keeping each pair's relationship
        /// id, which AppendParts uses to find the element that refers to an image.
        /// </summary>
        private HashSet<IdPartPair> GetIdPairParts(WordprocessingDocument doc)
        {
            var partList = new HashSet<IdPartPair>();

            foreach (IdPartPair idPartPair in doc.Parts)
            {
                AddPart(partList, idPartPair);
            }

            return partList;
        }

        /// <summary>
        /// A part already in the set ends the branch, so shared or circular references are not
        /// walked again.
        /// </summary>
        private static void AddPart(HashSet<OpenXmlPart> partList, OpenXmlPart part)
        {
            if (partList.Contains(part))
            {
                return;
            }

            partList.Add(part);

            foreach (IdPartPair idPartPair in part.Parts)
            {
                AddPart(partList, idPartPair.OpenXmlPart);
            }
        }
        private static void AddPart(HashSet<IdPartPair> partList, IdPartPair part)
        {
            if (partList.Contains(part))
            {
                return;
            }

            partList.Add(part);

            foreach (IdPartPair idPartPair in part.OpenXmlPart.Parts)
            {
                AddPart(partList, idPartPair);
            }            
        }
        #endregion

        #region resetting section properties and appending to Document - AppendIntoCurrentPackage Method
        /// <summary>
        /// Copies a generated fragment's body into the document held by BaseTemplate.WordDocument
        /// and merges its parts. Body elements containing section properties are dropped, and the
        /// trailing body-level section properties are removed. Without a reference element the
        /// fragment goes to the end of the body; with one, each element is inserted after the
        /// previous one, so reference R and elements A, B give R, A, B. Numbering is redone by
        /// XmlUtility when ShouldRestartNumbering says so, or by the repeatable rules. Errors are
        /// logged.
        /// </summary>
        protected virtual void AppendIntoCurrentPackage(OpenXmlElement referenceElement, WordprocessingDocument documentToAppend, DynamicTemplate dynamicTemplate, bool isRepeatable = false, int? uniqueCodeForNumbering = null,
                                               NumberingProperties numPrForRepeatable = null)
        {
            try
            {
                var check = LoggingHelper.LogOperationStart(GetType(), "AppendIntoCurrentPackage");
                WordprocessingDocument currentDocument = SmartOffice.Word.OpenXml.TemplateLibrary.BaseTemplate.WordDocument;
                
                IEnumerable<OpenXmlElement> elementsToAppend = documentToAppend.MainDocumentPart.Document.Body.Elements();
                
                if (elementsToAppend == null)
                {
                    LoggingHelper.LogOperationEnd(GetType(), check, "AppendIntoCurrentPackage");
                    return;
                }

                // Descendants does not include the element itself, so a body-level
                // SectionProperties passes this filter and is removed by the LastOrDefault steps
                // below.
                List<OpenXmlElement> cloneElements = UpdateQuickPart(elementsToAppend);

                var openXmlParts = GetIdPairParts(documentToAppend);
                
                bool shouldRestartNumbering = XmlUtility.ShouldRestartNumbering(cloneElements);

                if (referenceElement == null)
                {
                    OpenXmlElement lastSectionProperty = cloneElements.LastOrDefault(elem => elem is SectionProperties);
                    if (lastSectionProperty != null)
                    {
                        cloneElements.Remove(lastSectionProperty);
                    }

                    if (isRepeatable)
                    {
                        ApplyRepeatableSmartPart(documentToAppend, uniqueCodeForNumbering, numPrForRepeatable, cloneElements, openXmlParts);
                    }
                    else
                    {
                        // Without a reference element, renumbering also needs a unique numbering
                        // code.
                        if (uniqueCodeForNumbering != null && shouldRestartNumbering)
                        {
                            XmlUtility.UpdateParagraphsNumbering(cloneElements, documentToAppend, openXmlParts, uniqueCodeForNumbering);
                        }
                    }

                    currentDocument.MainDocumentPart.Document.Body.Append(cloneElements);
                    AppendParts(openXmlParts, currentDocument, true);
                }
                else
                {
                    OpenXmlElement lastSectionProperty = cloneElements.LastOrDefault(elem => elem is SectionProperties);
                    OpenXmlElement lastParagragh = cloneElements.LastOrDefault(para => para is Paragraph);
                    // An empty last paragraph is dropped too, but only when the section properties
                    // follow it directly.
                    if (lastParagragh != null && string.IsNullOrEmpty(lastParagragh.InnerText) && string.IsNullOrEmpty(lastParagragh.InnerXml))
                    {
                        var lastSectionPropertyIndex = cloneElements.IndexOf(lastSectionProperty);
                        if (cloneElements.IndexOf(lastParagragh) == (lastSectionPropertyIndex - 1))
                        {
                            cloneElements.Remove(lastParagragh);
                        }
                    }

                    if (lastSectionProperty != null)
                    {
                        cloneElements.Remove(lastSectionProperty);
                    }

                    if (isRepeatable)
                    {
                        ApplyRepeatableSmartPart(documentToAppend, uniqueCodeForNumbering, numPrForRepeatable, cloneElements, openXmlParts);
                    }
                    else
                    {
                        // The fragment's paragraph count is stored on the template once, the first
                        // time it is appended.
                        if (!dynamicTemplate.ParagraphCount.HasValue)
                        {
                            int paragraphCount = documentToAppend.MainDocumentPart.Document.Body.Descendants<Paragraph>().Count();
                            dynamicTemplate.ParagraphCount = paragraphCount;
                        }

                        if (shouldRestartNumbering)
                        {
                            XmlUtility.UpdateParagraphsNumbering(cloneElements, documentToAppend, openXmlParts, uniqueCodeForNumbering);
                        }
                    }

                    foreach (OpenXmlElement openXmlElement in cloneElements)
                    {
                        // For a repeatable fragment each table contributes only a clone of its
                        // last row, inserted after the reference element.
                        if (isRepeatable && openXmlElement is Table)
                        {
                            var clonedTableRow = openXmlElement.Descendants<TableRow>().LastOrDefault();
                            if (clonedTableRow != null)
                            {
                                var toAppendTableRow = clonedTableRow.Clone() as TableRow;
                                referenceElement = referenceElement.InsertAfterSelf(toAppendTableRow);
                            }
                        }
                        else
                        {
                            referenceElement = referenceElement.InsertAfterSelf(openXmlElement);
                        }
                    }

                    AppendParts(openXmlParts, currentDocument, true);
                }

                LoggingHelper.LogOperationEnd(GetType(), check, "AppendIntoCurrentPackage");
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }
        /// <summary>
        /// Without template numbering properties, every table in the fragment triggers
        /// XmlUtility.UpdateParagraphsNumbering over the whole element list, once per table. With
        /// them, the first NumberingProperties inside each element is replaced by a clone of the
        /// template's.
        /// </summary>
        private static void ApplyRepeatableSmartPart(WordprocessingDocument documentToAppend, int? uniqueCodeForNumbering, NumberingProperties numPrForRepeatable, List<OpenXmlElement> cloneElements, HashSet<IdPartPair> openXmlParts)
        {
            foreach (OpenXmlElement openXmlElement in cloneElements)
            {
                if (numPrForRepeatable == null)
                {
                    if (openXmlElement is Table)
                    {
                        XmlUtility.UpdateParagraphsNumbering(
                            cloneElements,
                            documentToAppend,
                            openXmlParts,
                            uniqueCodeForNumbering);
                    }
                }
                else
                {
                    NumberingProperties cloneNumberProperties =
                        openXmlElement.Descendants<NumberingProperties>().FirstOrDefault();
                    if (cloneNumberProperties != null)
                    {
                        var numberProperties =
                            numPrForRepeatable.Clone() as NumberingProperties;
                        cloneNumberProperties.InsertAfterSelf(numberProperties);
                        cloneNumberProperties.Parent.RemoveChild(
                            cloneNumberProperties);
                    }
                }
            }
        }
        /// <summary>
        /// Clones the body elements whose subtree holds no section properties; if that check
        /// throws, the element is kept.
        /// </summary>
        private static List<OpenXmlElement> UpdateQuickPart(IEnumerable<OpenXmlElement> elementsToAppend)
        {
            List<OpenXmlElement> cloneElements = new List<OpenXmlElement>();
            foreach (OpenXmlElement element in elementsToAppend)
            {
                try
                {
                    if (element.Descendants<SectionProperties>().Any())
                    {
                        continue;
                    }
                }
                catch
                {
                }
                cloneElements.Add((OpenXmlElement)element.Clone());
            }
            return cloneElements;
        }

        // Copies only the provided elements to the document, instead of copying the whole documentToAppend object.
        protected virtual void AppendIntoCurrentPackage(OpenXmlElement referenceElement, WordprocessingDocument document, int? workitemId = null, bool forTestCase = false)
        {
            // Appends the fragment's elements as children of referenceElement rather than after
            // it, once the trailing body-level section properties are removed. Unless forTestCase
            // is set, paragraph numbering is updated against the target document with the work
            // item id. Parts are merged with isSmartPartAppending false, so the numbering part
            // moves only when forTestCase is set.
            if (document != null)
            {
                var check = LoggingHelper.LogOperationStart(GetType(), "AppendIntoCurrentPackage");
                WordprocessingDocument currentDocument = SmartOffice.Word.OpenXml.TemplateLibrary.BaseTemplate.WordDocument;
                IEnumerable<OpenXmlElement> elementsToAppend = document.MainDocumentPart.Document.Body.Elements();

                if (elementsToAppend == null)
                {
                    LoggingHelper.LogOperationEnd(GetType(), check, "AppendIntoCurrentPackage");
                    return;
                }

                List<OpenXmlElement> cloneElements = elementsToAppend.Select(item => (OpenXmlElement)item.Clone()).ToList();

                var openXmlParts = this.GetIdPairParts(document);

                #region reset Paragraph Numbering info

                var lastSectionProperty = cloneElements.LastOrDefault(elem => elem is SectionProperties);
                if (lastSectionProperty != null)
                {
                    cloneElements.Remove(lastSectionProperty);
                }

                if (!forTestCase)
                {
                    XmlUtility.UpdateParagraphsNumbering(cloneElements, currentDocument, openXmlParts, workitemId);
                }

                referenceElement.Append(cloneElements);

                #endregion

                AppendParts(openXmlParts, currentDocument, false, forTestCase);
            }
        }

        #endregion

        #region to append parts in the document and maintain consistency - AppendParts Method
        
        /// <summary>
        /// Merges parts collected from a fragment into currentDocument by type: the main styles
        /// part into the main StyleDefinitionsPart, the glossary into the GlossaryDocumentPart, the
        /// numbering part through MoveNumberingPart, and image parts by re-pointing picture
        /// references already copied into the target; missing target parts are created. Comment
        /// parts and other types are not copied. A style part at another URI passes the first test
        /// but not its inner one, so it is not merged here.
        /// </summary>
        private void AppendParts(HashSet<IdPartPair> openXmlParts, WordprocessingDocument currentDocument, bool isSmartPartAppending = false, bool forTestCase = false)
        {
            // The fragment's main part pair is looked up once; image references are fixed up only
            // when it has a part.
            var mainpart = openXmlParts.ToList().Find(id => id.OpenXmlPart is MainDocumentPart);
            foreach (IdPartPair idPartPair in openXmlParts)
            {
                OpenXmlPart openXmlPart = idPartPair.OpenXmlPart;

                string uriString = openXmlPart.Uri.ToString();
                MainDocumentPart mainDocumentPart = currentDocument.MainDocumentPart;

                #region Styles - Part : for latest

                if (openXmlPart.GetType() == typeof(StyleDefinitionsPart))
                {
                    if (uriString == MainDocumentStylesPartPath)
                    {
                        StyleDefinitionsPart newStyleDefinitionPart = mainDocumentPart.StyleDefinitionsPart
                                                                      ?? mainDocumentPart
                                                                             .AddNewPart<StyleDefinitionsPart>();
                        MoveStyle(openXmlPart, newStyleDefinitionPart);
                    }
                }

                #endregion

                else
                {
                    if (openXmlPart.GetType() == typeof(GlossaryDocumentPart))
                    {
                        GlossaryDocumentPart newGlossaryDocumentPart = mainDocumentPart.GlossaryDocumentPart
                                                                       ?? mainDocumentPart
                                                                              .AddNewPart<GlossaryDocumentPart>();
                        this.MoveGlossaryPart(openXmlPart, newGlossaryDocumentPart);
                    }
                    else
                    {
                        #region Numbering
                        
                        NumberingDefinitionsPart numberingDefinitionsPart = mainDocumentPart.NumberingDefinitionsPart;
                        if (openXmlPart.GetType() == typeof(NumberingDefinitionsPart))
                        {
                            var newNumberingDefinitionsPart = numberingDefinitionsPart
                                                              ?? mainDocumentPart
                                                                     .AddNewPart<NumberingDefinitionsPart>();

                            this.MoveNumberingPart(openXmlPart, newNumberingDefinitionsPart, isSmartPartAppending, forTestCase);
                        }

                        #endregion

                        else
                        {
                            if (openXmlPart.GetType() == typeof(ImagePart))
                            {
                                var imagePart = openXmlPart as ImagePart;
                                if (imagePart != null)
                                {
                                    // The image's first parent decides where its relationship must
                                    // live: the target main part, or the target numbering part for
                                    // numbering images.
                                    var parentPart = imagePart.GetParentParts().FirstOrDefault();
                                    var parentContentType = imagePart.ContentType;

                                    OpenXmlPart newParentPart = null;

                                    ImagePart newImagePart = null;

                                    // The copied body still carries the source relationship ids,
                                    // so the source pair's id finds the picture element, VML
                                    // ImageData or DrawingML Blip, in the target.
                                    OpenXmlElement relationShipElementInMainPart = GetElementForRelationshipId(mainDocumentPart, parentPart, idPartPair);

                                    var path = TempManagerUtility.GetTempFileName();

                                    #region image part
                                    #region relation image part exists
                                    // A DrawingML picture in the main part gets a new embedded
                                    // image part in the target, fed with the source bytes.
                                    if (parentPart is MainDocumentPart)
                                    {
                                        if (relationShipElementInMainPart is Blip)
                                        {
                                            newImagePart = mainDocumentPart.AddImagePart(parentContentType);
                                        }
                                        newParentPart = mainDocumentPart;
                                    }
                                    else
                                    {
                                        if (parentPart is NumberingDefinitionsPart)
                                        {
                                            newParentPart = mainDocumentPart.NumberingDefinitionsPart;
                                        }
                                    }
                                    #endregion
                                    Stream stream = imagePart.GetStream();

                                    if (relationShipElementInMainPart is Blip)
                                    {
                                        if (newImagePart != null)
                                        {
                                            newImagePart.FeedData(stream);
                                        }
                                    }
                                    else
                                    {
                                        // Anything else has its bytes written to a temporary file,
                                        // which a VML ImageData then links to as an external
                                        // relationship.
                                        if (stream.Length > 0)
                                        {
                                            using (var fileResource = File.Create(path, (int)stream.Length))
                                            {
                                                var buffer = new byte[stream.Length];

                                                // Read from source.
                                                stream.Read(buffer, 0, buffer.Length);

                                                // Write to destination.
                                                fileResource.Write(buffer, 0, buffer.Length);
                                            }
                                        }
                                    }
                                    stream.Close();
                                    #endregion

                                    if (mainpart.OpenXmlPart != null)
                                    {
                                        if (relationShipElementInMainPart is ImageData)
                                        {

                                            if (GenericControlRepository != null)
                                            {
                                                // With Office version 12 the temporary path is given
                                                // as an absolute file URI.
                                                if (this.GenericControlRepository.OfficeVersion == 12)
                                                {
                                                    var tempUri = new Uri(path);
                                                    path = tempUri.AbsoluteUri;
                                                }
                                            }

                                            ImageData tempRelation = relationShipElementInMainPart as ImageData;
                                            ImageData tempImage = null;

                                            // The first ImageData in the new parent with the found
                                            // element's relationship id is re-pointed at the new
                                            // external relationship.
                                            if (newParentPart is NumberingDefinitionsPart)
                                            {
                                                tempImage = ((newParentPart as NumberingDefinitionsPart).Numbering).Descendants<ImageData>().FirstOrDefault(idata => idata.RelationshipId == tempRelation.RelationshipId);
                                            }
                                            else if (newParentPart is MainDocumentPart)
                                            {
                                                tempImage = mainDocumentPart.Document.Descendants<ImageData>().FirstOrDefault
                                                    (idata => idata.RelationshipId == tempRelation.RelationshipId);
                                            }
                                            LoggingHelper.LogDebug(GetType(), "Before Image Relation ID");
                                            var imagePartRelationship = newParentPart.AddExternalRelationship(imagePart.RelationshipType, new Uri(path));
                                            tempImage.RelationshipId = imagePartRelationship.Id;
                                            LoggingHelper.LogDebug(GetType(), "After Image Relation ID");
                                        }
                                        else
                                        {
                                            if (relationShipElementInMainPart is Blip)
                                            {
                                                // The new image part's relationship id is looked up
                                                // in the main part, then in the numbering part, and
                                                // written into the Blip's embed reference.
                                                var imageIdPartPair = mainDocumentPart.Parts.FirstOrDefault(p => p.OpenXmlPart == newImagePart) ?? numberingDefinitionsPart.Parts.FirstOrDefault(p => p.OpenXmlPart == newImagePart);

                                                var imageRelationRef = relationShipElementInMainPart as Blip;
                                                if (imageIdPartPair != null)
                                                {
                                                    imageRelationRef.Embed.Value = imageIdPartPair.RelationshipId;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (openXmlPart.GetType() == typeof(WordprocessingCommentsPart))
                                {
                                }                                
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds a target element by relationship id, VML ImageData first and then a Blip, searched
        /// in the main body when the image's parent was the main part, or in the target numbering
        /// part when it was a numbering part; any other parent gives null.
        /// </summary>
        private OpenXmlElement GetElementForRelationshipId(MainDocumentPart mainDocumentPart, OpenXmlPart parentPart, IdPartPair id)
        {
            var numberingPart = mainDocumentPart.NumberingDefinitionsPart;
            OpenXmlElement tryelement = null;

            if (parentPart is MainDocumentPart)
            {
                tryelement = mainDocumentPart.Document.Body.Descendants<ImageData>().FirstOrDefault(i => i.RelationshipId == id.RelationshipId);

                if (tryelement == null)
                {
                    tryelement = mainDocumentPart.Document.Body.Descendants<Blip>().FirstOrDefault(i => i.Embed.Value == id.RelationshipId);
                }

                return tryelement;
            }

            if (parentPart is NumberingDefinitionsPart)
            {
                if (numberingPart != null)
                {
                    tryelement = numberingPart.Numbering.Descendants<ImageData>().FirstOrDefault(i => i.RelationshipId == id.RelationshipId);
                }

                if (tryelement == null && numberingPart != null)
                {
                    tryelement = numberingPart.Numbering.Descendants<Blip>().FirstOrDefault(i => i.Embed.Value == id.RelationshipId);
                }

                return tryelement;
            }

            return null;
        }

        /// <summary>
        /// Skips a source without numbering, gives the target a Numbering root if needed, then
        /// hands the merge to XmlUtility.MoveNumberingPart only when appending a smart part or for
        /// a test case. Failures are ignored.
        /// </summary>
        private void MoveNumberingPart(OpenXmlPart sourcePart, NumberingDefinitionsPart newNumberingDefinitionsPart, bool isSmartPartAppending, bool forTestCase = false)
        {
            NumberingDefinitionsPart numberingPartFromTemp = sourcePart as NumberingDefinitionsPart;
            if (numberingPartFromTemp == null || numberingPartFromTemp.RootElement == null || numberingPartFromTemp.Numbering == null)
            {
                return;
            }

            try
            {
                if (newNumberingDefinitionsPart.Numbering == null)
                {
                    newNumberingDefinitionsPart.Numbering = new Numbering();
                }

                var elementsFromTemp = numberingPartFromTemp.Numbering.Elements().ToList();

                // The non-short-circuit OR evaluates both flags; the merge runs when either is
                // true.
                if (isSmartPartAppending | forTestCase)
                {
                    XmlUtility.MoveNumberingPart(sourcePart, newNumberingDefinitionsPart);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies each building block whose inner XML is not already in the target glossary,
        /// creating the glossary root and DocParts if needed, then merges the glossary's own styles
        /// into the target glossary's styles part. Failures are ignored.
        /// </summary>
        private void MoveGlossaryPart(OpenXmlPart openXmlPart, GlossaryDocumentPart newGlossaryDocumentPart)
        {
            GlossaryDocumentPart glossaryDocumentPartFromTemp = openXmlPart as GlossaryDocumentPart;
            if (glossaryDocumentPartFromTemp == null || glossaryDocumentPartFromTemp.RootElement == null || glossaryDocumentPartFromTemp.GlossaryDocument == null)
            {
                return;
            }

            try
            {
                if (newGlossaryDocumentPart.GlossaryDocument == null)
                {
                    newGlossaryDocumentPart.GlossaryDocument = new GlossaryDocument();
                }

                if (newGlossaryDocumentPart.GlossaryDocument.DocParts == null)
                {
                    newGlossaryDocumentPart.GlossaryDocument.DocParts = new DocParts();
                }

                foreach (OpenXmlElement docPart in glossaryDocumentPartFromTemp.GlossaryDocument.DocParts.Select(docPart => docPart.Clone() as OpenXmlElement).ToList())
                {
                    OpenXmlElement appendedDocPart = newGlossaryDocumentPart.GlossaryDocument.DocParts.FirstOrDefault(st => st.InnerXml == docPart.InnerXml);
                    if (appendedDocPart == null)
                    {
                        newGlossaryDocumentPart.GlossaryDocument.DocParts.Append(docPart);
                    }
                }

                StyleDefinitionsPart newStyleDefinitionPart = newGlossaryDocumentPart.StyleDefinitionsPart ?? newGlossaryDocumentPart.AddNewPart<StyleDefinitionsPart>();
                MoveStyle(glossaryDocumentPartFromTemp.StyleDefinitionsPart, newStyleDefinitionPart);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Appends clones of source styles whose StyleId is not yet in the target, so the target's
        /// style wins on a clash; children of Styles that are not Style elements, such as document
        /// defaults, are not copied. Failures are ignored.
        /// </summary>
        private void MoveStyle(OpenXmlPart openXmlPart, StyleDefinitionsPart newStyleDefinitionPart)
        {
            StyleDefinitionsPart styleDefinitionsPartFromTemp = openXmlPart as StyleDefinitionsPart;
            if (styleDefinitionsPartFromTemp == null || styleDefinitionsPartFromTemp.RootElement == null || styleDefinitionsPartFromTemp.Styles == null)
            {
                return;
            }

            try
            {
                if (newStyleDefinitionPart.Styles == null)
                {
                    newStyleDefinitionPart.Styles = new Styles();
                }

                foreach (OpenXmlElement style in styleDefinitionsPartFromTemp.Styles.Select(style => style.Clone() as OpenXmlElement).ToList())
                {
                    Style s = style as Style;
                    if (s != null && !IsStyleIdInStyleDefinitionPart(newStyleDefinitionPart, s.StyleId))
                    {
                        newStyleDefinitionPart.Styles.Append(style);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// An empty Styles element gives false without a search.
        /// </summary>
        private static bool IsStyleIdInStyleDefinitionPart(StylesPart styleDefinitionsPart, string styleid)
        {
            Styles styles = styleDefinitionsPart.Styles;
            if (styles.Elements<Style>().Count() == 0)
            {
                return false;
            }

            // test if the style with style id present in styleDefinitionsPart.
            Style style = styles.Elements<Style>().FirstOrDefault(st => st.StyleId == styleid);
            return style != null;
        }

        #endregion

        #region image addition to Part - GetBase64ToImage method

        /// <summary>
        /// Wraps the value in a minimal html document, writes it as UTF-8 to a new temporary file,
        /// replaces the caller's value with the wrapped text, and returns the file's path.
        /// </summary>
        private static string CreateHtmlFile(ref string value)
        {
            string localPath;
            string htmlFile = TempManagerUtility.GetTempFileName();
            using (FileStream fileStream = new FileStream(htmlFile, FileMode.Create))
            {
                fileStream.Flush();
                localPath = "<html><head/><body>" + value + "</body></html>";
                using (StreamWriter sw = new StreamWriter(fileStream, System.Text.Encoding.UTF8))
                {
                    sw.Write(localPath);
                }
            }

            value = localPath;
            return htmlFile;
        }

        /// <summary>
        /// Replaces each image tag with one pointing at a PNG saved in a temporary file. Tag text
        /// without a comma is loaded from its captured URL; otherwise the part after the first
        /// comma, up to its last quote, is decoded as base64 and sized by GetImageSize. A tag that
        /// fails is left unchanged, and an empty value gives an empty string.
        /// </summary>
        protected string GetBase64ToImage(WordprocessingDocument document, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            value = DocumentUtility.RemoveInvalidImageTag(value);
            foreach (Match match in DocumentUtility.ExtractImageTag(value))
            {
                try
                {
                    string[] base64Pair = match.Value.Split(',');
                    Image image;
                    if (base64Pair.Length == 1)
                    {
                        image = DocumentUtility.GetUriStream(new Uri(match.Groups[1].Value));

                        try
                        {
                            string imageSize = match.Groups[0].Value;
                            int imageSizeLength = imageSize.LastIndexOf('"');
                            string tempSize = imageSize.Substring(imageSizeLength);
                            List<int> size = this.GetImageSize(tempSize);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        int length = base64Pair[1].LastIndexOf('"');
                        string tempSize = base64Pair[1].Substring(length);
                        List<int> size = this.GetImageSize(tempSize);
                        image = DocumentUtility.ConvertBase64StringToImage(base64Pair[1].Remove(length), size);
                    }

                    string imagePath = TempManagerUtility.GetTempFileName(".png");
                    image.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
                    string imageTag = "<img src=\"" + imagePath + "\"/>";
                    value = value.Replace(match.Value, imageTag);
                }
                catch
                {
                }
            }

            return value;
        }

        /// <summary>
        /// Needs both width and height in the text, ignoring case; the text is split on = and the
        /// first digit run of each piece is kept, pieces without digits being skipped. width="40"
        /// height="30" gives 40 and 30; text lacking either word gives null.
        /// </summary>
        private List<int> GetImageSize(string imageSize)
        {
            if (string.IsNullOrEmpty(imageSize))
            {
                return null;
            }

            if (imageSize.ToLower().Contains("width") && imageSize.ToLower().Contains("height"))
            {
                string[] sizes = imageSize.Split('=');
                List<int> size = new List<int>();
                foreach (string si in sizes)
                {
                    try
                    {
                        var p = Regex.Match(si, "\\d+").Value;
                        int result = Int32.Parse(p, NumberFormatInfo.InvariantInfo);
                        size.Add(result);
                    }
                    catch
                    {
                    }
                }

                return size;
            }

            return null;
        }

        #endregion image addition to Part - GetBase64ToImage method

        /// <summary>
        /// Builds the default template's elements for the data context; any exception gives null.
        /// </summary>
        public List<OpenXmlElement> ApplyTemplateFromSchema(DataToTemplateMapping dataToTemplateMapping, DataContextTag dataContextTag, WordprocessingDocument wordDocument)
        {
            try
            {
                return ApplyDefaultTemplate(dataContextTag, wordDocument);

            }
            catch { }

            return null;
        }

        /// <summary>
        /// The default layout is a heading template whose one child is a table template; the
        /// heading template's result is returned.
        /// </summary>
        public virtual List<OpenXmlElement> ApplyDefaultTemplate(DataContextTag dataContextTag, WordprocessingDocument wordDocument, bool isApplyFormTemplate = false)
        {
            HeadingTemplate headingTemplate = new HeadingTemplate();           
            TableTemplate tableTemplate = new TableTemplate();
            headingTemplate.Children = new List<ITemplate<DataContextTag, List<OpenXmlElement>>> { tableTemplate };

            return headingTemplate.ApplyTemplate(dataContextTag);
        }



        #region This method is used to find the image from web and convert it into dynamic image stream.
        /// <summary>
        /// Replaces each image in the HTML with a copy saved in a temporary file and returns the
        /// rewritten HTML. URL images are fetched through the callback for secure locations, and
        /// otherwise read directly with the callback as fallback; their declared size is kept when
        /// FindOriginalSize finds one. Base64 images are decoded with a canvas or attribute size. A
        /// tag that fails is left unchanged, and an empty value gives an empty string.
        /// </summary>
        private string GetImageUrlReplacedHtml(string value)
        {
            try
            {
                LoggingHelper.LogDebug(GetType(), "GetImageUrlReplacedHtml");
                if (string.IsNullOrEmpty(value))
                {
                    return string.Empty;
                }
                value = DocumentUtility.RemoveInvalidImageTag(value);
                foreach (Match match in DocumentUtility.ExtractImageTag(value))
                {
                    try
                    {
                        bool requiredOriginalSize = false;

                        string[] base64Pair = match.Value.Split(',');
                        string imageExtension = GetImageExtensionFromBase64(base64Pair);
                        List<int> originalSize = new List<int>();
                        Image image = null;
                        string fileName = null;                        
                        fileName = TempManagerUtility.GetTempFileName(".jpg");
                        string imgUrl = match.Groups[1].Value;
                        imgUrl = HtmlUtility.HtmlDecoding(imgUrl);
                        var uri = new Uri(imgUrl);

                        // Tag text without a comma is a URL image; a data URI splits into its
                        // header and its base64 payload.
                        if (base64Pair.Length == 1)
                        {
                            if (DocumentUtility.IsSecureLocation(uri))
                            {
                                image = DownloadImage(fileName, imgUrl, image);
                            }
                            else
                            {
                                image = DocumentUtility.GetUriStream(uri);
                                LoggingHelper.LogDebug(GetType(), "image = DocumentUtility.GetUriStream(uri);");

                                if (image == null)
                                {
                                    LoggingHelper.LogDebug(GetType(), "image stream is null.");
                                    image = this.DownloadImage(fileName, imgUrl, image);
                                    if (image == null)
                                    {
                                        LoggingHelper.LogDebug(GetType(), "Unable to download image.");
                                    }
                                }
                            }
                            try
                            {
                                if (image != null)
                                {
                                    LoggingHelper.LogDebug(GetType(), "image stream is not null.");
                                    List<int> size = new List<int>();
                                    size.Add(image.Width);
                                    size.Add(image.Height);
                                    requiredOriginalSize = DocumentUtility.FindOriginalSize(match.Groups[0].Value, originalSize, requiredOriginalSize, size);
                                }
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            List<int> widthAndHeight = HtmlUtility.GetImageCanvasSize(base64Pair[0]);

                            List<int> size = new List<int>();

                            string image64Base = string.Empty;

                            #region newways
                            // Without a canvas size, the payload ends at its first quote and the
                            // text from there on is searched for width and height by GetImageSize;
                            // with one, the payload ends at its last quote and the canvas size is
                            // used. Remaining quotes become spaces.
                            if (widthAndHeight.Count == 0)
                            {
                                int lengthImage64Base = base64Pair[1].IndexOf('"');
                                string tempSize = base64Pair[1].Substring(lengthImage64Base);

                                size = widthAndHeight.Count == 2 ? widthAndHeight : this.GetImageSize(tempSize);

                                image64Base = base64Pair[1].Remove(lengthImage64Base);

                                if (image64Base.Contains('"'))
                                {
                                    image64Base = image64Base.Replace('"', ' ');
                                }
                            }
                            else
                            {
                                int lengthImage64Base = base64Pair[1].LastIndexOf('"');
                                string tempSize = base64Pair[1].Substring(lengthImage64Base);

                                size = widthAndHeight.Count == 2 ? widthAndHeight : this.GetImageSize(tempSize);

                                image64Base = base64Pair[1].Remove(lengthImage64Base);

                                if (image64Base.Contains('"'))
                                {
                                    image64Base = image64Base.Replace('"', ' ');
                                }
                            }
							#endregion

                            image = DocumentUtility.ConvertBase64StringToImage(image64Base, size);
                        }


                        if (image != null)
                        {
                            // The format comes from the data header's extension; failing that,
                            // from the image's raw format, with the file extension changed to
                            // match. When both give null the image is saved with the default
                            // encoder.
                            ImageFormat imageFormat = GetImageFormat(imageExtension);
                            if (imageFormat == null)
                            {
                                imageFormat = HtmlUtility.GetImageFormatFromRawFormat(image.RawFormat);
                                imageExtension = HtmlUtility.GetImageFormatExtension(image.RawFormat);
                                fileName = System.IO.Path.ChangeExtension(fileName, imageExtension);
                            }

                            if (imageFormat != null)
                            {
                                try
                                {
                                    LoggingHelper.LogDebug(GetType(), "Save Image start");
                                    LoggingHelper.LogDebug(GetType(), "Local Path: " + fileName);
                                    LoggingHelper.LogDebug(GetType(), "Image Server Path: " + uri);

                                    image.Save(fileName, imageFormat);
                                    LoggingHelper.LogDebug(GetType(), "Save Image end");
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                image.Save(fileName);
                            }
                        }

                        LoggingHelper.LogDebug(typeof(SmartOffice.Word.BusinessLogic.DataImportBusinessLogic), "==========requiredOriginalSize========== " + requiredOriginalSize.ToString());

                        string outputImage;
                        // When a size was found, the new tag carries it as width and height;
                        // otherwise it has only the source.
                        if (requiredOriginalSize)
                        {
                            outputImage = "<img width=" + originalSize[0] + " height=" + originalSize[1] + " src=\"" + fileName + "\"/>";
                        }
                        else
                        {
                            outputImage = "<img src=\"" + fileName + "\"/>";
                        }

                        LoggingHelper.LogDebug(GetType(), outputImage);

                        // An image whose alt text holds an attachment download link is kept whole
                        // but wrapped in a link to that address, with its source URL replaced by
                        // the local file; other images are replaced by the new tag.
                        Match imageMatch = Regex.Match(match.Value, "<img.+?alt=[\"'](.+?)[\"'].*?>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

                        string downloadingAttachUrlPart = "AttachmentDownload.ashx?";
                        string attachmentUri = imageMatch.Groups[1].Value;
                        if (imageMatch.Success && attachmentUri.ToLower().Contains(downloadingAttachUrlPart.ToLower()))
                        {
                            string anchorValue = string.Format("{0}{1}{2}{3}{4}", "<a href=\"", attachmentUri, "\">",
                                                               match.Value, "</a>");
                            value = value.Replace(match.Value, anchorValue);
                            value = value.Replace(imgUrl, fileName);
                        }
                        else
                        {
                            value = value.Replace(match.Value, outputImage);
                        }
                    }
                    catch
                    {
                    }                    
                }
                LoggingHelper.LogDebug(GetType(), "Return Image Path in Html");
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
            }

            return value;
        }

        /// <summary>
        /// Asks the callback, on a separate thread, to save the image to the given path, then loops
        /// until a marker file named as the path plus .Success or .Fail appears. A fail marker is
        /// deleted and the incoming image returned; otherwise the image is loaded from the path.
        /// Errors are logged and also return the incoming image.
        /// </summary>
        private Image DownloadImage(string imagePath, string uriString, Image image)
        {
            var interval = LoggingHelper.LogOperationStart(GetType(), "DownloadImage");
            bool isSuccess = false;
            string path = imagePath;
            try
            {
                var thread = new System.Threading.Thread(() =>
                {
                    isSuccess = _callBack.GetImage(new Uri(uriString), path);
                });

                thread.Start();

                while (!File.Exists(path + ".Success") && !File.Exists(path + ".Fail"))
                {
                }

                if (File.Exists(path + ".Fail"))
                {
                    File.Delete(path + ".Fail");
                }
                else
                {
                    image = DocumentUtility.GetImageFromFilePath(path);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), interval, "DownloadImage");
            }

            return image;
        }

        /// <summary>
        /// Reads the subtype from a data URI header: data:image/png;base64 gives .png. Text without
        /// a slash throws, and the per-tag catch of GetImageUrlReplacedHtml leaves that tag
        /// unchanged.
        /// </summary>
        private string GetImageExtensionFromBase64(string[] base64String)
        {
            if (base64String != null)
            {
                if (base64String.Count() > 0)
                {
                    string[] formateString = base64String[0].Split('/')[1].Split(';');

                    if (formateString.Count() > 0)
                    {
                        if (!string.IsNullOrEmpty((formateString[0])))
                        {
                            return "." + formateString[0];
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Looks for exactly one width and one height in an img tag: first as attributes, then as
        /// CSS properties whose numbers come from GetNumberFromString, then as attributes with
        /// height closing the tag. The first complete pair is appended as width then height, and
        /// true is returned; otherwise the flag passed in comes back. An img tag with width="40"
        /// height="30" adds 40 and 30, and a style of width:40px; height:30px also gives 40 and 30.
        /// </summary>
        private static bool FindOriginalSize(string imageSize, List<int> originalSize, bool requiredOriginalSize)
        {
            string pattern1 = @"<img[^>]*?width\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>";
            string pattern2 = @"<img[^>]*?height\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>";
            string pattern3 = @"<img[^>]*?width\s*:\s*[""']?([^'"" >]+?)[ '""][^>]*?>";
            string pattern4 = @"<img[^>]*?height\s*:\s*[""']?([^'"" >]+?)[ '""][^>]*?>";
            string pattern5 = @"<img[^>]*?width\s*=\s*[""']?([^'"" >]+?)[ '""][^>]*?>";
            string pattern6 = @"<img[^>]*?height\s*=\s*[""']?([^'"" >]+?)>";

            var matches2 = Regex.Matches(imageSize, pattern2, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var matches1 = Regex.Matches(imageSize, pattern1, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var matches4 = Regex.Matches(imageSize, pattern4, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var matches3 = Regex.Matches(imageSize, pattern3, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var matches5 = Regex.Matches(imageSize, pattern5, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var matches6 = Regex.Matches(imageSize, pattern6, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            if (matches1.Count == 1 && matches2.Count == 1)
            {
                string width = matches1[0].Groups[1].Value;
                string height = matches2[0].Groups[1].Value;
                int originalSizeOutput;
                Int32.TryParse(width, out originalSizeOutput);
                originalSize.Add(originalSizeOutput);
                Int32.TryParse(height, out originalSizeOutput);
                originalSize.Add(originalSizeOutput);
                requiredOriginalSize = true;
            }
            else
            {
                if (matches3.Count == 1 && matches4.Count == 1)
                {
                    string width = matches3[0].Groups[1].Value;
                    string height = matches4[0].Groups[1].Value;
                    string numFinalWidth = GetNumberFromString(width);
                    string numFinalHeight = GetNumberFromString(height);

                    int originalSizeOutput;
                    Int32.TryParse(numFinalWidth, out originalSizeOutput);
                    originalSize.Add(originalSizeOutput);
                    Int32.TryParse(numFinalHeight, out originalSizeOutput);
                    originalSize.Add(originalSizeOutput);
                    requiredOriginalSize = true;

                }
                else
                {
                    if (matches5.Count == 1 && matches6.Count == 1)
                    {
                        string width = matches5[0].Groups[1].Value;
                        string height = matches6[0].Groups[1].Value;

                        int originalSizeOutput;
                        Int32.TryParse(width, out originalSizeOutput);
                        originalSize.Add(originalSizeOutput);
                        Int32.TryParse(height, out originalSizeOutput);
                        originalSize.Add(originalSizeOutput);
                        requiredOriginalSize = true;
                    }
                }
            }

            return requiredOriginalSize;
        }

        /// <summary>
        /// Returns the first digit run as a normalised integer string, so 40px; gives 40 and 007
        /// gives 7; text without digits gives an empty string.
        /// </summary>
        private static string GetNumberFromString(string width)
        {
            string text = width;

            string finalNumber = string.Empty;
            foreach (string substring in Regex.Split(text, @"\D+", RegexOptions.IgnoreCase))
            {
                if (!string.IsNullOrEmpty(substring))
                {
                    finalNumber = Int32.Parse(substring).ToString(CultureInfo.InvariantCulture);
                    break;
                }
            }

            return finalNumber;
        }

        /// <summary>
        /// Maps the text after the first dot, ignoring case, to a GDI+ format: .PNG gives Png, and
        /// .jpg and .jpeg both give Jpeg. Unknown extensions, or text without a dot, give null.
        /// </summary>
        public static ImageFormat GetImageFormat(string extension)
        {
            string[] formateString = extension.Split('.');

            if(formateString.Length > 1 && !string.IsNullOrEmpty(formateString[1]))
            {
                switch (formateString[1].ToLower())
                {
                    case "jpeg":
                        return ImageFormat.Jpeg;
                    case "jpg":
                        return ImageFormat.Jpeg;
                    case "bmp":
                        return ImageFormat.Bmp;
                    case "png":
                        return ImageFormat.Png;
                    case "tiff":
                        return ImageFormat.Tiff;
                    case "gif":
                        return ImageFormat.Gif;
                    case "ico":
                        return ImageFormat.Icon;
                    case "wmf":
                        return ImageFormat.Wmf;
                    case "emf":
                        return ImageFormat.Emf;
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Returns null in this class; ImportData hands its work to this virtual method.
        /// </summary>
        public virtual ServiceDataImportContext ImportToFile(XDocument xDocument, List<XElement> allDescendents, string cultureName, bool fromService = false)
        {
            return null;
        }

        /// <summary>
        /// Gathers every element of the data document whose name is an Id field, ignoring case, and
        /// passes them with the document to ImportToFile; a document without a root gives null.
        /// </summary>
        public ServiceDataImportContext ImportData(GenericControlRepository genericControlRepository, string cultureName)
        {
            XDocument xDocument = _DataSource.XDocument;
            if (xDocument.Root != null)
            {
                var idsList = new List<string>(LanguagePack.GetList(MyField.Id).Select(x => x.ToLower()).Distinct());
                List<XElement> allDescendents = xDocument.Root.Descendants().ToList().FindAll(elem => idsList.Contains(elem.Name.LocalName.ToLower()));
                return this.ImportToFile(xDocument, allDescendents, cultureName);
            }

            return null;
        }

        /// <summary>
        /// There is no connection step here, so this reports success.
        /// </summary>
        public bool Connect()
        {
            return true;
        }

        /// <summary>
        /// Seeds the counter from the highest group number on first use, then returns the counter
        /// with a 9 appended, read as a number, and advances it: a highest group of 4 gives 49,
        /// then 59, then 69.
        /// </summary>
        private int GetUniqueCodeForTabularSmartPart()
        {
            int tabularCode;
            tabularFieldNumberingCode = tabularFieldNumberingCode ?? GroupManager.GetMaxGroup(GenericControlRepository.EvlenoProperty, false);
            int.TryParse(string.Format("{0}{1}", tabularFieldNumberingCode, 9), out tabularCode);
            tabularFieldNumberingCode = tabularFieldNumberingCode + 1;
            return tabularCode;
        }

        /// <summary>
        /// The apply group.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public delegate void ApplyGroup(string message);

        /// <summary>
        /// The dlg counter.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public delegate void DlgUpdateCounter(string message);
    }
}

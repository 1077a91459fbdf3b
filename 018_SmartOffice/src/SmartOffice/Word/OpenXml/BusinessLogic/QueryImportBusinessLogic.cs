/*
 * Fills a Word document through the Open XML SDK with imported XML data organised as nested groups
 * of fields. ImportToFile opens the target file in a memory stream, seeds GroupCounter from the
 * import context and calls ApplyAllGroupTemplates, which leads to ApplyGroupTemplate for each
 * group. That method locates the group's existing controls, then repeats a table row, clones a
 * control, appends a quick part or builds a default heading-and-table template, and recurses into
 * child groups still unmapped. GroupCounter is shared: the SetUniquecontentControlIds overloads
 * advance it and use it as the repository key for fresh control ids. Reporting runs then strip all
 * content controls.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using WPOpenXML = DocumentFormat.OpenXml.Wordprocessing;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using NTemplate;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.OpenXml.TemplateLibrary;
using SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates;
using SmartOffice.Word.TemplateLibrary;
using EVLENO.Domain.ContentControl.Xml;
using SmartWordInterface;
using JaltaNix.Word.BusinessLogic;
using JaltaNix.Word.OpenXml.BusinessLogic;

namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    /// <summary>
    /// Drives template application group by group over one open WordprocessingDocument, reading and
    /// writing control-to-data mappings in GenericControlRepository and hierarchy links (Top,
    /// Bottom, TopOfHeirarchy, BottomofHeirarchy) on the DataSource. Most steps log a start and end
    /// trace through LoggingHelper, and many catch and log exceptions instead of passing them on,
    /// so a failing step usually leaves the document as it was at that point.
    /// </summary>
    public class QueryImportBusinessLogic : OpenXmlDocumentGeneratorBusinessLogic
    {
        #region Private members
        /// <summary>
        /// The three Office resource namespaces are passed together to
        /// ResourceReaderUtility.InitializeResourceManager in ImportToFile, together with the
        /// repository's OfficeVersion, and only on the service path.
        /// </summary>
        private const string ResourceNamespaceOffice16 = "SmartOffice.Word.OpenXml.BusinessLogic.Resources.SmartOffice16";
        private const string ResourceNamespaceOffice15 = "SmartOffice.Word.OpenXml.BusinessLogic.Resources.SmartOffice15";
        private const string ResourceNamespaceOffice14 = "SmartOffice.Word.OpenXml.BusinessLogic.Resources.SmartOffice";
        /// <summary>
        /// Resource base name handed to LanguagePack.InitializeLanguageResource in the service path
        /// of ImportToFile; ApplyGroupTemplate later reads localized field names from LanguagePack.
        /// </summary>
        private const string TFSNames = "SmartOffice.Word.OpenXml.BusinessLogic.Resources.SmartWord"; 
        #endregion

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="dynamicTemplates"></param>
        /// <param name="dataSource"></param>
        /// <param name="repository"></param>
        public QueryImportBusinessLogic(List<DynamicTemplate> dynamicTemplates, DataSource dataSource,
            GenericControlRepository repository, IDocumentGeneratorCallBack callBack)
            : base(dynamicTemplates, callBack)
        {
            // The data source is kept in _DataSource, which the mapping checks below
            // (IsElementMapped, GetUnMappedChildGroupNodes, GetUnmappedChildren) read;
            // ApplyGroupTemplate instead works with the data source passed to it.
            _DataSource = dataSource;
            GenericControlRepository = repository;
            // The document provider is built over the same repository, and ImportToFile disposes
            // it in its finally block, so one instance serves a single import.
            DocumentProvider = new OpenXmlDocumentProvider(repository);
        }

        #region Overriden methods

        /// <summary>
        /// Retrives the data filter for the given scenario
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected virtual List<DataFilter> GetFilter(Element element = null)
        {
            // Virtual hook: the filter stored in the DataContextTag for a group comes from here,
            // so a subclass can change filtering without touching ApplyGroupTemplate.
            return DataImportBusinessLogic.GetTableFilter(element);
        }

        /// <summary>
        /// Gets the tag of the last mapped control of the group above the given mapping
        /// </summary>
        /// <param name="body"></param>
        /// <param name="dataToTemplateMapping"></param>
        protected virtual Tag GetImediateControlTag(Body body, DataToTemplateMapping dataToTemplateMapping)
        {
            // Walks Top to its Bottom (the group last expanded at this level) and, among that
            // group's own mapping and each child's mapping, keeps the one whose SdtId lies latest
            // in document order by IsAfter. The Tag beside that SdtId is returned so new content
            // can go after the last control already placed. With no Top, no Bottom or no mapping
            // at all the result is null.
            var trace = LoggingHelper.LogOperationStart(GetType(), "GetImediateControlTag");
            var grandParent = dataToTemplateMapping.Top;
            if (grandParent != null)
            {
                var parent = grandParent.Bottom;
                if (parent != null)
                {
                    var allChildNodes = parent.Childrens;
                    OpenxmlMapping openxmlMapping = parent.OpenXmlMapping;
                    foreach (var childNode in allChildNodes)
                    {
                        var openxmlMapping1 = childNode.OpenXmlMapping;
                        // When the parent group has no mapping of its own, the first child's
                        // mapping becomes the starting point and later children compete against
                        // it.
                        if (openxmlMapping == null)
                            openxmlMapping = openxmlMapping1;
                        else if (openxmlMapping1.GetSdtControlId<DocumentFormat.OpenXml.Wordprocessing.SdtId>()
                            .IsAfter(openxmlMapping.GetSdtControlId<DocumentFormat.OpenXml.Wordprocessing.SdtId>()))
                        {
                            openxmlMapping = openxmlMapping1;
                        }
                    }
                    if (openxmlMapping != null)
                    {
                        var controlId = openxmlMapping.GetSdtControlId<DocumentFormat.OpenXml.Wordprocessing.SdtId>();
                        // Within a control's properties the Tag element may sit before or after
                        // the SdtId, so the following sibling is tried first and the preceding one
                        // second.
                        return controlId.NextSibling<Tag>() ?? controlId.PreviousSibling<Tag>();
                    }
                    LoggingHelper.LogOperationEnd(GetType(), trace, "GetImediateControlTag");
                    return null;
                }
            }
            LoggingHelper.LogOperationEnd(GetType(), trace, "GetImediateControlTag");
            return null;
        }

        /// <summary>
        /// Internal overload used when no quick part applies: hyperlink data is put on the context,
        /// ApplyTemplateFromSchema builds the elements, and only the first Table among them gets
        /// fresh control ids and goes through TemplateProcessEnds with its block controls. A
        /// failure after templating is logged and the inserted elements stay in the document.
        /// </summary>
        protected virtual void ApplyDefaultTemplate(WordprocessingDocument wordDocument
           , DataToTemplateMapping dataToTemplateMapping, DataContextTag dataContextTag, Body body, List<DataToTemplateMapping> dataToTemplateMappings)
        {
            var trace = LoggingHelper.LogOperationStart(GetType(), "ApplyDefaultTemplate");
            SetHyperlinkElement(dataToTemplateMapping, dataContextTag);
            var elements = ApplyTemplateFromSchema(dataToTemplateMapping, dataContextTag, wordDocument);
            // The hyperlink fields are cleared right after templating, so TemplateProcessEnds and
            // later steps on this context see no hyperlink left from this group.
            dataContextTag.HyperlinkElement = null;
            dataContextTag.Hyperlink = null;
            try
            {
                // Elements other than the first Table (for example a heading paragraph) are not
                // renumbered or post-processed here.
                var table = elements.Find(elem => elem is Table) as OpenXmlCompositeElement;
                // The table is typed as OpenXmlCompositeElement, so this picks the private
                // overload that advances GroupCounter once per distinct group tag inside the
                // table.
                SetUniquecontentControlIds(table);
                if (table != null)
                {
                    var sdtElements = table.Descendants<SdtBlock>().Cast<SdtElement>().ToList();
                    // Only SdtBlock controls are collected and cast to SdtElement; cell and run
                    // controls in the table are not passed to TemplateProcessEnds.
                    TemplateProcessEnds(dataToTemplateMappings, sdtElements, wordDocument, null, dataContextTag);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            LoggingHelper.LogOperationEnd(GetType(), trace, "ApplyDefaultTemplate");
        }

        /// <summary>
        /// Adds an extra paragraph when the first inserted element is a bulleted paragraph
        /// </summary>
        /// <param name="wordDocument"></param>
        /// <param name="firstElement"></param>
        /// <param name="lastElementBeforeApply"></param>
        private void HandleCaseForExtraBullet(WordprocessingDocument wordDocument, OpenXmlElement firstElement, OpenXmlElement lastElementBeforeApply)
        {
            // Called once per ApplyGroupTemplate with the element that follows the document's
            // first non-section child: when that element is a paragraph whose numbering comes
            // directly or through its style chain, XmlUtility.AddExtraParagraph is applied to the
            // element before it. Tables and other elements are left alone.
            var trace = LoggingHelper.LogOperationStart(GetType(), "HandleCaseForExtraBullet");
            // Either side missing means there is no pair to compare, so nothing is added.
            if (firstElement == null || lastElementBeforeApply == null)
                return;
            try
            {
                if (firstElement is Paragraph)
                {
                    var firstParagraph = firstElement as Paragraph;
                    if (!this.IsBulletedStyle(wordDocument, firstParagraph))
                        return;
                    XmlUtility.AddExtraParagraph(lastElementBeforeApply);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            LoggingHelper.LogOperationEnd(GetType(), trace, "HandleCaseForExtraBullet");
        }

        /// <summary>
        /// Check whether a paragraph has a style that has a bulleted style assigned to it
        /// </summary>
        /// <param name="document"></param>
        /// <param name="paragraph"></param>
        /// <returns></returns>
        private bool IsBulletedStyle(WordprocessingDocument document, Paragraph paragraph)
        {
            // Checks in this order: any numbering properties inside the paragraph; then the
            // paragraph style found by its style id in the styles part; then that style's
            // numbering properties; then its basedOn chain. A paragraph with no properties or no
            // style id ends at the final false, and any exception (such as a document without a
            // styles part) is logged and also yields false.
            var trace = LoggingHelper.LogOperationStart(GetType(), "IsBulletedStyle");
            try
            {
                // Check if the paragraph has a numbering properties set in paragraph properties
                if (paragraph.Descendants<NumberingProperties>().ToList().Any())
                    return true;
                // Get the paragraph properties
                ParagraphProperties paragraphProperties = paragraph.Descendants<ParagraphProperties>().FirstOrDefault();
                if (paragraphProperties == null)
                    return false;
                // Get the paragraph style
                ParagraphStyleId paragraphStyleId = paragraphProperties.Descendants<ParagraphStyleId>().FirstOrDefault();
                if (paragraphStyleId != null)
                {
                    // Get the paragraph style
                    string styleId = paragraphStyleId.Val.Value;
                    Styles styles = document.MainDocumentPart.StyleDefinitionsPart.Styles;
                    // Style ids must match exactly; a style id with no matching style definition
                    // is treated as not bulleted.
                    Style paragraphStyle = styles.OfType<Style>().FirstOrDefault(st => st.StyleId == styleId);
                    if (paragraphStyle == null)
                        return false;
                    // Check if it has numbering
                    if (paragraphStyle.Descendants<NumberingProperties>().Any())
                        return true;
                    // Check any  based on style has numbering properties
                    return this.CheckBasedOnStyle(paragraphStyle, styles);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), trace, "IsBulletedStyle");
            }
            return false;
        }

        /// <summary>
        /// Check recursively if the based on style is having numbering properties
        /// </summary>
        /// <param name="style"></param>
        /// <param name="styles"></param>
        /// <returns></returns>
        private bool CheckBasedOnStyle(Style style, Styles styles)
        {
            // Follows basedOn links one step per call and returns true at the first ancestor style
            // that carries numbering properties. Example: a paragraph style based on a style with
            // numbering properties returns true on the first step; a chain that reaches a style
            // without basedOn, or names an undefined style, returns false.
            var trace = LoggingHelper.LogOperationStart(GetType(), "CheckBasedOnStyle");
            try
            {
                BasedOn basedOnStyle = style.Descendants<BasedOn>().FirstOrDefault();
                if (basedOnStyle != null)
                {
                    var basedOnStyleId = basedOnStyle.Val.Value;
                    Style basedStyle = styles.OfType<Style>().FirstOrDefault(st => st.StyleId == basedOnStyleId);
                    if (basedStyle == null)
                        return false;
                    // Check if it has numbering
                    if (basedStyle.Descendants<NumberingProperties>().Any())
                        return true;
                    // Check recursively
                    if (this.CheckBasedOnStyle(basedStyle, styles))
                        return true;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), trace, "CheckBasedOnStyle");
            }
            return false;
        }

        /// <summary>
        /// Applies the default template.
        /// </summary>
        /// <param name="dataContextTag">The data context tag.</param>
        /// <param name="wordDocument">The word document.</param>
        public override List<OpenXmlElement> ApplyDefaultTemplate(DataContextTag dataContextTag, WordprocessingDocument wordDocument, bool isApplyFormTemplate = false)
        {
            // Public default template: a heading template with one table template as its only
            // child, applied to the context; the heading template's ApplyTemplate produces the
            // returned element list, which the private overload above filters for its first Table.
            var headingTemplate = new HeadingTemplate();
            var tableTemplate = new TableTemplate();
            headingTemplate.Children = new List<ITemplate<DataContextTag, List<OpenXmlElement>>>() { tableTemplate };
            return headingTemplate.ApplyTemplate(dataContextTag);
        }

        /// <summary>
        /// Sets the hyperlink element.
        /// </summary>
        /// <param name="dataToTemplateMapping"></param>
        /// <param name="dataContextTag"></param>
        public static void SetHyperlinkElement(DataToTemplateMapping dataToTemplateMapping, DataContextTag dataContextTag)
        {
            // Finds the schema sub-element whose RefNameAppInfo is "system.id" (ignoring case),
            // then the XML child with the same local name, also ignoring case. The schema element
            // becomes the context's HyperlinkElement; if the import context has a HyperlinkUri,
            // every "{0}" in it is replaced by that child's value to form Hyperlink. Example: a
            // pattern ending in item={0} and a child value of 42 give a link ending in item=42.
            try
            {
                var hyperlinkXsdElem = dataToTemplateMapping.Element.SubElements.Find(xsdElem => xsdElem.RefNameAppInfo != null && xsdElem.RefNameAppInfo.ToLower() == "system.id");
                if (hyperlinkXsdElem == null)
                    return;
                var hyperlinkElem = dataToTemplateMapping.Xelement.Elements().FirstOrDefault(elem => elem.Name.LocalName.ToLower() == hyperlinkXsdElem.Name.ToLower());
                if (hyperlinkElem == null)
                    return;
                dataContextTag.HyperlinkElement = hyperlinkXsdElem;
                // Without a HyperlinkUri the hyperlink element is still recorded, but Hyperlink is
                // left as it was on the context.
                if (string.IsNullOrEmpty(dataContextTag.Repository.DataImportContext?.HyperlinkUri))
                    return;
                dataContextTag.Hyperlink = dataContextTag.Repository.DataImportContext.HyperlinkUri.Replace("{0}", hyperlinkElem.Value);
            }
            catch (Exception ex)
            {
                // Being static, this method logs under the class type instead of GetType().
                LoggingHelper.LogException(typeof(QueryImportBusinessLogic), ex);
            }
        }

        /// <summary>
        /// Applies the template from schema.
        /// </summary>
        /// <param name="dynamicTemplates"></param>
        /// <param name="dataSource"></param>
        /// <param name="wordDocument"></param>
        /// <param name="xElement">The x element.</param>
        /// <param name="pageWidth"></param>
        /// <param name="allDescendents"></param>
        public override void ApplyGroupTemplate(XElement xElement, List<DynamicTemplate> dynamicTemplates, DataSource dataSource,
            WordprocessingDocument wordDocument, List<XElement> allDescendents, float pageWidth)
        {
            // Entry for one data group. It skips groups with an already mapped field, builds a
            // DataContextTag, and decides placement: next to an already mapped control or the last
            // control of the hierarchy (repeat a row, clone a control, append a quick part, or
            // apply the default template relative to that control); otherwise at the end of the
            // body. It then recurses into unmapped child groups, linking each to this group
            // through Top and Bottom.
            var trace = LoggingHelper.LogOperationStart(GetType(), "ApplyGroupTemplate");
            // A group counts as done when any of its leaf children is mapped, which stops the
            // recursion below from applying a group a second time.
            if (IsElementMapped(xElement))
                return;
            var dataToTemplateMapping = dataSource.GetDataToTemplateMapping(xElement);
            // While a parent group is expanding its children, TopOfHeirarchy points at that
            // parent, so the child is linked under it instead of its stored Top.
            dataToTemplateMapping.Top = dataSource.TopOfHeirarchy ?? dataToTemplateMapping.Top;
            // The parent of the group's XML node; its children are searched below for the
            // mapping's LastElement.
            var xelement = dataToTemplateMapping.Xelement.Parent;
            // A quick part exists only when a dynamic template matches the group's XsdTag;
            // otherwise the default-template branches run.
            var dynamicTemplate = PatternIdentifier.CheckIdentifiedTemplateExistence(dynamicTemplates, dataToTemplateMapping.XsdTag, false);
            QuickPart quickPart = null;
            if (dynamicTemplate != null)
                quickPart = dynamicTemplate.QuickPart;
            var path = dataToTemplateMapping.Xpath;
            // Depth counts slashes in the group's XPath minus two. Example: "/Root/Items/Item" has
            // three slashes, giving GroupLevel 1.
            var groupDepth = path.Count(c => c == '/') - 2;
            // Localized names of the Id field, lowercased and de-duplicated, so the id child is
            // found whatever language its element name uses.
            var listid = LanguagePack.GetList(new[] { MyField.Id }).Select(x => x.ToLower()).Distinct().ToList();
            var childElement = xElement.Elements().FirstOrDefault(elem => listid.Contains(elem.Name.LocalName.ToLower()));
            var descendentCount = allDescendents.Count;
            // One-based position of the id child in allDescendents; it stays 0 when the group has
            // no id child, since IndexOf returns -1.
            var childEle = allDescendents.IndexOf(childElement) + 1;
            var dataContextTag = new DataContextTag(null)
            {
                Element = dataToTemplateMapping.Element,
                ElementCode = dataToTemplateMapping.XsdTag,
                Filter = GetFilter(dataToTemplateMapping.Element),
                Sort = new TfsFieldSort(),
                GroupLevel = groupDepth,
                Repository = GenericControlRepository,
                SmartPartDataElement = xElement,
                PageWidth = pageWidth,
            };
            // Set hyperlink element in the context tag
            SetHyperlinkElement(dataToTemplateMapping, dataContextTag);
            // A group is a smart part group when its LastElement is among the parent's children
            // and none of that element's children have children of their own.
            var smartPartGroup = false;
            var dataToTemplateMappings = new List<DataToTemplateMapping>();
            // Collects the mappings of this node's hierarchy; the list is handed to every
            // TemplateProcessEnds call below.
            ReadHierarchyOfNode(dataToTemplateMapping.Xelement, dataSource, dataToTemplateMappings);
            var lastDescendent = xelement?.Elements().FirstOrDefault(elem => elem == dataToTemplateMapping.LastElement);
            if (lastDescendent != null)
            {
                if (!lastDescendent.Elements().Any(elem => elem.HasElements))
                    smartPartGroup = true;
            }
            Tag tag = null;
            DataToTemplateMapping parentNodeDataMap = null;
            if (!smartPartGroup)
                tag = GetAlreadyMappedTag(dataSource, dataToTemplateMapping, out parentNodeDataMap);
            Body body = wordDocument.MainDocumentPart.Document.Body;
            // Captured before anything is inserted, so the bullet check at the end compares
            // against what the document started with at this call.
            var firstChild = body.ChildElements.FirstOrDefault(oxe => !(oxe is SectionProperties));

            // Computed from GroupCounter before any renumbering below advances it.
            var numberingId = GetUniqueCodeForNumbering(dataToTemplateMapping);
            //application of template
            if (smartPartGroup || tag != null)
            {
                // A smart part group is placed after the last control of the current hierarchy;
                // otherwise after the already mapped control found above.
                var imediateControlTag = !smartPartGroup ? tag : GetImediateControlTag(body, dataToTemplateMapping);
                if (imediateControlTag != null)
                {
                    // Ancestors runs from the nearest parent outwards, so LastOrDefault yields the
                    // outermost table that holds the control.
                    var tableToRepeat = imediateControlTag.Ancestors<Table>().LastOrDefault();
                    if (tableToRepeat == null)
                        imediateControlTag = GetImediateControlTag(body, dataToTemplateMapping) ?? imediateControlTag;
                    // code to remove ControlIds control
                    var removeAddedControl = false;
                    // removeAddedControl becomes true when the repository holds a data element for
                    // the id of the control nearest around the tag.
                    var parentNodeSdtElement = imediateControlTag.Ancestors<SdtElement>().FirstOrDefault();
                    if (parentNodeSdtElement != null)
                    {
                        var sdtElementId = parentNodeSdtElement.Descendants<SdtId>().FirstOrDefault();
                        if (sdtElementId != null)
                        {
                            string id = ((int)sdtElementId.Val).ToString();
                            removeAddedControl = GenericControlRepository.DataElementExistsForControl(id);
                        }
                    }
                    // The table branches need both an enclosing table and a control with data;
                    // otherwise the control itself serves as the reference.
                    if (tableToRepeat != null && removeAddedControl)
                    {
                        // Looks for a later tag in the same outermost table but in a different
                        // outermost row; when none exists, the current row is the last one holding
                        // mapped controls.
                        var lastTagOfTable = tableToRepeat.Descendants<Tag>().LastOrDefault(t => t.IsAfter(imediateControlTag) && t.Ancestors<Table>().LastOrDefault() == tableToRepeat
                            && t.Ancestors<TableRow>().LastOrDefault() != imediateControlTag.Ancestors<TableRow>().LastOrDefault());
                        var currTagParent = imediateControlTag.Ancestors<TableRow>().FirstOrDefault();
                        // Without an enclosing row the existence check is skipped and counts as
                        // false.
                        var existanceofEntityInControlCollection = currTagParent != null
                            ? ExitanceofEntityInControlCollection(currTagParent.Descendants<SdtElement>().ToList(), dataToTemplateMapping, dataSource)
                            : false;

                        //If no Tag exist after current Tag and exitance of entity is true the group comes in else if condition
                        var allControlOnSameRow = false;
                        // The same-row check runs only when no later row holds tags and this row
                        // already has a control of the group, which is the case where a new row is
                        // appended.
                        if (lastTagOfTable == null && existanceofEntityInControlCollection == true)
                        {
                            allControlOnSameRow = this.IsAllControlOnSameRow(imediateControlTag, body);
                        }
                        if (allControlOnSameRow)
                        {
                            // The last row of the table is checked: when another group's control
                            // precedes this group's first control there, a nested-entity path runs
                            // instead of repeating the row.
                            if (!this.ParentEntityExist(dataToTemplateMapping, tableToRepeat.Descendants<TableRow>().Last(), dataSource))
                            {
                                // A repeated quick part replaces row cloning: its document is
                                // fetched, renumbered and appended after the table's last direct
                                // row.
                                if (quickPart != null && dynamicTemplate.Repeated)
                                {
                                    var currentWordDocument = DocumentProvider.GetWordProcessingDocument(dynamicTemplate, dataToTemplateMapping, true, true);

                                    TableRow lastTableRow = tableToRepeat.ChildElements.OfType<TableRow>().LastOrDefault();
                                    var sdtElements = this.SetUniquecontentControlIds(currentWordDocument, xElement);
                                    this.AppendIntoCurrentPackage(lastTableRow, currentWordDocument, dynamicTemplate, true, numberingId);
                                    this.TemplateProcessEnds(dataToTemplateMappings, sdtElements, wordDocument, this.ConnectionInfo, dataContextTag, true);
                                }
                                else
                                {
                                    // currTagParent is not null here, because the existence check
                                    // that allowed this branch returns false for a missing row.
                                    var clonedRow = currTagParent.Clone() as TableRow;
                                    if (clonedRow != null)
                                    {
                                        // Append the cloned row in the table
                                        tableToRepeat.AppendChild(clonedRow);
                                        // Remove all content control id's and add new ones to avoid duplicate id's
                                        try
                                        {
                                            this.SetUniquecontentControlIds(clonedRow);
                                        }
                                        catch (Exception ex)
                                        {
                                            LoggingHelper.LogException(GetType(), ex);
                                        }
                                        var sdtElements = clonedRow.Descendants<SdtElement>().ToList();
                                        // Values are reset so the new row starts empty;
                                        // TemplateProcessEnds then works on the row's controls.
                                        this.ResetContentControlValues(sdtElements, wordDocument);
                                        this.TemplateProcessEnds(dataToTemplateMappings, sdtElements, wordDocument, null, dataContextTag);
                                    }
                                }
                            }
                            else
                            {
                                // Nested-entity path: it acts only when the group is one control,
                                // or when all group controls share one paragraph; otherwise
                                // nothing is added for this record.
                                var parentSdtCell = imediateControlTag.Ancestors<SdtCell>().FirstOrDefault();
                                var parentControl = imediateControlTag.Ancestors<SdtElement>().FirstOrDefault();
                                if (this.IsSingleControlBulletEntity(imediateControlTag, dataToTemplateMapping))
                                {
                                    if (parentSdtCell != null)
                                    {
                                        // Move the current control inside the table cell for  the table that is going to be appended
                                        var clonedParentSdtCell = (parentSdtCell).Descendants<TableCell>().FirstOrDefault(tableCell => tableCell.Parent is SdtContentCell);
                                        if (clonedParentSdtCell != null && parentControl != null)
                                        {
                                            // Remove the table cell from its content cell and move its content into the control
                                            clonedParentSdtCell.Remove();
                                            var sdtContentCellChildren = clonedParentSdtCell.Elements().ToList().FindAll(child => !(child is TableCellProperties));
                                            sdtContentCellChildren.ForEach(elem => clonedParentSdtCell.RemoveChild(elem));
                                            var cloneParentSdtContentCell =
                                                parentControl.Descendants<SdtContentCell>()
                                                    .FirstOrDefault();
                                            if (cloneParentSdtContentCell != null)
                                                cloneParentSdtContentCell.Append(sdtContentCellChildren);
                                            // Nesting is inverted here: the control moves inside
                                            // the bare cell, and the cell is appended to the
                                            // control's former parent, which places it last there.
                                            var cloneSdtOriginalParent = parentControl.Parent;
                                            // Remove from the parent
                                            parentControl.Remove();
                                            // Add to the sdtCell node of the table cell
                                            clonedParentSdtCell
                                                .AppendChild(
                                                parentControl);
                                            // Add to the original place
                                            cloneSdtOriginalParent.AppendChild(clonedParentSdtCell);
                                        }
                                    }
                                    if (parentControl != null)
                                    {
                                        // The control is deep-cloned and appended as the last
                                        // child of its parent, so every further record adds one
                                        // more copy after the earlier ones.
                                        var cloneParentControl = parentControl.CloneNode(true);
                                        // Move the current control inside the table cell for  the table that is going to be appended
                                        var clonedParentControl = parentControl.Parent.AppendChild(cloneParentControl);
                                        // Remove all content control id's and add new ones to avoid duplicate id's
                                        try
                                        {
                                            // clonedParentControl is typed OpenXmlElement, so the
                                            // protected overload is chosen; the clone then gets
                                            // new ids, empty values and TemplateProcessEnds.
                                            this.SetUniquecontentControlIds(clonedParentControl);
                                            var sdtElements = new List<SdtElement>();
                                            sdtElements.Add(clonedParentControl as SdtElement);
                                            this.ResetContentControlValues(sdtElements, wordDocument);
                                            this.TemplateProcessEnds(dataToTemplateMappings, sdtElements, wordDocument, null, dataContextTag);
                                        }
                                        catch (Exception ex)
                                        {
                                            LoggingHelper.LogException(GetType(), ex);
                                        }
                                    }
                                }
                            }
                        }
                        else if (quickPart != null)
                        {
                            // A quick part that is not handled by row repetition is applied with
                            // the table as its reference.
                            var currentWordDocument = DocumentProvider.GetWordProcessingDocument(dynamicTemplate, dataToTemplateMapping, false, true);
                            Table clonedTable = tableToRepeat;

                            // Remove all content control id's and add new ones to avoid duplicate id's
                            var sdtElements = this.SetUniquecontentControlIds(currentWordDocument, xElement);

                            //PS: AppendPart should always be false as the active document is already appended(so here we are simply applying template)
                            this.AppendIntoCurrentPackage(clonedTable, currentWordDocument, dynamicTemplate, false, numberingId);
                            // The new ids returned by the renumbering call, not element instances,
                            // are what TemplateProcessEnds receives on quick part paths.
                            this.TemplateProcessEnds(dataToTemplateMappings, sdtElements, wordDocument, this.ConnectionInfo, dataContextTag, true);
                        }
                        else
                        {
                            // With no quick part, the default template is built with the outermost
                            // table as reference element.
                            dataContextTag.RefernceElement = tableToRepeat;
                            ApplyDefaultTemplate(wordDocument, dataToTemplateMapping, dataContextTag, body, dataToTemplateMappings);
                        }
                    }
                    else
                    {
                        // Control outside any table, or inside one but without data: the nearest
                        // control itself is the anchor.
                        var parentControl = imediateControlTag.Ancestors<SdtElement>().FirstOrDefault();
                        if (parentControl != null)
                        {
                            var applyNormalTemplate = false;
                            // For a single-control or single-paragraph group already present in
                            // this control with a repeated quick part, a quick part tagged XsdTag
                            // plus "Repeatable" is looked up, for example "TaskRepeatable" for
                            // "Task".
                            if (IsSingleControlBulletEntity(imediateControlTag, dataToTemplateMapping))
                            {
                                var allParentList = new List<SdtElement>() { parentControl };
                                var existanceofEntityInControlCollection = this.ExitanceofEntityInControlCollection(allParentList, dataToTemplateMapping, _DataSource);
                                if (quickPart != null && dynamicTemplate.Repeated && existanceofEntityInControlCollection == true)
                                {
                                    // The swapped value only decides whether the quick part branch
                                    // runs; the document is still fetched through dynamicTemplate,
                                    // with applyNormalTemplate now true.
                                    quickPart = GenericControlRepository.EvlenoProperty.QuickParts.Find(qp => qp.XsdTag == dataToTemplateMapping.XsdTag + "Repeatable" && qp.Repeatable);
                                    applyNormalTemplate = true;
                                }
                            }
                            if (quickPart != null)
                            {
                                // The reference widens from the control to its paragraph and then
                                // to the outermost table, so the quick part lands outside those
                                // containers.
                                var currentWordDocument = DocumentProvider.GetWordProcessingDocument(dynamicTemplate, dataToTemplateMapping, applyNormalTemplate, true);
                                var referenceElement = (OpenXmlElement)parentControl;
                                var paragraph = parentControl.Ancestors<Paragraph>().FirstOrDefault();
                                if (paragraph != null)
                                {
                                    referenceElement = paragraph;
                                }
                                var table = referenceElement.Ancestors<Table>().LastOrDefault();
                                if (table != null)
                                {
                                    referenceElement = table;
                                }

                                var sdtElements = this.SetUniquecontentControlIds(currentWordDocument, xElement);
                                int? numberingIdSet = null;
                                // The numbering id is passed only for a normal quick part; a
                                // repeatable one gets null.
                                if (!applyNormalTemplate)
                                {
                                    numberingIdSet = numberingId;
                                }
                                // Numbering properties found under the reference element are
                                // passed along with the quick part.
                                var numberProperties =
                                    referenceElement.Descendants().OfType<NumberingProperties>().FirstOrDefault();
                                this.AppendIntoCurrentPackage(referenceElement, currentWordDocument, dynamicTemplate, applyNormalTemplate, numberingIdSet, numberProperties);
                                this.TemplateProcessEnds(dataToTemplateMappings, sdtElements, wordDocument, this.ConnectionInfo, dataContextTag, true);
                            }
                            else
                            {
                                // Default template anchored at the control's paragraph, or at the
                                // control when it sits in no paragraph.
                                var referenceElement = (OpenXmlElement)parentControl;
                                var paragraph = parentControl.Ancestors<Paragraph>().FirstOrDefault();
                                if (paragraph != null)
                                {
                                    referenceElement = paragraph;
                                }
                                dataContextTag.RefernceElement = referenceElement;
                                ApplyDefaultTemplate(wordDocument, dataToTemplateMapping, dataContextTag, body, dataToTemplateMappings);
                            }
                        }
                    }
                }
            }
            else if (quickPart != null)
            {
                // No placed control and a quick part: the quick part is fetched with
                // applyNormalTemplate false and appended relative to the body's last child.
                var currentWordDocument = DocumentProvider.GetWordProcessingDocument(dynamicTemplate, dataToTemplateMapping, false, true);
                OpenXmlElement referenceElement = wordDocument.MainDocumentPart.Document.Body.LastChild;
                // Find the table if already inserted so that the content gets appended in the proper place
                if (referenceElement != null && referenceElement.Ancestors<Table>().FirstOrDefault() != null)
                {
                    referenceElement = referenceElement.Ancestors<Table>().FirstOrDefault();
                }
                var sdtElements = this.SetUniquecontentControlIds(currentWordDocument, xElement);
                this.AppendIntoCurrentPackage(referenceElement, currentWordDocument, dynamicTemplate, false, numberingId);
                this.TemplateProcessEnds(dataToTemplateMappings, sdtElements, wordDocument, this.ConnectionInfo, dataContextTag, true);
                // Counted once per group appended at the end, on top of the increments made by
                // renumbering.
                GroupCounter++;
            }
            else
            {
                // No placed control and no quick part: the reference is the last paragraph in the
                // body or, when that paragraph is in a table, its innermost table.
                OpenXmlElement lastParagraph = wordDocument.MainDocumentPart.Document.Body.Descendants<Paragraph>().LastOrDefault();
                if (lastParagraph != null && lastParagraph.Ancestors<Table>().FirstOrDefault() != null)
                {
                    lastParagraph = lastParagraph.Ancestors<Table>().FirstOrDefault();
                }
                var referenceElement = lastParagraph;
                if (lastParagraph != null)
                {
                    Paragraph paragraph = lastParagraph.Ancestors<Paragraph>().FirstOrDefault();
                    if (paragraph != null)
                    {
                        referenceElement = paragraph;
                    }
                }
                // A null reference reaches the default template when the body has no paragraph at
                // all.
                dataContextTag.RefernceElement = referenceElement;
                ApplyDefaultTemplate(wordDocument, dataToTemplateMapping, dataContextTag, body, dataToTemplateMappings);
            }

            // Child groups are expanded only when this group has a Top; this group becomes that
            // Top's Bottom and the data source's TopOfHeirarchy for the recursive calls.
            var topDataToTemplateMapping = dataToTemplateMapping.Top;
            if (topDataToTemplateMapping != null)
            {
                var UnMappedChildNodes = GetUnMappedChildGroupNodes(xElement, true);
                topDataToTemplateMapping.Bottom = dataToTemplateMapping;
                dataSource.TopOfHeirarchy = topDataToTemplateMapping;
                // The loop ends only when no unmapped child groups remain. A child that never
                // becomes mapped is dropped from the list once it has been applied.
                var appliedChildNodes = new HashSet<XElement>();
                while (UnMappedChildNodes.Count > 0)
                {
                    var childNode = UnMappedChildNodes.FirstOrDefault();
                    // A pending group is applied only when its own parent group is not also
                    // pending; the list is filled in traversal order, so a parent is applied
                    // before groups nested under it.
                    if (childNode == null || !UnMappedChildNodes.Contains(childNode.Parent))
                    {
                        // Recursion: the child sees TopOfHeirarchy set above and links itself
                        // under the same Top.
                        ApplyGroupTemplate(childNode, dynamicTemplates, dataSource, wordDocument, allDescendents, pageWidth);
                        appliedChildNodes.Add(childNode);
                        // The pending list is rebuilt after each child because applying it maps
                        // its fields and may add or remove other entries.
                        UnMappedChildNodes = GetUnMappedChildGroupElements(xElement, true).Where(node => !appliedChildNodes.Contains(node)).ToList();
                        var map1 = dataSource.GetDataToTemplateMapping(childNode);
                        // Re-asserts the child's Top after its call, since the recursive call may
                        // move Top and Bottom on the shared hierarchy.
                        map1.Top = topDataToTemplateMapping;
                    }
                }
                // After all children, the last child recorded as Bottom becomes the data source's
                // bottom of the hierarchy.
                dataSource.BottomofHeirarchy = topDataToTemplateMapping.Bottom;
            }
            if (firstChild != null)
            {
                // Apply the check only for the element following the first child.
                var currentElment = firstChild.NextSibling();                 
                // The check runs against the element after the first body element, not against
                // what this group inserted.
                HandleCaseForExtraBullet(wordDocument, currentElment, firstChild);
            }
            if (childEle == descendentCount)
            {
                LoggingHelper.LogOperationEnd(GetType(), trace, "ApplyGroupTemplate");
            }
        }

        /// <summary>
        /// Gets the tag of the already mapped control.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="dataToTemplateMapping">The data to template mapping.</param>
        /// <param name="groupDataToTemplateMapping">The group data to template mapping.</param>
        /// <returns></returns>
        private Tag GetAlreadyMappedTag(DataSource dataSource, DataToTemplateMapping dataToTemplateMapping, out DataToTemplateMapping groupDataToTemplateMapping)
        {
            // Gets the data source's mapped element for this mapping and accepts it only when its
            // XML parent is missing or has no child with children; the Tag beside that element's
            // control id is returned and the parent's mapping goes to the out parameter. Any
            // exception is logged and gives null with no group mapping.
            var trace = LoggingHelper.LogOperationStart(GetType(), "GetAlreadyMappedTag");
            Tag tag = null;
            groupDataToTemplateMapping = null;
            try
            {
                var alreadymappedchildNode = dataSource.GetMappedElement(dataToTemplateMapping);
                if (alreadymappedchildNode != null)
                {
                    var alreadymappedParentNode = alreadymappedchildNode.Xelement.Parent;
                    if (alreadymappedParentNode == null ||
                        !alreadymappedParentNode.Elements().Any(e => e.HasElements))
                    {
                        var openXmlMapping = alreadymappedchildNode.OpenXmlMapping;
                        if (openXmlMapping != null)
                        {
                            // With a null parent node the group mapping is whatever
                            // GetDataToTemplateMapping returns for null.
                            groupDataToTemplateMapping = dataSource.GetDataToTemplateMapping(alreadymappedParentNode);
                            var controlId = openXmlMapping.GetSdtControlId<DocumentFormat.OpenXml.Wordprocessing.SdtId>();
                            tag = controlId.NextSibling<Tag>() ?? controlId.PreviousSibling<Tag>();
                        }
                    }
                }
                return tag;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                return null;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), trace, "GetAlreadyMappedTag");
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Joins GroupCounter and the node's index as text and parses the result. Example:
        /// GroupCounter 12 and index 3 give "123", so 123. When the joined digits exceed int range,
        /// TryParse fails and 0 is returned, as it is after an exception.
        /// </summary>
        private int GetUniqueCodeForNumbering(DataToTemplateMapping dataToTemplateMapping)
        {
            var trace = LoggingHelper.LogOperationStart(GetType(), "GetUniqueCodeForNumbering");
            try
            {
                var index = XmlUtility.GetIndex(dataToTemplateMapping.Xelement);
                var currentPositionIndex = index.ToString(CultureInfo.InvariantCulture);
                LoggingHelper.LogDebug(GetType(), "var " + currentPositionIndex + " = dataToTemplateMapping.Xelement.GetIndex().ToString(CultureInfo.InvariantCulture);");
                var uniqueCodeForNumbering = GroupCounter.ToString(CultureInfo.InvariantCulture) + currentPositionIndex;
                LoggingHelper.LogDebug(GetType(), "var " + uniqueCodeForNumbering + " = GroupCounter.ToString(CultureInfo.InvariantCulture) + index;");
                int numberingId;
                int.TryParse(uniqueCodeForNumbering, out numberingId);
                LoggingHelper.LogDebug(GetType(), string.Format("uniqueCodeForNumbering: {0}", numberingId));
                return numberingId;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                return 0;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), trace, "GetUniqueCodeForNumbering");
            }
        }

        /// <summary>
        /// True when any leaf child of the element has a data mapping marked IsMapped; elements
        /// with children are ignored.
        /// </summary>
        private bool IsElementMapped(XElement chilElement)
        {
            return chilElement.Elements()
                .ToList()
                .FindAll(elem => !elem.HasElements)
                .Any(elem =>
                {
                    var data = _DataSource.GetDataToTemplateMapping(elem);
                    return data != null && data.IsMapped;
                });
        }

        /// <summary>
        /// Returns child groups with no mapped leaf. A child group that is mapped is, when
        /// searchGrandChild is set, searched deeper through GetUnmappedChildren; an unmapped child
        /// is added but not descended here.
        /// </summary>
        private List<XElement> GetUnMappedChildGroupNodes(XElement xElement, bool searchGrandChild = false)
        {
            var trace = LoggingHelper.LogOperationStart(GetType(), "GetUnMappedChildGroupNodes");
            var childrens = new List<XElement>();
            var allChildNodes = xElement.Elements().Where(elem => elem.HasElements);
            foreach (var childNode in allChildNodes)
            {
                if (!childNode.Elements().Where(e => !e.HasElements).Any(elem =>
                {
                    var data = _DataSource.GetDataToTemplateMapping(elem);
                    return data != null && data.IsMapped;
                }))
                {
                    childrens.Add(childNode);
                }
                else if (searchGrandChild)
                {
                    var grandChildNodes = childNode.Elements().Where(elem => elem.HasElements);
                    foreach (var grandChildNode in grandChildNodes)
                    {
                        GetUnmappedChildren(grandChildNode, childrens);
                    }
                }
            }
            LoggingHelper.LogOperationEnd(GetType(), trace, "GetUnMappedChildGroupNodes");
            return childrens;
        }

        /// <summary>
        /// Same selection as GetUnMappedChildGroupNodes; ApplyGroupTemplate uses this one to
        /// rebuild its pending list after each child is applied.
        /// </summary>
        private List<XElement> GetUnMappedChildGroupElements(XElement xElement, bool searchGrandChild = false)
        {
            var trace = LoggingHelper.LogOperationStart(GetType(), "GetUnMappedChildGroupElements");
            var childrens = new List<XElement>();
            var allChildNodes = xElement.Elements().Where(elem => elem.HasElements);
            foreach (var childNode in allChildNodes)
            {
                if (!childNode.Elements().Where(e => !e.HasElements).Any(elem =>
                {
                    var data = _DataSource.GetDataToTemplateMapping(elem);
                    return data != null && data.IsMapped;
                }))
                {
                    childrens.Add(childNode);
                }
                else if (searchGrandChild)
                {
                    var grandChildNodes = childNode.Elements().Where(elem => elem.HasElements);
                    foreach (var grandChildNode in grandChildNodes)
                    {
                        GetUnmappedChildren(grandChildNode, childrens);
                    }
                }
            }
            LoggingHelper.LogOperationEnd(GetType(), trace, "GetUnMappedChildGroupElements");
            return childrens;
        }

        /// <summary>
        /// Adds the node when none of its leaf children is mapped, then recurses into every child
        /// group whether or not the node was added. Example: an unmapped group whose nested group
        /// is also unmapped puts both in the list, the outer one first.
        /// </summary>
        private void GetUnmappedChildren(XElement grandChildGroupNode, List<XElement> childrens)
        {
            if (!grandChildGroupNode.Elements().Where(e => !e.HasElements).Any(elem =>
            {
                var data = _DataSource.GetDataToTemplateMapping(elem);
                return data != null && data.IsMapped;
            }))
            {
                childrens.Add(grandChildGroupNode);
            }
            var grandGrandChildNodes = grandChildGroupNode.Elements().Where(elem => elem.HasElements);
            foreach (var grandGrandChildNode in grandGrandChildNodes)
            {
                GetUnmappedChildren(grandGrandChildNode, childrens);
            }
        }

        /// <summary>
        /// Scans the row's controls and finds the earliest control of this group, either through
        /// the repository's group XPath or through the tag's group tag. Controls with other group
        /// tags are collected. The result is true when any of those lies before that earliest
        /// control, meaning another entity leads the row. Null inputs, a missing schema or an
        /// unknown XsdTag give false.
        /// </summary>
        private bool ParentEntityExist(DataToTemplateMapping dataToTemplateMapping, TableRow tableRow, DataSource dataSource)
        {
            var trace = LoggingHelper.LogOperationStart(GetType(), "ParentEntityExist");
            if (tableRow == null || dataToTemplateMapping == null || dataSource == null || dataSource.Schema == null)
            {
                LoggingHelper.LogOperationEnd(GetType(), trace, "ParentEntityExist");
                return false;
            }
            var schema = dataSource.Schema;
            if (schema.GetElementByXsdTag(dataToTemplateMapping.XsdTag) == null)
            {
                LoggingHelper.LogOperationEnd(GetType(), trace, "ParentEntityExist");
                return false;
            }
            var allparents = tableRow.Descendants<SdtElement>();
            SdtElement minPostionCurrentEntityControl = null;
            var notCurrentEntityControls = new List<SdtElement>();
            foreach (var parent in allparents)
            {
                var tagElement = parent.Descendants<Tag>().FirstOrDefault();
                if (tagElement != null)
                {
                    // Removes the ControlID addition non expolicit entities
                    var childelementId = parent.Descendants<SdtId>().FirstOrDefault();
                    if (childelementId != null)
                    {
                        var id = childelementId.Val.InnerText;
                        var childOpenXmlMapping = GenericControlRepository.GetOpenXmlMapping(id);
                        if (childOpenXmlMapping.Value != null && childOpenXmlMapping.Value.GroupXpath != null)
                        {
                            var gpXpath = childOpenXmlMapping.Value.GroupXpath;
                            var groupTagxsd = schema.GetXsdTagByXpath(gpXpath);
                            // A match through the repository's group XPath is kept only when no
                            // control was chosen yet; IsBefore ordering is applied only in the tag
                            // check below.
                            if (new XsdTag(schema.GetElementByXsdTag(groupTagxsd)).TagString == dataToTemplateMapping.XsdTag)
                            {
                                if (minPostionCurrentEntityControl == null)
                                    minPostionCurrentEntityControl = parent;
                            }
                        }
                    }
                    var tagText = (string)tagElement.Val;
                    // A tag without a value throws; nothing in this method catches it.
                    if (tagText == null)
                        throw new ArgumentNullException("tagText");
                    var codes = tagText.Split(',');
                    // Tag values are comma-separated: with two or more parts the second is the XSD
                    // tag, otherwise the whole value is. Example: "a,Task-Title" gives
                    // "Task-Title".
                    var xsdTag = codes.Count() > 1 ? codes[1] : codes[0];
                    var xsdTagxsd = new XsdTag(schema.GetElementByXsdTag(xsdTag));
                    if (xsdTagxsd.GroupTag == dataToTemplateMapping.XsdTag)
                    {
                        if (minPostionCurrentEntityControl == null)
                        {
                            minPostionCurrentEntityControl = parent;
                            continue;
                        }
                        if (parent.IsBefore(minPostionCurrentEntityControl))
                            minPostionCurrentEntityControl = parent;
                    }
                    else
                    {
                        notCurrentEntityControls.Add(parent);
                    }
                }
            }
            // With no control of the group found, the result is false whatever else the row holds.
            var isEmpty = notCurrentEntityControls.Any(notCurr => minPostionCurrentEntityControl != null && (notCurr != null && notCurr.IsBefore(minPostionCurrentEntityControl)));
            LoggingHelper.LogOperationEnd(GetType(), trace, "ParentEntityExist");
            return isEmpty;
        }
        /// <summary>
        /// Returns true at the first control that belongs to this group, either by the repository's
        /// group XPath resolving to the group's XsdTag or by the tag's group tag; false for null
        /// inputs, a missing schema, an unknown XsdTag or no match.
        /// </summary>
        private bool ExitanceofEntityInControlCollection(List<SdtElement> sdtElements, DataToTemplateMapping dataToTemplateMapping, DataSource dataSource)
        {
            if (sdtElements == null || dataToTemplateMapping == null || dataSource == null || dataSource.Schema == null)
            {
                return false;
            }
            var schema = dataSource.Schema;
            if (schema.GetElementByXsdTag(dataToTemplateMapping.XsdTag) == null)
            {
                return false;
            }
            foreach (var childColln in sdtElements)
            {
                var tagElement = childColln.Descendants<Tag>().FirstOrDefault();
                if (tagElement != null)
                {
                    // Removes the ControlID addition non expolicit entities
                    var childelementId = childColln.Descendants<SdtId>().FirstOrDefault();
                    if (childelementId != null)
                    {
                        var id = childelementId.Val.InnerText;
                        var childOpenXmlMapping = GenericControlRepository.GetOpenXmlMapping(id);
                        if (childOpenXmlMapping.Value != null && childOpenXmlMapping.Value.GroupXpath != null)
                        {
                            var gpXpath = childOpenXmlMapping.Value.GroupXpath;
                            var groupTagxsd = schema.GetXsdTagByXpath(gpXpath);
                            if (new XsdTag(schema.GetElementByXsdTag(groupTagxsd)).TagString == dataToTemplateMapping.XsdTag)
                                return true;
                        }
                    }
                    var codes = ((string)tagElement.Val).Split(',');
                    var xsdTag = codes.Count() > 1 ? codes[1] : codes[0];
                    var xsdTagxsd = new XsdTag(schema.GetElementByXsdTag(xsdTag));
                    if (xsdTagxsd.GroupTag == dataToTemplateMapping.XsdTag)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the group key from the tag text, the part before the last '-' of the XSD tag, so
        /// "Task-Title" gives "Task". It then gathers control ids that share the control's
        /// repository key and group XPath, finds their SdtIds in the body, keeps those whose tags
        /// give the same key, and returns true when all of them are in tables and in the first
        /// one's innermost row.
        /// </summary>
        private bool IsAllControlOnSameRow(Tag tag, Body body)
        {
            var trace = LoggingHelper.LogOperationStart(GetType(), "IsAllControlOnSameRow");
            var allOnSamerow = false;
            var extract = tag.Val.InnerText.Split(',');
            String groupXsdTag = String.Empty;
            if (extract.Length > 1)
            {
                var xpath = extract[1];
                groupXsdTag = xpath.Substring(0, xpath.LastIndexOf('-'));
            }
            else if (extract.Length == 1)
            {
                var xpath = extract[0];
                groupXsdTag = xpath.Substring(0, xpath.LastIndexOf('-'));
            }
            var parentControl = tag.Ancestors<SdtElement>().FirstOrDefault();
            // The repository's mappings come as key and value pairs: the key is the group number
            // written by SetUniquecontentControlIds and the value holds the control id and group
            // XPath.
            var allControls = GenericControlRepository.GetOpenXmlMapping();
            if (parentControl != null)
            {
                var sdtElementId = parentControl.Descendants<SdtId>().FirstOrDefault();
                var siblingGroup =
                    allControls.Find(
                        map => sdtElementId != null && map.Value.ControlId == sdtElementId.Val.InnerText);
                var allControlIds =
                    allControls.FindAll(
                        map =>
                            map.Key == siblingGroup.Key && siblingGroup.Value.GroupXpath == map.Value.GroupXpath)
                                .Select(all => all.Value.ControlId)
                                .ToList();
                var allMappedTags = body.Descendants<SdtId>().ToList().FindAll(id => allControlIds.Any(controlId => controlId == id.Val.InnerText));
                var brotherTags = allMappedTags.FindAll(sdt =>
                {
                    var currentGroupTag = sdt.PreviousSibling<Tag>() ?? sdt.NextSibling<Tag>();
                    if (currentGroupTag != null)
                    {
                        var extractValue = currentGroupTag.Val.InnerText.Split(',');
                        if (extractValue.Length > 1)
                        {
                            var extractXpath = extractValue[1];
                            var extractGroupXsdTag = extractXpath.Substring(0, extractXpath.LastIndexOf('-'));
                            if (extractGroupXsdTag == groupXsdTag)
                            {
                                return true;
                            }
                        }
                        else if (extractValue.Length == 1)
                        {
                            var extractXpath = extractValue[0];
                            var extractGroupXsdTag = extractXpath.Substring(0, extractXpath.LastIndexOf('-'));

                            if (extractGroupXsdTag == groupXsdTag)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                });
                // No matching controls gives an empty list; All then holds, but with no first id
                // the result stays false.
                if (brotherTags.All(id => id.Ancestors<Table>().FirstOrDefault() != null))
                {
                    var id = brotherTags.FirstOrDefault();
                    if (id != null)
                    {
                        var currentContainingRow = id.Ancestors<TableRow>().FirstOrDefault();
                        allOnSamerow = brotherTags.All(id1 => id1.Ancestors<TableRow>().FirstOrDefault() == currentContainingRow);
                    }
                }
            }
            LoggingHelper.LogOperationEnd(GetType(), trace, "IsAllControlOnSameRow");
            return allOnSamerow;
        }
        /// <summary>
        /// Uses the nearest block control around the tag, or any control when there is none. It
        /// collects control ids with the same group XPath, counted only when that XPath minus its
        /// last segment equals the mapping's GroupId (for example "/R/A/B" gives "/R/A"). True when
        /// exactly one id results, or when the paragraph around the control holds exactly those
        /// ids.
        /// </summary>
        private bool IsSingleControlBulletEntity(Tag tag, DataToTemplateMapping currentDataNode)
        {
            var trace = LoggingHelper.LogOperationStart(GetType(), "IsSingleControlBulletEntity");
            SdtElement parentControl = tag.Ancestors<SdtBlock>().FirstOrDefault();
            if (parentControl == null)
                parentControl = tag.Ancestors<SdtElement>().FirstOrDefault();
            var allControls = GenericControlRepository.GetOpenXmlMapping();
            if (parentControl != null)
            {
                var sdtElementId = parentControl.Descendants<SdtId>().FirstOrDefault();
                var siblingGroup =
                    allControls.Find(
                        map => sdtElementId != null && map.Value.ControlId == sdtElementId.Val.InnerText);
                var allControlIds =
                    allControls.FindAll(
                        map =>
                        {
                            if (siblingGroup.Value != null)
                            {
                                var groupXpath = siblingGroup.Value.GroupXpath;
                                if (groupXpath != null)
                                {
                                    var parentGroupXpath =
                                        groupXpath.Substring(0, groupXpath.LastIndexOf('/'));
                                    return map.Value != null && (map.Value.GroupXpath == groupXpath && parentGroupXpath == currentDataNode.GroupId);
                                }
                            }
                            return false;
                        })
                                .Select(all => all.Value.ControlId)
                                .ToList();
                var parentControl1 = parentControl.Ancestors<Paragraph>().FirstOrDefault();
                var AreAllBulletedControl = false;
                if (parentControl1 != null)
                {
                    var allSameParentIds = parentControl1.Descendants<SdtId>().ToList();
                    // The counts must match first, so a paragraph with extra or fewer controls
                    // cannot qualify even if all collected ids appear in it.
                    if (allSameParentIds.Count == allControlIds.Count)
                    {
                        foreach (var id in allSameParentIds)
                        {
                            if (id != null)
                            {
                                // The loop stops at the first id missing from the list; an empty
                                // paragraph list leaves the flag false.
                                AreAllBulletedControl = allControlIds.Contains(id.Val);
                                if (!AreAllBulletedControl)
                                    break;
                            }
                        }
                    }
                }
                LoggingHelper.LogOperationEnd(GetType(), trace, "IsSingleControlBulletEntity");
                return allControlIds.Count == 1 || AreAllBulletedControl;
            }
            LoggingHelper.LogOperationEnd(GetType(), trace, "IsSingleControlBulletEntity");
            return false;
        }
        /// <summary>
        /// Gives every SdtId under the element a new control id and records it in the repository
        /// under a group number. With incrementGroupCounter, each distinct group tag in this call
        /// gets the next GroupCounter value; otherwise all ids share the current one. Example:
        /// group tags A, A, B with GroupCounter 5 give keys "6", "6", "7" and leave GroupCounter at
        /// 7.
        /// </summary>
        private void SetUniquecontentControlIds(OpenXmlCompositeElement element, bool incrementGroupCounter = true)
        {
            var trace = LoggingHelper.LogOperationStart(typeof(QueryImportBusinessLogic), "SetUniquecontentControlIds");
            var groupTagNames = new Dictionary<string, int>();
            foreach (SdtId id in element.Descendants<SdtId>())
            {
                var controlId = GenericControlRepository.GetNewControlId();
                // The Tag beside the id gives the XSD tag, the second comma part when present,
                // whose schema element supplies the group tag.
                var code = (id.NextSibling<Tag>() ?? id.PreviousSibling<Tag>()).Val.InnerText.Split(',');
                var codeValue = code.Count() > 1 ? code[1] : code[0];
                var groupTag = GenericControlRepository.EvlenoSchema.GetElementByXsdTag(codeValue).XsdTag.GroupTag;
                int numberingId;
                if (incrementGroupCounter)
                {
                    groupTagNames.TryGetValue(groupTag, out numberingId);
                    // TryGetValue leaves 0 for a group tag not seen yet, which is how a fresh
                    // number is detected; GroupCounter is incremented before use, so stored
                    // numbers start above 0.
                    if (numberingId == 0)
                    {
                        GroupCounter++;
                        numberingId = GroupCounter;
                        groupTagNames.Add(groupTag, numberingId);
                    }
                }
                else
                    numberingId = GroupCounter;
                // The id is replaced in place, so the element keeps its position while its control
                // id changes.
                id.Val.Value = controlId;
                GenericControlRepository.AddOpenXmlMapping(numberingId.ToString(CultureInfo.InvariantCulture),
                    new OpenxmlMapping { ControlId = controlId.ToString(CultureInfo.InvariantCulture) }, false);
            }
            LoggingHelper.LogOperationEnd(typeof(QueryImportBusinessLogic), trace, "SetUniquecontentControlIds");
        }

        /// <summary>
        /// Protected counterpart with the same numbering rule for any OpenXmlElement;
        /// ApplyGroupTemplate reaches it for a cloned control typed OpenXmlElement, while
        /// composite-typed arguments such as rows pick the private overload.
        /// </summary>
        protected void SetUniquecontentControlIds(OpenXmlElement element, bool incrementGroupCounter = true)
        {
            var trace = LoggingHelper.LogOperationStart(typeof(QueryImportBusinessLogic), "SetUniquecontentControlIds");
            var groupTagNames = new Dictionary<string, int>();
            foreach (SdtId id in element.Descendants<SdtId>())
            {
                var controlId = GenericControlRepository.GetNewControlId();
                var code = (id.NextSibling<Tag>() ?? id.PreviousSibling<Tag>()).Val.InnerText.Split(',');
                var codeValue = code.Count() > 1 ? code[1] : code[0];
                var groupTag = GenericControlRepository.EvlenoSchema.GetElementByXsdTag(codeValue).XsdTag.GroupTag;
                int numberingId;
                if (incrementGroupCounter)
                {
                    groupTagNames.TryGetValue(groupTag, out numberingId);
                    if (numberingId == 0)
                    {
                        GroupCounter++;
                        numberingId = GroupCounter;
                        groupTagNames.Add(groupTag, numberingId);
                    }
                }
                else
                    numberingId = GroupCounter;
                id.Val.Value = controlId;
                GenericControlRepository.AddOpenXmlMapping(numberingId.ToString(),
                    new OpenxmlMapping { ControlId = controlId.ToString() }, false);
            }
            LoggingHelper.LogOperationEnd(typeof(QueryImportBusinessLogic), trace, "SetUniquecontentControlIds");
        }

        /// <summary>
        /// Setting unique identifiered for numbering definition
        /// The parameter smartPartGroupElement is used to get the absolute xPath
        /// (needed for updation)
        /// </summary>
        /// <param name="wordprocessingDocument"></param> 
        /// <param name="smartPartGroupElement"></param> 
        private List<string> SetUniquecontentControlIds(WordprocessingDocument wordprocessingDocument, XElement smartPartGroupElement)
        {
            // Works on a template document before it is appended: SdtIds are grouped by the group
            // tag from the first Tag under each id's parent, each group advances GroupCounter
            // once, and every id gets a new control id stored under that number together with the
            // absolute XPath of the data group element. The new ids come back as strings for
            // TemplateProcessEnds; a null document gives an empty list.
            var trace = LoggingHelper.LogOperationStart(GetType(), "SetUniquecontentControlIds");
            var sdtList = new List<string>();
            if (wordprocessingDocument != null)
            {
                // GroupBy keeps the order in which group tags first appear; ids with no Tag share
                // one group under a null key. Example: groups A (two ids) and B (one id) with
                // GroupCounter 10 give keys "11" and "12".
                var sdtElementsByGroup = wordprocessingDocument.MainDocumentPart.Document.Body.Descendants<SdtId>().ToList().GroupBy(id =>
                {
                    if (id != null)
                    {
                        var tag = id.Parent.Descendants<Tag>().FirstOrDefault();
                        if (tag != null)
                        {
                            var codevalues = tag.Val.InnerText.Split(',');
                            var xsdtag = codevalues.Count() > 1 ? codevalues[1] : codevalues[0];
                            var groupTag = new XsdTag(GenericControlRepository.EvlenoSchema.GetElementByXsdTag(xsdtag))
                                .GroupTag;
                            return groupTag;
                        }
                    }
                    return null;
                });
                foreach (var sdtElements in sdtElementsByGroup)
                {
                    GroupCounter++;
                    foreach (SdtId id in sdtElements)
                    {
                        var controlId = GenericControlRepository.GetNewControlId();
                        id.Val = controlId;
                        var strId = id.Val.InnerText;
                        sdtList.Add(strId);
                        var relativeXPath = XmlUtility.GetAbsoluteXPath(smartPartGroupElement);
                        GenericControlRepository.AddOpenXmlMapping(GroupCounter.ToString(CultureInfo.InvariantCulture), new OpenxmlMapping
                        {
                            ControlId = controlId.ToString(CultureInfo.InvariantCulture),
                            SmartPartDataElementXPath = relativeXPath
                        }, false);
                    }
                }
            }
            LoggingHelper.LogOperationEnd(GetType(), trace, "SetUniquecontentControlIds");
            return sdtList;
        }

        // Used to generate the hyperlink references in the generated word document. These references
        // will be accessble from outside (implicit hyperlink) using the alias 'in_hyperlink'
        private static void UpdateHyperlinksReference(WordprocessingDocument wordProcessingDocument, DataContextTag dataContextTag)
        {
            try
            {
                if (dataContextTag == null || string.IsNullOrEmpty(dataContextTag.Hyperlink))
                {
                    return;
                }
                var allSdtElements = wordProcessingDocument.MainDocumentPart.Document.Body.Descendants<SdtElement>();
                // Only controls whose direct parent is a hyperlink element count as explicit
                // hyperlinks.
                var explicitHyperlinks = allSdtElements.ToList().FindAll(sdt => sdt.Parent is DocumentFormat.OpenXml.Wordprocessing.Hyperlink);
                var allRelationShips = wordProcessingDocument.MainDocumentPart.HyperlinkRelationships;
                if (explicitHyperlinks == null)
                    return;
                bool replaced = false;
                bool isMixedHyperlink = false;
                //Note: In Function Statement HyperLink can be Mixed Control for TextDecoration FontBold FontItalic and contain Table.
                //For Mixed Control HyperLink will Navigate to Table Reference.
                //Only Tables are Converted to Hyperlink and other Forms are remain as it is.

                if (explicitHyperlinks.Count > 0)
                {
                    //Case When HyperLinkRef is On Mixed Control
                    foreach (var hyperlink in explicitHyperlinks)
                    {
                        Tag tag = hyperlink.Descendants<Tag>().FirstOrDefault();
                        if (tag != null)
                        {
                            var codevalues = ((string)tag.Val).Split(',');
                            var xsdtag = codevalues.Count() > 1 ? codevalues[1] : codevalues[0];
                            Element hyperlinkElement = dataContextTag.Repository.EvlenoSchema.GetElementByXsdTag(xsdtag);
                            if (hyperlinkElement != null &&
                                !string.IsNullOrEmpty(hyperlinkElement.RefNameAppInfo) &&
                                hyperlinkElement.RefNameAppInfo.ToLower() == "system.id" &&
                                hyperlink.Parent != null && hyperlink.Parent is DocumentFormat.OpenXml.Wordprocessing.Hyperlink)
                            {
                                DocumentFormat.OpenXml.Wordprocessing.Hyperlink hyperlinkEl = hyperlink.Parent as DocumentFormat.OpenXml.Wordprocessing.Hyperlink;
                                if (hyperlinkEl != null)
                                {
                                    var oldRelationShip = allRelationShips.ToList().Find(rel => rel.Id == hyperlinkEl.Id);
                                    if (oldRelationShip != null && dataContextTag != null && !string.IsNullOrEmpty(dataContextTag.Hyperlink))
                                    {
                                        // The new relationship is added before the old one is
                                        // deleted, and the hyperlink element is pointed at the new
                                        // id; replaced then prevents the wrapping pass below.
                                        var hyperlinkRel = wordProcessingDocument.MainDocumentPart.AddHyperlinkRelationship(new Uri(dataContextTag.Hyperlink), true);
                                        wordProcessingDocument.MainDocumentPart.DeleteReferenceRelationship(oldRelationShip.Id);
                                        hyperlinkEl.Id = hyperlinkRel.Id;
                                        replaced = true;
                                    }
                                }
                            }
                        }

                    }
                }
                else
                {
                    //Case When HyperLink is On UnMixed Control: update the existing HYPERLINK field codes
                    var implicitHyperlinks = allSdtElements.ToList().FindAll(sdt => sdt.Parent != null && sdt.Parent is Paragraph);
                    if (implicitHyperlinks != null && implicitHyperlinks.Count > 0)
                    {
                        foreach (var hyperlink in implicitHyperlinks)
                        {
                            Tag tag = hyperlink.Descendants<Tag>().FirstOrDefault();
                            if (tag == null)
                                continue;
                            string[] codes = tag.Val.InnerText.Split(',');
                            var xsdTag = codes.Count() > 1 ? codes[1] : codes[0];
                            Element hyperlinkElement = dataContextTag.Repository.EvlenoSchema.GetElementByXsdTag(xsdTag);
                            if (hyperlinkElement != null
                                && !String.IsNullOrEmpty(hyperlinkElement.RefNameAppInfo)
                                && hyperlinkElement.RefNameAppInfo.ToLower() == "system.id")
                            {
                                var runs = hyperlink.Parent.Descendants<Run>().ToList();
                                if (runs != null && runs.Count != 0 && dataContextTag != null && !string.IsNullOrEmpty(dataContextTag.Hyperlink))
                                {
                                    // The new field code has the form ' HYPERLINK "target"', with
                                    // a leading space, and replaces the first field code in each
                                    // run whose text contains HYPERLINK.
                                    var fieldCodeText = string.Format(" {0} \"{1}\"", "HYPERLINK", dataContextTag.Hyperlink);
                                    foreach (var run in runs)
                                    {
                                        if (run.HasChildren)
                                        {
                                            var fieldCodes = run.Descendants<FieldCode>().ToList();
                                            if (fieldCodes.Count > 0)
                                            {
                                                var fieldCode = fieldCodes.FirstOrDefault();
                                                if (fieldCode != null && fieldCode.InnerText.Contains("HYPERLINK"))
                                                {
                                                    var newFieldCode = new FieldCode(fieldCodeText);
                                                    run.RemoveChild(fieldCode);
                                                    run.AppendChild(newFieldCode);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // After the field-code case replaced stays false, so this wrapping pass also runs
                // after field codes were rewritten.
                if (allSdtElements.Count() > 0 && !replaced && !isMixedHyperlink)
                {
                    foreach (var hyperlink in allSdtElements)
                    {
                        // Errors for one control are swallowed, so the remaining controls are
                        // still processed.
                        try
                        {
                            // Get the Tag xml element
                            Tag tag = hyperlink.Descendants<Tag>().FirstOrDefault();
                            if (tag == null)
                            {
                                continue;
                            }

                            // Get the related Xsd noed
                            string[] codes = tag.Val.InnerText.Split(',');
                            var xsdTag = codes.Count() > 1 ? codes[1] : codes[0];
                            Element hyperlinkElement = dataContextTag.Repository.EvlenoSchema.GetElementByXsdTag(xsdTag);
                            if (hyperlinkElement != null
                                && !String.IsNullOrEmpty(hyperlinkElement.RefNameAppInfo)
                                && hyperlinkElement.RefNameAppInfo.ToLower() == "system.id")
                            {
                                OpenXmlElement hyperlinkParent = hyperlink.Parent;
                                if (hyperlinkParent == null)
                                    continue;
                                // Each wrapped control gets its own relationship to the same
                                // Hyperlink target.
                                string hyperlinkRel = wordProcessingDocument.MainDocumentPart.AddHyperlinkRelationship(new Uri(dataContextTag.Hyperlink), true).Id;
                                var tempDataContextTag = hyperlinkParent.Parent;
                                // Control placed in a row: a copy of its first cell gets an
                                // emptied paragraph holding the hyperlink with a cloned control,
                                // the cell copy goes before the control, the clone's content cell
                                // receives the original paragraph's children, and the original
                                // control is removed.
                                if (hyperlinkParent is TableRow)
                                {
                                    var hyperlinkNode = new DocumentFormat.OpenXml.Wordprocessing.Hyperlink(new Run(new RunProperties(new RunStyle { Val = "Hyperlink" })))
                                    {
                                        History = OnOffValue.FromBoolean(true),
                                        Id = hyperlinkRel,
                                    };
                                    var currentTableCell = hyperlink.Descendants<TableCell>().FirstOrDefault();
                                    if (currentTableCell != null)
                                    {
                                        var cloneTableDataCell = currentTableCell.Clone() as TableCell;
                                        if (cloneTableDataCell != null)
                                        {
                                            var paragaraph = cloneTableDataCell.Descendants<Paragraph>().FirstOrDefault();
                                            if (paragaraph != null)
                                            {
                                                var allParagraphElements = paragaraph.ChildElements.ToList();
                                                paragaraph.RemoveAllChildren();
                                                var clonedSdtElement = hyperlink.CloneNode(true);
                                                hyperlinkNode.AppendChild(clonedSdtElement);
                                                paragaraph.AppendChild(hyperlinkNode);

                                                hyperlinkParent.InsertBefore(cloneTableDataCell, hyperlink);
                                                var cloneSdtContentCell = clonedSdtElement.Descendants<SdtContentCell>().FirstOrDefault();
                                                if (cloneSdtContentCell != null)
                                                {
                                                    cloneSdtContentCell.RemoveAllChildren();
                                                    cloneSdtContentCell.Append(allParagraphElements);
                                                }
                                                hyperlinkParent.RemoveChild(hyperlink);
                                            }
                                        }
                                    }
                                }
                                else if (hyperlinkParent is Paragraph && tempDataContextTag is TableCell)
                                {
                                    var currentTableCell = tempDataContextTag as TableCell;
                                    var currentSdtElement = hyperlinkParent.Descendants<SdtElement>().FirstOrDefault();
                                    hyperlinkParent.RemoveChild(currentSdtElement);
                                    var hyperlinkNode = new DocumentFormat.OpenXml.Wordprocessing.Hyperlink(new Run(new RunProperties(new RunStyle { Val = "Hyperlink" })))
                                    {
                                        History = OnOffValue.FromBoolean(true),
                                        Id = hyperlinkRel,
                                    };
                                    if (currentTableCell != null)
                                    {
                                        currentTableCell.RemoveChild(hyperlinkParent);
                                        hyperlinkNode.Append(currentSdtElement);
                                        hyperlinkParent.Append(hyperlinkNode);
                                        currentTableCell.Append(hyperlinkParent);
                                    }
                                }
                                else if (hyperlinkParent is Body)
                                {
                                    var hyperlinkNode = new DocumentFormat.OpenXml.Wordprocessing.Hyperlink(new Run(new RunProperties(new RunStyle { Val = "Hyperlink" })))
                                    {
                                        History = OnOffValue.FromBoolean(true),
                                        Id = hyperlinkRel,
                                    };

                                    var clonedSdtElement = hyperlink.CloneNode(true);
                                    var sdtContentBlock = clonedSdtElement.Descendants<SdtContentBlock>().FirstOrDefault();
                                    if (sdtContentBlock != null)
                                    {
                                        var paragraph = sdtContentBlock.Descendants<Paragraph>().FirstOrDefault();
                                        if (paragraph != null)
                                        {
                                            sdtContentBlock.RemoveChild(paragraph);
                                            var contentParagraph = paragraph.ChildElements.ToList();
                                            //When document have multiple Hyperlinks With Tables in sequence it breaks
                                            //Hence removing All ParagraphContials to Avoid Parent element care of table Row
                                            paragraph.RemoveAllChildren();
                                            //give reference to copy all run styles
                                            hyperlinkNode.AppendChild(clonedSdtElement);                               
                                            paragraph.AppendChild(hyperlinkNode);
                                            hyperlinkParent.InsertBefore(paragraph, hyperlink);

                                            //Rebuilding the Paragraph properly to avoid erased formatting for Fn of Hyperlink
                                            contentParagraph.RemoveAll(p => p is ParagraphProperties);
                                            sdtContentBlock.RemoveAllChildren();
                                            sdtContentBlock.Append(contentParagraph);
                                            hyperlinkParent.RemoveChild(hyperlink);
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other parent: a clone of the control is wrapped in the
                                    // hyperlink in place and the original removed.
                                    var hyperlinkNode = new Hyperlink(new Run(new RunProperties(new RunStyle {Val = "Hyperlink"})))
                                    {
                                        History = OnOffValue.FromBoolean(true),
                                        Id = hyperlinkRel,
                                    };
                                    if (hyperlinkNode == null) continue;
                                    var clonedSdtElement = hyperlink.CloneNode(true);
                                    hyperlinkNode.AppendChild(clonedSdtElement);
                                    hyperlinkParent.InsertBefore(hyperlinkNode, hyperlink);
                                    hyperlinkParent.RemoveChild(hyperlink);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(QueryImportBusinessLogic), ex);
            }
        }

        /// <summary>
        /// Wraps one control in a hyperlink whose target is the import context's HyperlinkUri with
        /// "{0}" replaced by the mapping's Value, but only when the control's tag maps to a
        /// "system.id" element. Its run formatting is replaced by the Hyperlink style and its
        /// structure is rearranged by parent type: row, paragraph in a cell, body, or other. Any
        /// exception is swallowed and leaves the document as far as it got.
        /// </summary>
        public static void CreateHyperLinkReferenceControl(WordprocessingDocument wordProcessingDocument, DataContextTag dataContextTag, SdtElement control, DataToTemplateMapping dataToTemplateMapping)
        {
            try
            {
                // Get the Tag xml element
                Tag tag = control.Descendants<Tag>().FirstOrDefault();
                if (tag == null)
                {
                    return;
                }

                // Get the repective Hyperlink related xsdtag values
                string[] codes = tag.Val.InnerText.Split(',');
                var xsdTag = codes.Count() > 1 ? codes[1] : codes[0];
                Element hyperlinkElement = dataContextTag.Repository.EvlenoSchema.GetElementByXsdTag(xsdTag);
                if (hyperlinkElement == null
                    || String.IsNullOrEmpty(hyperlinkElement.RefNameAppInfo)
                    || hyperlinkElement.RefNameAppInfo.ToLower() != "system.id")
                {
                    return;
                }

                OpenXmlElement currenTagParent = control.Parent;
                if (currenTagParent == null)
                    return;
                // Without a HyperlinkUri the Uri constructor receives null and throws, so the
                // empty catch returns with the control unchanged.
                string hyperlinkRel = wordProcessingDocument.MainDocumentPart.AddHyperlinkRelationship(new Uri(dataContextTag.Repository?.DataImportContext?.HyperlinkUri.Replace("{0}", dataToTemplateMapping.Value)), true).Id;
                var hyperlink = new DocumentFormat.OpenXml.Wordprocessing.Hyperlink(new Run(new RunProperties(new RunStyle { Val = "Hyperlink" })))
                {
                    History = OnOffValue.FromBoolean(true),
                    Id = hyperlinkRel,
                };
                var tempDataContextTag = currenTagParent.Parent;
                if (currenTagParent is TableRow)
                {
                    //Case When Hyperlink is a Checkbox, font formatting get erased.
                    //Hence Applying Hyperlink Style to each Run. Fix for Checkbox.
                    foreach (Run run in control.Descendants<Run>())
                    {
                        // Each run's properties are replaced wholesale, so bold, italic and other
                        // run formatting inside the control is dropped for the Hyperlink style.
                        run.RunProperties = new RunProperties() { RunStyle = new RunStyle() { Val = "Hyperlink" } };
                    }

                    var tableDataCell = control.Descendants<TableCell>().FirstOrDefault();
                    Paragraph paragraph = tableDataCell != null ? tableDataCell.Descendants<Paragraph>().FirstOrDefault() : null;
                    // Removing the table cells from the cell's parent detaches that cell, so it
                    // can be inserted into the row just before the control.
                    tableDataCell?.Parent.RemoveAllChildren<TableCell>();
                    if (paragraph == null)
                        return;
                    var paragraphChildren = paragraph.ChildElements.ToList();
                    paragraph.RemoveAllChildren();
                    // The control is then moved from the row into the hyperlink in the cell's
                    // emptied paragraph, and its content cell receives that paragraph's former
                    // children.
                    currenTagParent.InsertBefore(tableDataCell, control);
                    currenTagParent.RemoveChild(control);
                    hyperlink.AppendChild(control);
                    paragraph.AppendChild(hyperlink);
                    var sdtContentCell = control.Descendants<SdtContentCell>().FirstOrDefault();
                    if (sdtContentCell != null)
                    {
                        sdtContentCell.RemoveAllChildren();
                        sdtContentCell.Append(paragraphChildren);
                    }
                }
                else if (currenTagParent is Paragraph && tempDataContextTag is TableCell)
                {
                    // The cell's first control leaves the paragraph and moves into the hyperlink;
                    // the paragraph is then appended back at the end of the cell.
                    var currentTableCell = tempDataContextTag as TableCell;
                    var currentSdtElement = currenTagParent.Descendants<SdtElement>().FirstOrDefault();
                    currenTagParent.RemoveChild(currentSdtElement);
                    foreach (Run run in control.Descendants<Run>())
                    {
                        run.RunProperties = new RunProperties() { RunStyle = new RunStyle() { Val = "Hyperlink" } };
                    }

                    currentTableCell.RemoveChild(currenTagParent);
                    hyperlink.Append(currentSdtElement);
                    currenTagParent.Append(hyperlink);
                    currentTableCell.Append(currenTagParent);
                }
                else if (currenTagParent is Body)
                {
                    foreach (Run run in control.Descendants<Run>())
                    {
                        run.RunProperties = new RunProperties() { RunStyle = new RunStyle() { Val = "Hyperlink" } };
                    }
                    var sdtContentBlock = control.Descendants<SdtContentBlock>().FirstOrDefault();
                    var paragraph = sdtContentBlock != null ? sdtContentBlock.Descendants<Paragraph>().FirstOrDefault() : null;
                    if (paragraph == null)
                        return;
                    // The first paragraph of the content block is taken out and emptied; it then
                    // goes into the body before the control and holds the hyperlink that contains
                    // the control.
                    sdtContentBlock.RemoveChild(paragraph);

                    var contents = paragraph.ChildElements.ToList();
                    paragraph.RemoveAllChildren();
                    currenTagParent.InsertBefore(paragraph, control);
                    currenTagParent.RemoveChild(control);
                    hyperlink.AppendChild(control);
                    paragraph.AppendChild(hyperlink);
                    // The content block gets the paragraph's former children back, including its
                    // paragraph properties.
                    sdtContentBlock.RemoveAllChildren();
                    sdtContentBlock.Append(contents);
                }
                else
                {
                    //Case When Hyperlink is a Checkbox, font formatting get erased.
                    //Hence Applying Hyperlink Style to each Run. Fix for Checkbox.
                    foreach (Run run in control.Descendants<Run>())
                    {
                        run.RunProperties = new RunProperties() { RunStyle = new RunStyle() { Val = "Hyperlink" } };
                    }
                    // Other parents, such as a paragraph outside a cell: the hyperlink takes the
                    // control's place and the control moves inside it.
                    currenTagParent.InsertBefore(hyperlink, control);
                    currenTagParent.RemoveChild(control);
                    hyperlink.AppendChild(control);
                }
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Generates the document for the imported data and returns the import context of the service
        /// </summary>
        /// <param name="xDocument">
        /// The imported data
        /// </param>
        /// <param name="allDescendents">
        /// All elements of the imported data
        /// </param>
        /// <param name="cultureName">
        /// System.String
        /// </param>
        /// <param name="fromService">
        /// Whether the call comes from the service
        /// </param>
        public override ServiceDataImportContext ImportToFile(XDocument xDocument, List<XElement> allDescendents, string cultureName, bool fromService = false)
        {
            // Runs the whole import on one document: the repository's file is opened through
            // OpenXmlHelper with a memory stream, all group templates are applied, and the service
            // import context is read with LastUniquiMax copied from the repository. For reporting
            // runs content controls are removed. Numbering is arranged and the hyperlink style
            // added before the document is closed. Any exception gives null; the document provider
            // and OpenXmlHelper's document are disposed in every case.
            try
            {
                var dataImportContext = GenericControlRepository.DataImportContext;
                string fileName = GenericControlRepository.FileToImport;
                // Numbering and group keys continue from the counter stored in the import context
                // instead of restarting at zero.
                GroupCounter = dataImportContext.GroupCounter;

                CultureInfo currentCulture;
                if (fromService)
                {
                    // A null or unknown culture name throws here, and the catch below turns that
                    // into a null result.
                    currentCulture = new CultureInfo(cultureName);
                    ResourceReaderUtility.InitializeResourceManager(Assembly.GetExecutingAssembly(), GenericControlRepository.OfficeVersion, ResourceNamespaceOffice14, ResourceNamespaceOffice15, ResourceNamespaceOffice16);
                    LanguagePack.InitializeLanguageResource(Assembly.GetExecutingAssembly(), TFSNames);
                    ResourceReaderUtility.SetCulture(currentCulture);
                }
                using (var stream = new MemoryStream())
                {
                    using (var document = OpenXmlHelper.GetDocument(stream, fileName))
                    {
                        // Page width comes from the import context and is handed down to each
                        // group's DataContextTag.
                        this.ApplyAllGroupTemplates(DynamicTemplates, document, this._DataSource, xDocument, allDescendents, dataImportContext.PageWidth);
                        ServiceDataImportContext serviceDataImportContext = GenericControlRepository.GetServiceDataImportContext();
                        serviceDataImportContext.LastUniquiMax = GenericControlRepository.EvlenoProperty.LastUniqueMax;
                        if (GenericControlRepository.IsReportingProcess)
                        {
                            // Runs after templating and before numbering is arranged, so those
                            // later steps see the document without controls.
                            RemoveContentControls(document);
                        }

                        // Arrange the work book grid spans
                        XmlUtility.ArrangeNumberingPart(document);
                        CustomStylesPart.AddHyperLinkStyle(document);
                        // The document is closed inside the using block, before the context is
                        // returned.
                        document.Close();

                        return serviceDataImportContext;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                return null;
            }
            finally
            {
                this.DocumentProvider.Dispose();
                OpenXmlHelper.DisposeDocument();
            }
        }

        /// <summary>
        /// Strips content controls in three passes, block controls, then cell controls, then run
        /// controls, leaving their content where the control was. Each pass lists its controls with
        /// ToList before changing the tree, and any exception is logged, ending the removal at that
        /// point.
        /// </summary>
        private static void RemoveContentControls(WordprocessingDocument document)
        {
            try
            {
                Body documentBody = document.MainDocumentPart.Document.Body;
                if (documentBody != null)
                {
                    //Remove Block Controls
                    List<SdtBlock> sdtBlocks = documentBody.Descendants().OfType<SdtBlock>().ToList();
                    if (sdtBlocks.Count > 0)
                    {
                        foreach (var block in sdtBlocks)
                        {
                            var blockParent = block.Parent;
                            // A block control in a row is replaced by a copy of its first table
                            // cell, after that cell's SdtContentText element has been removed.
                            if (blockParent is TableRow)
                            {
                                var cell = block.Descendants().OfType<TableCell>().FirstOrDefault();
                                if (cell != null)
                                {
                                    var sdtContentText = cell.Descendants().OfType<SdtContentText>().FirstOrDefault();
                                    if (sdtContentText != null)
                                    {
                                        cell.RemoveChild(sdtContentText);
                                    }

                                    var cloneCell = cell.Clone() as TableCell;
                                    blockParent.ReplaceChild(cloneCell, block);
                                }
                            }
                            else if (blockParent is TableCell)
                            {
                                // A block control inside a cell: its content element's children
                                // are copied to the end of the cell, up to the first ListItem, and
                                // the control is removed.
                                var contentElement = GetContentElementForReadOnlyReports(block);
                                if (contentElement != null)
                                {
                                    var sdtContentText = contentElement.Descendants().OfType<SdtContentText>().FirstOrDefault();
                                    if (sdtContentText != null)
                                    {
                                        contentElement.RemoveChild(sdtContentText);
                                    }

                                    foreach (var TableCellDesc in contentElement.ChildElements)
                                    {
                                        // Copying stops at the first ListItem, so the entries of a
                                        // drop-down list are not copied into the cell.
                                        if (TableCellDesc is ListItem) break;
                                        OpenXmlElement cloneCell = TableCellDesc.Clone() as OpenXmlElement;
                                        if (cloneCell != null)
                                            blockParent.AppendChild(cloneCell);
                                    }
                                    blockParent.RemoveChild(block);
                                }
                            }
                            else if (blockParent is Body)
                            {
                                // A block control in the body is replaced by copies of its content
                                // block's children, inserted in order before it.
                                var contentBlock = block.ChildElements.OfType<SdtContentBlock>().FirstOrDefault();
                                if (contentBlock != null)
                                {
                                    foreach (var contentBlockDesc in contentBlock.ChildElements)
                                    {
                                        OpenXmlElement cloneBlock = contentBlockDesc.Clone() as OpenXmlElement;
                                        documentBody.InsertBefore(cloneBlock, block);
                                    }
                                    documentBody.RemoveChild(block);
                                }
                            }
                            else
                            {
                                // Any other parent: the block control is replaced by a copy of its
                                // first run, so further runs inside it are dropped.
                                var containingRun = block.Descendants().OfType<Run>().FirstOrDefault();
                                if (containingRun != null)
                                {
                                    var cloneRun = containingRun.Clone() as Run;
                                    if (blockParent != null)
                                        blockParent.ReplaceChild(cloneRun, block);
                                }
                            }
                        }
                    }
                    //Remove Cell Controls
                    List<SdtCell> sdtCells = documentBody.Descendants().OfType<SdtCell>().ToList();
                    if (sdtCells.Count > 0)
                    {
                        foreach (var cell in sdtCells)
                        {
                            var cellParent = cell.Parent;
                            // A cell control in a row or a hyperlink becomes a copy of its first
                            // table cell; continue skips the body and run cases for it.
                            if (cellParent is TableRow || cellParent is DocumentFormat.OpenXml.Wordprocessing.Hyperlink)
                            {
                                var cells = cell.Descendants().OfType<TableCell>().FirstOrDefault();
                                if (cells != null)
                                {
                                    var sdtContentText = cells.Descendants().OfType<SdtContentText>().FirstOrDefault();
                                    if (sdtContentText != null)
                                    {
                                        cells.RemoveChild(sdtContentText);
                                    }

                                    var cloneCell = cells.Clone() as TableCell;
                                    cellParent.ReplaceChild(cloneCell, cell);
                                    continue;
                                }
                            }
                            // A cell control with no inner table cell falls through to here: in
                            // the body it becomes its first paragraph, elsewhere its first run.
                            if (cellParent is Body)
                            {
                                var paragraph = cell.Descendants().OfType<Paragraph>().FirstOrDefault();
                                if (paragraph != null)
                                {
                                    var cloneCell = paragraph.Clone() as Paragraph;
                                    if (cloneCell != null)
                                        cellParent.ReplaceChild(cloneCell, cell);
                                }
                            }
                            else
                            {
                                var containingRun = cell.Descendants().OfType<Run>().FirstOrDefault();
                                if (containingRun != null)
                                {
                                    var cloneRun = containingRun.Clone() as Run;
                                    if (cellParent != null)
                                        cellParent.ReplaceChild(cloneRun, cell);
                                }
                            }
                        }
                    }
                    //Remove Run Controls
                    List<SdtRun> sdtRuns = documentBody.Descendants().OfType<SdtRun>().ToList();
                    if (sdtRuns.Count > 0)
                    {
                        foreach (var run in sdtRuns)
                        {
                            var runParent = run.Parent;
                            var contentRun = run.ChildElements.OfType<SdtContentRun>().FirstOrDefault();
                            if (contentRun != null)
                            {
                                var childrens = contentRun.ChildElements;
                                // When the control's content holds no runs, its children are
                                // copied into the body before the control's parent and that parent
                                // is removed from the body, so it must be a direct child of the
                                // body.
                                if (!childrens.OfType<Run>().Any())
                                {
                                    foreach (var children in childrens)
                                    {
                                        var cloneChildren = children.Clone() as OpenXmlElement;
                                        documentBody.InsertBefore(cloneChildren, runParent);
                                    }
                                    documentBody.RemoveChild(runParent);
                                }
                                else
                                {
                                    // Otherwise each child is copied before the control in its
                                    // parent and the control is removed; the copies are cast to
                                    // Run, so non-run children come out as null.
                                    foreach (var children in childrens)
                                    {
                                        if (children != null)
                                        {
                                            var cloneChildren = children.Clone() as Run;
                                            if (runParent != null)
                                                runParent.InsertBefore(cloneChildren, run);
                                        }
                                    }
                                    if (runParent != null)
                                        runParent.RemoveChild(run);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(QueryImportBusinessLogic), ex);
            }
        }

        /// <summary>
        /// Chooses what RemoveContentControls keeps for a block control in a cell, in this order:
        /// SdtContentBlock, else SdtContentRun. A table cell directly under that element, or else
        /// directly under SdtContentCell, replaces it. When nothing was found,
        /// SdtContentDropDownList is used. No match gives null, and the caller then leaves the
        /// control in place.
        /// </summary>
        private static OpenXmlElement GetContentElementForReadOnlyReports(SdtBlock block)
        {
            OpenXmlElement contentElement;TableCell tableCellWord = null;
            contentElement = block.Descendants<SdtContentBlock>().FirstOrDefault();
            var sdtContentCell = block.Descendants<SdtContentCell>().FirstOrDefault();
            if (contentElement == null)
            {
                var sdtContentRun = block.Descendants<SdtContentRun>().FirstOrDefault();
                if (sdtContentRun != null)
                    contentElement = sdtContentRun;
            }
            if (contentElement != null)
            {
                tableCellWord = contentElement.ChildElements.OfType<TableCell>().FirstOrDefault();
            }
            else if (sdtContentCell != null)
            {
                tableCellWord = sdtContentCell.ChildElements.OfType<TableCell>().FirstOrDefault();
            }
            // A cell found under SdtContentCell is returned even when no content block or content
            // run exists.
            if (tableCellWord != null)
                contentElement = tableCellWord;
            if (contentElement == null)
            {
                var tableblockbullet = block.Descendants().OfType<SdtContentDropDownList>().FirstOrDefault();
                if (tableblockbullet != null)
                    contentElement = tableblockbullet;
            }
            return contentElement;
        }
    }
}

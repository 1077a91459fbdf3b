/*
 * Builds a Word table from tabular values and merges content rendered from separate Word packages
 * into the target package. CreateTableInControl opens a blank-table package from an overload and
 * fills one row per dictionary entry, cloning the last row for each new key. Plain values become a
 * single text run. HTML values are rendered into their own document, renumbered, and passed to
 * AppendIntoCurrentPackage, which appends cloned body elements to the cell and then merges styles,
 * glossary, numbering and images through AppendParts and the Move helpers. ArrangeNumberingPart
 * puts abstract numbering definitions ahead of numbering instances.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;
using HtmlToOpenXml;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml.Linq;
using W = DocumentFormat.OpenXml.Wordprocessing;



namespace EVLENO.Utility
{
    public static partial class XmlUtility
    {
        #region Public Methods
        /// <summary>
        /// Create table for tabular document
        /// </summary>
        public static string CreateTableInControl(List<string> columnsForTable, Assembly executingAssembly, Dictionary<int, List<CellData>> tabularValues
            , string resourcePath, bool? isTabularHtml, bool saveNumbering, int? uniqueCodeForNumberId = null)
        {
            // The overload's result is opened as the package to fill and is also the return value,
            // so a null tabularValues yields the blank table unchanged.
            var docOpenXml = CreateTableInControl(columnsForTable, executingAssembly, resourcePath, uniqueCodeForNumberId);
            if (tabularValues == null)
                return docOpenXml;

            // Add data(controls and texts) to blank table with specific style
            using (WordprocessingDocument doc = WordprocessingDocument.Open(docOpenXml, true))
            {
                // Only the first table directly under the body is filled; nested or later tables
                // are ignored, and a body without a table returns the blank package.
                var tbl = doc.MainDocumentPart.Document.Body.ChildElements.OfType<Table>().FirstOrDefault();
                if (tbl == null)
                    return docOpenXml;

                foreach (var keyValue in tabularValues)
                {
                    var rowId = keyValue.Key;
                    var cellsContent = keyValue.Value;
                    // Each key reads the current last row, so rows come out in dictionary
                    // enumeration order. Key 1 reuses the template row in place; every other key
                    // clones the last row, content included, and inserts the clone after it,
                    // making it the last row for the next key.
                    var tr = tbl.ChildElements.OfType<TableRow>().ToList().LastOrDefault();
                    TableRow tableRow;
                    if (rowId == 1)
                        tableRow = tr;
                    else
                    {
                        tableRow = (TableRow)tr.Clone();
                        tr.InsertAfterSelf(tableRow);
                    }

                    foreach (var cellContent in cellsContent)
                    {
                        var tableCells = tableRow.ChildElements.OfType<TableCell>().ToList();
                        // The value's list position picks the cell, offset by one so the row's
                        // first cell is never written. For example, three values fill cells 1, 2
                        // and 3.
                        var cellIndex = cellsContent.IndexOf(cellContent);
                        var currentRow = (TableCell)tableCells[cellIndex + 1];
                        if (currentRow == null)
                            continue;
                        var tempContent = cellContent.Value;
                        var isValueHtml = HtmlUtility.IsValueHtml(tempContent);
                        // Every child of the cell is removed before the new content goes in,
                        // including any cell properties element.
                        currentRow.ChildElements.ToList().ForEach(e => e.Parent.RemoveChild(e));
                        if (!isValueHtml)
                        {
                            // Value is text
                            currentRow.Append(new Paragraph(new Run(new DocumentFormat.OpenXml.Wordprocessing.Text(tempContent))));
                        }
                        else
                        {
                            // Value is html
                            tempContent = HtmlUtility.ModifyEmptyParagraph(tempContent, true);
                            // The HTML is rendered into a separate in-memory document so that its
                            // body and related parts can be merged into this package below.
                            using (WordprocessingDocument newDoc = GetDocumentForRichUsingHtml(HtmlUtility.TabularFieldHtmlStylesValidation(tempContent), tempContent, null, executingAssembly,
                                saveNumbering, resourcePath, isTabularHtml, uniqueCodeForNumberId))
                            {
                                // The numbering id is the text concatenation of the code, the row
                                // key and the cell index. For example, code 5, row 2 and cell 3
                                // give "523", which is 523. A null code contributes nothing,
                                // giving "23". If the text does not parse as an int, for instance
                                // because it is too long, numbering processing is skipped.
                                var numId = string.Concat(uniqueCodeForNumberId.ToString(), rowId, cellIndex);
                                int num;
                                if (int.TryParse(numId, out num))
                                    DoNumberingProcessing(newDoc, saveNumbering, num);

                                AppendIntoCurrentPackage(currentRow, newDoc, doc);
                            }
                        }
                    }
                }
            }
            return docOpenXml;
        }

        /// <summary>
        /// Rebuilds the numbering root so that all abstract definitions come before all instances,
        /// keeping the relative order within each group. Other children stay in front of them.
        /// Missing parts return quietly, and exceptions are logged rather than rethrown.
        /// </summary>
        public static void ArrangeNumberingPart(WordprocessingDocument document)
        {
            try
            {
                if (document == null || document.MainDocumentPart == null || document.MainDocumentPart.NumberingDefinitionsPart == null || document.MainDocumentPart.NumberingDefinitionsPart.Numbering == null)
                    return;
                List<NumberingInstance> numberingInstances = document.MainDocumentPart.NumberingDefinitionsPart.Numbering.Descendants<NumberingInstance>().ToList();
                List<AbstractNum> abstractNum = document.MainDocumentPart.NumberingDefinitionsPart.Numbering.Descendants<AbstractNum>().ToList();
                // Both lists are captured before removal, so the detached elements can be appended
                // back in the new order.
                document.MainDocumentPart.NumberingDefinitionsPart.Numbering.RemoveAllChildren<NumberingInstance>();
                document.MainDocumentPart.NumberingDefinitionsPart.Numbering.RemoveAllChildren<AbstractNum>();
                document.MainDocumentPart.NumberingDefinitionsPart.Numbering.Append(abstractNum);
                document.MainDocumentPart.NumberingDefinitionsPart.Numbering.Append(numberingInstances);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Appends the reference document's body into referenceElement (a table cell when called
        /// from CreateTableInControl), then copies the parts that body relies on into
        /// currentDocument.
        /// </summary>
        private static void AppendIntoCurrentPackage(OpenXmlElement referenceElement, WordprocessingDocument referenceDocument, WordprocessingDocument currentDocument)
        {
            var logId = LoggingHelper.LogOperationStart(typeof(XmlUtility), "AppendIntoCurrentPackage");
            var xmlElements = referenceDocument.MainDocumentPart.Document.Body.Elements();
            if (xmlElements == null)
            {
                LoggingHelper.LogOperationEnd(typeof(XmlUtility), logId, "AppendIntoCurrentPackage");
                return;
            }
            // Clones are appended so the reference document's own tree is left intact when the
            // caller disposes it.
            var elements = xmlElements.Select(item => item.Clone() as OpenXmlElement).ToList();
            var openXmlPartList = GetIdPairParts(referenceDocument);
            // The body's section properties describe the source document's page layout and are
            // dropped so they do not end up inside the target element.
            var lastElement = elements.LastOrDefault(elem => elem is W.SectionProperties);
            if (lastElement != null)
                elements.Remove(lastElement);

            referenceElement.Append(elements);
            AppendParts(openXmlPartList, currentDocument);
        }

        /// <summary>
        /// Collects every part reachable from the package through relationships, recursing into
        /// each part's own parts.
        /// </summary>
        private static HashSet<IdPartPair> GetIdPairParts(WordprocessingDocument doc)
        {
            var partList = new HashSet<IdPartPair>();
            foreach (var part in doc.Parts)
            {
                AddPart(partList, part);
            }
            return partList;
        }

        private static void AddPart(HashSet<IdPartPair> partList, IdPartPair part)
        {
            // The set check stops recursion when the same pair is reached through more than one
            // path, so each pair is visited once.
            if (partList.Contains(part))
            {
                return;
            }
            partList.Add(part);
            foreach (var subPart in part.OpenXmlPart.Parts)
            {
                AddPart(partList, subPart);
            }
        }

        /// <summary>
        /// Dispatches on the exact part type. Only the main styles part at "/word/styles.xml" is
        /// merged here, while the glossary's styles go through MoveGlossaryPart. Numbering is
        /// merged into the target's numbering part, and images are copied as new image parts. Other
        /// part types are not copied.
        /// </summary>
        private static void AppendParts(HashSet<IdPartPair> openXmlParts, WordprocessingDocument currentDocument)
        {
            // Image references are repointed only when the collected set contains a main document
            // part.
            var mainPartPair = openXmlParts.ToList().Find(id => id.OpenXmlPart is MainDocumentPart);
            foreach (var idpPart in openXmlParts)
            {
                OpenXmlPart openXmlPart = idpPart.OpenXmlPart;
                var partUri = openXmlPart.Uri.ToString();
                var mainDocPart = currentDocument.MainDocumentPart;
                if (openXmlPart.GetType() == typeof(StyleDefinitionsPart))
                {
                    if (partUri == "/word/styles.xml")
                    {
                        StyleDefinitionsPart stylePart = mainDocPart.StyleDefinitionsPart ?? mainDocPart.AddNewPart<StyleDefinitionsPart>();
                        MoveStyle(openXmlPart, stylePart);
                    }
                    continue;
                }
                if (openXmlPart.GetType() == typeof(GlossaryDocumentPart))
                {
                    GlossaryDocumentPart glossayrPart = mainDocPart.GlossaryDocumentPart ?? mainDocPart.AddNewPart<GlossaryDocumentPart>();
                    MoveGlossaryPart(openXmlPart, glossayrPart);
                    continue;
                }
                // Read on each pass, so a numbering part added in an earlier iteration is the one
                // later image copies attach to.
                var numberingDefinitionPart = mainDocPart.NumberingDefinitionsPart;
                if (openXmlPart.GetType() == typeof(NumberingDefinitionsPart))
                {
                    NumberingDefinitionsPart numberingPart = numberingDefinitionPart ?? mainDocPart.AddNewPart<NumberingDefinitionsPart>();
                    MoveNumberingPart(openXmlPart, numberingPart);
                }
                else if (openXmlPart.GetType() == typeof(ImagePart))
                {
                    var imagePartFrom = openXmlPart as ImagePart;
                    if (imagePartFrom == null)
                        continue;
                    var parentPart = imagePartFrom.GetParentParts().FirstOrDefault();
                    var contentType = imagePartFrom.ContentType;
                    ImagePart newImagePart = null;
                    // The copy is placed under the same kind of parent the source image had;
                    // images under any other parent are skipped.
                    if (parentPart is MainDocumentPart)
                        newImagePart = mainDocPart.AddImagePart(contentType);
                    else if (parentPart is NumberingDefinitionsPart)
                        newImagePart = numberingDefinitionPart.AddImagePart(contentType);

                    if (newImagePart == null)
                        continue;

                    // The image bytes are streamed into the new part, and the source stream is
                    // closed once fed.
                    var stream = imagePartFrom.GetStream();
                    newImagePart.FeedData(stream);
                    stream.Close();
                    if (mainPartPair.OpenXmlPart != null)
                    {
                        // The new part's relationship is searched under the main part first, then
                        // under the numbering part. The referencing element found by
                        // GetElementForRelationshipId is updated to that id, whether it is a VML
                        // ImageData or a DrawingML Blip.
                        var relation = mainDocPart.Parts.FirstOrDefault(p => p.OpenXmlPart == newImagePart) ?? numberingDefinitionPart.Parts.FirstOrDefault(p => p.OpenXmlPart == newImagePart);
                        var elem = GetElementForRelationshipId(mainDocPart, parentPart, idpPart);
                        if (elem is DocumentFormat.OpenXml.Vml.ImageData)
                            (elem as DocumentFormat.OpenXml.Vml.ImageData).RelationshipId = relation.RelationshipId;
                        else if (elem is DocumentFormat.OpenXml.Drawing.Blip)
                            (elem as DocumentFormat.OpenXml.Drawing.Blip).Embed.Value = relation.RelationshipId;
                    }
                }
            }
        }

        /// <summary>
        /// Merges numbering definitions into the target. Source instances whose number id
        /// IsNumIdAlreadyExists reports in the target are skipped. Any exception abandons the merge
        /// silently, keeping whatever was already changed.
        /// </summary>
        public static void MoveNumberingPart(OpenXmlPart sourcePart, NumberingDefinitionsPart newNumberingDefinitionsPart)
        {
            NumberingDefinitionsPart currentPart = sourcePart as NumberingDefinitionsPart;
            if (currentPart == null || currentPart.RootElement == null || currentPart.Numbering == null)
                return;
            try
            {
                if (newNumberingDefinitionsPart.Numbering == null)
                    newNumberingDefinitionsPart.Numbering = new Numbering();
                List<NumberingInstance> numberingInstancesToAdd = new List<NumberingInstance>();
                List<AbstractNum> abstractNumToAdd = new List<AbstractNum>();
                List<OpenXmlElement> elememtsToAddAtTop = new List<OpenXmlElement>();
                var absNums = currentPart.Numbering.Descendants<AbstractNum>().ToList();
                var numberingInstances = currentPart.Numbering.Elements().OfType<NumberingInstance>().ToList().Where(numberingInstance => !IsNumIdAlreadyExists(newNumberingDefinitionsPart.Numbering, (int)numberingInstance.NumberID)).ToList();
                // Children in front of the first AbstractNum are copied in order so that they can
                // be placed ahead of the abstract definitions in the target.
                foreach (var item in currentPart.Numbering.ChildElements)
                {
                    if (item is AbstractNum)
                        break;
                    var cloneElem = item.CloneNode(true);
                    elememtsToAddAtTop.Add(cloneElem);
                }
                foreach (var numberingInstance in numberingInstances)
                {
                    var abId = numberingInstance.AbstractNumId.Val.InnerText;
                    var abNum = absNums.FirstOrDefault(ab => ab.AbstractNumberId == abId);
                    var numberingInstanceNew = numberingInstance.Clone() as NumberingInstance;
                    // Instances whose abstract definition is missing from the source are skipped.
                    // An abstract definition shared by several instances is cloned only once.
                    if (numberingInstanceNew == null || abNum == null)
                        continue;
                    if (!abstractNumToAdd.Any(ab => ab.AbstractNumberId.ToString() == abId))
                    {
                        var abNumNew = abNum.Clone() as AbstractNum;
                        abstractNumToAdd.Add(abNumNew);
                    }
                    numberingInstancesToAdd.Add(numberingInstanceNew);
                }
                var oldAbs = newNumberingDefinitionsPart.Numbering.Descendants<AbstractNum>().ToList();
                var oldInstances = newNumberingDefinitionsPart.Numbering.Descendants<NumberingInstance>().ToList();
                // The target is rebuilt as existing abstracts, new abstracts, existing instances
                // and then new instances. This keeps abstract definitions ahead of instances, the
                // order the WordprocessingML numbering schema requires.
                newNumberingDefinitionsPart.Numbering.RemoveAllChildren<AbstractNum>();
                newNumberingDefinitionsPart.Numbering.RemoveAllChildren<NumberingInstance>();

                oldAbs.ForEach(abN => { newNumberingDefinitionsPart.Numbering.Append(abN); });
                abstractNumToAdd.ForEach(abN => { newNumberingDefinitionsPart.Numbering.Append(abN); });
                oldInstances.ForEach(ni => { newNumberingDefinitionsPart.Numbering.Append(ni); });
                numberingInstancesToAdd.ForEach(ni => { newNumberingDefinitionsPart.Numbering.Append(ni); });
                var firstAbstractNum = newNumberingDefinitionsPart.Numbering.Descendants<AbstractNum>().FirstOrDefault();
                // Each copied leading element is inserted directly before the first abstract
                // definition, so they keep their source order.
                elememtsToAddAtTop.ForEach(oe => { newNumberingDefinitionsPart.Numbering.InsertBefore(oe, firstAbstractNum); });
            }
            catch
            {
                return;
            }
            return;
        }

        /// <summary>
        /// Appends the source glossary's document parts unless the target already holds one with
        /// identical inner XML, then merges the glossary's styles into the target glossary's own
        /// styles part. Errors end the merge silently.
        /// </summary>
        private static void MoveGlossaryPart(OpenXmlPart openXmlPart, GlossaryDocumentPart newGlossaryDocumentPart)
        {
            GlossaryDocumentPart currentPart = openXmlPart as GlossaryDocumentPart;
            if (currentPart == null || currentPart.RootElement == null || currentPart.GlossaryDocument == null)
                return;

            try
            {
                if (newGlossaryDocumentPart.GlossaryDocument == null)
                    newGlossaryDocumentPart.GlossaryDocument = new GlossaryDocument();
                if (newGlossaryDocumentPart.GlossaryDocument.DocParts == null)
                    newGlossaryDocumentPart.GlossaryDocument.DocParts = new DocParts();
                foreach (var docPart in currentPart.GlossaryDocument.DocParts.Select(docPart => docPart.Clone() as OpenXmlElement))
                {
                    var result = newGlossaryDocumentPart.GlossaryDocument.DocParts.FirstOrDefault(st => st.InnerXml == docPart.InnerXml);
                    if (result == null)
                        newGlossaryDocumentPart.GlossaryDocument.DocParts.Append(docPart);
                }
                var stylePart = newGlossaryDocumentPart.StyleDefinitionsPart ?? newGlossaryDocumentPart.AddNewPart<StyleDefinitionsPart>();
                MoveStyle(currentPart.StyleDefinitionsPart, stylePart);
            }
            catch
            {
                return;
            }
            return;
        }

        /// <summary>
        /// Appends cloned Style elements whose StyleId IsStyleIdInStyleDefinitionPart does not find
        /// in the target, so existing target styles win over incoming ones with the same id.
        /// Non-style children, such as document defaults, are not copied, and exceptions leave a
        /// partial merge.
        /// </summary>
        private static void MoveStyle(OpenXmlPart openXmlPart, StyleDefinitionsPart newStyleDefinitionPart)
        {
            StyleDefinitionsPart currentPart = openXmlPart as StyleDefinitionsPart;
            if (currentPart == null || currentPart.RootElement == null || currentPart.Styles == null)
                return;
            try
            {
                if (newStyleDefinitionPart.Styles == null)
                    newStyleDefinitionPart.Styles = new Styles();
                foreach (OpenXmlElement element in currentPart.Styles.Select(style => style.Clone() as OpenXmlElement))
                {
                    var style = element as Style;
                    if (style != null && !IsStyleIdInStyleDefinitionPart
                            (newStyleDefinitionPart, style.StyleId))
                    {
                        newStyleDefinitionPart.Styles.Append(element);
                    }
                }
            }
            catch
            {
                return;
            }
            return;
        }
        #endregion Private Methods
    }
}

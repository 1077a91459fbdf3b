/*
 * Moves Word table and list content between OpenXML, HTML and per-row cell data, and these methods
 * keep no state between calls. RemoveBulletsFromXML edits a flat-OPC package in memory. It strips
 * list numbering from paragraphs and points their styles at numbering-free clones, which
 * CreateCloneStyleWithoutBullets and CreateBasedOnStyle build together up a basedOn chain.
 * CreateTableInControl copies a template resource to a temporary file and widens its first table
 * with AddCellInRow, adding one cell to every row for each requested column, then sets even
 * widths. The two readers return cell data keyed by 1-based row: one renders Word markup to HTML
 * and reads the table's td cells, the other consumes repeated named elements in document order.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using System.Text; 
using System.Web; 
using DocumentFormat.OpenXml; 
using DocumentFormat.OpenXml.Office2013.Word; 
using DocumentFormat.OpenXml.Packaging; 
using DocumentFormat.OpenXml.Wordprocessing; 
using NotesFor.HtmlToOpenXml; 
using System.IO; 
using HtmlAgilityPack; 
using Run = DocumentFormat.OpenXml.Wordprocessing.Run; 
using Styles = DocumentFormat.OpenXml.Wordprocessing.Styles; 
using RunProperties = DocumentFormat.OpenXml.Wordprocessing.RunProperties; 
using Text = DocumentFormat.OpenXml.Wordprocessing.Text; 
using System.Text.RegularExpressions; 
using System.Xml; 
using System.Xml.Linq; 
using EVLENO.Utility; 
using Telerik.WinControls.RichTextBox.FormatProviders; 
using Telerik.WinControls.RichTextBox.FormatProviders.Txt; 
using Telerik.WinControls.RichTextBox.FileFormats.Html; 
using HtmlExportSettings = Telerik.WinControls.RichTextBox.FormatProviders.Html.HtmlExportSettings; 
using StylesExportMode = Telerik.WinControls.RichTextBox.FormatProviders.Html.StylesExportMode; 
using ImageExportMode = Telerik.WinControls.RichTextBox.FormatProviders.Html.ImageExportMode; 
using ICSharpCode.SharpZipLib.Zip; 

namespace EVLENO.Utility
{
    /// <summary>
    /// XML utility (contains all common functions for XML operation)
    /// </summary>
    public static partial class XmlUtility
    {
        /// <summary>
        /// Removes the bullets from XML.
        /// </summary>
        public static string RemoveBulletsFromXML(string wordOpenXML, out bool shouldInsert)
        {
            // shouldInsert becomes true once any paragraph loses a numbering element or carries
            // paragraph properties; an exception after that point still returns null but leaves
            // the flag as already set.
            shouldInsert = false;

            try
            {
                // Empty input yields null, as does a document containing any content control or
                // any exception, so a null result means nothing was converted.
                if (string.IsNullOrEmpty(wordOpenXML))
                {
                    return null;
                }

                var htmlConverter = new HtmlConverter(wordOpenXML);

                // The converter turns the input into a package stream that is opened for editing;
                // every edit below lands in that stream and is read back through OpcToFlatOpc.
                using (var msDoc = htmlConverter.GetMainDocumentPartStream(wordOpenXML))
                {
                    string styleId = null;

                    using (var wDoc = WordprocessingDocument.Open(msDoc, true))
                    {
                        // A document with any structured document tag (content control) is
                        // returned as null without any edits.
                        if (wDoc.MainDocumentPart.Document.Body.Descendants<SdtElement>().Any())
                            return null;
                        var paras = wDoc.MainDocumentPart.Document.Body.Descendants<Paragraph>();

                        foreach (var element in paras)
                        {
                            if (element != null)
                            {
                                var listItemParagraphs = element.Descendants<ParagraphProperties>();

                                // ToList snapshots the matches so removing them does not disturb
                                // the enumeration; dropping numPr takes the paragraph out of its
                                // list, which removes its bullet or number.
                                foreach (var item in element.Descendants<NumberingProperties>().ToList())
                                {
                                    item.Parent.RemoveChild(item);

                                    shouldInsert = true;
                                }

                                // Each run that holds a tab character has its RunProperties
                                // removed, so that run falls back to paragraph and style
                                // formatting.
                                foreach (var item in element.Descendants<TabChar>().ToList())
                                {
                                    var runParent = item.Parent;

                                    if (runParent is Run)
                                    {
                                        runParent.Elements<RunProperties>().ToList().ForEach(rp => rp.Parent.RemoveChild(rp));
                                    }
                                }

                                // A paragraph's style can bring numbering back even after numPr is
                                // removed, so the style reference is pointed at a clone with its
                                // numbering stripped, e.g. 'ListBullet' becomes
                                // 'ListBulletSmartWord'. Every paragraph with any
                                // ParagraphProperties sets shouldInsert, styled or not.
                                foreach (var item in listItemParagraphs)
                                {
                                    var style = item.Descendants<ParagraphStyleId>().FirstOrDefault();

                                    if (style != null)
                                    {
                                        styleId = style.Val.Value;

                                        var wordDocStyle = wDoc.MainDocumentPart.StyleDefinitionsPart.Styles;

                                        var wordDocStyles = wordDocStyle.OfType<Style>();

                                        var singleStyle = wordDocStyles.FirstOrDefault(st => (string)st.StyleId == styleId);

                                        if (singleStyle != null)
                                        {
                                            // Later paragraphs with the same style reuse the first
                                            // clone, because the clone method returns an existing
                                            // suffixed style instead of appending another.
                                            string newStyleId = CreateCloneStyleWithoutBullets(singleStyle, wordDocStyle);
                                            style.Val = newStyleId;
                                        }
                                    }

                                    shouldInsert = true;
                                }
                            }

                            // Both parts are saved after each paragraph; the styles part must
                            // exist, otherwise accessing it throws and the outer catch returns
                            // null.
                            wDoc.MainDocumentPart.Document.Save();

                            wDoc.MainDocumentPart.StyleDefinitionsPart.Styles.Save();
                        }

                        // Serializes the edited package, still open, back into a single flat-OPC
                        // XML string.
                        var convertedValue = htmlConverter.OpcToFlatOpc(wDoc).ToString();

                        return convertedValue;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the clone style without bullets.
        /// </summary>
        /// <param name="style">The style.</param>
        /// <param name="styles">The styles.</param>
        private static string CreateCloneStyleWithoutBullets(Style style, Styles styles)
        {
            string newBasedOnStyleId = null;

            // The base style is cloned first, recursively through CreateBasedOnStyle, so a whole
            // basedOn chain gets numbering-free copies; this runs even when this style's own clone
            // already exists. Example: ListBullet based on Normal yields NormalSmartWord, then
            // ListBulletSmartWord based on NormalSmartWord.
            var basedOn = style.Descendants<BasedOn>().FirstOrDefault();

            if (basedOn != null)
            {
                newBasedOnStyleId = CreateBasedOnStyle(basedOn, styles);
            }

            var styleId = style.StyleId.Value;

            // The fixed suffix makes the clone id predictable, which lets the lookup below find an
            // earlier clone and keeps the method from appending duplicates.
            styleId += "SmartWord";

            var alreadyEmbededStyle = styles.Elements<Style>().FirstOrDefault(st => (string)st.StyleId == styleId);

            if (alreadyEmbededStyle != null)
            {
                return alreadyEmbededStyle.StyleId.Value;
            }

            // Clone is a deep copy, so stripping aliases and numbering from it leaves the original
            // style intact for any paragraph still referencing it.
            var clonedStyle = style.Clone() as Style;

            if (clonedStyle != null)
            {
                // Aliases are dropped so the clone does not carry the original's alternate names.
                clonedStyle.Descendants<Aliases>().ToList().ForEach(al => al.Parent.RemoveChild(al));

                clonedStyle.Descendants<NumberingProperties>().ToList().ForEach(np => np.Parent.RemoveChild(np));

                clonedStyle.StyleId = styleId;

                // The display name gets the same suffix as the id, e.g. 'List Bullet' becomes
                // 'List BulletSmartWord'.
                clonedStyle.StyleName = new StyleName { Val = clonedStyle.StyleName.Val.Value + "SmartWord" };
            }

            // append style
            styles.Append(clonedStyle);

            // BasedOn is rewired after appending, to the base clone's id computed at the start;
            // otherwise the clone would still inherit numbering through the original base style.
            if (newBasedOnStyleId != null && clonedStyle != null)
            {
                clonedStyle.BasedOn.Val = newBasedOnStyleId;
            }

            // Returns the suffixed id, which the caller writes into the paragraph's pStyle.
            return styleId;
        }

        /// <summary>
        /// Creates the based on style.
        /// </summary>
        /// <param name="basedOn">The based on.</param>
        /// <param name="styles">The styles.</param>
        private static string CreateBasedOnStyle(BasedOn basedOn, Styles styles)
        {
            // Resolves the basedOn id to its Style element and clones that; with
            // CreateCloneStyleWithoutBullets this walks up to the root style, which has no BasedOn
            // and ends the recursion.
            var basedOnStyleId = basedOn.Val.Value;

            return CreateCloneStyleWithoutBullets((from st in styles.OfType<Style>() where (string)st.StyleId == basedOnStyleId select st).FirstOrDefault(), styles);
        }

        /// <summary>
        /// Converts the HTML to open XML.
        /// </summary>
        /// <param name="htmlString">The HTML string.</param>
        public static IList<OpenXmlCompositeElement> HtmlIntoOpenXml(string htmlString)
        {
            try
            {
                // Empty input returns null without building a converter; a parse failure is logged
                // and also returns null, so null covers both cases.
                if (string.IsNullOrEmpty(htmlString))
                {
                    return null;
                }

                // The same HTML is given to the constructor and to Parse; the result is the list
                // of top-level OpenXML elements built from it.
                return new HtmlConverter(htmlString).Parse(htmlString);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(XmlUtility), exception);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Creates the table in control.
        /// </summary>
        /// <param name="columnsForTable">The columns for table.</param>
        /// <param name="executingAssembly">The executing assembly.</param>
        /// <param name="resourcePath">The resource path.</param>
        /// <returns></returns>
        public static string CreateTableInControl(List<string> columnsForTable, System.Reflection.Assembly executingAssembly, string resourcePath, int? uniqueCodeForNumberId = null)
        {
            // The start time is passed to LogOperationEnd in the finally block, so the end is
            // logged on every exit, including the early empty-string return.
            long startTime = LoggingHelper.LogOperationStart(typeof(XmlUtility), "CreateTableInControl");

            try
            {
                // The embedded template is copied into a new temporary file, which is then opened
                // and edited in place; that file's path is the return value.
                string tempFile = Path.GetTempFileName();

                using (Stream fileTemplateStream = ResourceReaderUtility.ReadResourceStream(executingAssembly, resourcePath))
                {
                    // A missing resource returns an empty string, distinct from the null returned
                    // after an exception.
                    if (fileTemplateStream == null)
                    {
                        return string.Empty;
                    }

                    // The file is created with a buffer the size of the template, then filled from
                    // a single read of the whole stream.
                    using (FileStream fs = File.Create(tempFile, (int)fileTemplateStream.Length))
                    {
                        // Initialize the bytes array with the stream length and then fill it with data
                        byte[] bytesInStream = new byte[fileTemplateStream.Length];
                        fileTemplateStream.Read(bytesInStream, 0, bytesInStream.Length);

                        // Use write method to write to the file specified above
                        fs.Write(bytesInStream, 0, bytesInStream.Length);
                    }
                }

                // Opening for editing writes the changes back to the temp file when the document
                // is disposed.
                using (WordprocessingDocument myDoc = WordprocessingDocument.Open(tempFile, true))
                {
                    Body body = myDoc.MainDocumentPart.Document.Body;

                    // colIndex holds the requested column count and later serves as the counter
                    // that adds one grid column per column.
                    int colIndex = columnsForTable.Count;

                    // The available width of 8786 twips is split evenly between the columns and
                    // rounded down to whole twips; for 4 columns each gets 2196. An empty column
                    // list gives infinity here, and each width is written as text.
                    float colWidth = (float)Math.Floor(8786f / colIndex);

                    // Only the first table in the template body is edited; without a table the
                    // unchanged template copy is returned.
                    Table table = body.Descendants<Table>().FirstOrDefault();

                    if (table != null)
                    {
                        // Get the table properties or add new one if it doesn't exist.
                        TableProperties tableProp = table.Descendants<TableProperties>().FirstOrDefault() ?? table.AppendChild<TableProperties>(new TableProperties());

                        // A fixed layout makes Word use the explicit widths set below instead of
                        // sizing columns to their content.
                        TableLayout tableLayout = new TableLayout() { Type = TableLayoutValues.Fixed };

                        tableProp.TableLayout = tableLayout;

                        // Each header adds one column to every row: the first header reuses the
                        // template's last cell, and each later one clones the current last cell
                        // and inserts it after. isFirst uses IndexOf, so a later header whose text
                        // equals the first is also treated as first and adds no cell.
                        foreach (var columnHeaderText in columnsForTable)
                        {
                            bool isFirst = (columnsForTable.IndexOf(columnHeaderText) == 0);

                            // Rows are re-read for each column; the row count stays the same, only
                            // cells are added.
                            List<TableRow> tableRows = table.Descendants<TableRow>().ToList();

                            foreach (TableRow row in tableRows.Where(row => row != null))
                            {
                                int rowIndex = tableRows.IndexOf(row);

                                TableCell addedCell = AddCellInRow(row, isFirst);

                                if (addedCell != null)
                                {
                                    // Row 0 is the header row: the new cell's first Text receives
                                    // the column heading, replacing the text copied from the cell
                                    // it was cloned from.
                                    if (tableRows.ElementAt(0) == row)
                                    {
                                        Text text = addedCell.Descendants<Text>().FirstOrDefault();

                                        if (text != null)
                                        {
                                            text.Text = columnHeaderText;
                                        }
                                    }
                                    else
                                    {
                                        // In data rows only the first column has its paragraphs
                                        // renumbered with the given id; a null
                                        // uniqueCodeForNumberId becomes an empty string, fails
                                        // TryParse and skips renumbering.
                                        if (isFirst)
                                        {
                                            TableCell cell = row.Descendants<TableCell>().FirstOrDefault();

                                            if (cell != null)
                                            {
                                                IList<OpenXmlElement> paragraphsToReplace = cell.Descendants<Paragraph>().Cast<OpenXmlElement>().ToList();

                                                // The id pairs are collected again for every data
                                                // row, since this runs once per row.
                                                HashSet<IdPartPair> partPairs = GetIdPairParts(myDoc);

                                                int uniqueId;

                                                if (Int32.TryParse(uniqueCodeForNumberId.ToString(), out uniqueId))
                                                {
                                                    UpdateParagraphsNumbering(paragraphsToReplace, myDoc, partPairs, uniqueId);
                                                }
                                            }
                                        }
                                    }

                                    //// Set Cell Width
                                    TableCellProperties tableCellProperties = addedCell.Descendants<TableCellProperties>().FirstOrDefault() ?? addedCell.AppendChild<TableCellProperties>(new TableCellProperties());

                                    // Any existing widths, including those copied by cloning, are
                                    // removed before one dxa (twentieths of a point) width is
                                    // appended, so each cell ends with exactly one width.
                                    tableCellProperties.Descendants<TableCellWidth>().ToList().ForEach(cw => cw.Parent.RemoveChild(cw));

                                    tableCellProperties.Append(new TableCellWidth()
                                    {
                                        Type = TableWidthUnitValues.Dxa,
                                        Width = colWidth.ToString()
                                    });
                                }
                            }
                        }

                        // Grid building has its own catch, so a failure here is swallowed and the
                        // temp file path is still returned.
                        try
                        {
                            // Create TableGrid, if not already exists.
                            TableGrid tableGrid = table.Descendants<TableGrid>().FirstOrDefault() ?? table.AppendChild<TableGrid>(new TableGrid());

                            // Existing grid columns are cleared and one is appended per requested
                            // column, e.g. 3 columns give three gridCol entries of 2928 (8786 / 3
                            // = 2928.67, floored).
                            tableGrid.Descendants<GridColumn>().ToList().ForEach(gc => gc.Parent.RemoveChild(gc));

                            while (colIndex > 0)
                            {
                                //// Set Column Width
                                tableGrid.Append(new GridColumn()
                                {
                                    Width = colWidth.ToString()
                                });

                                colIndex--;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // Path of the edited copy; this method does not delete the temp file.
                return tempFile;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(XmlUtility), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(XmlUtility), startTime,
                    "CreateTableInControl");
            }

            // Reached only after a logged exception.
            return null;
        }

        /// <summary>
        /// Adds the cell in row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="isFirst">if set to <c>true</c> [is first].</param>
        /// <returns></returns>
        private static TableCell AddCellInRow(TableRow row, bool isFirst = false)
        {
            // For the first column the row's existing last cell is returned as is, so the template
            // cell becomes column one; otherwise a deep clone of the last cell, content and
            // properties included, is inserted right after it. A row with no cells yields null,
            // which the caller skips.
            var lastCell = row.Descendants<TableCell>().LastOrDefault();

            if (isFirst)
            {
                return lastCell;
            }

            if (lastCell != null)
            {
                TableCell cell = lastCell.Clone() as TableCell;

                if (cell != null)
                {
                    lastCell.InsertAfterSelf(cell);

                    return cell;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the cell data container using word ml.
        /// </summary>
        /// <param name="wordMl">The word ml.</param>
        /// <param name="dictFieldReferenceNames">The dict field reference names.</param>
        /// <returns></returns>
        public static CellDataContainer GetCellDataContainerUsingWordMl(string wordMl,
            Dictionary<int, string> dictFieldReferenceNames, bool isTabularHtml)
        {
            CellDataContainer container = new CellDataContainer();

            // Rows are keyed from 1 in the returned container, matching each tr's position, with
            // the header row at 0 left out.
            Dictionary<int, List<CellData>> table = container.DictionaryCellData;

            // The Word markup is rendered to HTML first so the table can be read as XML.
            string openXMLToHTML = OpenXmlConvertIntoHtml(wordMl);

            ////updated the html to get complete table node html

            string pattern = "</table>";

            int lastPatternLength = pattern.Count();

            // Everything after the last closing table tag is cut off so the regex below can anchor
            // on '$'; pattern.Count() is 8. Without any '</table>' the index is -1 and only the
            // first seven characters remain, so nothing matches and the container comes back
            // empty.
            int lastIndex = openXMLToHTML.LastIndexOf(pattern);

            string withoutLastPageHtml = openXMLToHTML.Remove(lastIndex + lastPatternLength);

            // With Singleline the lazy match starts at the first '<table' tag and, because of the
            // '$' anchor, runs to the final '</table>'.
            const string expression = "<table.*?>(.*?)</table>$";

            MatchCollection matches = Regex.Matches(withoutLastPageHtml, expression, RegexOptions.Singleline);

            if (matches.Count > 0)
            {
                string tableHtml = matches[0].Value;

                XmlDocument doc = new XmlDocument();

                // A null resolver stops LoadXml from fetching external DTDs or entities.
                doc.XmlResolver = null;

                // '&nbsp;' is an HTML entity that XML does not predefine, so LoadXml would reject
                // it; it is swapped for HtmlEncoding's form before loading and swapped back into
                // each cell value after reading.
                string encodedString = HtmlUtility.HtmlEncoding("&nbsp;");

                tableHtml = tableHtml.Replace("&nbsp;", encodedString);

                doc.LoadXml(tableHtml);

                XmlElement tRow = doc.DocumentElement;

                if (tRow != null && tRow.Name.ToLower() == "table")
                {
                    // Only tr elements that are direct children of the table count as rows; row 0
                    // is treated as the header and skipped by the loop starting at 1.
                    List<XmlNode> tableRows = tRow.ChildNodes.Cast<XmlNode>().Where(n => n.Name == "tr").ToList();

                    int totalRows = tableRows.Count;

                    for (int i = 1; i < totalRows; i++)
                    {
                        XmlNode row = tableRows[i];

                        // dictFieldReferenceNames maps a 1-based field column to its field name;
                        // each row gets one CellData per entry, in dictionary order.
                        foreach (var customXmlProperty in dictFieldReferenceNames)
                        {
                            int key =  customXmlProperty.Key;

                            List<XmlNode> tableCells = row.ChildNodes.Cast<XmlNode>().Where(n => n.Name == "td").ToList();

                            // Example: key 2 gives index 1, or index 2 when the row has three or
                            // more td cells, since the first cell is then skipped.
                            int columnIndex = key - 1;
                            //// Below code added as in word table will come 3 columns as hard coded where as no. of filed columns are 2, so if i=key column needs to get decremented to 1
                            if (tableCells.Count >= 3)
                            {
                                columnIndex++;
                            }


                            XmlNode cell = tableCells[columnIndex];

                            // InnerXml keeps the cell's markup; it is the final value when
                            // isTabularHtml is true or when span parsing fails.
                            string value =  cell.InnerXml;
                              
                            if (!isTabularHtml)
                            {
                                try
                                {
                                    // For plain-text output each span's text becomes one line: an
                                    // empty span becomes a single space, and every line is
                                    // followed by a newline except an empty last span. Example:
                                    // spans 'a', '', 'b' give 'a', newline, ' ', newline, 'b',
                                    // newline.
                                    IEnumerable<XElement> spanTags = XDocument.Parse(cell.OuterXml).Descendants("span");

                                    string cellValue = string.Empty;

                                    for (int j = 0; j < spanTags.Count(); j++)
                                    {
                                        string line = spanTags.ElementAt(j).Value;

                                        bool isEmpty = string.IsNullOrEmpty(line);

                                        line = isEmpty ? " " : line;

                                        string lineResult = (j == (spanTags.Count() - 1) && (isEmpty)) ? string.Empty : Environment.NewLine;

                                        cellValue += line + lineResult;
                                    }

                                    value = cellValue;
                                }
                                catch
                                {
                                }
                            }

                            // Restores the original entity wherever the encoded form survived into
                            // the value.
                            value = value.Replace(encodedString, "&nbsp;");

                            CellData cellData = new CellData(string.Empty, value, customXmlProperty.Value);

                            // Cells for the same row accumulate in one list under key i.
                            if (table.ContainsKey(i))
                            {
                                List<CellData> value1;

                                if (table.TryGetValue(i, out value1))
                                {
                                    value1.Add(cellData);
                                }
                            }
                            else
                            {
                                List<CellData> value1 = new List<CellData>() { cellData };

                                table.Add(i, value1);
                            }
                        }
                    }
                }
            }

            return container;
        }

        /// <summary>
        /// Gets the header cells texts.
        /// </summary>
        /// <param name="headerRow">The header row.</param>
        /// <returns></returns>
        private static Dictionary<int, string> GetHeaderCellsTexts(TableRow headerRow)
        {
            IEnumerable<TableCell> descendants = headerRow.Descendants<TableCell>();

            // Materialized once so IndexOf can give each cell's position.
            IList<TableCell> list = descendants as IList<TableCell> ?? descendants.ToList();

            Dictionary<int, string> dict = new Dictionary<int, string>();

            // Maps each cell's 1-based position to the text of its first Text element; cells
            // without text are left out but still use up a position, e.g. 'Name', no text, 'Qty'
            // gives {1: Name, 3: Qty}.
            foreach (var tableCell in list)
            {
                Text text = tableCell.Descendants<Text>().FirstOrDefault();

                int index = list.IndexOf(tableCell);

                if (text != null)
                {
                    dict.Add(index + 1, text.Text);
                }
            }

            return dict;
        }

        /// <summary>
        /// Gets the tabular values.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="dictReferenceNames">The dict reference names.</param>
        /// <returns></returns>
        public static Dictionary<int, List<CellData>> GetTabularValues(string value,
            Dictionary<string, string> dictReferenceNames, bool isTabularHtml)
        {
            try
            {
                // Wrapping in Root lets a sequence of sibling elements parse as one document;
                // malformed input throws, and the method returns null.
                value = "<Root>" + value + "</Root>";

                // All descendants are collected in document order, nested ones included; only Root
                // itself is excluded.
                var elements = XDocument.Parse(value).Descendants().ToList().Where(e => e.Name.LocalName != "Root").ToList();

                int rowIndex = 1;

                int total = elements.Count();

                Dictionary<int, List<CellData>> index = new Dictionary<int, List<CellData>>();

                // Each pass consumes the first element matching every reference name, so rows are
                // built in document order: the first occurrence of each name forms row 1, the
                // second forms row 2, and so on. The loop runs once per element, so every
                // occurrence is reached; passes that find no matching elements add no cells.
                for (int i = 0; i < total; i++)
                {
                    foreach (KeyValuePair<string, string> referenceName in dictReferenceNames)
                    {
                        // Takes the first remaining element with this local name; it is removed
                        // from the list after use, so the next pass finds the next occurrence.
                        XElement element = elements.FirstOrDefault(e => e.Name.LocalName == referenceName.Key);

                        if (element != null)
                        {
                            string elementValue = element.Value;

                            // Empty values skip conversion but still produce a cell.
                            if (!string.IsNullOrEmpty(elementValue))
                            {
                                // Elements marked shared="1" keep their text as is, as do all
                                // elements when isTabularHtml is true.
                                bool isSharedText = element.Attributes("shared").ToList().Exists(att => att.Value == "1");
                                try
                                {
                                    if ((!isTabularHtml) && (!isSharedText))
                                    {
                                        //Telerik conversion step
                                        var byteArray = Encoding.UTF8.GetBytes(elementValue);
                                        // Plain text is imported into a Telerik document and
                                        // exported as HTML with inline styles and embedded images;
                                        // if conversion throws, the plain text is kept.
                                        var stream = new MemoryStream(byteArray);
                                        var txtFormatProvider = new TxtFormatProvider();
                                        var document = txtFormatProvider.Import(stream);
                                        var htmlFormatProvider = new HtmlFormatProvider();
                                        var settings = new HtmlExportSettings()
                                        {
                                            StylesExportMode = StylesExportMode.Inline,
                                            ImageExportMode = ImageExportMode.Embedded
                                        };
                                        htmlFormatProvider.ExportSettings = settings;
                                        elementValue = htmlFormatProvider.Export(document);
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // Example with isTabularHtml true: '<A>1</A><B>x</B><A>2</A>' with
                            // names A, B gives row 1 = [A '1', B 'x'] and row 2 = [A '2']; the
                            // third pass finds nothing and adds no row.
                            CellData cellData = new CellData(string.Empty, elementValue, referenceName.Key);

                            if (index.ContainsKey(rowIndex))
                            {
                                List<CellData> value1;

                                if (index.TryGetValue(rowIndex, out value1))
                                {
                                    value1.Add(cellData);
                                }
                            }
                            else
                            {
                                List<CellData> value1 = new List<CellData>() { cellData };

                                index.Add(rowIndex, value1);
                            }
                        }

                        // When no element matched, element is null and removing it leaves the list
                        // unchanged.
                        elements.Remove(element);
                    }

                    // rowIndex advances once per pass, whether or not that pass added cells.
                    rowIndex++;
                }

                return index;
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}

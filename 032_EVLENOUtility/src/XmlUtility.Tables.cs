using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NotesFor.HtmlToOpenXml;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Telerik.WinControls.RichTextBox.FileFormats.Html;
using Telerik.WinControls.RichTextBox.FileFormats.OpenXml.Docx;
using Telerik.WinControls.RichTextBox.FormatProviders;
using Telerik.WinControls.RichTextBox.FormatProviders.Html;
using Telerik.WinControls.RichTextBox.Model;
using Table = Telerik.WinControls.RichTextBox.Model.Table;
using TableRow = Telerik.WinControls.RichTextBox.Model.TableRow;
using Paragraph = Telerik.WinControls.RichTextBox.Model.Paragraph;
using Color = System.Drawing.Color;
using Vml = DocumentFormat.OpenXml.Vml;
using Word = DocumentFormat.OpenXml.Wordprocessing;

namespace EVLENO.Utility
{
    public static partial class XmlUtility
    {
        /// <summary>
        ///     This method is to make sure if table columns in total width is greater than some constant value then
        ///     it update the table properties so that in ssrs report it will fit in page properly
        /// </summary>
        /// <param name="document">Word Document where updates are to be applied</param>
        /// <returns>Word Document where updates have been applied</returns>
        private static WordprocessingDocument HandleWidthInTable(WordprocessingDocument document)
        {
            try
            {
                foreach (var table in document.MainDocumentPart.Document.Body.Descendants<Word.Table>())
                {
                    foreach (var tableRow in table.ChildElements.OfType<Word.TableRow>())
                    {
                        double totalRowWidth = 0;
                        var list = (tableRow.ChildElements.OfType<Word.TableCell>()).ToList();
                        //update the widths for each column so that in total it is less than max value
                        foreach (var column in list)
                        {
                            //Fetch Table width and shape associated in column
                            object width;

                            var shapes = GetTableWidthAndShapes(column, out width);

                            var tableWidth = width as TableCellWidth;
                            if (tableWidth != null)
                            {
                                //Fetch Table width
                                var cellWidth = tableWidth.GetAttribute("w", XmlNamespaceUri);
                                // Convert.ToInt32 throws on a decimal string. It also throws on a missing w
                                // attribute. Either exception is caught and logged by the outer
                                // catch, and the rest of the tables are then left untouched.
                                double dxaCellWidth = Convert.ToInt32(cellWidth.Value);

                                double dxaShapeWidth = 0;
                                //Compare Table width with shape width (max of both is required for cell's width)
                                foreach (var shape in shapes)
                                {
                                    // The out value is overwritten on each pass, so only the last
                                    // shape in the cell is used in the comparison, not the widest
                                    // one.
                                    GetShapeWidth(shape, out dxaShapeWidth);
                                }

                                // For the total, a cell counts as the larger of its own w value
                                // and the width of its shape in dxa, so a picture wider than its
                                // cell still adds its full width.
                                if (dxaShapeWidth > dxaCellWidth)
                                {
                                    //Update required values
                                    dxaCellWidth = dxaShapeWidth;

                                }
                                // A cell without a TableCellWidth adds nothing to the total, and
                                // it is never resized.
                                totalRowWidth = totalRowWidth + Convert.ToInt32(dxaCellWidth);

                            }
                        }
                        // The widths are only reduced when the summed row width is above
                        // TableWidthLimit. Every measured cell in the row is then reduced by the
                        // same percentage, and each row is judged on its own.
                        if (totalRowWidth > TableWidthLimit)
                        {
                            //Reduction percentage to be applied to each column
                            double reductionPercentageToBeApplied = CalculatePercentage(totalRowWidth, TableWidthLimit);

                            foreach (var column in list)
                            {
                                //Fetch Table width and shape associated in column
                                object width;

                                var shapes = GetTableWidthAndShapes(column, out width);

                                var tableWidth = width as TableCellWidth;
                                if (tableWidth != null)
                                {
                                    //Fetch Table width
                                    var cellWidth = tableWidth.GetAttribute("w", XmlNamespaceUri);
                                    double dxaCellWidth = Convert.ToInt32(cellWidth.Value);

                                    Vml.Shape shapeWithMaxWidth = null;
                                    double dxaShapeWidth = 0;
                                    double reducedShapeWidth = 0;

                                    //Compare Table width with shape width (max of both is required for cell's width)
                                    foreach (var shape in shapes)
                                    {
                                        // GetShapeWidth returns the width in the unit it was
                                        // written in (pt or in), not in dxa. The dxa value is
                                        // turned back into points before it is reduced, because
                                        // it is later written back with a pt suffix.
                                        GetShapeWidth(shape, out dxaShapeWidth);
                                        reducedShapeWidth = ReduceCellWidth(dxaShapeWidth / 20,
                                            reductionPercentageToBeApplied);
                                        shapeWithMaxWidth = shape;
                                    }

                                    double reducedCellWidth = ReduceCellWidth(dxaCellWidth,
                                        reductionPercentageToBeApplied);

                                    //Update Shape 
                                    if (shapeWithMaxWidth != null)
                                    {
                                        //Fetch possible style attribute in Shape Tag
                                        var styleAttribute = shapeWithMaxWidth.GetAttributes().ToList().Find(attrib =>
                                            attrib.LocalName == "style");

                                        //Check width attribute (width:[0-9].+[0-9]*.?[0-9]*.?(in)*) in style attribute
                                        string value = styleAttribute.Value;
                                        // Only the first width entry in the style is replaced. If
                                        // the style has no width entry, the match is empty and
                                        // string.Replace throws on an empty old value.
                                        string match = Regex.Match(value,
                                            @"width:\s*((([0-9]*.?[0-9]*)(in|px|pt){0,1})|(auto));").Value;

                                        //Update width attribute of style of shape Tag
                                        string newWidth = string.Format("{0:0.00}", reducedShapeWidth);
                                        // The string has already been built, so the format string
                                        // passes it through unchanged.
                                        string tobeReplaced = string.Format("{0:0.00}", "width:" + newWidth + "pt;");
                                        var newStyle = value.Replace(match, tobeReplaced);
                                        styleAttribute.Value = newStyle;
                                        shapeWithMaxWidth.SetAttribute(styleAttribute);
                                    }

                                    //Update Table
                                    cellWidth.Value = Convert.ToInt32(reducedCellWidth).ToString(CultureInfo.InvariantCulture);
                                    tableWidth.SetAttribute(cellWidth);
                                }
                            }
                        }
                    }
                }
                // Saving once, after all the tables have been processed, writes every width change
                // into the main part together.
                document.MainDocumentPart.Document.Save();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }

            return document;
        }

        private static double ReduceCellWidth(double cellWidth, double percentage)
        {
            // Scales the width by (100 - percentage) / 100. Example: 5000 at 18.18 percent gives
            // about 4091. A percentage above 100 would give a negative width.
            return (1 - percentage / 100) * cellWidth;
        }

        /// <summary>
        ///     Get Width of shape (default unit point)
        /// </summary>
        /// <param name="shape">Shape in which we need to calculate width</param>
        /// <param name="dxaWidth">Dxa value of width</param>
        /// <returns>Width of Shape</returns>
        private static double GetShapeWidth(Vml.Shape shape, out double dxaWidth)
        {
            try
            {
                double highestWidth = 0;
                double dxaValue = 0;

                //Fetch possible style attribute in Shape Tag
                var styleAttribute = shape.GetAttributes().ToList().Find(attrib => attrib.LocalName == "style");
              
                //Check width attribute (width:[0-9].+[0-9]*.?[0-9]*.?(in)*) in style attribute
                var substring = styleAttribute.Value;
                string match = Regex.Match(substring,
                    @"width:\s*((([0-9]*.?[0-9]*)(in|px|pt){0,1})|(auto));").Value;

                //Get Width
                double dblWidth = Convert.ToDouble(Regex.Match(match, @"\.?\d+\.?\d*").Value, CultureUs);
                string srcUnit = "pt";
                // A width with px or with no unit falls back to pt here, so a px value is treated
                // as points when it is converted to dxa.
                if (Regex.IsMatch(match, @"\.?\d+\.?\d*pt\b"))
                    srcUnit = "pt";
                else if (Regex.IsMatch(match, @"\.?\d+\.?\d*in\b"))
                    srcUnit = "in";
                double dxa = ConvertValueToDxaUnit(dblWidth, srcUnit);

                //Adjust width to keep max width
                if (dblWidth > highestWidth)
                {
                    highestWidth = dblWidth;
                    dxaValue = dxa;
                }
                dxaWidth = dxaValue;

                return highestWidth;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            // On any failure the width is reported as 0, so the cell's own width wins in the
            // comparison made by the caller.
            dxaWidth = 0;
            return 0;
        }

        /// <summary>
        ///     Get Width of Table Column and shape details inside the column to decide table width
        /// </summary>
        /// <param name="tableColumn">Table column for which width is to be calculated</param>
        /// <param name="tableWidth">Table column details if present</param>
        /// <returns>Shapes present in column</returns>
        private static List<Vml.Shape> GetTableWidthAndShapes(Word.TableCell tableColumn, out object tableWidth)
        {
            // Only direct children of the cell are searched. Pictures inside nested tables or
            // other containers are not collected.
            var properties = tableColumn.ChildElements.OfType<TableCellProperties>().FirstOrDefault();
            var paragraphs = tableColumn.ChildElements.OfType<Word.Paragraph>();
            var shapes = new List<Vml.Shape>();
            foreach (var paragraph in paragraphs)
            {
                foreach (var run in paragraph.ChildElements.OfType<Run>())
                {
                    // Only the first Picture in each run is used, and only the first VML shape
                    // inside that picture.
                    var shape = run.ChildElements.OfType<Picture>().FirstOrDefault();
                    if (shape != null)
                    {
                        var vmlShapeType = shape.ChildElements.OfType<Vml.Shape>().FirstOrDefault();
                        if (vmlShapeType != null)
                            shapes.Add(vmlShapeType);
                    }
                }
            }
            TableCellWidth width = null;
            if (properties != null)
                width = properties.ChildElements.OfType<TableCellWidth>().FirstOrDefault();
            // The width is handed back as an object, which can be null when the cell has no
            // properties or no TableCellWidth. Callers cast it with "as" and skip the cell when it
            // is null.
            tableWidth = width;
            return shapes;
        }
        /// <summary>
        /// This method will calculate the percentage based on which table's width needs to reduced so that table fits in SSRS report 
        /// </summary>
        /// <param name="sumValue">Max value of Width till now</param>
        /// <param name="tableWidthLimit">Width Limit Threshold beyond which width reduction is to be done</param>
        /// <returns>Percentage of width reduction that is to be applied on each table cell</returns>
        private static double CalculatePercentage(double sumValue, double tableWidthLimit)
        {
            // Returns the excess as a percentage of the midpoint of the sum and the limit, not of
            // the sum. Example: a sum of 12000 and a limit of 10000 give a gap of 2000 and a
            // midpoint of 11000, so about 18.18 percent.
            double gap = sumValue - tableWidthLimit;
            double mid = (sumValue + tableWidthLimit) / 2;
            double percent = gap / mid * 100;
            return percent;
        }
        /// <summary>
        ///     Opens a file returning whether the file was able to be opened.
        /// </summary>
        /// <param name="filePath">File path to the file that should be opened</param>
        /// <param name="fileMode">File mode used for opening the file</param>
        /// <param name="fileAccess">File access used for opening the file</param>
        /// <param name="fileShare">File share used for opening the file</param>
        /// <param name="maximumAttempts">Amount of attempts to try and open the file</param>
        /// <param name="attemptWaitMs">Amount of wait time between attempts to open the file</param>
        private static bool TryOpenFile(string filePath, FileMode fileMode, FileAccess fileAccess, FileShare fileShare,
            int maximumAttempts, int attemptWaitMs)
        {
            var tries = 0;
            var canOpenFile = false;

            // The file is opened only to test access, and the handle is released at once. Nothing
            // is kept open after this method returns.
            while (true)
            {
                try
                {
                    using (File.Open(filePath, fileMode, fileAccess, fileShare))
                    {
                        canOpenFile = true;
                    }
                }
                catch (IOException)
                {
                    // Only an IOException is retried. Other exceptions, such as a denied access or
                    // a bad path, propagate to the caller.
                    tries++;
                    // The open is attempted maximumAttempts + 1 times in all, with a wait after
                    // each failure except the last one.
                    if (tries > maximumAttempts)
                    {
                        break;
                    }
                    Thread.Sleep(attemptWaitMs);
                    continue;
                }
                break;
            }

            return canOpenFile;
        }
        /// <summary>
        /// This method is to extract styles in paragraph tag and
        /// covert those into valid attribute for word 
        /// </summary>
        private static string StyleAttributeOfParagraphTag(string htmlString)
        {
            try
            {
                const string beginStyleRegex = @"<p(>|\s+[^>]*>)";
                var styleMatches = Regex.Matches(htmlString, beginStyleRegex,
                    RegexOptions.IgnoreCase);
                foreach (Match stylematch in styleMatches)
                {
                    string style = stylematch.Value;
                    const string attributeRegex =
                        @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)";
                    var ourMatch = Regex.Match(style, attributeRegex, RegexOptions.IgnoreCase);
                    // For a p tag without a style, an align=value pair is rewritten into
                    // style=text-align:value; and inserted after "<p". Example: <p align="center">
                    // becomes <p style= text-align:"center";>.
                    if (!ourMatch.Success)
                    {
                        const string alignPattern = @"align=";
                        var match = Regex.Match(style, alignPattern, RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            var m = match.Value;
                            string newValue = m.Replace('=', ':');
                            string newValue1 = string.Format("text-" + newValue);
                            string replaceAlign = style.Replace(m, newValue1);
                            // The index is looked up again because the replacement above changed
                            // the length of the tag text.
                            int index = replaceAlign.IndexOf("<p", StringComparison.InvariantCultureIgnoreCase);
                            string replaceP = replaceAlign.Insert(index + 2, " style=");
                            int index1 = replaceP.IndexOf('>');
                            string replaceClosing = replaceP.Insert(index1, ";");
                            // The replacement is done over the whole HTML string, so every
                            // identical p tag is rewritten at once. Later matches that have
                            // already changed are then found no more and are left as they are.
                            htmlString = htmlString.Replace(style, replaceClosing);
                        }
                    }
                    else
                    {
                        var ourValue = ourMatch.Value;
                        const string alignPattern = @"align=";
                        var match = Regex.Match(ourValue, alignPattern, RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            var m = match.Value;
                            string newValue = m.Replace('=', ':');
                            // Inside an existing style value, align= becomes text-align:; with the
                            // separator placed straight after the colon, ahead of the value that
                            // follows.
                            string newValue1 = string.Format("text-" + newValue + ";");
                            string replaceAlign = ourValue.Replace(m, newValue1);
                            string replaceStyle = style.Replace(ourValue, replaceAlign);
                            htmlString = htmlString.Replace(style, replaceStyle);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return htmlString;
        }
        /// <summary>
        /// This will lowercase the style attributes of td, p, span, font and div tags so that telerik does import them properly
        /// </summary>
        private static string StyleAttributeOfTabelColumn(string htmlString)
        {
            try
            {
                const string tdtag = @"<td(>|\s+[^>]*>)";
                var tdtags = Regex.Matches(htmlString, tdtag,
                   RegexOptions.IgnoreCase);
                foreach (Match tdt in tdtags)
                {
                    string style = tdt.Value;
                    const string attributeRegex = @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)";
                    var ourMatch = Regex.Match(style, attributeRegex, RegexOptions.IgnoreCase);
                    var ourValue = ourMatch.Value;
                    if (ourValue != "")
                    {
                        // The whole style attribute, values included, is lowercased. Font names
                        // and url values in it are lowercased as well.
                        string newReplaceStyle = style.Replace(ourValue, ourValue.ToLower());
                        // string.Replace updates every occurrence of this exact tag text, so
                        // duplicate tags are handled together.
                        htmlString = htmlString.Replace(style, newReplaceStyle);
                    }
                }
                const string beginStyleRegex = @"<p(>|\s+[^>]*>)";
                var ptages = Regex.Matches(htmlString, beginStyleRegex, RegexOptions.IgnoreCase);
                foreach (Match ptag in ptages)
                {
                    string style = ptag.Value;
                    const string attributeRegex = @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)";
                    var ourMatch = Regex.Match(style, attributeRegex, RegexOptions.IgnoreCase);
                    var ourValue = ourMatch.Value;
                    if (ourValue != "")
                    {
                        string newReplaceStyle = style.Replace(ourValue, ourValue.ToLower());
                        htmlString = htmlString.Replace(style, newReplaceStyle);
                    }
                }
                const string beginStyleRegex1 = @"<span(>|\s+[^>]*>)";
                var spantages = Regex.Matches(htmlString, beginStyleRegex1, RegexOptions.IgnoreCase);
                foreach (Match spantag in spantages)
                {
                    string style = spantag.Value;
                    const string attributeRegex = @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)";
                    var ourMatch = Regex.Match(style, attributeRegex, RegexOptions.IgnoreCase);
                    var ourValue = ourMatch.Value;
                    if (ourValue != "")
                    {
                        string newReplaceStyle = style.Replace(ourValue, ourValue.ToLower());
                        htmlString = htmlString.Replace(style, newReplaceStyle);
                    }
                }
                const string beginStyleRegex2 = @"<font(>|\s+[^>]*>)";
                var fonttages = Regex.Matches(htmlString, beginStyleRegex2, RegexOptions.IgnoreCase);
                foreach (Match fonttag in fonttages)
                {
                    string style = fonttag.Value;
                    const string attributeRegex = @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)";
                    var ourMatch = Regex.Match(style, attributeRegex, RegexOptions.IgnoreCase);
                    var ourValue = ourMatch.Value;
                    if (ourValue != "")
                    {
                        string newReplaceStyle = style.Replace(ourValue, ourValue.ToLower());
                        htmlString = htmlString.Replace(style, newReplaceStyle);
                    }
                }
                const string beginStyleRegex3 = @"<div(>|\s+[^>]*>)";
                var divtages = Regex.Matches(htmlString, beginStyleRegex3, RegexOptions.IgnoreCase);
                foreach (Match divtag in divtages)
                {
                    string style = divtag.Value;
                    const string attributeRegex = @"style=([\\]|['""][^'""]+?['""])([^/>]*)(?=/?>|\s)";
                    var ourMatch = Regex.Match(style, attributeRegex, RegexOptions.IgnoreCase);
                    var ourValue = ourMatch.Value;
                    if (ourValue != "")
                    {
                        string newReplaceStyle = style.Replace(ourValue, ourValue.ToLower());
                        htmlString = htmlString.Replace(style, newReplaceStyle);
                    }
                }
            }
            catch (Exception)
            {
            }

            return htmlString;
        }
        /// <summary>
        /// This method will set margin properties based on 'margin' attributes of &lt;table&gt; html tag
        /// If margin: is not found then table indentation will be left intact
        /// </summary>
        /// <returns>document</returns>
        private static WordprocessingDocument HandleTableIssuesFoQuery(string html,
            WordprocessingDocument document)
        {
            try
            {
                var styleMatches = Regex.Matches(html, @"<table(>|\s+[^>]*>)",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
                var tableInHtml = styleMatches.Cast<Match>();
                // Only table tags that contain the text "margin" lead to any indentation work.
                // Without any of them the document is returned as it is.
                var marginTables = tableInHtml.Where(x => x.Value.Contains("margin")).ToList();
                if (marginTables.Count == 0)
                    return document;

                var tables = document.MainDocumentPart.Document.Body.Descendants<Word.Table>().ToList();
                int i = -1;
                if (styleMatches.Count > 0)
                {
                    foreach (Match tableVal in styleMatches)
                    {
                        i++;
                        // HTML tables and Word tables are paired by their position in the
                        // document. If the HTML holds more table tags than the document holds
                        // tables, the indexer throws and the outer catch logs it.
                        var tableProperties =
                        tables[i].ChildElements.OfType<TableProperties>().FirstOrDefault();
                        if (tableProperties != null)
                        {
                            var tableIndentation = tableProperties.ChildElements.OfType<TableIndentation>().FirstOrDefault();
                            //URa-553 - Skip updating tables indentation if it already has the w attribute because this mean that HTML Editor had already added the left indentation to table
                            if (tableIndentation != null && tableIndentation.HasAttributes)
                            {
                                // Tables whose indentation already has a w value are skipped, so a
                                // left indentation that was set earlier is kept.
                                var widthAttribute = tableIndentation.GetAttribute("w", XmlNamespaceUri);
                                if (widthAttribute.Value != null)
                                    continue;
                            }
                            string marginPropertyRegex =
                                @"(?<=<)([^/>]+)(\sstyle=['""][^'""]+?['""])([^/>]*)(?=/?>|\s)";
                            // i is always smaller than the match count here, so this check never
                            // fails.
                            if (styleMatches.Count >= i)
                            {
                                var marginMatch = Regex.Matches(tableVal.Value, marginPropertyRegex,
                                    RegexOptions.IgnoreCase |
                                    RegexOptions.Singleline);

                                if (marginMatch.Count > 0)
                                {
                                    var match = marginMatch[0].Value;
                                    //Try to find margin attribute.
                                    const string marginRegex = @"margin-left:([0-9]*.?[0-9]*)(in|pt|px)[""|;|>]";
                                    //If we do not find "margin-left : ", match "margin"
                                    var marginMatch1 = Regex.Match(match, marginRegex,
                                        RegexOptions.IgnoreCase |
                                        RegexOptions.Singleline);

                                    string matchMargin;
                                    if (!marginMatch1.Success)
                                    {
                                        const string marginRegex1 =
                                            @"margin:((([0-9]*.?[0-9]*)(in|px|pt){0,1})|(auto)) ((([0-9]*.?[0-9]*)(in|px|pt){0,1})|(auto)) ((([0-9]*.?[0-9]*)(in|px|pt){0,1})|(auto)) ((([0-9]*.?[0-9]*)(in|px|pt){0,1})|(auto));";
                                        var marginMatch2 = Regex.Match(match, marginRegex1,
                                            RegexOptions.IgnoreCase |
                                            RegexOptions.Singleline);
                                        if (!marginMatch2.Success)
                                            continue;
                                        matchMargin =
                                            marginMatch2.Value.Split(':')[1].Split(' ').Last();
                                    }
                                    else
                                    {
                                        var marginAttribute = marginMatch1.Value.Split(':');
                                        // A Split result always holds at least one entry, so this
                                        // never skips. The index 1 is present because the regex
                                        // requires a colon.
                                        if (marginAttribute.Count() < 1)
                                            continue;
                                        matchMargin = marginAttribute[1];

                                    }
                                    matchMargin = RemoveString(matchMargin, ";");
                                    matchMargin = RemoveString(matchMargin, "\"");
                                    matchMargin = RemoveString(matchMargin, "'");
                                    matchMargin = RemoveString(matchMargin, ">");
                                    var unit = FindMarginUnit(matchMargin);
                                    // An empty unit is found at index 0, so Remove would clear the
                                    // whole string and TryParse then fails, which leaves the
                                    // indentation unchanged.
                                    matchMargin = matchMargin.Remove(matchMargin.IndexOf(unit, StringComparison.Ordinal));

                                    double dblMargin;
                                    // A value that cannot be parsed, such as auto, leaves the
                                    // table's indentation untouched.
                                    if (double.TryParse(matchMargin, NumberStyles.Number, CultureUs,
                                        out dblMargin))
                                    {
                                        dblMargin = ConvertValueToDxaUnit(dblMargin, unit);
                                        TableIndentation tableIndent = tableIndentation ?? new TableIndentation();
                                        tableIndent.Type =
                                            new EnumValue<TableWidthUnitValues>(TableWidthUnitValues.Dxa);
                                        tableIndent.Width = Convert.ToInt32(dblMargin);

                                        // Contains checks only direct children, so an existing
                                        // indentation is updated in place and a new one is
                                        // appended.
                                        if (!tableProperties.Contains(tableIndent))
                                        {
                                            tableProperties.AppendChild(tableIndent);
                                            document.MainDocumentPart.Document.Save();
                               
                                        }
                                    }
                                    // marginTables is never changed after its count was checked,
                                    // so this never breaks out of the loop.
                                    if (marginTables.Count == 0)
                                        break;
                                
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }

            return document;
        }
        /// <summary>
        /// This method will convert the value from one unit to TWIP unit
        /// 1440 TWIPs = 1 Inch
        /// </summary>
        /// <returns>value in TWIP unit</returns>
        private static double ConvertValueToDxaUnit(double dblMargin, string sourceUnit)
        {
            if (sourceUnit == "pt")
                //1 pt=20 tw
                return dblMargin * 20;
            if (sourceUnit == "in")
                //1 in=1440 tw
                return dblMargin * 1440;
            if (sourceUnit == "px")
                //1 px= 0.01041666666667 in
                return (dblMargin * 0.01041666666667) * 1440;

            // An unknown or empty unit passes the value through, treated as if it were already in
            // twips.
            return dblMargin;
        }
        /// <summary>
        /// Figure out whether margin unit is PT or IN or PX
        /// </summary>
        /// <returns>'pt' or 'px' or 'in'</returns>
        private static string FindMarginUnit(string s)
        {
            string value = s.ToLower();
            // The order matters: pt is checked before px, and in is checked last. A string that
            // holds several of these yields the first one found.
            if (value.Contains("pt"))
                return "pt";
            if (value.Contains("px"))
                return "px";
            if (value.Contains("in"))
                return "in";

            return string.Empty;
        }


        /// <summary>
        /// Removes occurences of string from another string.
        /// </summary>
        /// <param name="str">Original string to be manipulated.</param>
        /// <param name="strToRemove">Sub-string to remove from original.</param>
        /// <returns>A new string with occurences of 'strToRemove' removed.</returns>
        private static string RemoveString(string str, string strToRemove)
        {
            try
            {
                while (str.IndexOf(strToRemove, StringComparison.Ordinal) > -1)
                {
                    // One character is removed per pass, so this is only correct for strToRemove
                    // values that are a single character long, as all of the calls here are.
                    str = str.Remove(str.IndexOf(strToRemove, StringComparison.Ordinal), 1);
                }
            }
            catch { } //No handling. Return in the state it is.
            return str;
        }
        /// <summary>
        ///     Convert string from HTML to WordML
        /// </summary>
        /// <param name="htmlString">String to be converted from HTML to WordML</param>
        /// <returns>String in World ML format</returns>
        public static string HtmlToWordMl(string htmlString)
        {
            try
            {
                // The HTML is lowercased before it is checked for empty input, because that method
                // returns its input unchanged when the input is null or empty.
                htmlString = StyleAttributeOfTabelColumn(htmlString);
                if (string.IsNullOrEmpty(htmlString))
                {
                    return string.Empty;
                }
                HtmlFormatProvider htmlProvider;
                HtmlImportSettings htmlImportSettings = new HtmlImportSettings();
                htmlProvider = new HtmlFormatProvider();
                htmlProvider.ImportSettings = htmlImportSettings;
                RadDocument document = htmlProvider.Import(htmlString);
                SetBulletAndTableInRadDocument(document.Sections);
                var docxProvider = new DocxFormatProvider();
                byte[] docxContent = docxProvider.Export(document);
                // The stream is writable and expandable, so the package can be opened for editing
                // before it is flattened to Flat OPC XML.
                using (MemoryStream memory = new MemoryStream())
                {
                    memory.Write(docxContent, 0, docxContent.Length);
                    XDocument flatOpc;
                    using (WordprocessingDocument doc =WordprocessingDocument.Open(memory, true))
                    {
                        var converter = new HtmlConverter(doc.MainDocumentPart);
                        flatOpc = converter.OpcToFlatOpc(doc);
                    }
                    return flatOpc.ToString();
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            catch
            {
                // ignored
            }

            // An empty string is returned for empty input and for any failure alike.
            return string.Empty;
        }
        /// <summary>
        /// Sets line spacing, table widths
        /// </summary>
        /// <param name="sections">Sections to be checked</param>
        /// <param name="width">Width set of table in section</param>
        private static void SetBulletAndTableInRadDocument(SectionCollection sections, float width = 0)
        {
            foreach (Section section in sections)
            {
                // ToList takes a snapshot of the blocks first, so changes made to the tables while
                // walking them cannot break the enumeration.
                foreach (Block block in section.EnumerateChildrenOfType<Block>().ToList())
                {
                    if (block is Table)
                    {
                        HandleTelerikTable(block as Table, width);
                    }
                    else if (block is Paragraph)
                    {
                        SetValidParagraphLineSpacing(block);
                    }
                }
            }
        }

        public static void RemoveInvalidSpan(SectionCollection sections)
        {
            foreach (Section section in sections)
            {
                foreach (Block block in section.Blocks)
                {
                    if (block is Paragraph)
                    {
                        Paragraph paragraph = block as Paragraph;
                        foreach (DocumentElement documentElement in paragraph.Children.ToList())
                        {
                            // Only whole spans whose text is exactly the "¬" character are
                            // removed. Only top-level paragraphs are visited, not those inside
                            // tables.
                            if(documentElement is Span && (documentElement as Span).Text.Equals("¬"))
                            {
                                paragraph.Children.Remove(documentElement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is required to handle multi tables in telerik table
        /// </summary>
        /// <param name="block">Block to be checked if it is a table</param>
        /// <param name="width">Width set of table in section</param>
        private static void HandleTelerikTable(Block block, float width = 0)
        {
            var table = block as Table;
            if (table == null)
            {
                return;
            }

            //Telerik defect fix
            table.LayoutMode = TableLayoutMode.AutoFit;

            var tableCells = table.Rows.SelectMany(row => row.Cells);
            foreach (var cell in tableCells)
            {
                try
                {
                    // 200 is only a fallback, and it is never read when PreferredWidth is null,
                    // because that branch computes the width on its own.
                    var cellWidth = 200f;
                    if (cell.PreferredWidth != null)
                    {
                        cellWidth = cell.PreferredWidth.Value;
                        
                    }
                    // fix to make the cell width fit in the page
                    if (cell.PreferredWidth != null && cell.PreferredWidth.Type.Equals(TableWidthUnitType.Percent))
                    {
                        // Percent widths above 1000 are replaced by a fixed 500. Smaller percent
                        // values are kept.
                        if (cell.PreferredWidth.Value > 1000)
                        {
                            cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Fixed, 500);
                        }
                    }
                    else
                    {
                        if (cell.PreferredWidth != null)
                        {
                            // Any other type is rewritten through the single-value constructor,
                            // which drops the original unit type.
                            cell.PreferredWidth = new TableWidthUnit(cellWidth);
                        }
                        // if no preferred width is given then evenly distribute the width to all cells
                        else
                        {
                            DocumentElement rowElement = cell.Parent;
                            if (rowElement != null && (rowElement is TableRow))
                            {
                                int numberOfCells = rowElement.Children.Count;
                                // width defaults to 0, and nested tables are called without it, so
                                // cells there without a preferred width get 0. Example: a width of
                                // 600 spread over 3 cells gives 200 each.
                                cellWidth = width/numberOfCells;
                                cell.PreferredWidth = new TableWidthUnit(cellWidth);
                            }
                        }
                    }

                    // If there are multiple nested tables, do not resize the width, Or else it will cut off the inner table
                    foreach (Block innerBlock in cell.Blocks)
                    {
                        if (innerBlock is Table)
                        {
                            // Nested tables are handled recursively, but with the default width of
                            // 0.
                            HandleTelerikTable(innerBlock);
                        }
                        if (innerBlock is Paragraph)
                        {
                            SetValidParagraphLineSpacing(innerBlock);
                        }
                    }

                    //Telerik defect fix to remove background color in table
                    foreach (var documentElement in cell.Children)
                    {
                        try
                        {
                            Telerik.WinControls.RichTextBox.Model.Paragraph para = documentElement as Telerik.WinControls.RichTextBox.Model.Paragraph;
                            if(para != null)
                            {
                                foreach (var subElements in para.Children)
                                {
                                    Span span = subElements as Span;
                                    // Only spans whose highlight equals the paragraph background
                                    // are cleared. Spans with any other highlight keep it.
                                    if(span != null && span.HighlightColor == para.Background)
                                    {
                                        span.HighlightColor = Color.Transparent;
                                    }
                                }
                            }
                            
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(typeof(XmlUtility), ex);
                }
            }
        }
    }
}

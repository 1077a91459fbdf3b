using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using NTemplate;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using sw = SmartOffice.Word;
using word = Microsoft.Office.Interop.Word;

namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    /// <summary>
    /// Static helpers that drive Word through interop; every method acts on the live document or
    /// selection, so calls change user content.
    /// </summary>
    public static class TemplateUtility
    {
        internal const string MessageBoxTitle = "SmartWord4DevOps";
        /// <summary>
        /// Shown to the user both when the target range already holds a content control and when
        /// certain Word errors are remapped in ApplyTemplate.
        /// </summary>
        internal const string CannotAddContentControl = "Cannot add content control on another content control";
        /// <summary>
        /// Matched against the exception message text exactly, so a localized or reworded Word
        /// message will not be remapped.
        /// </summary>
        private const string PartiallyCoversPlainText = "This method or property is not available because the current selection partially covers a plain text content control.";
        private const string ProtectedSelection = "You are not allowed to edit this selection because it is protected.";

        /// <summary>
        /// Creates editable range in table..
        /// </summary>
        /// <param name="dataContextTag">The data context tag.</param>
        public static void CreateEditableRangeInTable(DataContextTag dataContextTag)
        {
            // Only acts when the range is inside a table; outside a table the method does nothing.
            word.Tables tables = dataContextTag.Range.Tables;
            if (tables == null || tables.Count <= 0)
            {
                return;
            }

            // Any interop failure is swallowed, so a partial insert can remain in the cell without
            // notice to the caller.
            try
            {
                ////Inserts an extra paragraph just after content control, if it in table cell
                InsertParagraph(dataContextTag.Range);

                ////Inserts an extra paragraph at beginning of table cell, if it in table cell
                var tableCellLastPara = dataContextTag.Range.Paragraphs.Last;
                // The second paragraph goes before the cell's last paragraph, so the content
                // control ends up framed by an empty paragraph on each side.
                InsertParagraph(tableCellLastPara.Previous().Range);

                ////Cursor has to be inside table cell - To fix the validation issue at content control switching
                dataContextTag.Range = (tableCellLastPara.Previous().Previous().Range);

                ////To make the bullet default behaviour because Insert Paragraph will cause Resume behaviour in some cases
                if (dataContextTag.Range.ListFormat.ListType != word.WdListType.wdListNoNumbering)
                {
                    // Reapplies default bullets because the extra paragraph can make a list
                    // continue numbering from the one before it.
                    dataContextTag.Range.ListFormat.ApplyBulletDefault(word.WdDefaultListBehavior.wdWord10ListBehavior);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///  Creates the editable range in table.. 
        /// All controls should not be inside the table (not even the last control)
        /// </summary>
        /// <param name="range">Range</param>
        public static void CreateEditableRangeInTable(global::Microsoft.Office.Interop.Word.Range range)
        {
            // Same steps as the DataContextTag overload, but the new cursor range is only held in
            // the local variable and never reaches the caller.
            var tables = range.Tables;
            if (tables == null || tables.Count <= 0)
            {
                return;
            }

            try
            {
                ////Inserts an extra paragraph just after content control, if it in table cell
                InsertParagraph(range);

                ////Inserts an extra paragraph at beginning of table cell, if it in table cell
                var tableCellLastPara = range.Paragraphs.Last;
                InsertParagraph(tableCellLastPara.Previous().Range);

                ////Cursor has to be inside table cell - To fix the validation issue at content control switching
                range = tableCellLastPara.Previous().Previous().Range;

                ////To make the bullet default behaviour because Insert Paragraph will cause Resume behaviour in some cases
                if (range.ListFormat.ListType != word.WdListType.wdListNoNumbering)
                {
                    range.ListFormat.ApplyBulletDefault(word.WdDefaultListBehavior.wdWord10ListBehavior);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Inserts the paragraph.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns>Inserted paragraph</returns>
        public static word.Paragraph InsertParagraph(word.Range range)
        {
            word.Paragraph paragraph = null;
            try
            {
                // Counting before and after shows whether Word really split off a new paragraph;
                // at the end of a cell or document it may not.
                var paraCount = range.Paragraphs.Count;
                range.InsertParagraphAfter();
                var currentParaCount = range.Paragraphs.Count;
                if (paraCount == currentParaCount)
                {
                    // When no paragraph was added, one is appended explicitly so the caller still
                    // gets a new paragraph.
                    paragraph = range.Paragraphs.Add();
                }
                else
                {
                    paragraph = range.Paragraphs[range.Paragraphs.Count];
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and null is returned, so callers must allow for a null
                // paragraph.
                LoggingHelper.LogException(typeof(TemplateUtility), ex);
            }

            return paragraph;
        }

        /// <summary>
        /// Available in Word2003, word2007 and word 2010 version
        /// Go to Next line always if it is the last paragraph and text ends with new line it will insert one more paragraph, while pressing give move to next
        /// </summary>
        /// <param name="document">The document.</param>
        public static void GotoNextLine(word.Document document)
        {
            object missing = System.Reflection.Missing.Value;
            object wdGoToLine = word.WdGoToItem.wdGoToLine;
            object wdGoToNext = word.WdGoToDirection.wdGoToNext;

            // Moves the live selection down one line; the optional arguments are passed as Missing
            // so Word uses its defaults.
            document.Application.Selection.GoTo(ref wdGoToLine, ref wdGoToNext, ref missing, ref missing);
        }

        /// <summary>
        /// Moves the cursor to end of line.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns>Cursor range</returns>
        internal static word.Range MoveCursorToEndOfLine(word.Range range)
        {
            ////must be a last paragraph and must not contain a new line.
            var leftOffset = 0;
            // When the text ends in a paragraph mark, the position is stepped back one character
            // so the cursor lands before the mark rather than after it.
            if (range.Text == null || range.Text.EndsWith("\r"))
            {
                leftOffset = 1;
            }

            // Uses the end of the first paragraph only; with range.Text "ab\r" ending at 10, the
            // cursor goes to 9.
            object newPos = range.Paragraphs[1].Range.End - leftOffset;
            var rng = range.Document.Range(ref newPos, ref newPos);
            rng.Select();

            return rng;
        }

        /// <summary>
        /// Clears the paragraph formatting.
        /// </summary>
        /// <param name="range">The range.</param>
        internal static void ClearParagraphFormatting(word.Range range)
        {
            // Formatting is cleared only on an empty paragraph or outside any content control, so
            // formatting inside a control is kept.
            if (range.Application.Selection.Range.Text == "\r" || range.Application.Selection.Range.ContentControls.Count == 0)
            {
                range.Application.Selection.ClearFormatting();
                if (range.Application.Selection.Range.ListFormat.ListType != word.WdListType.wdListNoNumbering)
                {
                    range.Application.Selection.Range.ListFormat.ApplyBulletDefault();
                }
            }
        }

        /// <summary>
        /// Inserts the after paragraph.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns>Inserted paragraph</returns>
        internal static word.Paragraph InsertAfterParagraph(word.Range range)
        {
            word.Paragraph paragraph = null;

            try
            {
                var paraCount = range.Paragraphs.Count;

                range.InsertParagraphAfter();
                var currentParaCount = range.Paragraphs.Count;
                // Unlike InsertParagraph, this always returns the last paragraph of the range,
                // whether a new one was made or not; errors give null.
                paragraph = range.Paragraphs[range.Paragraphs.Count];
            }
            catch
            {
            }

            return paragraph;
        }

        /// <summary>
        /// Creates the editable range in table.. 
        /// All controls should not be inside the table (not even the last control) 
        /// </summary>
        /// <param name="paragraph">The paragraph.</param>
        /// <returns> Paragraph</returns>
        public static word.Paragraph CreateEditableRangeInTable(word.Paragraph paragraph)
        {
            ////Inserts an extra paragraph just after content control, if it in table cell
            var firstPara = paragraph;
            // Has no try block, so interop errors reach the caller; this overload adds three
            // paragraphs, not two.
            InsertParagraph(firstPara.Range);

            ////Inserts an extra paragraph at beginning of table cell, if it in table cell
            var tableCellLastPara = firstPara.Range.Paragraphs.Last;
            InsertParagraph(tableCellLastPara.Previous().Range);

            var cursorPara = tableCellLastPara.Range.Paragraphs.Last;
            var pickedPara = cursorPara.Previous().Previous();
            InsertParagraph(pickedPara.Previous().Range);
            
            return tableCellLastPara;
        }

        /// <summary>
        /// Selections the move to next line.
        /// </summary>
        /// <param name="selection">The selection.</param>
        internal static void SelectionMoveToNextLine(word.Selection selection)
        {
            selection.EndKey();
            TemplateUtility.GotoNextLine(selection.Document);
        }

        /// <summary>
        /// Checks whether selection partially hides InlineShape and ShapeRange or not
        /// A valid range must not include InlineShape and ShapeRange
        /// Check is a tempory solution
        /// </summary>
        /// <param name="range">Range</param>
        /// <returns>True/False</returns>
        internal static bool IsValidRangeForControlCreation(word.Range range)
        {
            // Any inline or floating shape in the range blocks control creation; an empty range
            // passes.
            return (range.ShapeRange.Count + range.InlineShapes.Count) <= 0;
        }

        /// <summary>
        /// Apply content control template
        /// </summary>
        /// <param name="templateContainer">The template container.</param>
        /// <param name="wordApplication">The word application.</param>
        /// <returns>document body xml</returns>
        public static string ApplyTemplate(sw.TemplateLibrary.TemplateContainer templateContainer, SmartWordInterface.IWordApplication wordApplication)
        {
            var startTime = LoggingHelper.LogOperationStart(typeof(TemplateUtility), "TemplateUtility.ApplyTemplate");
            var dataContext = templateContainer.DataContext;
            var template = templateContainer.Template;
            // A group id is always set and a parent id only when one is missing, so an existing
            // parent is kept.
            GroupManager.SetGroupId(dataContext);

            if (!dataContext.ParentId.HasValue)
            {
                GroupManager.SetParentId(dataContext);
            }

            // Nesting is refused before the template runs; the user is warned and an empty string
            // is returned.
            if (dataContext.Range.ContentControls.Count > 0)
            {
                MessageBox.Show(TemplateUtility.CannotAddContentControl, TemplateUtility.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return string.Empty;
            }

            if (template == null)
            {
                return string.Empty;
            }

            try
            {
                var recordStarted = wordApplication.OfficeVersion >= 14 && StartUndoRecord(wordApplication, template.Name);
                var cceData = template.ApplyTemplate(dataContext);

                // Undo grouping needs Office version 14 or later; on older versions the template
                // runs with no undo record.
                if (wordApplication.OfficeVersion >= 14)
                {
                    // The custom record is started before the template runs and ended here, so
                    // the template's edits are grouped into one undo step.
                    if (recordStarted)
                    {
                        EndUndoRecord(wordApplication);
                    }
                }

                return cceData;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TemplateUtility), ex);

                var message = ex.Message;
                if (ex.Message.Equals(TemplateUtility.PartiallyCoversPlainText))
                {
                    message = TemplateUtility.CannotAddContentControl;
                }
                else if (ex.Message.Equals(TemplateUtility.ProtectedSelection))
                {
                    message = TemplateUtility.CannotAddContentControl;
                }
                else if (ex.Message.Equals("The method or operation is not implemented."))
                {
                    message = "Change Compatibility mode on file tab and redo the process";
                }

                // Ends any open record and turns screen updating back on after a failure.
                EndUndoRecord(wordApplication);

                MessageBox.Show(message, TemplateUtility.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch
            {
                LoggingHelper.LogError(typeof(TemplateUtility), "Error occured while applying template");

                EndUndoRecord(wordApplication);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(TemplateUtility), startTime, "TemplateUtility.ApplyTemplate");
            }

            // Reached only after an error; callers get an empty string and do not get an
            // exception.
            return string.Empty;
        }

        /// <summary>
        /// Starts the undo record.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="recordName">Name of the record.</param>
        /// <returns>Result</returns>
        public static bool StartUndoRecord(SmartWordInterface.IWordApplication application, string recordName)
        {
            // Returns false with no side effects before version 14.
            if (application.OfficeVersion < 14)
            {
                return false;
            }

            var startTime = LoggingHelper.LogOperationStart(typeof(TemplateUtility), "StartUndoRecord");

            // Screen updating is turned off before the early return below, so it stays off until
            // EndUndoRecord turns it on again.
            application.Application.ScreenUpdating = false;
            var undoRecord = application.Application.UndoRecord;
            // A level of 16 is treated as the nesting limit; a record that is already running is
            // not nested, so the outer record keeps the whole change.
            if (undoRecord.CustomRecordLevel == 16
                || undoRecord.IsRecordingCustomRecord)
            {
                return false;
            }

            undoRecord.StartCustomRecord(recordName);
            // Released only on this path; the early return leaves the COM reference to the
            // runtime.
            if (Marshal.IsComObject(undoRecord)) Marshal.ReleaseComObject(undoRecord);

            LoggingHelper.LogOperationEnd(typeof(TemplateUtility), startTime, "StartUndoRecord");
            return true;
        }

        /// <summary>
        /// Ends the undo record.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <returns>Result</returns>
        public static bool EndUndoRecord(SmartWordInterface.IWordApplication application)
        {
            if (application.OfficeVersion < 14)
            {
                return false;
            }

            var startTime = LoggingHelper.LogOperationStart(typeof(TemplateUtility), "EndUndoRecord");

            // Screen updating is turned back on even when there is no record to end.
            application.Application.ScreenUpdating = true;
            var undoRecord = application.Application.UndoRecord;
            if (undoRecord.CustomRecordLevel == 0
                || !undoRecord.IsRecordingCustomRecord)
            {
                return false;
            }

            undoRecord.EndCustomRecord();

            if (Marshal.IsComObject(undoRecord)) Marshal.ReleaseComObject(undoRecord);

            LoggingHelper.LogOperationEnd(typeof(TemplateUtility), startTime, "EndUndoRecord");
            return true;
        }

        /// <summary>
        /// Rebuilds a real OPC package from the flat XML that WordOpenXML gives, for use by code
        /// that works with package bytes.
        /// </summary>
        public static byte[] GetPackageStream(this word.Document document)
        {
            XDocument xd = XDocument.Parse(document.WordOpenXML);
            XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
            XNamespace r = "http://schemas.openxmlformats.org/package/2006/relationships";

            byte[] byteArray;
            using (MemoryStream mem = new MemoryStream())
            {
                using (Package pkgWordDoc = Package.Open(mem, FileMode.Create))
                {
                    // The first pass writes every non-relationship part, because relationships can
                    // only be created once their source part exists.
                    foreach (var part in xd.Root.Elements()
                        .Where(p => (string)p.Attribute(pkg + "contentType") != "application/vnd.openxmlformats-package.relationships+xml"))
                    {
                        var partName = (string)part.Attribute(pkg + "name");
                        var partDataType = (string)part.Attribute(pkg + "contentType");

                        ////Key points: CompressionOption.Normal, write to stream custom-xml based use XmlWriter.Create(str), XmlNode.WriteTo(XmlWriter); write to stream binary based
                        if (partDataType.EndsWith("xml"))
                        {
                            Uri u = new Uri(partName, UriKind.Relative);
                            using (Stream str = pkgWordDoc.CreatePart(u, partDataType, CompressionOption.Normal).GetStream(FileMode.Create))
                            using (XmlWriter partWrt = XmlWriter.Create(str))
                            {
                                // Only the first child of xmlData is written; it is the part's
                                // root element.
                                part.Element(pkg + "xmlData").Elements().First().WriteTo(partWrt);
                            }
                        }
                        else
                        {
                            Uri u = new Uri(partName, UriKind.Relative);
                            using (Stream str = pkgWordDoc.CreatePart(u, partDataType, CompressionOption.Normal).GetStream(FileMode.Create))

                            using (BinaryWriter binStr = new BinaryWriter(str))
                            {
                                // Line breaks inside the base64 text are removed before decoding.
                                var binChar = ((string)part.Element(pkg + "binaryData")).Where(c => c != '\r' && c != '\n').ToArray();
                                var binArray = Convert.FromBase64CharArray(
                                    binChar,
                                    0,
                                    binChar.Length);
                                binStr.Write(binArray);
                            }
                        }
                    }

                    foreach (var part in xd.Root.Elements())
                    {
                        var partName = (string)part.Attribute(pkg + "name");
                        if ((string)part.Attribute(pkg + "contentType")
                          != "application/vnd.openxmlformats-package.relationships+xml")
                        {
                            continue;
                        }

                        // Package-level relationships go on the package itself; all others go on
                        // the part named by their rels file.
                        if (partName == "/_rels/.rels")
                        {
                            foreach (var xmlRels in part.Descendants(r + "Relationship"))
                            {
                                string rId = (string)xmlRels.Attribute("Id");
                                string rType = (string)xmlRels.Attribute("Type");
                                string rTarget = (string)xmlRels.Attribute("Target");
                                if ((string)xmlRels.Attribute("TargetMode") == "External")
                                {
                                    pkgWordDoc.CreateRelationship(new Uri(rTarget, UriKind.Absolute), TargetMode.External, rType, rId);
                                }
                                else
                                {
                                    pkgWordDoc.CreateRelationship(new Uri(rTarget, UriKind.Relative), TargetMode.Internal, rType, rId);
                                }
                            }

                            continue;
                        }

                        // Source part from the rels name: "/word/_rels/document.xml.rels" gives
                        // folder "/word" plus "/document.xml", which is "/word/document.xml".
                        string folder = partName.Substring(0, partName.IndexOf("/_rels"));
                        string file = partName.Substring(partName.LastIndexOf('/'));
                        string extension = file.Substring(0, file.IndexOf(".rels"));
                        PackagePart packagePart = pkgWordDoc.GetPart(new Uri(folder + extension, UriKind.Relative));

                        foreach (var xmlRels in part.Descendants(r + "Relationship"))
                        {
                            string rId = (string)xmlRels.Attribute("Id");
                            string rType = (string)xmlRels.Attribute("Type");
                            string rTarget = (string)xmlRels.Attribute("Target");
                            if ((string)xmlRels.Attribute("TargetMode") == "External")
                            {
                                packagePart.CreateRelationship(new Uri(rTarget, UriKind.Absolute), TargetMode.External, rType, rId);
                            }
                            else
                            {
                                packagePart.CreateRelationship(new Uri(rTarget, UriKind.Relative), TargetMode.Internal, rType, rId);
                            }
                        }
                    }

                    // Flushing before the package is disposed makes sure every part is in mem
                    // before it is read back.
                    pkgWordDoc.Flush();
                }

                // Rewound because writing leaves the position at the end.
                mem.Position = 0;
                byteArray = new byte[mem.Length];
                mem.Read(byteArray, 0, byteArray.Length);
            }

            return byteArray;
        }
    }
}

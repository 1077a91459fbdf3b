/*
 * Moves Word content through hidden scratch documents and temp files using Word interop.
 * ExportAsRtf turns a range's WordprocessingML into RTF text. ExportAsWordMl loads an XML string
 * into a hidden document, clears filled content controls unless the template keeps default values,
 * and returns the path of a saved temp file. CreateEmptyHtmlFile supplies the blank HTML used to
 * clear rich-text controls, and DeleteTempFile removes a temp file once the caller is done with
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Word;
using SmartWordInterface;
using EVLENO.Utility;

namespace SmartOffice.Word.TemplateLibrary
{
    public static class ExportRange
    {
        /// <summary>
        /// Copies the range into a hidden new document and reads back the saved file's bytes as
        /// text. The file is written in RTF format, so the returned string is that
        /// file's content read with the system code page.
        /// </summary>
        public static string ExportAsRtf(this Range range)
        {
            // WordOpenXML returns the range as a flat XML package, which InsertXML can then replay
            // into the scratch document.
            string fileWml = range.WordOpenXML;
            string rtfText, tempFileName;
            Documents docs = range.Application.Documents;
            // The document is hidden so the copy never shows to the user, and it is closed before
            // its file is read.
            _Document docNew = docs.Add(Visible: false);
            docNew.Paragraphs[1].Range.InsertXML(fileWml);
            // GetTempFileName creates an empty file, and SaveAs then overwrites it with the RTF
            // output.
            tempFileName = Path.GetTempFileName();
            docNew.SaveAs(tempFileName, WdSaveFormat.wdFormatRTF);
            docNew.Close();
            using (FileStream sourceFileStream = new FileStream(tempFileName, FileMode.Open))
            {
                // Reads with the system code page and no byte-order-mark detection, so bytes come
                // back exactly as the code page maps them.
                using (StreamReader sr = new StreamReader(sourceFileStream, Encoding.Default, false))
                {
                    rtfText = sr.ReadToEnd();
                    sr.Close();
                    sourceFileStream.Close();
                    // The file is deleted before returning, so no temp file remains once the text
                    // has been read.
                    File.Delete(tempFileName);
                    return rtfText;
                }
            }
        }

        public static string ExportAsWordMl(string finalXml, IWordApplication application, DynamicTemplate dynamicTemplate)
        {
            // The returned guid ties this start entry to the matching end entries.
            var guid = LoggingHelper.LogOperationStart(typeof (ExportRange), "ExportAsWordMl");
            string localXml = finalXml;
            Documents docs = application.Application.Documents;
            Document doc = docs.Add(Visible: false);
            doc.Paragraphs[1].Range.InsertXML(localXml);
            // The controls are copied into a list before the loop, so the loop walks a fixed
            // snapshot while it edits the document.
            List<ContentControl> contentControlList = doc.ContentControls.Cast<ContentControl>().ToList();

            foreach (ContentControl control in contentControlList)
            {
                try
                {
                    // When KeepDefaultValues is true, every control is skipped and the content
                    // stays exactly as inserted.
                    if (dynamicTemplate != null && dynamicTemplate.KeepDefaultValues) continue;

                    if (control.Type == WdContentControlType.wdContentControlComboBox ||
                        control.Type == WdContentControlType.wdContentControlDropdownList ||
                        control.Type == WdContentControlType.wdContentControlDate)
                    {
                        foreach (ContentControlListEntry entry in control.DropdownListEntries)
                        {
                            // Entries are matched by their text, and the first match is selected.
                            // If nothing matches, the control's selection is left unchanged.
                            if (entry.Text == control.PlaceholderText.Value)
                            {
                                entry.Select();
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A control that already shows its placeholder has nothing to clear.
                        if (control.ShowingPlaceholderText)
                            continue;

                        switch (control.Type)
                        {
                            case WdContentControlType.wdContentControlRichText:
                            {
                                // Each rich-text control gets its own new temp HTML file, which is
                                // inserted into the control before its text is cleared.
                                string fileName = CreateEmptyHtmlFile();

                                control.Range.InsertFile(fileName);

                                control.Range.Text = string.Empty;

                                break;
                            }
                            case WdContentControlType.wdContentControlText:
                                // Plain-text controls are just emptied, and any control type not
                                // listed here is left as it is.
                                control.Range.Text = String.Empty;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one control is logged, and the loop goes on with the next
                    // control.
                    LoggingHelper.LogException(typeof (ExportRange), ex);
                }

                LoggingHelper.LogOperationEnd(typeof (ExportRange), guid, "ExportAsWordMl");
            }

            // The returned path points to a temp file that the caller owns. DeleteTempFile can
            // remove it.
            string fileNameFinal = Path.GetTempFileName();
            doc.SaveAs(fileNameFinal, WdSaveFormat.wdFormatDocumentDefault);
            doc.Close();
            doc = null;
            return fileNameFinal;
        }

        private static string CreateEmptyHtmlFile()
        {
            // Encoding.UTF8 writes a byte-order mark, and the body holds one blank line because
            // htmlString is empty.
            string fileNameFinal = Path.GetTempFileName();
            var htmlString = "";
            using (
                var sourceFileStream = new FileStream(fileNameFinal, FileMode.Create))
            using (var file = new StreamWriter(sourceFileStream, Encoding.UTF8))
            {
                file.WriteLine("<html>");
                file.WriteLine("<body>");
                file.WriteLine(htmlString);
                file.WriteLine("</body>");
                file.WriteLine("</html>");
            }
            return fileNameFinal;
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted. A missing path, including null,
        /// gives false without throwing.
        /// </summary>
        public static bool DeleteTempFile(string fileName)
        {
            bool result = false;
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
                result = true;
            }
            return result;
        }
    }
}

/*
 * Keeps a byte copy of a Word package, read from a file or cloned from an open document, and later
 * pulls one content control's content out as WordML. Each GetWordMl call opens a fresh in-memory
 * copy of those bytes, so its edits never reach the stored bytes and calls can repeat for other
 * ids. OpenDocument has to be called before GetWordMl.
 */
namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    using System;
    using System.IO;
    using System.Linq;

    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using SmartWordInterface;
    using EVLENO.Utility;

    /// <summary>
    /// Opens a document and gives the WordML (flat OPC) of the content of one content control,
    /// found by its control id.
    /// </summary>
    public class DataXmlGeneratorBusinessLogic
    {
        private GenericControlRepository _repository;

        private byte[] _documentBytes;

        public void OpenDocument(GenericControlRepository genericControlRepository, string documentPath)
        {
            _repository = genericControlRepository;
            _documentBytes = File.ReadAllBytes(documentPath);
        }

        public void OpenDocument(GenericControlRepository genericControlRepository, WordprocessingDocument document)
        {
            _repository = genericControlRepository;
            using (var stream = new MemoryStream())
            {
                // Disposing the clone at once saves it into the stream, so ToArray below sees the
                // whole package.
                using (document.Clone(stream))
                {
                }
                _documentBytes = stream.ToArray();
            }
        }

        /// <summary>
        /// The control's content becomes the body of a copy of the opened document, so its styles
        /// and numbering travel with it. An unknown id throws.
        /// </summary>
        public string GetWordMl(string controlId)
        {
            using (var stream = new MemoryStream())
            {
                // The bytes are written into an expandable stream rather than wrapped, so the
                // package can be opened for editing and grow.
                stream.Write(_documentBytes, 0, _documentBytes.Length);
                using (var document = WordprocessingDocument.Open(stream, true))
                {
                    var body = document.MainDocumentPart.Document.Body;
                    // Word gives control ids unsigned, the package keeps them as signed numbers.
                    var control = body.Descendants<SdtElement>().FirstOrDefault(sdt =>
                    {
                        var id = sdt.SdtProperties?.GetFirstChild<SdtId>()?.Val;
                        // For example, an id stored as -1 matches a controlId of "-1" and also one
                        // of "4294967295".
                        return id != null && id.HasValue && (id.Value.ToString() == controlId || unchecked((uint)id.Value).ToString() == controlId);
                    });
                    if (control == null)
                        throw new ArgumentException("No content control with id " + controlId, nameof(controlId));

                    var content = control.Elements().FirstOrDefault(elem => elem.LocalName == "sdtContent");
                    // The last section properties are taken before the body is cleared and put
                    // back at its end, so the page setup survives.
                    var sectionProperties = body.Elements<SectionProperties>().LastOrDefault();
                    body.RemoveAllChildren();
                    // Run-level content holds runs, which cannot sit directly in a body, so they
                    // are wrapped in one paragraph.
                    if (content is SdtContentRun)
                    {
                        body.AppendChild(new Paragraph(content.ChildElements.Select(child => child.CloneNode(true))));
                    }
                    else if (content != null)
                    {
                        foreach (var child in content.ChildElements.ToList())
                        {
                            body.AppendChild(child.CloneNode(true));
                        }
                    }
                    if (sectionProperties != null)
                        body.AppendChild(sectionProperties.CloneNode(true));
                    // Without a repository, an office version of 0 is passed.
                    return XmlUtility.GetOpenXmlUsingDocument(document, _repository != null ? _repository.OfficeVersion : 0);
                }
            }
        }
    }
}

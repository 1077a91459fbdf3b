/*
 * Contract for the Word host the add-in runs in, built on ISmartApplication. It exposes the Word
 * application and the active document both as an interop object and as a VSTO document, checks on
 * the document's kind and file, saving the document XML with properties embedded by default, and
 * drop handlers for the pattern and mapping panels that receive screen coordinates and the dropped
 * object.
 */
using System.Xml.Schema;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using EVLENO.Adaptor;
using EVLENO.Domain.ContentControl.Xml;
using XsdSchema = EVLENO.XSD.Schema;

namespace SmartWordInterface
{
    using System.ServiceModel;

    public interface IWordApplication : ISmartApplication
    {
        Microsoft.Office.Interop.Word.Application Application { get; }

        Microsoft.Office.Interop.Word.Document ActiveDocument { get; }

        Microsoft.Office.Tools.Word.Document ActiveVstoDocument { get; }

        string PropertyXmlNamespace { get; }
        
        void SaveDocumentXml(Microsoft.Office.Interop.Word.Document document,bool embedPropertiesXml = true);
        void OnDropPatternPanelOccurred(int x, int y, object toString);
        void OnDropMappingPanelOccurred(int x, int y, object toString);
        int OfficeVersion { get; }

        bool IsNormalOrTemplateDocument();

        bool IsTemplateDocument();

        string MessageTitle { get; }
		bool IsDocumentFileExists(Microsoft.Office.Interop.Word.Document document);
    }
}

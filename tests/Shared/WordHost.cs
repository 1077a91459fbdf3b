using System;
using EVLENO.Adaptor;
using EVLENO.XSD;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Model;
using SmartWordInterface;

/// <summary>
/// The add-in's view of Word that the parts' tests work in: the in-memory Word, as Office 16.
/// Linked into each test project that needs it.
/// </summary>
internal sealed class WordHost : IWordApplication
{
    public WordHost(WordApplication word)
    {
        Application = word;
    }

    public Application Application { get; }
    public Document ActiveDocument => Application.ActiveDocument;
    /// <summary>
    /// There is no VSTO document in tests, so callers get null.
    /// </summary>
    public Microsoft.Office.Tools.Word.Document ActiveVstoDocument => null;
    /// <summary>
    /// The version is fixed at 16, so any version-dependent path always takes the Office 16 route.
    /// </summary>
    public int OfficeVersion => 16;
    /// <summary>
    /// The add-in's own properties namespace is used, so embedded properties land where the
    /// repository reads them.
    /// </summary>
    public string PropertyXmlNamespace => EVLENO.Domain.ContentControl.Xml.EVLENOProperties.Schema;
    public string MessageTitle => "Word";
    public Context CurrentContext => null;
    /// <summary>
    /// Document saving, drag-and-drop, UI and connection calls throw, so a test that reaches them
    /// fails instead of silently passing.
    /// </summary>
    public void SaveDocumentXml(Document document, bool embedPropertiesXml = true) => throw new NotSupportedException();
    public void OnDropPatternPanelOccurred(int x, int y, object toString) => throw new NotSupportedException();
    public void OnDropMappingPanelOccurred(int x, int y, object toString) => throw new NotSupportedException();
    /// <summary>
    /// The host answers as an ordinary, never-saved document.
    /// </summary>
    public bool IsNormalOrTemplateDocument() => false;
    public bool IsTemplateDocument() => false;
    public bool IsDocumentFileExists(Document document) => false;
    public void OpenInformationStructure(Schema schema) => throw new NotSupportedException();
    public void ConnectionEstablished() => throw new NotSupportedException();
    public void ConnectionEstablishedWithSchema() => throw new NotSupportedException();
    public void Publish() => throw new NotSupportedException();
    public void BeforeConnect() => throw new NotSupportedException();
}

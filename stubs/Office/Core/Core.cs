// Stands in for the Office core type library (Microsoft.Office.Core, office.dll): the interfaces the parts call
// that their own linked declarations (Linked/) don't hold, and members called besides, members called only.
using System;
using System.Collections;

namespace Microsoft.Office.Core
{
    public interface _IMsoDispObj
    {
        dynamic Application { get; }
    }

    public interface CustomXMLPart : _IMsoDispObj
    {
        string Id { get; }
        string NamespaceURI { get; }
        string XML { get; }
        CustomXMLNode DocumentElement { get; }
        CustomXMLPrefixMappings NamespaceManager { get; }
        bool LoadXML(string XML);
        CustomXMLNode SelectSingleNode(string XPath);
        void Delete();
    }

    public partial interface CustomXMLNode
    {
        string Text { get; set; }
        string BaseName { get; }
        string XML { get; }
        MsoCustomXMLNodeType NodeType { get; }
        CustomXMLNodes ChildNodes { get; }
        CustomXMLNode SelectSingleNode(string XPath);
        void AppendChildSubtree(string XML);
        void Delete();
    }

    public interface CustomXMLNodes : IEnumerable
    {
        int Count { get; }
        CustomXMLNode this[int Index] { get; }
    }

    public interface CustomXMLParts : _CustomXMLParts
    {
    }

    public partial interface _CustomXMLParts
    {
        int Count { get; }
    }

    public interface CustomXMLPrefixMappings : IEnumerable
    {
        int Count { get; }
        void AddNamespace(string Prefix, string NamespaceURI);
        string LookupNamespace(string Prefix);
        string LookupPrefix(string NamespaceURI);
    }

    public interface DocumentProperties : IEnumerable
    {
        int Count { get; }
        DocumentProperty this[object Index] { get; }
    }

    public interface DocumentProperty
    {
        string Name { get; set; }
        dynamic Value { get; set; }
    }

    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }

    public enum MsoCustomXMLNodeType { msoCustomXMLNodeElement = 1, msoCustomXMLNodeAttribute = 2, msoCustomXMLNodeText = 3 }
}

namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Outlook as <c>new Application()</c> reaches it. No Outlook is installed beside this stand-in, so making
    /// one fails as COM fails for a class that is not registered.
    /// </summary>
    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), CoClass(typeof(OutlookApplicationClass))]
    public interface Application : _Application
    {
    }

    public sealed class OutlookApplicationClass : Application
    {
        private const int ClassNotRegistered = unchecked((int)0x80040154);

        public OutlookApplicationClass()
        {
            throw new COMException("Outlook is not installed on this machine.", ClassNotRegistered);
        }

        public object CreateItem(OlItemType ItemType) => throw new InvalidOperationException();

        public object ActiveWindow() => throw new InvalidOperationException();
    }

    public interface MailItem
    {
        string Subject { get; set; }
        string To { get; set; }
        Attachments Attachments { get; }
        OlImportance Importance { get; set; }
        void Save();
        void Display(object Modal);
    }

    public interface Attachment
    {
        string FileName { get; }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    using Microsoft.Office.Core;

    /// <summary>PowerPoint as the storyboard browser reaches it through COM (not installed beside this stand-in).</summary>
    public interface Application
    {
        Presentations Presentations { get; }
        void Quit();
    }

    public interface Presentations : IEnumerable
    {
        int Count { get; }
        Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue);
    }

    public interface Presentation
    {
        Application Application { get; }
        MsoTriState EnvelopeVisible { get; set; }
        string FullName { get; }
        Slides Slides { get; }
        Tags Tags { get; }
        void Close();
    }

    public interface Slides : IEnumerable
    {
        int Count { get; }
        Slide this[object Index] { get; }
    }

    public interface Slide
    {
        string Name { get; set; }
        int SlideID { get; }
        void Export(string FileName, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0);
    }

    public interface Tags : IEnumerable
    {
        int Count { get; }
        string this[string Name] { get; }
        void Add(string Name, string Value);
    }
}

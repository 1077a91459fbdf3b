// Stands in for Word's primary interop assembly (Microsoft.Office.Interop.Word): the interfaces the parts call
// that their own linked declarations (Linked/) don't hold, and the members they call besides on those
// (`partial`), members called only. A VARIANT that Word hands back is `dynamic`, as callers see it when the
// interop types are embedded; Word's `get_X()`/`set_X(ref)` accessors and indexed properties stand as methods,
// with the property form beside them in WordPropertyForms.cs.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("3CB34CB4-12BB-5794-B7CD-34E47EA0B5D8")]
    public interface _Application
    {
        Application Application { get; }
        Document ActiveDocument { get; }
        Window ActiveWindow { get; }
        Documents Documents { get; }
        LanguageSettings LanguageSettings { get; }
        string Name { get; }
        Template NormalTemplate { get; }
        bool ScreenUpdating { get; set; }
        Selection Selection { get; }
        UndoRecord UndoRecord { get; }
        string Version { get; }
        Windows Windows { get; }
    }

    [ComImport, Guid("E85B5640-98E9-5001-B465-76BF9A3DC353")]
    public interface ApplicationEvents4_Event
    {
        event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        event ApplicationEvents4_ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;
        event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
        event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;
        event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
    }

    [ComImport, Guid("78CB38F0-4D2C-517F-B2F4-3F486C1E8B8D")]
    public interface Application : _Application, ApplicationEvents4_Event { }

    [ComImport, Guid("1E1C5AC7-D20F-5904-86D5-3156E977D7ED")]
    public interface Documents : IEnumerable
    {
        int Count { get; }
        Document this[object Index] { get; }
        Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible);
        Document Open([Optional] ref object FileName, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly, [Optional] ref object AddToRecentFiles);
    }

    public partial interface _Document
    {
        Window ActiveWindow { get; }
        dynamic get_AttachedTemplate();
        void set_AttachedTemplate([Optional] ref object Template);
        Bookmarks Bookmarks { get; }
        dynamic BuiltInDocumentProperties { get; }
        Range Content { get; }
        CustomXMLParts CustomXMLParts { get; }
        string FullName { get; }
        Paragraphs Paragraphs { get; }
        Revisions Revisions { get; }
        bool Saved { get; set; }
        Tables Tables { get; }
        bool TrackRevisions { get; set; }
        WdDocumentType Type { get; }
        Windows Windows { get; }
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
        void Save();
        void SaveAs([Optional] ref object FileName, [Optional] ref object FileFormat);
        void SetCompatibilityMode(int Mode);
    }

    public delegate void DocumentEvents2_ContentControlBeforeDeleteEventHandler(ContentControl OldContentControl, bool InUndoRedo);

    public delegate void DocumentEvents2_ContentControlOnEnterEventHandler(ContentControl ContentControl);

    public delegate void DocumentEvents2_ContentControlOnExitEventHandler(ContentControl ContentControl, ref bool Cancel);

    [ComImport, Guid("93242EA2-EF71-5136-BEA8-B3FF4EA0C634")]
    public interface DocumentEvents2_Event
    {
        event DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd;
        event DocumentEvents2_ContentControlBeforeDeleteEventHandler ContentControlBeforeDelete;
        event DocumentEvents2_ContentControlOnEnterEventHandler ContentControlOnEnter;
        event DocumentEvents2_ContentControlOnExitEventHandler ContentControlOnExit;
    }

    [ComImport, Guid("EDC5DBBD-5231-5EF9-BDB5-D990CA64ABD9")]
    public interface Document : _Document, DocumentEvents2_Event { }

    [ComImport, Guid("69C13550-794E-5C4F-882F-0D36205F2355")]
    public interface Window
    {
        Document Document { get; }
        Selection Selection { get; }
        int Hwnd { get; }
        View View { get; }
        object RangeFromPoint(int x, int y);
        bool Visible { get; set; }
        void SetFocus();
        WdWindowState WindowState { get; set; }
        void Activate();
    }

    [ComImport, Guid("70D1A136-F83D-5FEC-B361-F916E574864C")]
    public interface View
    {
        WdSeekView SeekView { get; set; }
        WdViewType Type { get; set; }
    }

    [ComImport, Guid("BDF83986-45CF-5804-A17C-FCDEABE05A0C")]
    public interface Windows : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("1297AC68-D63C-55F5-963F-1228F5180435")]
    public interface ProtectedViewWindow
    {
        Document Document { get; }
    }

    [ComImport, Guid("43953C0D-20EF-53C1-A4A8-4C23477CAEE7")]
    public interface PageSetup
    {
        float PageWidth { get; set; }
    }

    [ComImport, Guid("5C9830D8-02B2-5D85-B337-FB3EC33118A6")]
    public interface Hyperlinks : IEnumerable
    {
        int Count { get; }
        Hyperlink Add(object Anchor, [Optional] ref object Address, [Optional] ref object SubAddress, [Optional] ref object ScreenTip, [Optional] ref object TextToDisplay, [Optional] ref object Target);
    }

    [ComImport, Guid("A1744AC7-DF2C-5A48-94F1-7709C0E0D717")]
    public interface Hyperlink
    {
        string Address { get; set; }
        string TextToDisplay { get; set; }
        Range Range { get; }
        void Delete();
    }

    [ComImport, Guid("DEDFAB8F-FA14-5099-B537-EB3E1FAD561E")]
    public interface Bookmarks : IEnumerable
    {
        int Count { get; }
        bool Exists(string Name);
        Bookmark Add(string Name, [Optional] ref object Range);
    }

    [ComImport, Guid("85B2C1C8-9D3A-5C96-92A3-569DEE62F84E")]
    public interface Bookmark
    {
        string Name { get; }
        Range Range { get; }
    }

    [ComImport, Guid("86B57373-8DB0-561D-85BD-1B98B16B5184")]
    public interface Revisions : IEnumerable
    {
        int Count { get; }
        void AcceptAll();
    }

    [ComImport, Guid("0683824D-6035-53C3-93A5-6F9CA2EEDD12")]
    public interface Revision
    {
        Range Range { get; }
        void Accept();
    }

    public partial interface Range
    {
        int Start { get; set; }
        Range Duplicate { get; }
        Cells Cells { get; }
        Columns Columns { get; }
        Rows Rows { get; }
        Font Font { get; set; }
        Hyperlinks Hyperlinks { get; }
        ParagraphFormat ParagraphFormat { get; set; }
        dynamic Parent { get; }
        ContentControl ParentContentControl { get; }
        WdStoryType StoryType { get; }
        string WordOpenXML { get; }
        dynamic get_Information(WdInformation Type);
        dynamic get_Style();
        void set_Style([Optional] ref object Style);
        void AutoFormat();
        int ComputeStatistics(WdStatistic Statistic);
        int Delete([Optional] ref object Unit, [Optional] ref object Count);
        Range GoToEditableRange([Optional] ref object EditorID);
        Range GoToNext(WdGoToItem What);
        Range GoToPrevious(WdGoToItem What);
        void InsertFile(string FileName, [Optional] ref object Range, [Optional] ref object ConfirmConversions, [Optional] ref object Link, [Optional] ref object Attachment);
        void InsertParagraph();
        bool InsideTable();
        Range Next([Optional] ref object Unit, [Optional] ref object Count);
        Range Previous([Optional] ref object Unit, [Optional] ref object Count);
        void SetRange(int Start, int End);
        bool InRange(Range Range);
        void Collapse([Optional] ref object Direction);
    }

    public partial interface Selection
    {
        int Start { get; set; }
        int End { get; set; }
        Paragraphs Paragraphs { get; }
        ParagraphFormat ParagraphFormat { get; set; }
        Tables Tables { get; }
        void SetRange(int Start, int End);
        void Select();
        void InsertParagraphAfter();
        void InsertNewPage();
        void InsertParagraph();
        void Copy();
        void Paste();
        void TypeBackspace();
        void TypeParagraph();
    }

    public partial interface Paragraph
    {
        float FirstLineIndent { get; set; }
        float LeftIndent { get; set; }
        dynamic get_Style();
        void set_Style([Optional] ref object Style);
        void Indent();
        void Outdent();
        void Reset();
        Paragraph Next([Optional] ref object Count);
    }

    public partial interface Paragraphs
    {
        Paragraph First { get; }
        void Indent();
        dynamic get_Style();
        void set_Style([Optional] ref object Style);
    }

    [ComImport, Guid("04FABD64-ABF5-50F0-A2F9-69DF1774EE9A")]
    public interface ParagraphFormat
    {
        float LeftIndent { get; set; }
        float LineSpacing { get; set; }
        float SpaceAfter { get; set; }
        float SpaceBefore { get; set; }
        WdOutlineLevel OutlineLevel { get; set; }
        ParagraphFormat Duplicate { get; }
        void OpenOrCloseUp();
        dynamic get_Style();
        void set_Style([Optional] ref object Style);
    }

    public partial interface ListFormat
    {
        List List { get; }
        ListTemplate ListTemplate { get; }
        void ApplyNumberDefault([Optional] ref object DefaultListBehavior);
        void ConvertNumbersToText([Optional] ref object NumberType);
        void ListIndent();
        void ListOutdent();
        void RemoveNumbers([Optional] ref object NumberType);
        void ApplyOutlineNumberDefault([Optional] ref object DefaultListBehavior);
    }

    [ComImport, Guid("BFEDB12B-5671-5CDB-B3E6-28B9015A4B64")]
    public interface List
    {
        Range Range { get; }
        ListParagraphs ListParagraphs { get; }
    }

    [ComImport, Guid("57B746B8-3DBA-52AC-AD45-A6D78259E0C6")]
    public interface ListParagraphs : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("74C28F3C-4544-59CC-8421-7D6161C8318D")]
    public interface Font
    {
        string Name { get; set; }
        float Size { get; set; }
        int Bold { get; set; }
    }

    [ComImport, Guid("1DD879E7-9B0D-58E2-986C-FB8E6E35CF08")]
    public interface Style
    {
        string NameLocal { get; set; }
        ListTemplate ListTemplate { get; }
    }

    [ComImport, Guid("3E0C22A2-95DF-587B-96FF-EF9AEABB905B")]
    public interface TabStops : IEnumerable
    {
        int Count { get; }
    }

    public partial interface Tables
    {
        Table this[int Index] { get; }
        Table Add(Range Range, int NumRows, int NumColumns, [Optional] ref object DefaultTableBehavior, [Optional] ref object AutoFitBehavior);
    }

    [ComImport, Guid("84F5044C-1174-55E1-96A7-4D3E9E0E833A")]
    public interface Table
    {
        Application Application { get; }
        Range Range { get; }
        Rows Rows { get; }
        Columns Columns { get; }
        Borders Borders { get; set; }
        Cell Cell(int Row, int Column);
        void Select();
    }

    [ComImport, Guid("6FCFDCBE-A979-5D81-9481-9546EEF67F13")]
    public interface Rows : IEnumerable
    {
        int Count { get; }
        Row this[int Index] { get; }
    }

    [ComImport, Guid("51E53386-A412-5B3B-8F31-7B97372D56DC")]
    public interface Row
    {
        int Index { get; }
        Range Range { get; }
        Cells Cells { get; }
    }

    [ComImport, Guid("6D917AB0-CDDC-5FFC-8DC4-554C4FEE4FCB")]
    public interface Columns : IEnumerable
    {
        int Count { get; }
        Column this[int Index] { get; }
    }

    [ComImport, Guid("A71B6D9E-944A-5B56-9941-EC29346C6A8E")]
    public interface Column
    {
        int Index { get; }
        bool IsFirst { get; }
        bool IsLast { get; }
    }

    [ComImport, Guid("8E236630-ADDA-52A1-9C68-C7D6FCBDDA12")]
    public interface Cells : IEnumerable
    {
        int Count { get; }
        Cell this[int Index] { get; }
    }

    [ComImport, Guid("4E21EA69-8B42-5588-B152-B7D67B7FAEA6")]
    public interface Cell
    {
        int ColumnIndex { get; }
        int RowIndex { get; }
        Column Column { get; }
        Row Row { get; }
        Range Range { get; }
        Shading Shading { get; }
        WdPreferredWidthType PreferredWidthType { get; set; }
    }

    [ComImport, Guid("FF7259B4-4715-537D-ACAB-7DEC8D93780D")]
    public interface Shading
    {
        WdColor BackgroundPatternColor { get; set; }
    }

    [ComImport, Guid("8E64A10A-0498-5049-8FEB-FA2A8531B7ED")]
    public interface Borders : IEnumerable
    {
        int Enable { get; set; }
        WdLineStyle InsideLineStyle { get; set; }
        WdLineStyle OutsideLineStyle { get; set; }
    }

    [ComImport, Guid("69DD69E6-0626-54B8-BC54-91E9D957178D")]
    public interface InlineShape
    {
        WdInlineShapeType Type { get; }
        Range Range { get; }
        LinkFormat LinkFormat { get; }
        float Height { get; set; }
        float Width { get; set; }
        void Delete();
    }

    [ComImport, Guid("3FEF8DC5-89B6-5C5B-A4A4-BAD9EB6D92B8")]
    public interface LinkFormat
    {
        bool SavePictureWithDocument { get; set; }
    }

    public partial interface InlineShapes
    {
        InlineShape this[int Index] { get; }
    }

    [ComImport, Guid("E194BD0B-FCF5-5A41-803A-AB2ADBD47360")]
    public interface Template
    {
        string FullName { get; }
        BuildingBlockEntries BuildingBlockEntries { get; }
        BuildingBlockTypes BuildingBlockTypes { get; }
    }

    [ComImport, Guid("2DCFCFD0-5F78-5CE3-9C78-86B3E01B9027")]
    public interface BuildingBlockEntries
    {
        int Count { get; }
        BuildingBlock Item([Optional] ref object Index);
        BuildingBlock Add(string Name, WdBuildingBlockTypes Type, string Category, Range Range, [Optional] ref object Description, WdDocPartInsertOptions InsertOptions);
    }

    public enum WdDocPartInsertOptions { wdInsertContent = 0, wdInsertParagraph = 1, wdInsertPage = 2 }

    [ComImport, Guid("4FEF755E-CA13-5ED2-99A7-1845734427DA")]
    public interface BuildingBlockTypes
    {
        int Count { get; }
        BuildingBlockType Item(WdBuildingBlockTypes Index);
    }

    [ComImport, Guid("B24D73A2-236D-51BF-878C-654282FD6389")]
    public interface BuildingBlockType
    {
        string Name { get; }
        Categories Categories { get; }
    }

    [ComImport, Guid("D764034C-FCBD-513A-8B73-A64408862E1D")]
    public interface Categories
    {
        int Count { get; }
        Category Item([Optional] ref object Index);
    }

    [ComImport, Guid("9F22E414-FA97-5046-8EE9-73D2DB6AC5C6")]
    public interface Category
    {
        string Name { get; }
        BuildingBlocks BuildingBlocks { get; }
    }

    [ComImport, Guid("6154FB73-BAD2-52DB-96F2-BD3181D0D3FD")]
    public interface BuildingBlocks
    {
        int Count { get; }
        BuildingBlock Item([Optional] ref object Index);
    }

    [ComImport, Guid("D95D1F81-C954-5831-AAF6-DDD9598C52D7")]
    public interface BuildingBlock
    {
        string ID { get; }
        string Name { get; set; }
        string Value { get; set; }
        void Delete();
        Range Insert(Range Where, [Optional] ref object RichText);
    }

    public partial interface ContentControl
    {
        Application Application { get; }
        string BuildingBlockCategory { get; set; }
        bool Checked { get; set; }
        string DateDisplayFormat { get; set; }
        WdContentControlDateStorageFormat DateStorageFormat { get; set; }
        ContentControlListEntries DropdownListEntries { get; }
        bool LockContentControl { get; set; }
        bool LockContents { get; set; }
        bool MultiLine { get; set; }
        BuildingBlock PlaceholderText { get; }
        bool ShowingPlaceholderText { get; }
        bool Temporary { get; set; }
        WdContentControlType Type { get; set; }
        void Copy();
        void Cut();
        void Delete(bool DeleteContents = false);
        void SetPlaceholderText(BuildingBlock BuildingBlock = null, Range Range = null, object Text = null);
    }

    public partial interface ContentControls
    {
        ContentControl Add(WdContentControlType Type, [Optional] ref object Range);
    }

    [ComImport, Guid("32ED2F52-ACBB-509E-97C4-43FF7FECF3C1")]
    public interface ContentControlListEntries : IEnumerable
    {
        int Count { get; }
        ContentControlListEntry Add(string Text, string Value = "", int Index = 0);
        void Clear();
        ContentControlListEntry this[int Index] { get; }
    }

    [ComImport, Guid("6732677E-ADBE-5240-B036-07E01F6011CD")]
    public interface ContentControlListEntry
    {
        int Index { get; set; }
        string Text { get; set; }
        string Value { get; set; }
        void Delete();
        void MoveDown();
        void MoveUp();
        void Select();
    }

    public partial interface XMLMapping
    {
        CustomXMLPart CustomXMLPart { get; }
        string PrefixMappings { get; }
    }
}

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
    public interface _Application
    {
        Application Application { get; }
        Document ActiveDocument { get; }
        Window ActiveWindow { get; }
        Documents Documents { get; }
        LanguageSettings LanguageSettings { get; }
        Template NormalTemplate { get; }
        bool ScreenUpdating { get; set; }
        Selection Selection { get; }
        UndoRecord UndoRecord { get; }
        string Version { get; }
        Windows Windows { get; }
    }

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

    public interface Application : _Application, ApplicationEvents4_Event { }

    public interface Documents : IEnumerable
    {
        int Count { get; }
        Document this[object Index] { get; }
        Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible);
        Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles);
    }

    public partial interface _Document
    {
        Window ActiveWindow { get; }
        dynamic get_AttachedTemplate();
        void set_AttachedTemplate(ref object Template);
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
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
        void Save();
        void SaveAs(ref object FileName, ref object FileFormat);
        void SetCompatibilityMode(int Mode);
    }

    public delegate void DocumentEvents2_ContentControlBeforeDeleteEventHandler(ContentControl OldContentControl, bool InUndoRedo);

    public delegate void DocumentEvents2_ContentControlOnEnterEventHandler(ContentControl ContentControl);

    public delegate void DocumentEvents2_ContentControlOnExitEventHandler(ContentControl ContentControl, ref bool Cancel);

    public interface DocumentEvents2_Event
    {
        event DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd;
        event DocumentEvents2_ContentControlBeforeDeleteEventHandler ContentControlBeforeDelete;
        event DocumentEvents2_ContentControlOnEnterEventHandler ContentControlOnEnter;
        event DocumentEvents2_ContentControlOnExitEventHandler ContentControlOnExit;
    }

    public interface Document : _Document, DocumentEvents2_Event { }

    public interface Window
    {
        Document Document { get; }
        View View { get; }
        bool Visible { get; set; }
        void SetFocus();
        WdWindowState WindowState { get; set; }
        void Activate();
    }

    public interface View
    {
        WdSeekView SeekView { get; set; }
        WdViewType Type { get; set; }
    }

    public interface Windows : IEnumerable
    {
        int Count { get; }
    }

    public interface ProtectedViewWindow
    {
        Document Document { get; }
    }

    public interface PageSetup
    {
        float PageWidth { get; set; }
    }

    public interface Hyperlinks : IEnumerable
    {
        int Count { get; }
        Hyperlink Add(object Anchor, ref object Address, ref object SubAddress, ref object ScreenTip, ref object TextToDisplay, ref object Target);
    }

    public interface Hyperlink
    {
        string Address { get; set; }
        string TextToDisplay { get; set; }
        Range Range { get; }
        void Delete();
    }

    public interface Bookmarks : IEnumerable
    {
        int Count { get; }
        bool Exists(string Name);
        Bookmark Add(string Name, ref object Range);
    }

    public interface Bookmark
    {
        string Name { get; }
        Range Range { get; }
    }

    public interface Revisions : IEnumerable
    {
        int Count { get; }
        void AcceptAll();
    }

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
        void set_Style(ref object Style);
        void AutoFormat();
        int ComputeStatistics(WdStatistic Statistic);
        int Delete(ref object Unit, ref object Count);
        Range GoToEditableRange(ref object EditorID);
        Range GoToNext(WdGoToItem What);
        Range GoToPrevious(WdGoToItem What);
        void InsertFile(string FileName, ref object Range, ref object ConfirmConversions, ref object Link, ref object Attachment);
        void InsertParagraph();
        bool InsideTable();
        Range Next(ref object Unit, ref object Count);
        Range Previous(ref object Unit, ref object Count);
        void SetRange(int Start, int End);
    }

    public partial interface Selection
    {
        int Start { get; set; }
        int End { get; set; }
        Paragraphs Paragraphs { get; }
        ParagraphFormat ParagraphFormat { get; set; }
        void SetRange(int Start, int End);
        void InsertNewPage();
        void InsertParagraph();
        void Paste();
        void TypeBackspace();
        void TypeParagraph();
    }

    public partial interface Paragraph
    {
        float FirstLineIndent { get; set; }
        float LeftIndent { get; set; }
        dynamic get_Style();
        void set_Style(ref object Style);
        void Indent();
        void Outdent();
        Paragraph Next(ref object Count);
    }

    public partial interface Paragraphs
    {
        Paragraph First { get; }
        void Indent();
        dynamic get_Style();
        void set_Style(ref object Style);
    }

    public interface ParagraphFormat
    {
        float LeftIndent { get; set; }
        float LineSpacing { get; set; }
        float SpaceAfter { get; set; }
        float SpaceBefore { get; set; }
        WdOutlineLevel OutlineLevel { get; set; }
        ParagraphFormat Duplicate { get; }
        dynamic get_Style();
        void set_Style(ref object Style);
    }

    public partial interface ListFormat
    {
        List List { get; }
        ListTemplate ListTemplate { get; }
        void ApplyNumberDefault(ref object DefaultListBehavior);
        void ConvertNumbersToText(ref object NumberType);
        void ListIndent();
        void ListOutdent();
        void RemoveNumbers(ref object NumberType);
    }

    public interface List
    {
        Range Range { get; }
        ListParagraphs ListParagraphs { get; }
    }

    public interface ListParagraphs : IEnumerable
    {
        int Count { get; }
    }

    public interface Font
    {
        string Name { get; set; }
        float Size { get; set; }
        int Bold { get; set; }
    }

    public interface Style
    {
        string NameLocal { get; set; }
        ListTemplate ListTemplate { get; }
    }

    public interface TabStops : IEnumerable
    {
        int Count { get; }
    }

    public partial interface Tables
    {
        Table Item(int Index);
        Table Add(Range Range, int NumRows, int NumColumns, ref object DefaultTableBehavior, ref object AutoFitBehavior);
    }

    public interface Table
    {
        Range Range { get; }
        Rows Rows { get; }
        Columns Columns { get; }
        Borders Borders { get; set; }
        Cell Cell(int Row, int Column);
        void Select();
    }

    public interface Rows : IEnumerable
    {
        int Count { get; }
        Row this[int Index] { get; }
    }

    public interface Row
    {
        int Index { get; }
        Range Range { get; }
        Cells Cells { get; }
    }

    public interface Columns : IEnumerable
    {
        int Count { get; }
        Column this[int Index] { get; }
    }

    public interface Column
    {
        int Index { get; }
        bool IsFirst { get; }
        bool IsLast { get; }
    }

    public interface Cells : IEnumerable
    {
        int Count { get; }
        Cell this[int Index] { get; }
    }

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

    public interface Shading
    {
        WdColor BackgroundPatternColor { get; set; }
    }

    public interface Borders : IEnumerable
    {
        int Enable { get; set; }
        WdLineStyle InsideLineStyle { get; set; }
        WdLineStyle OutsideLineStyle { get; set; }
    }

    public interface InlineShape
    {
        WdInlineShapeType Type { get; }
        Range Range { get; }
    }

    public interface Template
    {
        string FullName { get; }
        BuildingBlockEntries BuildingBlockEntries { get; }
        BuildingBlockTypes BuildingBlockTypes { get; }
    }

    public interface BuildingBlockEntries
    {
        int Count { get; }
        BuildingBlock Item(ref object Index);
        BuildingBlock Add(string Name, WdBuildingBlockTypes Type, string Category, Range Range, ref object Description, WdDocPartInsertOptions InsertOptions);
    }

    public enum WdDocPartInsertOptions { wdInsertContent = 0, wdInsertParagraph = 1, wdInsertPage = 2 }

    public interface BuildingBlockTypes
    {
        int Count { get; }
        BuildingBlockType Item(WdBuildingBlockTypes Index);
    }

    public interface BuildingBlockType
    {
        string Name { get; }
        Categories Categories { get; }
    }

    public interface Categories
    {
        int Count { get; }
        Category Item(ref object Index);
    }

    public interface Category
    {
        string Name { get; }
        BuildingBlocks BuildingBlocks { get; }
    }

    public interface BuildingBlocks
    {
        int Count { get; }
        BuildingBlock Item(ref object Index);
    }

    public interface BuildingBlock
    {
        string ID { get; }
        string Name { get; set; }
        string Value { get; set; }
        void Delete();
        Range Insert(Range Where, ref object RichText);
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
        ContentControl Add(WdContentControlType Type, ref object Range);
    }

    public interface ContentControlListEntries : IEnumerable
    {
        int Count { get; }
        ContentControlListEntry Add(string Text, string Value = "", int Index = 0);
        void Clear();
        ContentControlListEntry Item(int Index);
    }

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

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Model;
using Microsoft.Office.Tools.Ribbon;
using SmartOffice.Word.TemplateLibrary;
using TalleFen;

/// <summary>
/// Smart parts and the editing aids on them (after Connect): the schema tree's Task is put into a blank
/// document with a template of the panel, as the tree's context menu does, then the ribbon's buttons run.
/// </summary>
public sealed partial class Session
{
    private RibbonMenu SmartPartsMenu => (RibbonMenu)typeof(SmartOfficeRibbon).GetField("menuAuthoringAvailableTemplates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Ribbon);

    private string SmartPartLabels => string.Join(",", SmartPartsMenu.Items.Select(item => ((RibbonLabeledControl)item).Label));

    private List<ContentControl> ContentControls => _addIn.ActiveDocument.ContentControls.Cast<ContentControl>().ToList();

    /// <summary>
    /// An empty document with no smart parts in the menu or the document's properties; the repository lets the
    /// removed controls go.
    /// </summary>
    private void Blank()
    {
        if (Panel.CurrentConnection == null)
            Connect();
        using (new Dialogs())
            Click("btnClearSmartParts");
        Panel.Repository.EvlenoProperty.QuickParts.Clear();
        ContentControls.ForEach(control => Panel.Repository.Remove(control));
        _addIn.ActiveDocument.Content.Text = "";
    }

    /// <summary>Leaves a blank document and no connection to the other jobs.</summary>
    private string[] LeaveBlank(params string[] result)
    {
        Blank();
        Panel.SetCurrentConenction(null);
        return result;
    }

    /// <summary>Applies the panel's template to the schema tree's Task at the document's end.</summary>
    private void ApplyToTask(string template)
    {
        var tag = (XsdTag)Flatten(Panel.InformationStructure.TreeViewControl.Nodes).First(node => node.Text == "Task").Tag;
        var end = _addIn.ActiveDocument.Content.End - 1;
        var context = new DataContextTag(_addIn) { Element = tag.XsdElement, ElementCode = tag.TagString, Range = _addIn.ActiveDocument.Range(end, end), Repository = Panel.Repository, PageWidth = Panel.Repository.PageWidth };
        TemplateUtility.ApplyTemplate(new TemplateContainer(Panel.GetAllTemplates().First(item => item.Name == template), context), _addIn);
    }

    private static IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes)
    {
        return nodes.Cast<TreeNode>().SelectMany(node => new[] { node }.Concat(Flatten(node.Nodes)));
    }

    /// <summary>
    /// Auto-create makes the Task smart part of a Task table; its menu button inserts one more (as many
    /// controls again); clear (the question closed unanswered) empties the menu and leaves the document's controls.
    /// </summary>
    public string[] CreateAndClearSmartParts()
    {
        Blank();
        ApplyToTask("Table");
        var applied = ContentControls.Count;
        var document = _addIn.ActiveDocument;
        using (var dialogs = new Dialogs())
        {
            Click("btnAutoCreateSmartParts");
            var created = SmartPartLabels;
            document.Content.InsertParagraphAfter();
            document.Range(document.Content.End - 1, document.Content.End - 1).Select();
            ((RibbonObjectFactory.LabeledControl)SmartPartsMenu.Items[0]).PerformClick();
            var inserted = ContentControls.Count;
            Click("btnClearSmartParts");
            return LeaveBlank(created, (inserted == 2 * applied).ToString(), SmartPartLabels, (ContentControls.Count == inserted).ToString(), string.Join("|", dialogs.Messages));
        }
    }

    /// <summary>Selection based smart parts: the selected Task table becomes the Task smart part, with no question.</summary>
    public string[] SelectionBasedSmartPart()
    {
        Blank();
        ApplyToTask("Table");
        _addIn.ActiveDocument.Content.Select();
        using (var dialogs = new Dialogs())
        {
            Click("btnSelectionBasedSmartParts");
            return LeaveBlank(SmartPartLabels, string.Join("|", dialogs.Messages));
        }
    }

    /// <summary>
    /// Indent and outdent with the caret in the second of two bulleted Task smart parts: whether its parent is
    /// the first part, and its list level, after each.
    /// </summary>
    public string[] IndentOutdent()
    {
        Blank();
        ApplyToTask("Bullet");
        _addIn.ActiveDocument.Content.InsertParagraphAfter();
        ApplyToTask("Bullet");
        _addIn.ActiveDocument.Content.ListFormat.ApplyBulletDefault();
        var first = Panel.Repository.GetBaseContentControl(ContentControls.First().Range);
        var result = new List<string>();
        foreach (var button in new[] { "btnIndent", "btnOutdent" })
        {
            var last = ContentControls.Last();
            _addIn.ActiveDocument.Range(last.Range.Start, last.Range.Start).Select();
            Click(button);
            var second = Panel.Repository.GetBaseContentControl(ContentControls.Last().Range);
            result.Add((second.ParentId == first.GroupId) + ":" + second.Control.Range.ListFormat.ListLevelNumber);
        }
        return LeaveBlank(result.ToArray());
    }

    /// <summary>
    /// Convert to text on a selection holding the rich text smart part of a Task form (its text a bullet list):
    /// the list type and text of the part and the document's control count, before and after.
    /// </summary>
    public string[] ConvertSmartPartToText()
    {
        Blank();
        ApplyToTask("Form");
        var description = ContentControls.First(control => control.Type == WdContentControlType.wdContentControlRichText);
        description.Range.Text = "First\rSecond";
        description.Range.ListFormat.ApplyBulletDefault();
        var before = description.Range.ListFormat.ListType + " " + ContentControls.Count;
        _addIn.ActiveDocument.Range(description.Range.Paragraphs.First.Range.Start, description.Range.Paragraphs.Last.Range.End).Select();
        Click("btnConverttotext");
        return LeaveBlank(before, description.Range.ListFormat.ListType + " " + ContentControls.Count, description.Range.Text);
    }

    /// <summary>
    /// Add row with the caret in the last cell of a Task table smart part (after auto-create): the table's rows
    /// and the document's controls, before and after.
    /// </summary>
    public string[] AddNewRow()
    {
        Blank();
        ApplyToTask("Table");
        using (new Dialogs())
            Click("btnAutoCreateSmartParts");
        var table = _addIn.ActiveDocument.Tables[1];
        var before = table.Rows.Count + " " + ContentControls.Count;
        table.Cell(table.Rows.Count, table.Columns.Count).Range.Select();
        Click("btnAddNewRow");
        return LeaveBlank(before, table.Rows.Count + " " + ContentControls.Count);
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.Schema;
using EVLENO.DataGenerator;
using EVLENO.XSD;
using Microsoft.Office.Interop.Word;
using Xunit;

public class XmlDirectorTests
{
    /// <summary>
    /// The returned wrapper takes its text from Word's Range.Text after it was set, not from the
    /// argument.
    /// </summary>
    private static ContentControlEx Control(Document document, string tag, Element element, string text)
    {
        // A collapsed range at the end of the content gives each new control its own place after
        // the earlier ones.
        object end = document.Content.End;
        object range = document.Range(ref end, ref end);
        var control = document.ContentControls.Add(WdContentControlType.wdContentControlText, ref range);
        control.Range.Text = text;
        control.Tag = tag;
        return new ContentControlEx(tag, element, 1, 0, control.Range.Text, control);
    }

    private static Schema LoadSchema()
    {
        var schemaSet = new XmlSchemaSet();
        // Bug.xsd is read from the test's output folder. The namespace given here is the key for
        // the lookup below.
        schemaSet.Add("urn:test:bug", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bug.xsd"));
        var repository = new SchemaRepository();
        repository.Load(schemaSet);
        return repository["urn:test:bug"];
    }

    private static Document NewDocument()
    {
        object missing = Type.Missing;
        // Type.Missing leaves Word's optional Add arguments (template, new-template flag, type,
        // visibility) at their defaults.
        return new Microsoft.Office.Model.WordApplication().Documents.Add(ref missing, ref missing, ref missing, ref missing);
    }

    [Fact]
    public void BuildsTheSchemaDataFromTheTaggedControlsAndLeavesOutAControlItsFilterRejects()
    {
        var schema = LoadSchema();
        var bug = schema.RootElements[0];
        var document = NewDocument();
        var controls = new List<ContentControlEx>
        {
            Control(document, "0-0", bug.SubElements[0], "Crash on save"),
            Control(document, "0-1", bug.SubElements[1], "High"),
            // Bug has no sub-element at position 7, so the filter drops this control.
            Control(document, "0-7", bug.SubElements[1], "Stray"),
        };
        // BuildXml fills this table with one XPath per control it keeps, keyed by the control's
        // BaseObject.ID.
        var paths = new Hashtable();

        var xml = new XmlDirector(controls).BuildXml(schema, null, paths);

        XNamespace ns = "urn:test:bug";
        Assert.Equal("Crash on save", (string)xml.Root.Element(ns + "Title"));
        Assert.Equal("High", (string)xml.Root.Element(ns + "Priority"));
        Assert.DoesNotContain("Stray", xml.ToString());
        // Two entries, because the "0-7" control was dropped before any path was recorded for it.
        Assert.Equal(2, paths.Count);
        // Stored paths use the ns prefix and the 1-based index, even when there is only one Title.
        Assert.Equal("/ns:Bug/ns:Title[1]", paths[controls[0].BaseObject.ID]);
    }

    [Fact]
    public void AddsAnEmptyMandatoryElementThatNoControlFilledOnlyWhenAsked()
    {
        var schema = LoadSchema();
        var document = NewDocument();
        var controls = new List<ContentControlEx> { Control(document, "0-0", schema.RootElements[0].SubElements[0], "Crash on save") };

        // With the default for generateMandatoryElements, the mandatory State that no control
        // filled is added empty.
        var completed = new XmlDirector(controls).BuildXml(schema, null, new Hashtable());
        var asBuilt = new XmlDirector(controls).BuildXml(schema, null, new Hashtable(), generateMandatoryElements: false);

        XNamespace ns = "urn:test:bug";
        Assert.Equal(string.Empty, (string)completed.Root.Element(ns + "State"));
        // With the flag off, the element is left out altogether rather than added empty.
        Assert.Null(asBuilt.Root.Element(ns + "State"));
    }
}

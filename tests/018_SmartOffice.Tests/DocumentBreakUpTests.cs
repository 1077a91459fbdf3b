/*
 * Runs two break-ups in sequence, each with its own dictionary, and checks that each one returns
 * exactly the documents it put into that dictionary and built from its own source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SmartOffice.Word.OpenXml.BusinessLogic;
using Xunit;

/// <summary>
/// A source of work items broken into documents of at most the configured number of work items.
/// </summary>
public class DocumentBreakUpTests
{
    private static XDocument Source(string title)
    {
        return new XDocument(new XElement("Root", new XElement("Project", new XElement("WorkItem", new XElement("Title", title)))));
    }

    [Fact]
    public void EachBreakUpReturnsTheDocumentsOfItsOwnSource()
    {
        var firstDocuments = new Dictionary<XDocument, int>();
        var first = DocumentBreakUp.GetDocuments(Source("Login fails"), firstDocuments);
        var secondDocuments = new Dictionary<XDocument, int>();
        var second = DocumentBreakUp.GetDocuments(Source("Write tests"), secondDocuments);

        // XDocument keeps reference equality, so these key sequences match only if the returned
        // documents are the same instances stored in the dictionary passed in.
        Assert.Equal(firstDocuments.Keys, first.Keys);
        Assert.Equal(secondDocuments.Keys, second.Keys);
        // Single holds because one work item fits one document, and Root.Value joins all
        // descendant text, here only the title.
        Assert.Equal("Write tests", second.Keys.Single().Root.Value);
    }
}

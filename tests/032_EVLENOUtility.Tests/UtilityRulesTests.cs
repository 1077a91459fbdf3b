/*
 * Pins the observable rules of the EVLENO.Utility helpers using small inline inputs, with each
 * test calling one static helper and asserting its output. Only the auto-update test touches the
 * disk, creating files in the output and temp folders and deleting them afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVLENO.Utility;
using Torrarix.LM;
using Xunit;

namespace EVLENOUtility.Tests
{
    public class UtilityRulesTests
    {
        private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        [Fact]
        public void CleanUpRsidDropsRevisionIdsAndKeepsContent()
        {
            // rsid attributes sit on both the paragraph and its nested run, so the cleanup has to
            // reach child elements too.
            var doc = new XDocument(new XElement(W + "p", new XAttribute(W + "rsidR", "00A1"), new XAttribute(W + "rsidRDefault", "00A1"),
                new XElement(W + "r", new XAttribute(W + "rsidRPr", "00B2"), new XElement(W + "t", "text"))));

            XmlUtility.CleanUpRsid(doc);

            // The check goes by local-name prefix, so any rsid variant left on any element fails
            // the test.
            Assert.DoesNotContain(doc.Descendants().SelectMany(e => e.Attributes()), a => a.Name.LocalName.StartsWith("rsid"));
            Assert.Equal("text", doc.Descendants(W + "t").Single().Value);
        }

        [Theory]
        [InlineData("<p>a</p><table border=\"1\"><tr><td>x</td></tr></table>", true)]
        [InlineData("<tables>not a table</tables>", false)]
        public void IsTableExistInHtmlFindsOnlyTableTags(string html, bool expected)
        {
            Assert.Equal(expected, XmlUtility.IsTableExistInHtml(html));
        }

        [Fact]
        public void UniversalDateFormatKeepsMilliseconds()
        {
            var date = new DateTime(2024, 1, 2, 3, 4, 5, 678);

            // The invariant culture keeps the separators fixed, and ".678" shows that the
            // milliseconds survive the format.
            Assert.Equal("2024-01-02T03:04:05.678", date.ToString(FormatUtility.UniversalDateFormat, CultureInfo.InvariantCulture));
        }

        [Theory]
        [InlineData("<html><body><p>x</p></body></html>", OperationStatusTypes.Success)]
        [InlineData("<p>unclosed<br></p>", OperationStatusTypes.Failed)]
        public void GetStringAsXmlFailsOnHtmlThatIsNotXml(string html, OperationStatusTypes expected)
        {
            Assert.Equal(expected, HtmlUtility.GetStringAsXml(html).OperationStatus);
        }

        [Theory]
        [InlineData("margin:0in 0in 0in .5in", "48px")]
        [InlineData("margin:0in 0in 0in 22.5pt", "30px")]
        public void ProcessOnLeftMarginGivesAWordIndentInPixels(string margin, string expected)
        {
            var html = HtmlUtility.ProcessOnLeftMargin("<div style=\"" + margin + "\"><span>x</span></div>");

            // The zero top, right and bottom margins come out as 0px, and only the left margin
            // carries a converted value.
            Assert.Contains("margin:0px 0px 0px " + expected + ";", html);
        }

        [Fact]
        public void Html2TextGivesTheSpanTextOfEachParagraph()
        {
            var cell = XElement.Parse("<td><p><span>first</span></p><p><span>second</span></p></td>");

            var text = HtmlToTextHelper.Html2Text(cell);

            Assert.True(text.IndexOf("first", StringComparison.Ordinal) < text.IndexOf("second", StringComparison.Ordinal));
            Assert.DoesNotContain("<", text);
        }

        [Fact]
        public void TabularValuesOfASingleColumnKeepEveryRow()
        {
            // Each Step element becomes its own row holding a single value, and the rows keep
            // document order.
            var rows = XmlUtility.GetTabularValues("<Step>a</Step><Step>b</Step><Step>c</Step>", new System.Collections.Generic.Dictionary<string, string> { { "Step", "Step" } }, true);

            Assert.Equal(new[] { "a", "b", "c" }, rows.Values.Select(row => row.Single().Value));
        }

        [Fact]
        public void FindHyperlinksKeepsLinksWhoseIdsAreNotSmallNumbers()
        {
            // The package holds three relationships whose ids take different forms, and each is
            // referenced by one hyperlink in the body.
            var wordMl = "<pkg:package xmlns:pkg=\"http://schemas.microsoft.com/office/2006/xmlPackage\" xmlns:w=\"" + W.NamespaceName
                + "\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><Relationships>"
                + "<Relationship Id=\"rId5\" Target=\"http://a.example/\"/><Relationship Id=\"R8f3e0a47c52b4d19\" Target=\"http://b.example/\"/>"
                + "<Relationship Id=\"rIdLink\" Target=\"http://c.example/\"/></Relationships><w:body><w:p>"
                + "<w:hyperlink r:id=\"rId5\"/><w:hyperlink r:id=\"R8f3e0a47c52b4d19\"/><w:hyperlink r:id=\"rIdLink\"/></w:p></w:body></pkg:package>";

            var links = XmlUtility.FindHyperlinksInWordMl(wordMl);

            // The targets are sorted before comparing, so the result's own order does not matter,
            // but every target must come back.
            Assert.Equal(new[] { "http://a.example/", "http://b.example/", "http://c.example/" }, links.Values.OrderBy(v => v));
        }

        [Theory]
        [InlineData("Licensing.dll")]
        [InlineData(null)]
        public void InvokeAutoUpdateReplacesATempInstallerThatIsNotTheAddInsOwn(string plantedAssembly)
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // A fresh 32-digit Guid suffix keeps the temp installer's name unique to this run.
            var title = "Test" + Guid.NewGuid().ToString("N");
            var argument = GeneralUtitlity.CreateArgumentDataXml("Product", "1.0", "", "", "", DateTime.Now, "", folder, title);
            var installer = Path.Combine(folder, "installer.exe");
            var temp = Path.Combine(Path.GetTempPath(), title + "installer.exe");
            // installer.exe is made as a copy of Management.dll, overwriting any file left over
            // from an earlier run.
            File.Copy(Path.Combine(folder, "Management.dll"), installer, true);
            // The planted temp file is either another assembly or plain text that is no assembly
            // at all.
            if (plantedAssembly == null)
                File.WriteAllText(temp, "not an assembly");
            else
                File.Copy(Path.Combine(folder, plantedAssembly), temp);
            try
            {
                GeneralUtitlity.InvokeAutoUpdate(argument);

                // After the call, the temp file must hold exactly the installer's bytes.
                Assert.Equal(File.ReadAllBytes(installer), File.ReadAllBytes(temp));
            }
            finally
            {
                File.Delete(temp);
                File.Delete(installer);
                // The text between the argument's first two double quotes is taken as a file path
                // and deleted.
                File.Delete(argument.Split('"')[1]);
            }
        }

        [Theory]
        [InlineData("Work Item Type", MyField.Type)]
        [InlineData("WorkItemType", MyField.WorkItemType)]
        [InlineData("ChangedDate", MyField.ChangedDate)]
        [InlineData("ID", MyField.Id)]
        public void LanguagePackListsTheElementNamesTheImportMatches(string elementName, MyField field)
        {
            var names = LanguagePack.GetList(field, MyField.Title).Select(x => x.ToLower()).ToList();

            // The element name, after RemoveIllegalCharacters and lowering, must be among the
            // names, and Title's name must be there as well.
            Assert.Contains(elementName.RemoveIllegalCharacters().ToLower(), names);
            Assert.Contains("title", names);
            Assert.Equal("Title", LanguagePack.Instance[MyLanguages.English, MyField.Title]);
        }
    }
}

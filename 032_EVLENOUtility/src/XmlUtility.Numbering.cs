using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Blip = DocumentFormat.OpenXml.Drawing.Blip;
using ImageData = DocumentFormat.OpenXml.Vml.ImageData;

namespace EVLENO.Utility
{
    public static partial class XmlUtility
    {
        /// <summary>
        /// Builds a document from the HTML of a rich value (its tables' margins kept as indentation),
        /// or null when there is no HTML.
        /// </summary>
        public static WordprocessingDocument GetDocumentForRichUsingHtml(string modifiedHtml, string controlValue, Dictionary<string, string> tabularFieldColumns, Assembly executingAssembly, bool isRefreshing, string resourcePath, bool? isTabularHtml, int? numIdForNumbering, float pageWidth = 0, float containerWidth = 0, bool isPublish = false)
        {
            var document = HtmlConvertIntoOpenXml(modifiedHtml, containerWidth);
            return document == null ? null : HandleTableIssuesFoQuery(modifiedHtml, document);
        }

        /// <summary>
        /// Gives the document's lists numbering ids of their own, made from the unique code and the old
        /// id ("12" and 3 give 123), so they neither join nor continue the lists of the document the
        /// content goes into; when restarting, each list starts again at its first number.
        /// </summary>
        public static void DoNumberingProcessing(WordprocessingDocument document, bool restartNumbering, int? uniqueCode)
        {
            var numberingPart = document?.MainDocumentPart?.NumberingDefinitionsPart;
            if (uniqueCode == null || numberingPart?.Numbering == null)
            {
                return;
            }
            var newIds = RenumberInstances(numberingPart.Numbering, uniqueCode.Value, restartNumbering);
            ApplyNumberingIds(document.MainDocumentPart.Document.Body.Descendants<NumberingId>(), newIds);
        }

        /// <summary>
        /// Points the numbering of the given elements at the unique-code ids that
        /// <see cref="DoNumberingProcessing"/> gives, and renumbers the document's list instances the same way.
        /// </summary>
        public static void UpdateParagraphsNumbering(IEnumerable<OpenXmlElement> elements, WordprocessingDocument document, HashSet<IdPartPair> parts, int? uniqueCode)
        {
            var numberingPart = document?.MainDocumentPart?.NumberingDefinitionsPart;
            if (uniqueCode == null || numberingPart?.Numbering == null)
            {
                return;
            }
            var newIds = RenumberInstances(numberingPart.Numbering, uniqueCode.Value, true);
            ApplyNumberingIds(elements.SelectMany(e => e.Descendants<NumberingId>().Concat(e is NumberingId ? new[] { (NumberingId)e } : new NumberingId[0])), newIds);
        }

        private static Dictionary<int, int> RenumberInstances(Numbering numbering, int uniqueCode, bool restartNumbering)
        {
            var newIds = new Dictionary<int, int>();
            foreach (var instance in numbering.Elements<NumberingInstance>().ToList())
            {
                int oldId = instance.NumberID.Value;
                int newId;
                if (!int.TryParse(string.Concat(uniqueCode, oldId), out newId) || IsNumIdAlreadyExists(numbering, newId))
                {
                    continue;
                }
                instance.NumberID = newId;
                newIds[oldId] = newId;
                if (restartNumbering && !instance.Elements<LevelOverride>().Any())
                {
                    instance.Append(new LevelOverride(new StartOverrideNumberingValue { Val = 1 }) { LevelIndex = 0 });
                }
            }
            return newIds;
        }

        private static void ApplyNumberingIds(IEnumerable<NumberingId> numberingIds, Dictionary<int, int> newIds)
        {
            foreach (var numberingId in numberingIds.ToList())
            {
                int newId;
                if (numberingId.Val != null && newIds.TryGetValue(numberingId.Val.Value, out newId))
                {
                    numberingId.Val = newId;
                }
            }
        }

        private static bool IsNumIdAlreadyExists(Numbering numbering, int numId)
        {
            return numbering.Elements<NumberingInstance>().Any(n => n.NumberID != null && n.NumberID.Value == numId);
        }

        private static bool IsStyleIdInStyleDefinitionPart(StylesPart styleDefinitionsPart, string styleId)
        {
            return styleDefinitionsPart.Styles != null && styleDefinitionsPart.Styles.Elements<Style>().Any(style => style.StyleId == styleId);
        }

        /// <summary>
        /// The VML image data or drawing blip that refers to the relationship, in the body when the part
        /// hangs off the main part, in the numbering when it hangs off the numbering part; else null.
        /// </summary>
        private static OpenXmlElement GetElementForRelationshipId(MainDocumentPart mainDocumentPart, OpenXmlPart parentPart, IdPartPair id)
        {
            OpenXmlElement root = parentPart is MainDocumentPart ? mainDocumentPart.Document?.Body
                : parentPart is NumberingDefinitionsPart ? mainDocumentPart.NumberingDefinitionsPart?.Numbering : null;
            if (root == null)
            {
                return null;
            }
            return (OpenXmlElement)root.Descendants<ImageData>().FirstOrDefault(i => i.RelationshipId == id.RelationshipId)
                ?? root.Descendants<Blip>().FirstOrDefault(b => b.Embed != null && b.Embed.Value == id.RelationshipId);
        }
    }
}

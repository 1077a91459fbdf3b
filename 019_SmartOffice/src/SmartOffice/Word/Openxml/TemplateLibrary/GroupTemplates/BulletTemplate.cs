/*
 * Renders a complex XSD element's simple-typed children as a single numbered list paragraph, with
 * a label and a content control for each field. ApplyTemplate filters and sorts the children, then
 * writes either into the current WordDocument or into a temporary in-memory document whose bytes
 * are appended afterwards. For each field, the numbering definitions are ensured first.
 * InsertField then either creates the shared paragraph, whose numbering is cloned from instance 1
 * for the group, or appends a separator run to it, and the content control follows. The paragraph
 * is kept in an instance field, so all fields written by one instance end up in the same
 * paragraph.
 */
#region [Using directives]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
#endregion

namespace SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates
{
    /// <summary>
    /// Group template that lays out the simple fields of a group side by side in one list-styled,
    /// numbered paragraph rather than one paragraph per field.
    /// </summary>
    public class BulletTemplate : BaseGroupTemplate
    {
        private bool _isFirstElement; // no field of this group written yet
        private Paragraph _paragraph; // the one list paragraph the group's fields are written into

        public BulletTemplate()
        {
            _isFirstElement = true;
        }

        /// <summary>
        /// Always true, so callers treat this template as handling a whole group rather than a
        /// single field.
        /// </summary>
        public override bool IsGroupTemplate
        {
            get { return true; }
        }
        public override bool IsApplicable(DataContextTag datacontext)
        {
            // A root element (no parent) is rejected unless its type's elements include at least
            // one simple-typed or base-typed child.
            if (datacontext.Element.ParentElement == null && !datacontext.Element.Type.Elements.Exists(elem => elem.Type is SimpleType || !string.IsNullOrEmpty(elem.BaseType)))
                return false;
            // Accepted only for a ComplexType that has at least one simple-typed or base-typed
            // child; any other type returns false.
            return datacontext.Element.Type is ComplexType ? ((ElementType) datacontext.Element.Type).Elements.Exists(elem => elem.Type is SimpleType || !string.IsNullOrEmpty(elem.BaseType)) : false;
        }

        /// <summary>
        /// Never chosen by exact match, only through IsApplicable.
        /// </summary>
        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            return false;
        }

        /// <summary>
        /// Returns a list holding at most the one group paragraph; it is empty when no simple child
        /// was written.
        /// </summary>
        public override List<OpenXmlElement> ApplyTemplate(DataContextTag dataContext)
        {
            long startTime = LoggingHelper.LogOperationStart(typeof(BulletTemplate), "ApplyTemplate");
            var result = new List<OpenXmlElement>();

            // A failed precheck returns null rather than an empty list, so callers must handle
            // both.
            if (!CheckBeforeApply(dataContext))
                return null;

            CheckDesignMode(dataContext, false);

            var newDataContext = dataContext.Clone();
            
            byte[] buffer;

            // Children are filtered first and then sorted in place with the context's comparer, so
            // the output order follows Sort when one is given.
            var subElements = PerformFilter(dataContext);

            if (dataContext.Sort != null)
                subElements.Sort(dataContext.Sort);

            // Without an open target document, the group is built in a fresh document backed by a
            // memory stream, and its content is merged into the current document afterwards.
            if (WordDocument == null || WordDocument.MainDocumentPart == null)
            {
                using (var stream = new MemoryStream())
                {
                    using (var document = CreateDocument(stream, dataContext))
                    {
                        var paragraph = ApplyBulletTemplate(document, subElements, dataContext);
                        if (paragraph != null)
                            result.Add(paragraph);
                    }
                    // The stream is read back only after the inner document is disposed, so the
                    // buffer holds the completed package.
                    stream.Position = 0;
                    buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                }
                // The whole temporary package is handed over as bytes; the paragraph put into
                // result belongs to that temporary document.
                AppendMemoryStreamIntoCurrentDocument(buffer);
            }
            else
            {
                // With an open document, fields are written straight into its body.
                var paragraph = ApplyBulletTemplate(WordDocument, subElements, dataContext);

                if (paragraph != null)
                    result.Add(paragraph);
            }            
            LoggingHelper.LogOperationEnd(typeof(SimpleFormTemplate), startTime, "ApplyTemplate");
            return result;
        }

        /// <summary>
        /// Hook for CustomElement children; this base version writes nothing and returns null,
        /// which leaves the result list empty.
        /// </summary>
        protected virtual OpenXmlElement ApplyBulletTemplate(WordprocessingDocument document, List<CustomElement> subElements, DataContextTag dataContext)
        {
            return null;
        }

        /// <summary>
        /// Writes each simple child into the shared paragraph and returns that paragraph, or null
        /// when every child is complex.
        /// </summary>
        protected virtual OpenXmlElement ApplyBulletTemplate(WordprocessingDocument document, List<Element> subElements, DataContextTag dataContext)
        {
            var paragraphList = new List<OpenXmlElement>();
            OpenXmlElement paragraph = null;

            foreach (var element in subElements)
            {
                // Nested complex children are skipped here; only leaf fields become list entries.
                if (element.Type is ComplexType)
                    continue;

                string fieldName = GeneralUtitlity.NormalizeByUpperCase(element.Name);

                // The numbering definitions are ensured before each field, so the base abstract
                // numbering and instance 1 are in place when GetNewParagraph looks them up.
                CreateNumberingDocumentPart(document);
                // For every field after the first, this returns the same paragraph with a " - "
                // separator run already appended.
                paragraph = InsertField(document, "ListParagraph", fieldName, element, dataContext);
                // The control is appended after the label run, so each field reads as label, then
                // control.
                InsertContentControl(document, element, paragraph, dataContext);

                paragraphList.Add(paragraph);
            }
            // Applied once, to the last returned paragraph, which is the shared paragraph or null
            // if nothing was written.
            SetGroupLevelIndentation(dataContext, paragraph, true);
            return paragraph;
        }

        /// <summary>
        /// Builds abstract numbering 0 with nine decimal levels plus numbering instance 1, and
        /// installs them when the part lacks instance 1.
        /// </summary>
        protected void CreateNumberingDocumentPart(WordprocessingDocument document)
        {
            Numbering numbering1 = new Numbering();


            // Abstract id 0 is what instance 1 points to below, and GetNewNumberingProperties
            // clones from it.
            AbstractNum abstractNum1 = new AbstractNum() { AbstractNumberId = 0 };
            Nsid nsid1 = new Nsid() { Val = "15116450" };
            MultiLevelType multiLevelType1 = new MultiLevelType() { Val = MultiLevelValues.HybridMultilevel };
            TemplateCode templateCode1 = new TemplateCode() { Val = "0409001F" };
            string max = Convert.ToString(360);
            StringBuilder randomText = new StringBuilder();

            // Word allows levels 0 to 8, hence nine iterations.
            for (int i = 0; i < 9; i++)
            {
                Level level1 = new Level() { LevelIndex = i };
                StartNumberingValue startNumberingValue1 = new StartNumberingValue() { Val = 1 };
                // The format is fixed to Decimal, so only the Decimal branch of the switch runs.
                NumberFormatValues numberFormat = NumberFormatValues.Decimal;
                NumberingFormat numberingFormat1 = new NumberingFormat() { Val = numberFormat };
                switch (numberFormat)
                {
                    case NumberFormatValues.Decimal:
                        // randomText is never cleared, so the level texts nest: level 0 is "%1.",
                        // level 1 "%1.%2.", level 2 "%1.%2.%3.", and so on.
                        randomText.AppendFormat("%{0}.",(i+1));
                        break;
                    case NumberFormatValues.Bullet:
                        randomText.Clear();
                        randomText.Append("·");
                        break;
                    default:
                        throw new ArgumentException("Incorrect format supplied");
                }

                LevelText levelText1 = new LevelText() { Val = randomText.ToString() };
                LevelJustification levelJustification1 = new LevelJustification() { Val = LevelJustificationValues.Left };
                PreviousParagraphProperties previousParagraphProperties1 = new PreviousParagraphProperties();
                // Left indent grows by 360 twips per level: 360 at level 0, up to 3240 at level 8.
                string level = Convert.ToString((i+1)*360);
                // Hanging starts at 360 and rises by 72 per level (level 8 gives 360 + 8*72 =
                // 936), while FirstLine stays 720.
                previousParagraphProperties1.Append(new Indentation() { Left = level, Hanging = max, FirstLine = "720" });

                // max is advanced after use, so each level sees the previous level's value plus
                // 72.
                max = Convert.ToString(System.Convert.ToInt32(max)+72);

                level1.Append(startNumberingValue1);
                level1.Append(numberingFormat1);
                level1.Append(levelText1);
                level1.Append(levelJustification1);
                level1.Append(previousParagraphProperties1);

                abstractNum1.Append(level1);
            }
            // Nsid, multilevel type and template code are appended after the nine levels.
            abstractNum1.Append(nsid1);
            abstractNum1.Append(multiLevelType1);
            abstractNum1.Append(templateCode1);

            // Instance 1 maps to abstract 0; GetNewParagraph asks for this id.
            NumberingInstance numberingInstance1 = new NumberingInstance() { NumberID = 1 };
            AbstractNumId abstractNumId1 = new AbstractNumId() { Val = 0 };

            numbering1.Append(abstractNum1);
            numberingInstance1.Append(abstractNumId1);
            numbering1.Append(numberingInstance1);

            if (document.MainDocumentPart.NumberingDefinitionsPart == null)
            {
                document.MainDocumentPart.AddNewPart<NumberingDefinitionsPart>();
            }
            // A new Numbering root is assigned only when the part lacks instance 1, so clones
            // added earlier by GetNewNumberingProperties are kept. It runs once per simple field.
            if (document.MainDocumentPart.NumberingDefinitionsPart.Numbering == null ||
                !document.MainDocumentPart.NumberingDefinitionsPart.Numbering.OfType<NumberingInstance>().Any(ni => ni.NumberID.Value == 1))
                document.MainDocumentPart.NumberingDefinitionsPart.Numbering = numbering1;
        }

        /// <summary>
        /// Builds the control for the XSD element from the repository and context, then attaches it
        /// to the paragraph when one exists.
        /// </summary>
        protected virtual OpenXmlElement InsertContentControl(WordprocessingDocument document,Element xsdElement, OpenXmlElement paragraph, DataContextTag dataContext)
        {
            var contentControl = OpenXmlContentControlFactory.GetContentControlBasedOnType(xsdElement, document, dataContext.Repository, dataContext, false, false).Control;
            // With a null paragraph, the control is returned detached and the caller must place
            // it.
            return paragraph != null ? paragraph.AppendChild(contentControl) : contentControl;                       
        }

        /// <summary>
        /// Adds the field's label to the shared paragraph, creating that paragraph on the first
        /// call; styleId is registered in the styles part each time.
        /// </summary>
        protected Paragraph InsertField(WordprocessingDocument document, string styleId, string fieldName, Element xsdElement, DataContextTag dataContext)
        {
            CustomStylesPart.AddStyleToStylesPart(document, styleId, 1, false);
            // Empty names get no ": " suffix, so the control follows the separator directly.
            if (!string.IsNullOrEmpty(fieldName))
            {
                fieldName = fieldName + ": ";
            }
            int groupLevel = dataContext.GroupLevel;

            // _paragraph is never reset, so one instance only ever creates one paragraph.
            if (this._paragraph == null)
            {
                this._paragraph = GetNewParagraph(document, styleId, groupLevel, fieldName, dataContext);
            }
            else
            {
                // With fields A and B, the paragraph text becomes "A: " [control] " - B: "
                // [control].
                _paragraph.AppendChild(new Run(new OpenXmlElement[] { new Text(" - " + fieldName) { Space = SpaceProcessingModeValues.Preserve } }));
            }
            
            return this._paragraph;
        }


        /// <summary>
        /// Creates the list paragraph with the group-level indent, style, zero space after and
        /// numbering, writes the first label, and appends it to the end of the body.
        /// </summary>
        private Paragraph GetNewParagraph(WordprocessingDocument document, string styleId, int groupLevel, string fieldName, DataContextTag dataContextTag)
        {
            const int defaultIdent = 1080;
            // Indent is groupLevel * 1080 twips, so group level 2 gives "2160" and level 0 gives
            // "0".
            string paragraphIndent = (groupLevel * defaultIdent).ToString(CultureInfo.InvariantCulture);

            // This asks for numbering id 1, to be cloned into a per-group instance so separate
            // groups do not continue each other's numbers.
            NumberingProperties numberingProperties = GetNewNumberingProperties(dataContextTag, document, 1);
            // The field is assigned here as well as in InsertField; both hold the same paragraph.
            _paragraph = new Paragraph(new List<OpenXmlElement>()
                                        {
                                                            new ParagraphProperties()
                                                                {
                                                                    Indentation = new Indentation()
                                                                        {
                                                                            Left = paragraphIndent
                                                                        },
                                                                    ParagraphStyleId = new ParagraphStyleId
                                                                                            {
                                                                                                Val = styleId
                                                                                            },
                                                                    SpacingBetweenLines = new SpacingBetweenLines()
                                                                                            {
                                                                                                After = "0"
                                                                                            },
                                                                    NumberingProperties = numberingProperties, 
                                                                },
                                                        new Run(new OpenXmlElement[]
                                                            { 
                                                                new Text(fieldName)
                                                                { 
                                                                    Space = SpaceProcessingModeValues.Preserve
                                                                }
                                                            })
                                        });
            
            // Appended at the end of the body, after anything already there.
            document.MainDocumentPart.Document.Body.Append(_paragraph);

            return _paragraph;
        }

        /// <summary>
        /// Returns numbering properties pointing to a per-group numbering instance when one can be
        /// derived, otherwise to existingNumberingId.
        /// </summary>
        private NumberingProperties GetNewNumberingProperties(DataContextTag dataContextTag, WordprocessingDocument document, int existingNumberingId)
        {
            // The fallback result if no instance is found, no max group exists or an exception
            // occurs before TryParse.
            int uniqueId = existingNumberingId;
            try
            {
                NumberingInstance elementWithNumbering = document.MainDocumentPart.NumberingDefinitionsPart.Numbering.OfType<NumberingInstance>().FirstOrDefault(ni => ni.NumberID.Value == existingNumberingId);
                // Position of the context element among its parent's children; a missing parent
                // throws, which is caught below.
                int elemIndexPosition = dataContextTag.Element.ParentElement.SubElements.IndexOf(dataContextTag.Element);
                if (elementWithNumbering != null)
                {
                    // A null max group skips cloning, and the paragraph keeps the base id.
                    int? num = GroupManager.GetMaxGroup(dataContextTag.Repository.EvlenoProperty, true);
                    if (num != null)
                    {
                        // The id is built by concatenating digits, not by adding: base 1, max
                        // group 3 and index 2 give "132", which is 132.
                        string id = existingNumberingId.ToString(CultureInfo.InvariantCulture) + num +
                                    elemIndexPosition.ToString(CultureInfo.InvariantCulture);
                        Int32Value abstractId = elementWithNumbering.AbstractNumId.Val;
                        AbstractNum abstractNumberingbyNum = document.MainDocumentPart.NumberingDefinitionsPart.Numbering.OfType<AbstractNum>()
                            .ToList().Find(abNum => abNum.AbstractNumberId.Value == abstractId);

                        // If the id does not parse, TryParse sets uniqueId to 0. If an instance
                        // with the id already exists, it is reused and nothing is cloned.
                        if (Int32.TryParse(id, out uniqueId) &&
                            document.MainDocumentPart.NumberingDefinitionsPart.Numbering.OfType<NumberingInstance>()
                                .FirstOrDefault(ni => ni.NumberID.Value == uniqueId) == null)
                        {
                            var cloneOfNumberingInstance = elementWithNumbering.Clone() as NumberingInstance;
                            if (cloneOfNumberingInstance != null)
                            {
                                // The hex form of the id becomes the clone's Nsid, for example 132
                                // gives "00000084", so the clone is a separate list.
                                var uniqueNsidTag = new Nsid() { Val = uniqueId.ToString("X8") };
                                var cloneOfabstractNumberingTag = abstractNumberingbyNum.Clone() as AbstractNum;
                                if (cloneOfabstractNumberingTag != null)
                                {
                                    // The copied Nsid is removed before the new one is set, so the
                                    // clone carries only one.
                                    var existingNsidInAbstractNum = cloneOfabstractNumberingTag.Descendants<Nsid>().FirstOrDefault();
                                    if (existingNsidInAbstractNum != null)
                                        existingNsidInAbstractNum.Remove();
                                    cloneOfabstractNumberingTag.AbstractNumberId = uniqueId;
                                    cloneOfabstractNumberingTag.Nsid = uniqueNsidTag;
                                }

                                // The clone instance and its clone abstract share uniqueId as both
                                // ids.
                                cloneOfNumberingInstance.AbstractNumId.Val = uniqueId;
                                cloneOfNumberingInstance.NumberID = uniqueId;
                                document.MainDocumentPart.NumberingDefinitionsPart.Numbering.AppendChild(cloneOfabstractNumberingTag);
                                document.MainDocumentPart.NumberingDefinitionsPart.Numbering.AppendChild(cloneOfNumberingInstance);

                                // After appending, the numbering part is rearranged, then both the
                                // numbering and the main document are saved.
                                XmlUtility.ArrangeNumberingPart(document);
                                document.MainDocumentPart.NumberingDefinitionsPart.Numbering.Save();
                                document.MainDocumentPart.Document.Save();
                            }
                        }
                        // Records max group + 1 on the repository property whenever a max group
                        // was found, whether or not a clone was added.
                        dataContextTag.Repository.EvlenoProperty.LastUniqueMax = Convert.ToInt32(num + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a paragraph is always produced, using the
                // last value uniqueId held.
                LoggingHelper.LogException(GetType(), ex);
            }
            // The paragraph always uses level 0 of the chosen instance.
            var numberingId = new List<OpenXmlElement>
                                  {
                                      new NumberingLevelReference() {Val = 0},
                                      new NumberingId() {Val = uniqueId}
                                  };
            var numberingProperties = new NumberingProperties(numberingId);
            return numberingProperties;
        }
    }
}

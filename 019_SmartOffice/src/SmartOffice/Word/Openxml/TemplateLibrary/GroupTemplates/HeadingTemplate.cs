namespace SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;

    using NTemplate;

    using SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls;

    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using EVLENO.XSD;

    /// <summary>
    /// Represents a template to handle group.
    /// </summary>
    public class HeadingTemplate : BaseGroupTemplate
    {
        #region Fields
        /// <summary>
        /// Allowed heading style values.
        /// </summary>
        public static readonly string[] ParamValues = new string[] { "Heading1", "Heading2" };

        /// <summary>
        /// Parameter telling whether the heading is a list item.
        /// </summary>
        public static readonly SingleValueParameter IsBulletParam = new SingleValueParameter("IsList", "false");

        /// <summary>
        /// Parameter holding the heading style.
        /// </summary>
        public static readonly MultiValueParameter HeadingStyle = new MultiValueParameter(Style, ParamValues);
        #endregion

        #region Methods
        /// <summary>
        /// Check whether the group is applicable.
        /// </summary>
        /// <param name="datacontext">Data context tag.</param>
        /// <returns>Returns true on success else false.</returns>
        public override bool IsApplicable(DataContextTag datacontext)
        {
            // Starts from true, so a group with no children counts as applicable; any single child
            // that is not applicable makes the whole heading not applicable.
            return Children.Aggregate(true, (current, child) => current && child.IsApplicable(datacontext));
        }

        /// <summary>
        /// Gets a value indicating whether the template is group template.
        /// </summary>
        public override bool IsGroupTemplate
        {
            // Same rule as applicability: true for an empty child list, false as soon as one child
            // is not a group template.
            get { return Children.Aggregate(true, (current, child) => current && child.IsGroupTemplate); }
        }

        /// <summary>
        /// To check whether the data context match with current template.
        /// </summary>
        /// <param name="datacontext">Data context tag.</param>
        /// <returns>Returns true on success else false.</returns>
        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            // Always false, so this heading is never picked by a direct data context match.
            return false;
        }

        /// <summary>
        /// Apply Template.
        /// </summary>
        /// <param name="dataContext">Data context tag.</param>
        /// <returns>Returns List of OpenXmlElement.</returns>
        public override List<OpenXmlElement> ApplyTemplate(DataContextTag dataContext)
        {
            // Starting code profiler for ApplyTemplate method
            long codeProfilerId = LoggingHelper.LogOperationStart(typeof(HeadingTemplate), "ApplyTemplate");
            var returnElements = new List<OpenXmlElement>();
            try
            {
                // Both null returns below mean nothing is emitted, which callers cannot tell apart
                // from a failure caught further down.
                if (!CheckBeforeApply(dataContext))
                {
                    return null;
                }

                // A heading with no sub-elements would stand alone with no content beneath it, so
                // none is produced.
                if (dataContext.Element.SubElements.Count == 0)
                {
                    return null;
                }

                byte[] data;
                // Without a live document the heading is built in a scratch package in memory and
                // then copied into the current document as bytes.
                if (BaseTemplate.WordDocument == null || BaseTemplate.WordDocument.MainDocumentPart == null)
                {
                    using (var memStream = new MemoryStream())
                    {
                        // The inner using must close before the stream is read, because disposing
                        // the package is what writes its parts into the stream.
                        using (var doc = CreateDocument(memStream, string.Empty))
                        {
                            var templateResult = this.ApplyHeadingTemplate(doc, dataContext);
                            if (templateResult != null)
                            {
                                returnElements.AddRange(templateResult);
                            }
                        }

                        // Rewinds to the start; after writing, the position sits at the end and
                        // the read would return nothing.
                        memStream.Position = 0;
                        data = new byte[memStream.Length];
                        memStream.Read(data, 0, data.Length);
                    }

                    // Append child paragraph into current Document.
                    AppendMemoryStreamIntoCurrentDocument(data);
                }
                else
                {
                    // With a live document the heading and children are written straight into it
                    // and nothing has to be copied afterwards.
                    var templateResult = this.ApplyHeadingTemplate(WordDocument, dataContext);
                    if (templateResult != null)
                    {
                        returnElements.AddRange(templateResult);
                    }
                }

                LoggingHelper.LogOperationEnd(typeof(HeadingTemplate), codeProfilerId, "ApplyTemplate");
                return returnElements;
            }
            catch (Exception applyTestCaseTemplateException)
            {
                // Every exception is swallowed here and turned into null, so the profiler end is
                // logged on both paths.
                LoggingHelper.LogException(GetType(), applyTestCaseTemplateException);

                // Logging the code profiler for ApplyTemplate method
                LoggingHelper.LogOperationEnd(typeof(HeadingTemplate), codeProfilerId, "ApplyTemplate");

                return null;
            }
        }

        /// <summary>
        /// Apply Heading Template.
        /// </summary>
        /// <param name="wordDocument">Word Document.</param>
        /// <param name="dataContext">Data context tag.</param>
        /// <returns>Returns List of OpenXmlElement.</returns>
        protected virtual List<OpenXmlElement> ApplyHeadingTemplate(WordprocessingDocument wordDocument, DataContextTag dataContext)
        {
            var returnElements = new List<OpenXmlElement>();
            // The text is derived and normalized but never passed on as such; the visible text
            // comes from SetContent using the element's field name.
            var headingText = dataContext.Element.Name;

            // Convert heading text to upper case.
            headingText = GeneralUtitlity.NormalizeByUpperCase(headingText);

            bool isBullet;
            // A missing or unparsable value leaves isBullet false rather than throwing.
            bool.TryParse(GetParamValue(IsBulletParam), out isBullet);
            var headingStyleParam = GetParamValue(HeadingStyle);
            // An empty or missing style parameter falls back to Heading1.
            var style = !string.IsNullOrEmpty(headingStyleParam) ? headingStyleParam : "Heading1";

            // Group level is greater then zero, for grouped sub-level heading
            if (dataContext.GroupLevel > 0)
            {
                // A positive group level overrides any configured style, e.g. level 3 gives
                // "Heading3"; no upper bound is applied here.
                style = "Heading" + dataContext.GroupLevel;
            }

            var result = this.InsertHeading(wordDocument, style, headingText, dataContext.Element, isBullet, dataContext);
            if (result != null)
            {
                returnElements.Add(result);
            }

            // Children run after the heading is inserted, so their content lands beneath it, in
            // child order.
            foreach (var child in this.Children)
            {
                var childResult = child.ApplyTemplate(dataContext);
                if (childResult != null)
                {
                    returnElements.AddRange(childResult);
                }
            }

            return returnElements;
        }

        /// <summary>
        /// Inserts heading into document.
        /// </summary>
        /// <param name="document">Document instance.</param>
        /// <param name="styleId">Heading's style id.</param>
        /// <param name="headingText">Heading's text value.</param>
        /// <param name="headingElement">Elements describing the heading.</param>
        /// <param name="isBullet">Whether the heading should be inserted as a bullet list item.</param>
        /// <param name="dataContext">Data Context tag of the heading.</param>
        /// <returns>Returns OpenXmlElement.</returns>
        protected virtual OpenXmlElement InsertHeading(WordprocessingDocument document, string styleId, string headingText, Element headingElement, bool isBullet, DataContextTag dataContext)
        {
            // The style must exist in the styles part before a paragraph refers to its id.
            CustomStylesPart.AddStyleToStylesPart(document, styleId, 1, false);

            var paragraph = new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = styleId }));
            // A list heading is an item of list 1, which the numbering part added with the styles
            // holds.
            if (isBullet)
            {
                paragraph.ParagraphProperties.NumberingProperties = new NumberingProperties(new NumberingLevelReference { Val = 0 }, new NumberingId { Val = 1 });
            }

            // When an appender is set it decides placement; otherwise the paragraph goes to the
            // end of the body.
            if (BaseTemplate.TemplateAppender == null)
            {
                document.MainDocumentPart.Document.Body.Append(paragraph);
            }
            else
            {
                BaseTemplate.TemplateAppender.Append(paragraph);
            }

            // Runs after the paragraph is attached, so the text run is added to the paragraph
            // already in the document.
            this.SetContent(dataContext, document, ref paragraph);

            this.SetGroupLevelIndentation(dataContext, paragraph, isBullet);

            return paragraph;
        }

        /// <summary>
        /// CheckBeforeApply condition.
        /// </summary>
        /// <param name="datacontext">Data Context Tag.</param>
        /// <returns>Returns true on success else false.</returns>
        internal override bool CheckBeforeApply(DataContextTag datacontext)
        {
            return base.CheckBeforeApply(datacontext);
        }

        /// <summary>
        /// Sets the text inside the sdt.
        /// </summary>
        /// <param name="dataContextTag">Keyword Tag.</param>
        /// <param name="document">Document Instance.</param>
        /// <param name="paragraph">paragraph containing the sdt.</param>
        protected virtual void SetContent(DataContextTag dataContextTag, WordprocessingDocument document, ref Paragraph paragraph)
        {
            try
            {
                if (paragraph != null)
                {
                    string text = dataContextTag.Element.FieldName;
                    var paraProps = paragraph.Descendants<ParagraphProperties>().FirstOrDefault();
                    if (paraProps != null)
                    {
                        // The run goes right after the properties so it becomes the paragraph's
                        // first content; the trailing carriage return is part of the text.
                        paraProps.InsertAfterSelf(new Run(new Text(text + "\r")));
                    }
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}

/*
 * Opens OpenXml Wordprocessing documents from a dynamic template's quick part WordML and caches
 * them by the quick part's XsdTag, so later requests return the same open document. On first load,
 * when asked to reset, it strips comment anchors and empties each content control whose tag maps
 * to a schema element: it either blanks its text or rebuilds it with the glossary placeholder
 * text, then removes its data bindings. Every returned document is also cleaned of hyperlinks that
 * wrap content controls and of hyperlinks without text. Dispose closes the cached documents and
 * deletes the files in the quick part file map. GetDynamicTemplateFields reads the tags of a
 * cached document to list schema field names.
 */
namespace JaltaNix.Word.OpenXml.BusinessLogic
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;
    using JaltaNix.Word.TemplateLibrary;
    using SmartOffice.Word.TemplateLibrary;
    using SmartWordInterface;
    using EVLENO.BaseWordAddIn;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Domain.ContentControl.Xml;
    using EVLENO.Utility;

    using SdtContentCell = DocumentFormat.OpenXml.Wordprocessing.SdtContentCell;

    public class OpenXmlDocumentProvider : IDisposable
    {
        /// <summary>
        /// Supplies the schema lookup that decides which controls are reset and the
        /// KeepControlsBinding flag that chooses between blanking and placeholder text.
        /// </summary>
        private readonly GenericControlRepository _repository;
        /// <summary>
        /// Optional callback used by OnAppendDefaultTable; when it is null that method returns
        /// false.
        /// </summary>
        public AppendTablularControlDefaultValue AppendDefaultTableInTabularField;
        /// <summary>
        /// Maps quick parts to file paths; Dispose deletes every path held here.
        /// </summary>
        private readonly Dictionary<QuickPart, string> _quickPartFiles;

        /// <summary>
        /// Cache keyed by quick part XsdTag; the documents stay open until Dispose.
        /// </summary>
        private Dictionary<string, WordprocessingDocument> _openXmlDocumentDictionary = new Dictionary<string, WordprocessingDocument>();

        /// <summary>
        /// Gets the content control and its content element, and returns whether a default table
        /// was appended.
        /// </summary>
        public delegate bool AppendTablularControlDefaultValue(SdtElement sdtElement, OpenXmlElement sdtContentBlock);

        public OpenXmlDocumentProvider(GenericControlRepository repository)
        {
            _repository = repository;
            _quickPartFiles = new Dictionary<QuickPart, string>();
        }

        /// <summary>
        /// Disposes the cached documents first, then deletes the files; an exception in either loop
        /// ends the remaining work and is swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (var openDoc in _openXmlDocumentDictionary.Values)
                {
                    openDoc.Dispose();
                }

                foreach (var quickPartFile in _quickPartFiles)
                {
                    File.Delete(quickPartFile.Value);
                }
            }
            catch (Exception)
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts a new empty cache, so the next request for any quick part parses its WordML
        /// again; this method does not dispose the documents the old cache held.
        /// </summary>
        public void Clear()
        {
            this._openXmlDocumentDictionary = new Dictionary<string, WordprocessingDocument>();
        }

        /// <summary>
        ///     Gets open xml document.
        /// </summary>
        /// <param name="dynamicTemplate">dynamic template</param>
        /// <param name="dataToTemplateMapping">data to template mapping</param>
        /// <param name="applyRepeatable">apply repeatbale</param>
        /// <returns>Wordprocessing document</returns>
        public WordprocessingDocument GetWordProcessingDocument(
            DynamicTemplate dynamicTemplate,
            DataToTemplateMapping dataToTemplateMapping,
            bool applyRepeatable = false,
            bool resetControlValues = false)
        {
            // applyRepeatable chooses RepeatableQp over QuickPart; if the chosen one is null, the
            // caller gets null.
            var quickPart = !applyRepeatable ? dynamicTemplate.QuickPart : dynamicTemplate.RepeatableQp;

            if (quickPart == null)
            {
                return null;
            }

            // Because the key is only the XsdTag, applyRepeatable and resetControlValues count
            // only on the first load of a given tag; later calls get the cached document as it is.
            var key = quickPart.XsdTag;

            if (!this._openXmlDocumentDictionary.ContainsKey(key))
            {
                var document = XmlUtility.GetDocumentByPackageML(quickPart.WordMl);

                this._openXmlDocumentDictionary.Add(key, document);
                // The reset runs only when the document is first created, so a cached document
                // requested later with resetControlValues true is not reset again.
                if (resetControlValues)
                {
                    ResetContentControlValues(document);
                    RemoveIrrelaventContent(document);
                }
            }

            var result = this._openXmlDocumentDictionary[key];

            // Hyperlink cleanup runs on every call, cached documents included, and its errors are
            // ignored.
            try
            {
                this.RemoveContentControlHyperlink(result);
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Remove the Comment Ranges
        /// </summary>
        /// <param name="wordProcessingDocument"></param>
        private static void RemoveIrrelaventContent(WordprocessingDocument wordProcessingDocument)
        {
            // Only descendants of each top-level body element are searched, so a comment anchor
            // that is itself a direct child of the body is kept; ToList takes a snapshot so
            // removal does not disturb the enumeration.
            foreach (var oe in wordProcessingDocument.MainDocumentPart.Document.Body.Elements())
            {
                // A failure here skips the rest of this element's cleanup only; the next body
                // element is still handled.
                try
                {
                    oe.Descendants<CommentRangeStart>().ToList().ForEach(dsc => dsc.Parent.RemoveChild(dsc));
                    oe.Descendants<CommentRangeEnd>().ToList().ForEach(dsc => dsc.Parent.RemoveChild(dsc));
                    oe.Descendants<CommentReference>().ToList().ForEach(dsc => dsc.Parent.RemoveChild(dsc));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Removes the numbering added for headings.
        /// </summary>
        /// <param name="currentCultureHeading"></param>
        /// <param name="currentCultureHeadline"></param>
        /// <param name="openXmlElement"></param>
        private static void RemoveHeadingNumbering(string currentCultureHeading, string currentCultureHeadline, OpenXmlElement openXmlElement)
        {
            try
            {
                var paragraph = openXmlElement as Paragraph;
                var paragrapStyle = paragraph?.ParagraphProperties?.ParagraphStyleId;
                if (paragrapStyle != null)
                {
                    // A style id matches when it starts with either culture prefix, for example a
                    // prefix "Heading" matches "Heading2"; empty prefixes are excluded because
                    // every string starts with an empty string.
                    if ((paragrapStyle.Val.Value.StartsWith(currentCultureHeading) && !string.IsNullOrEmpty(currentCultureHeading))
                        || (paragrapStyle.Val.Value.StartsWith(currentCultureHeadline) && !string.IsNullOrEmpty(currentCultureHeadline)))
                    {
                        paragraph.ParagraphProperties.RemoveAllChildren<NumberingProperties>();
                    }
                }

                // Each recursive call walks its own descendants again, so nested paragraphs are
                // visited more than once; removing numbering twice has no further effect.
                foreach (var node in openXmlElement.Descendants<Paragraph>())
                {
                    RemoveHeadingNumbering(currentCultureHeading, currentCultureHeadline, node);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(OpenXmlDocumentProvider), ex);
            }
        }

        /// <summary>
        ///     Resets content control values.
        /// </summary>
        /// <param name="document">The open xml document.</param>
        private void ResetContentControlValues(WordprocessingDocument document)
        {
            // Descendants includes nested content controls, so inner controls are reset as well as
            // outer ones.
            foreach (var control in document.MainDocumentPart.Document.Body.Descendants<SdtElement>())
            {
                // A plain text control whose MultiLine is null counts as single-line in the check
                // below.
                var contentText = control.Descendants<SdtContentText>().FirstOrDefault();
                var isPopUpContentControl = control.Descendants<SdtContentDropDownList>().Any()
                                            || control.Descendants<SdtContentComboBox>().Any();

                var isDatePickerContentControl = control.Descendants<SdtContentDate>().Any();

                try
                {
                    // A control is reset only if its first non-empty tag splits on commas into two
                    // or more parts and the second part names a schema element; "x,Field1" looks
                    // up "Field1". Any exception, such as a null tag value, skips the control.
                    var tag =
                        control.Descendants<Tag>()
                            .FirstOrDefault(t => !string.IsNullOrEmpty(t.Val.Value));
                    if (tag == null)
                    {
                        continue;
                    }
                    var tagValue = tag.Val.Value.Split(',');
                    if (tagValue.Count() <= 1)
                    {
                        continue;
                    }
                    var element = _repository.EvlenoSchema.GetElementByXsdTag(tagValue[1]);
                    if (element == null)
                    {
                        continue;
                    }
                }
                catch
                {
                    continue;
                }


                var controlText = control.Descendants<Text>().FirstOrDefault();

                // With KeepControlsBinding on, single-line text, drop-down, combo box and date
                // controls keep their structure and only lose their first text; every other
                // control is rebuilt by SetPlaceHolder.
                if (_repository.KeepControlsBinding && ((contentText != null && contentText.MultiLine == null) || isPopUpContentControl || isDatePickerContentControl))
                {
                    if (controlText != null)
                    {
                        controlText.Text = string.Empty;
                    }
                }
                else
                {
                    this.SetPlaceHolder(control, controlText, document);
                }

                // Bindings from the Office 2013 namespace and then the main Wordprocessing
                // namespace are removed, so the control no longer follows custom XML; nested
                // controls' bindings are removed too.
                foreach (var dataBinding in control.Descendants<DocumentFormat.OpenXml.Office2013.Word.DataBinding>())
                {
                    try
                    {
                        var parent = dataBinding.Parent;

                        if (parent == null)
                        {
                            continue;
                        }

                        parent.RemoveChild(dataBinding);
                    }
                    catch
                    {
                    }
                }

                foreach (var dataBinding in control.Descendants<DocumentFormat.OpenXml.Wordprocessing.DataBinding>())
                {
                    try
                    {
                        var parent = dataBinding.Parent;

                        if (parent == null)
                        {
                            continue;
                        }

                        parent.RemoveChild(dataBinding);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Remove Content Control Hyperlink for correct orphan data.
        /// </summary>
        /// <param name="document">Dynamic Template Wordprocessing Document.</param>
        private void RemoveContentControlHyperlink(WordprocessingDocument document)
        {
            try
            {
                // The controls are collected before any edit so that replacing hyperlinks does not
                // affect the search.
                var sdtElements =
                    document.MainDocumentPart.Document.Body.Descendants<SdtElement>().ToList().FindAll(
                        sdt => sdt.Parent is Hyperlink);
                foreach (var sdtElement in sdtElements)
                {
                    try
                    {
                        var element = sdtElement.Parent;
                        // A hyperlink already detached by an earlier iteration has no parent and
                        // is skipped.
                        if (element.Parent != null)
                        {
                            var content = element.Parent;
                            // A deep clone of the control takes the whole hyperlink's place, so
                            // other children of that hyperlink are dropped; with two controls in
                            // one hyperlink, the first replaces it and the second finds it
                            // detached.
                            var clone = sdtElement.CloneNode(true);
                            content.InsertBefore(clone, element);
                            content.RemoveChild(element);
                        }
                    }
                    catch
                    {
                    }
                }

                try
                {
                    // Second pass: hyperlinks whose first text is empty or whitespace, or that
                    // have no text, are removed.
                    foreach (var hyperlink in document.MainDocumentPart.Document.Body.Descendants<Hyperlink>())
                    {
                        try
                        {
                            var textElements = hyperlink.Descendants<Text>();
                            if (textElements.Count() > 0)
                            {
                                var textElement = textElements.FirstOrDefault();
                                if (textElement == null || string.IsNullOrEmpty(textElement.Text)
                                    || string.IsNullOrWhiteSpace(textElement.Text))
                                {
                                    hyperlink.Parent.RemoveChild(hyperlink);
                                }
                            }
                            else if (textElements.Count() == 0)
                            {
                                hyperlink.Parent.RemoveChild(hyperlink);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
        }

        /// <summary>
        ///     Sets the place holder.
        /// </summary>
        /// <param name="sdtControl">The SDT control.</param>
        /// <param name="controlText">The control text.</param>
        /// <param name="document">The open xml document.</param>
        private void SetPlaceHolder(SdtElement sdtControl, Text controlText, WordprocessingDocument document)
        {
            // The start time is paired with LogOperationEnd in the finally block, so every return
            // path logs the end.
            var start = LoggingHelper.LogOperationStart(this.GetType(), "SetPlaceHolder");
            // The content element is looked up in this order: block content, then cell content,
            // then run content.
            var parent = sdtControl.Descendants<SdtContentBlock>().FirstOrDefault() as OpenXmlElement;

            if (parent == null)
            {
                parent = sdtControl.Descendants<SdtContentCell>().FirstOrDefault() as OpenXmlElement;

                if (parent == null)
                {
                    parent = sdtControl.Descendants<SdtContentRun>().FirstOrDefault();
                }
            }

            var openXmlElement = parent;

            var isDropDowbList = sdtControl.Descendants<SdtContentDropDownList>().Any()
                                 || sdtControl.Descendants<SdtContentComboBox>().Any();


            var isTabularCell = false;
            var contentParent = sdtControl.Parent;

            if (openXmlElement != null)
            {
                // When the content wraps a table cell, the cell itself becomes the target, so its
                // properties can be kept when it is cleared.
                var tableCell = openXmlElement.ChildElements.OfType<TableCell>().FirstOrDefault();
                if (tableCell != null)
                {
                    openXmlElement = tableCell;
                    isTabularCell = true;
                }
                else if (contentParent is TableCell)
                {
                    isTabularCell = true;
                }
            }

            try
            {
                // validating whether the place holder is already exist in the document
                if (sdtControl.Descendants<ShowingPlaceholder>().Any())
                {
                    // A control already showing its placeholder is left as it is, so repeated
                    // calls do not stack placeholder runs.
                    return;
                }

                if (openXmlElement != null)
                {
                    // Clearing keeps as much structure as possible: a single paragraph keeps its
                    // properties and loses only its runs; a table cell keeps its
                    // TableCellProperties and gets one empty paragraph; any other content is
                    // emptied.
                    if (openXmlElement.ChildElements.Count == 1
                        && openXmlElement.ChildElements[0] is Paragraph)
                    {
                        var el = openXmlElement.ChildElements[0];
                        el.RemoveAllChildren<DocumentFormat.OpenXml.Wordprocessing.Run>();
                        openXmlElement = el;
                    }
                    else if (openXmlElement is TableCell)
                    {
                        foreach (var child in openXmlElement.ChildElements.Where(c => !(c is TableCellProperties)).ToList())
                        {
                            child.Remove();
                        }

                        openXmlElement = openXmlElement.AppendChild(new Paragraph());
                    }
                    else
                    {
                        openXmlElement.RemoveAllChildren();
                    }
                }

                // get place holder for faded texts
                var docPartReference = sdtControl.Descendants<DocPartReference>().FirstOrDefault();

                // The content is already cleared at this point, so a control without a placeholder
                // reference, doc part or text stays empty.
                if (docPartReference == null)
                {
                    return;
                }

                var placeHolderReference = docPartReference.Val;

                if (!placeHolderReference.HasValue)
                {
                    return;
                }

                DocPart placeholderDocPart = null;

                // The lookup needs a glossary part; if it is missing, the exception is logged and
                // the control stays cleared.
                foreach (var docPart in document.MainDocumentPart.GlossaryDocumentPart.GlossaryDocument.DocParts)
                {
                    // The first doc part whose name equals the reference is used.
                    var docPartName =
                        docPart.Descendants<DocPartName>()
                            .FirstOrDefault(n => (string)n.Val == placeHolderReference.Value);

                    if (docPartName != null)
                    {
                        placeholderDocPart = docPart as DocPart;
                        break;
                    }
                }

                // Only the first text of the doc part is copied; its formatting and any further
                // text are not.
                var placeholderText = placeholderDocPart?.Descendants<Text>().FirstOrDefault();

                if (placeholderText == null)
                {
                    return;
                }

                // create new control text
                controlText = new Text();

                // Without a target element the new text is not attached to any run.
                if (openXmlElement != null)
                {
                    // creates new run for adding the place holder text in to the content control
                    OpenXmlElement currentOpenXmlElement = new Run();

                    // append the text in to the run
                    currentOpenXmlElement.AppendChild(controlText);

                    // if control not inside the Paragraph, bracket the run inside the Paragraph
                    if (!(openXmlElement is Paragraph) && !sdtControl.Ancestors<Paragraph>().Any())
                    {
                        // A bare run may not stand at block level, so it is wrapped in a paragraph
                        // unless the target is a paragraph or the control sits inside one.
                        var paragraph = new Paragraph();
                        paragraph.AppendChild(currentOpenXmlElement);
                        currentOpenXmlElement = paragraph;
                    }

                    // appends the run  inside the content control
                    openXmlElement.AppendChild(currentOpenXmlElement);
                }

                // sets the style for fadedout text
                controlText.InsertBeforeSelf(
                    new RunProperties(new RunStyle() { Val = "PlaceholderText" }));

                // Marking the properties with ShowingPlaceholder is what makes a later call return
                // at the check near the top.
                var placeHolderProperty = sdtControl.Descendants<SdtProperties>().FirstOrDefault();

                if (placeHolderProperty != null)
                {
                    placeHolderProperty.PrependChild(new ShowingPlaceholder());
                }

                // The text is set last, after the run and its style are in place.
                controlText.Text = placeholderText.Text;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), start, "SetPlaceHolder");
            }
        }

        /// <summary>
        /// Returns the callback's result, or false when no callback is set or it throws.
        /// </summary>
        private bool OnAppendDefaultTable(SdtElement sdtElement, OpenXmlElement sdtContentBlock)
        {
            try
            {
                if (this.AppendDefaultTableInTabularField != null)
                {
                    return this.AppendDefaultTableInTabularField(sdtElement, sdtContentBlock);
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Get dynamic template fields.
        /// </summary>
        /// <param name="dynamicTemplate">dynamic template object</param>
        /// <param name="repository">repository object</param>
        /// <returns>list of dynamic template fields</returns>
        public List<string> GetDynamicTemplateFields(DynamicTemplate dynamicTemplate, ContentControlRepository repository)
        {
            // Any error ends the scan and returns the names gathered so far, possibly none.
            var result = new List<string>();
            try
            {
                // Shares the cache and loads the non-repeatable quick part with no reset; a null
                // quick part gives a null document, and the resulting exception leaves the list
                // empty.
                var xml = this.GetWordProcessingDocument(dynamicTemplate, null);

                foreach (var openXmlElement in xml.MainDocumentPart.Document.Body.Descendants<Tag>())
                {
                    // For a tag "a,b" the second part "b" is looked up in the repository passed as
                    // a parameter, not in the field; an unknown element throws and ends the scan.
                    var tagValue = openXmlElement.Val.Value.Split(',');

                    if (tagValue.Count() > 1)
                    {
                        var element = repository.EvlenoSchema.GetElementByXsdTag(tagValue[1]);

                        // Name is added every time, so it may repeat; FieldName is added only when
                        // it is not already in the list.
                        result.Add(element.Name);
                        if (!result.Contains(element.FieldName))
                        {
                            result.Add(element.FieldName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }

            return result;
        }
    }
}

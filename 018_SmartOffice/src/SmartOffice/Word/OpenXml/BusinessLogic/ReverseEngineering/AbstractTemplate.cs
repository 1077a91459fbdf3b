/*
 * Moves document content into content controls for reverse-engineered templates.
 * ApplySimpleControl takes a group's title paragraph, detaches its comment markers, and gathers
 * its plain text runs, including runs inside hyperlinks, tracked insertions and text split off
 * before line breaks. It then places the control after the last gathered run, moves those runs
 * into it, and reattaches the comment markers at the paragraph's end. ApplyHtmlControl does the
 * same with a list of block elements, padding the control's content block with empty paragraphs
 * when the list starts or ends with a table or drawing. Each of these methods logs its timing and
 * catches its own exceptions, reporting failure only by return value or not at all.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Linq;
using Path = System.Collections.Generic.List<DocumentFormat.OpenXml.OpenXmlElement>;
using EVLENO.Utility;

namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    /// <summary>
    /// Abstract class for all the template in the reverse engineering.
    /// All the basic functions are available here.
    /// </summary>
    partial class AbstractTemplate
    {
        /// <summary>
        /// The collection of groups
        /// </summary>
        public virtual List<Group> Groups { get; set; }

        /// <summary>
        /// Apply method for the template.
        /// This method will apply the process the group and its content
        /// </summary>
        /// <returns></returns>
        public virtual bool Apply()
        {
            // The base version changes nothing and reports false.
            return false;
        }

        /// <summary>
        /// Verify method which will be implemented in the derived classes
        /// </summary>
        /// <param name="startHeading"></param>
        /// <param name="endHeading"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public virtual bool Verify(OpenXmlElement startHeading, OpenXmlElement endHeading, int groupId)
        {
            // The base version checks nothing and reports false for every range and group id.
            return false;
        }

        /// <summary>
        /// Current word processing document.
        /// Set for all the classed at initialization.
        /// </summary>
        public WordprocessingDocument WordProcessingDocument { get; set; }

        /// <summary>
        /// Gets the body of the current wordprocessing document
        /// </summary>
        public Body DocumentBody
        {
            get
            {
                // Evaluated on each access, so it follows any later assignment to
                // WordProcessingDocument and throws if that property is still null.
                return WordProcessingDocument.MainDocumentPart.Document.Body;
            }
        }


        /// <summary>
        /// Current DocumentReader instance
        /// </summary>
        public DocumentReader documentReader { get; set; }

        /// <summary>
        /// Constructor for the Abstract Record.
        /// This prepares the Content Control Repository and also sets the current word processing document.
        /// </summary>
        /// <param name="_documentReader">The Document reader instance</param>
        public AbstractTemplate(DocumentReader _documentReader)
        {
            documentReader = _documentReader;
            // Both references are read from the reader once here; assigning a new document or
            // repository on the reader afterwards does not reach this template.
            this.ContentControlRepository = documentReader.autoTagContext.contentControlRepository;
            this.WordProcessingDocument = documentReader.WordprocessingDocument;
        }

        /// <summary>
        /// Apply a simple control to the Document passed to it
        /// </summary>
        /// <param name="groupTitle">The Paragraph to decide where to Insert the simple control</param>
        /// <param name="Control">Simple Control </param>
        /// <param name="isForm">Set true for a Form group in the document</param>
        /// <returns></returns>
        protected bool ApplySimpleControl(OpenXmlElement groupTitle, OpenXmlElement Control, bool isForm = true)
        {
            // The start value is handed to LogOperationEnd in the finally block, so the end is
            // logged on every return path, including the early false returns.
            long _methodStartTime = LoggingHelper.LogOperationStart(typeof(TableTemplate), "ApplySimpleControl");
            try
            {
                // Searching the body for the same object confirms the title paragraph is still
                // part of this document; a paragraph that was removed or comes from elsewhere
                // makes the method return false.
                Paragraph groupTitleInDocument = DocumentBody.Descendants<Paragraph>().FirstOrDefault(p => p == groupTitle);
                if (groupTitleInDocument == null)
                {
                    return false;
                }
                if (Control == null)
                {
                    return false;
                }


                List<OpenXmlElement> Elements = new List<OpenXmlElement>();
                bool commentExist = false;
                List<CommentRangeStart> commentRangeStart;
                List<CommentRangeEnd> commentRangeEnd;
                List<CommentReference> commentreference;
                // Comment markers are detached before the runs are gathered, so they are neither
                // moved into the control nor counted as content.
                SetCommentElements(groupTitleInDocument, out commentRangeStart, out commentRangeEnd, out commentreference, ref commentExist);

                // Paragraph properties are skipped so the paragraph keeps its own formatting
                // outside the control.
                foreach (OpenXmlElement paraChild in groupTitleInDocument.ChildElements.Where(paraChild => !(paraChild is ParagraphProperties)))
                {
                    // A child holding a break is not gathered here; only its first text is moved
                    // to the end of the paragraph as a separate run.
                    if (paraChild.Descendants<Break>().FirstOrDefault() != null)
                    {
                        // Code to Extract the Text that comes before a 'break'
                        extractTextFromBreakElement(paraChild, groupTitleInDocument);
                    }
                    else
                    {
                        // Only the hyperlink's direct runs are gathered while the hyperlink
                        // wrapper stays; if one of them is the last gathered run, the control is
                        // inserted next to it inside the hyperlink.
                        if (paraChild is Hyperlink)
                        {
                            foreach (OpenXmlElement hyperLinkChild in paraChild.ChildElements)
                            {
                                if (!hyperLinkChild.Descendants<Break>().Any())
                                {
                                    if (hyperLinkChild is Run)
                                    {
                                        Elements.Add(hyperLinkChild);
                                    }
                                }
                            }

                        }
                        // A tracked insertion is not a Run, so the Run check below skips it; its
                        // qualifying runs are copied to the paragraph end instead.
                        if (paraChild is InsertedRun)
                        {
                            extractContentFromInsertefRun(paraChild, groupTitleInDocument);
                        }
                        if (paraChild is Run)
                        {
                            if (!paraChild.Descendants<CommentReference>().Any())
                            {
                                if (!paraChild.Descendants<FieldChar>().Any())
                                {
                                    // A run with at least two children is kept even if it holds
                                    // paragraph properties; a run whose only child carries
                                    // paragraph properties is skipped.
                                    if (paraChild.ChildElements.Count >= 2 || !paraChild.Descendants<ParagraphProperties>().Any())
                                    {
                                        // Field instructions, drawings, tables and pictures are
                                        // left outside the control together with field characters
                                        // and comment references.
                                        if (!paraChild.ChildElements.Any(x => x.LocalName == "instrText"))
                                            if (!paraChild.Descendants<Drawing>().Any() && !paraChild.Descendants<DocumentFormat.OpenXml.Wordprocessing.Table>().Any() && !paraChild.Descendants<Picture>().Any())
                                            {
                                                Elements.Add(paraChild);
                                            }
                                    }

                                }
                            }
                        }
                    }
                }
                // The markers go back before the control is placed, and the control lands right
                // after the last gathered run, so the markers end up after the control rather than
                // inside it.
                if (commentExist)
                {
                    AppendCommentsAtlast(groupTitleInDocument, commentRangeStart, commentRangeEnd, commentreference);
                }
                // For example, a title with only a field and no plain runs yields an empty list: a
                // non-form group gets an empty run and the control before it, while a form group
                // falls through to the false return below.
                if (!groupTitleInDocument.ChildElements.Any() || Elements.Count == 0)
                {
                    // create a new run child and add to it. 

                    if (!isForm)
                    {

                        // The empty text run is only an anchor; with no elements to move,
                        // InsertElements places the control in front of it.
                        List<OpenXmlElement> openXmlElements = new List<OpenXmlElement> { new Text("") };

                        Run run = new Run(openXmlElements);
                        groupTitleInDocument.Append(new List<OpenXmlElement>() { run });

                        InsertElements(run, Control, Elements);
                        return true;
                    }
                }
                if (Elements.Count > 0)
                {
                    // The last gathered run is the anchor, and all gathered runs, in document
                    // order, are then moved into the control.
                    InsertElements(Elements.Last(), Control, Elements);
                }
                else
                {
                    // Reached only by form groups with nothing to move, since the non-form case
                    // has already returned.
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                // Any failure in the lookups or edits above is logged and the method reports
                // false, even if the paragraph was already partly changed.
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), _methodStartTime, "ApplySimpleControl");
            }
            return false;
        }


        /// <summary>
        /// Function to apply Html Control
        /// </summary>
        /// <param name="groupDescription">List of elements to be put under the Control</param>
        /// <param name="descriptionControl">The control to be used</param>
        /// <param name="isForm">Set True for Form Content Control Group</param>
        /// <returns></returns>
        protected bool ApplyHtmlControl(Path groupDescription, OpenXmlElement descriptionControl, bool isForm = true)
        {
            long _methodStartTime = LoggingHelper.LogOperationStart(typeof(TableTemplate),
                "ApplyHtmlControl");
            try
            {

                // An empty description list inserts nothing and returns false.
                OpenXmlElement lastElement = groupDescription.LastOrDefault();
                if (lastElement != null)
                {
                    // The leading padding paragraph is appended before the elements are moved in,
                    // so it ends up first in the content block.
                    InsertExtraParaAboveTable(groupDescription, descriptionControl);
                    InsertElements(lastElement, descriptionControl, groupDescription);
                    // Runs after the move, so any trailing padding paragraph follows the moved
                    // elements.
                    InsertExtraPara(groupDescription, descriptionControl);
                    return true;
                }

            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), _methodStartTime,
                    "ApplyHtmlControl");
            }
            return false;
        }

        /// <summary>
        /// Reattaches the markers detached by SetCommentElements in a fixed order: all range
        /// starts, then all range ends, then each reference wrapped in its own new run. This works
        /// only because the markers no longer have a parent; the Open XML SDK refuses to append an
        /// element that is still attached elsewhere.
        /// </summary>
        private static void AppendCommentsAtlast(OpenXmlElement groupTitleInDocument,
            IEnumerable<CommentRangeStart> commentRangeStart, IEnumerable<CommentRangeEnd> commentRangeEnd, IEnumerable<CommentReference> commentReference)
        {
            long _methodStartTime = LoggingHelper.LogOperationStart(typeof(TableTemplate), "AppendCommentsAtlast");
            try
            {
                List<OpenXmlElement> openXmlElements = new List<OpenXmlElement>
                    {
                        new Text("  "){Space = SpaceProcessingModeValues.Preserve}
                    };
                Run emptyRun = new Run(openXmlElements);
                foreach (var CommentRange in commentRangeStart)
                {
                    groupTitleInDocument.Append(new List<OpenXmlElement>() { CommentRange });
                }
                foreach (var CommentRange in commentRangeEnd)
                {
                    groupTitleInDocument.Append(new List<OpenXmlElement>() { CommentRange });
                }
                // The reference's former run was left behind in the paragraph, so a new run is
                // built around it here.
                foreach (var commentref in commentReference)
                {
                    groupTitleInDocument.Append(new List<OpenXmlElement>() { new Run(commentref) });
                }

            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), _methodStartTime, "AppendCommentsAtlast");
            }
        }

        /// <summary>
        /// Collects every comment range start, range end and reference under the paragraph and
        /// detaches them from their parents. The lists keep the detached objects so
        /// AppendCommentsAtlast can put them back.
        /// </summary>
        private static void SetCommentElements(OpenXmlElement groupTitleInDocument,
            out List<CommentRangeStart> commentRangeStart, out List<CommentRangeEnd> commentRangeEnd, out List<CommentReference> commentreference, ref bool commentExist)
        {
            long _methodStartTime = LoggingHelper.LogOperationStart(typeof(TableTemplate), "SetCommentElements");
            // The out lists are assigned before the try block so they are defined even if the
            // lookups below throw.
            commentRangeStart = new List<CommentRangeStart>();
            commentRangeEnd = new List<CommentRangeEnd>();
            commentreference = new List<CommentReference>();
            try
            {
                commentRangeStart =
                    groupTitleInDocument.Descendants<CommentRangeStart>().ToList();
                commentRangeEnd =
                   groupTitleInDocument.Descendants<CommentRangeEnd>().ToList();
                commentreference =
                   groupTitleInDocument.Descendants<CommentReference>().ToList();
                if (commentRangeStart.Any() || commentRangeEnd.Any() || commentreference.Any())
                {
                    var commentStart = groupTitleInDocument.Descendants<CommentRangeStart>();
                    var commentEnd = groupTitleInDocument.Descendants<CommentRangeEnd>();
                    var commentReference = groupTitleInDocument.Descendants<CommentReference>();
                    //For  Start
                    commentStart.ToList().ForEach(x => { x.Parent.RemoveChild(x); });
                    //For  End
                    commentEnd.ToList().ForEach(x => { x.Parent.RemoveChild(x); });
                    //For Reference
                    commentReference.ToList().ForEach(x => { x.Parent.RemoveChild(x); });

                    // The flag is only ever raised here, never cleared, so the caller's initial
                    // false stays unless markers were found.
                    commentExist = true;
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                //Stop logging method execution
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), _methodStartTime, "SetCommentElements");
            }
        }

        /// <summary>
        /// Moves only the first text under a child containing a break. For example, a run holding
        /// "Name", a break and "x" gives up a copy of "Name" as a new run at the paragraph end and
        /// keeps the break and "x". The new run has no run properties, so the copied text loses
        /// that run's formatting.
        /// </summary>
        private static void extractTextFromBreakElement(OpenXmlElement paraChild, OpenXmlElement groupTitleInDocument)
        {
            long _methodStartTime = LoggingHelper.LogOperationStart(typeof(TableTemplate), "extractTextFromBreakElement");
            try
            {
                var brTexts = paraChild.Descendants<Text>().FirstOrDefault();
                if (brTexts != null)
                {
                    // The copy is appended because the original still has a parent; the original
                    // is removed only after the copy is in place.
                    var txt = brTexts.Clone() as Text;

                    if (txt == null)
                    {
                        return;
                    }

                    Run textRun = new Run(new List<OpenXmlElement>() { txt });

                    groupTitleInDocument.AppendChild(textRun);
                    brTexts.Parent.RemoveChild(brTexts);
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                //Stop logging method execution
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), _methodStartTime, "extractTextFromBreakElement");
            }

        }

        /// <summary>
        /// Copies each direct run of a tracked insertion that has no comment reference, field
        /// character or field instruction to the end of the paragraph, then removes the originals.
        /// The insertion wrapper stays behind, possibly empty.
        /// </summary>
        private static void extractContentFromInsertefRun(OpenXmlElement paraChild, OpenXmlElement groupTitleInDocument)
        {
            long _methodStartTime = LoggingHelper.LogOperationStart(typeof(TableTemplate), "extractContentFromInsertefRun");
            try
            {
                List<OpenXmlElement> elements = new List<OpenXmlElement>();
                foreach (OpenXmlElement insertedChild in paraChild.ChildElements)
                {
                    if (insertedChild is Run)
                    {
                        if (!insertedChild.Descendants<CommentReference>().Any())
                        {
                            if (!insertedChild.Descendants<FieldChar>().Any())
                            {
                                if (!insertedChild.ChildElements.Any(x => x.LocalName == "instrText"))
                                {
                                    elements.Add(insertedChild);
                                    Run newRun = insertedChild.Clone() as Run;
                                    groupTitleInDocument.AppendChild(newRun);
                                }
                            }
                        }
                    }
                }
                // Removal waits until the loop ends so the child list being walked is not changed
                // under it.
                elements.ForEach(x => { x.Parent.RemoveChild(x); });
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                //Stop logging method execution
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), _methodStartTime, "extractContentFromInsertefRun");
            }
        }

        /// <summary>
        /// When the last description element is a table or contains a drawing, appends an empty
        /// bold paragraph with preserved spacing to the control's first content block. Nothing is
        /// added if the control has no such block.
        /// </summary>
        private static void InsertExtraPara(IEnumerable<OpenXmlElement> groupDescription, OpenXmlElement descriptionControl)
        {
            long _methodStartTime = LoggingHelper.LogOperationStart(typeof(TableTemplate), "InsertExtraPara");
            try
            {
                var lastElement = groupDescription.LastOrDefault();
                if (lastElement != null)
                {

                    if ((lastElement is DocumentFormat.OpenXml.Wordprocessing.Table) || lastElement.Descendants<Drawing>().LastOrDefault() != null)
                    {
                        OpenXmlElement newElement = new Paragraph(new[] { new Run(new OpenXmlElement[] { new RunProperties(new[] { new Bold() }), new Text("") { Space = SpaceProcessingModeValues.Preserve } }) });
                        SdtContentBlock paraContainer = descriptionControl.Descendants<SdtContentBlock>().FirstOrDefault();
                        if (paraContainer != null) paraContainer.AppendChild(newElement);
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                //Stop logging method execution
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), _methodStartTime, "InsertExtraPara");
            }
        }

        /// <summary>
        /// Mirrors InsertExtraPara but checks the first element and runs before the elements are
        /// moved. For a drop-down control the content block only exists after InsertElements, so
        /// only the trailing paragraph can be added there.
        /// </summary>
        private static void InsertExtraParaAboveTable(IEnumerable<OpenXmlElement> groupDescription, OpenXmlElement descriptionControl)
        {
            long _methodStartTime = LoggingHelper.LogOperationStart(typeof(TableTemplate), "InsertExtraParaAboveTable");
            try
            {
                // Despite its name, this holds the first element of the description.
                var lastElement = groupDescription.FirstOrDefault();
                if (lastElement != null)
                {
                    if ((lastElement is DocumentFormat.OpenXml.Wordprocessing.Table) || lastElement.Descendants<Drawing>().LastOrDefault() != null)
                    {
                        OpenXmlElement newElement =
                            new Paragraph(new[]
                            {new Run(new OpenXmlElement[] {new RunProperties(new[] {new Bold()}), new Text("") {Space = SpaceProcessingModeValues.Preserve}})});
                        SdtContentBlock paraContainer = descriptionControl.Descendants<SdtContentBlock>().FirstOrDefault();
                        if (paraContainer != null) paraContainer.AppendChild(newElement);
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                // Stop logging method execution
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), _methodStartTime, "InsertExtraParaAboveTable");
            }
        }

        /// <summary>
        /// Places the control beside the anchor element, before it when the list is empty and after
        /// it otherwise. It then moves every element into the control's content, so a paragraph
        /// holding runs r1 and r2 becomes one holding the control with r1 and r2 inside it.
        /// </summary>
        private void InsertElements(OpenXmlElement lastElement, OpenXmlElement Control, List<OpenXmlElement> Elements)
        {
            long _methodStartTime = LoggingHelper.LogOperationStart(typeof(TableTemplate), "InsertElements");
            try
            {
                if (!Elements.Any())
                {
                    lastElement.InsertBeforeSelf(Control);
                }
                else
                {
                    lastElement.InsertAfterSelf(Control);
                }
                // The control is already placed at this point; if Groups is null or empty, the
                // exception is logged here, nothing is moved, and the caller still reports
                // success.
                if (Groups.First().isForm)
                {
                    // The first SdtId found anywhere in the control is recorded, and a null is
                    // added when the control has none.
                    Groups.First().ControlIds.Add(Control.Descendants<SdtId>().FirstOrDefault());
                }

                // The search includes nested controls, so the first content block in document
                // order is used.
                OpenXmlElement contentBlock = Control.Descendants<SdtContentBlock>().FirstOrDefault();
                if (contentBlock == null)
                {
                    contentBlock = Control.Descendants<SdtContentDropDownList>().FirstOrDefault();
                }

                OpenXmlElement contentDropdown = contentBlock;

                // A drop-down's list goes into the control's properties and the elements into a
                // content block. With nothing to move, the block keeps the list's placeholder.
                if (contentDropdown is SdtContentDropDownList)
                {
                    contentDropdown.Remove();
                    contentBlock = Control.AppendChild(new SdtContentBlock());
                    if (!Elements.Any())
                    {
                        contentBlock.Append(contentDropdown.ChildElements.Select(child => child.CloneNode(true)));
                    }
                    contentDropdown.RemoveAllChildren();
                    Control.Descendants<SdtProperties>().First().AppendChild(contentDropdown);
                    contentDropdown = contentBlock;
                }

                foreach (OpenXmlElement element in Elements)
                {
                    // A failed copy ends the loop and leaves the remaining elements where they
                    // were.
                    var cloneChild = element.Clone() as OpenXmlElement;
                    if (cloneChild == null)
                    {
                        return;
                    }

                    // If the control has neither a content block nor a drop-down list, the
                    // elements stay in place next to the control.
                    if (contentDropdown != null)
                    {
                        contentDropdown.AppendChild(cloneChild);
                        // The original is removed only after its copy has been added, so the
                        // content is never dropped if appending fails.
                        element.Parent.RemoveChild(element);
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(TableTemplate), exception);
            }
            finally
            {
                //Stop logging method execution
                LoggingHelper.LogOperationEnd(typeof(TableTemplate), _methodStartTime, "InsertElements");
            }
        }

    }
}

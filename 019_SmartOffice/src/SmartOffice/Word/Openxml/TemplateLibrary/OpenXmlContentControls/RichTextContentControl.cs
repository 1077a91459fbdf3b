/*
 * Fills a Word rich-text content control in one of two ways: it builds the control with a
 * placeholder run styled as PlaceholderText, or it converts an HTML value into a temporary Word
 * package and copies that package's body into the control. The copy clones the source body's
 * top-level elements into the control's first SdtContentBlock. It then walks every part of the
 * source package and merges styles, glossary entries, numbering definitions and images into the
 * document held by BaseTemplate.WordDocument. The _appendedContent field links the two steps:
 * AppendIntoCurrentPackage sets it before AppendParts runs, so MoveNumberingPart can shift the
 * numbering ids used by the content just appended. Copied images get new relationship ids, and the
 * first matching image element found in the target is repointed to them.
 */
#region

using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVLENO.Utility;
using EVLENO.XSD;
using SmartOffice.Word.TemplateLibrary;
using SmartOffice.Word.OpenXml.TemplateLibrary;
using ImageData = DocumentFormat.OpenXml.Vml.ImageData;
using Blip = DocumentFormat.OpenXml.Drawing.Blip;

#endregion

namespace SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls
{
    /// <summary>
    /// Rich Text Content Control for OpenXml
    /// </summary>
    public class RichTextContentControl : BaseContentControl
    {
        #region Construtors

        /// <summary>
        /// Passes the schema element straight to BaseContentControl; this class sets no state of
        /// its own here.
        /// </summary>
        public RichTextContentControl(Element element)
            : base(element)
        {
        }

        #endregion

        #region Abstract Implementation

        #region OpenXml Method Implementation

        /// <summary>
        /// Get OpenXml Content Control Element
        /// </summary>
        /// <returns>Content Control Element</returns>
        protected override OpenXmlElement GetContentControl()
        {
            OpenXmlElement sdtElementRichText = GetSdtContentBlockContainer();

            // Any SdtContentText children of the container are removed, leaving the
            // SdtContentBlock built below as the control's content.
            sdtElementRichText.Descendants<SdtContentText>().ToList().ForEach(item => item.Remove());

            OpenXmlElement run;
            var listOfChildren = new List<OpenXmlElement>();
            // The run carries the PlaceholderText character style, so the placeholder text shows
            // in that style until a value replaces it.
            listOfChildren.Add(new RunProperties(new RunStyle { Val = "PlaceholderText" }));
            listOfChildren.Add(new Text(PlaceHolderText));
            run = new Run(listOfChildren);
            // With CreateParaInControl set, the run is wrapped in a Paragraph, since a block-level
            // content container holds paragraphs; otherwise the bare run goes in directly.
            if (CreateParaInControl)
            {
                run = new Paragraph(run);
            }
            sdtElementRichText.Append(
                    new SdtContentBlock(run));

            return sdtElementRichText;
        }

        /// <summary>
        /// Part URI of the main document's style part; AppendParts merges only the
        /// StyleDefinitionsPart at this URI, while the glossary's own style part is merged through
        /// MoveGlossaryPart.
        /// </summary>
        private const string MainDocumentStylesPartPath = "/word/styles.xml";

        // Content element that received the copied body during the current append.
        private OpenXmlElement _appendedContent;

        /// <summary>
        /// Set Rich Text Field Value
        /// </summary>
        /// <param name="defaultValue">HTML passed as Default Value of RichTextControl</param>
        public override void SetControlDefaultValue(string defaultValue, float pageWidth)
        {
            // Control is the content control held by the base class; pageWidth only feeds the HTML
            // style validation step of the conversion.
            SetRichTextInOpenXml(Control, defaultValue, pageWidth);
        }

        /// <summary>
        /// Sets Rich Text in OpenXml Element
        /// </summary>
        /// <param name="sdtElement">Content Control Element Reference</param>
        /// <param name="controlValue">HTML</param>
        /// <param name="pageWidth">Page Width</param>
        private void SetRichTextInOpenXml(OpenXmlElement sdtElement, string controlValue, float pageWidth)
        {
            // A null control leaves the document unchanged.
            if (sdtElement == null)
                return;
            // The placeholder marker and text are removed first, so the converted content does not
            // appear beside the placeholder.
            RemovePlaceholder(sdtElement);

            //To set RichText it is requried to parse rich text and recreate OpenXml first then to apply on Content Control
            //Step 1: Get OpenXml from RichText
            using (var package = EVLENO.Utility.XmlUtility.HtmlConvertIntoOpenXml(
                EVLENO.Utility.HtmlUtility.HandleRichTextIssues(EVLENO.Utility.HtmlUtility.ExtractBodyTag(EVLENO.Utility.HtmlUtility.GetImageUrlReplacedHtml(EVLENO.Utility.HtmlUtility.HtmlStylesValidation(controlValue, pageWidth), true))), 0f))
            {
                //Step 2: Set OpenXml in Content Control
                SdtContentBlock sdtContentBlock =
                    sdtElement.Descendants<SdtContentBlock>().FirstOrDefault();

                // Runs inside the using block because the package is disposed afterward, and
                // AppendParts still reads part contents and image streams from it. Before
                // conversion the HTML goes through style validation against pageWidth, image-URL
                // replacement, body extraction and HandleRichTextIssues.
                AppendIntoCurrentPackage(sdtContentBlock, package);
            }
        }

        /// <summary>
        /// Removed Placeholder and PlaceholderText from Rich Text Field
        /// </summary>
        /// <param name="sdtElement">Content Control Element Reference</param>
        protected static void RemovePlaceholder(OpenXmlElement sdtElement)
        {
            // Acts only when the control has SdtProperties; it then drops the first
            // ShowingPlaceholder found and the first Text element anywhere in the control, which
            // for a control built by GetContentControl is the placeholder text.
            SdtProperties sdtProperties = sdtElement.Descendants<SdtProperties>().FirstOrDefault();
            if (sdtProperties != null)
            {
                //remove ShowingPlaceholder
                ShowingPlaceholder showingplaceholder = sdtElement.Descendants<ShowingPlaceholder>().FirstOrDefault();
                if (showingplaceholder != null)
                    sdtProperties.RemoveChild(showingplaceholder);

                //remove PlaceholderText
                Text placeholderText = sdtElement.Descendants<Text>().FirstOrDefault();
                if (placeholderText != null)
                    placeholderText.Remove();
            }
        }

        /// <summary>
        /// Copies the rich text of RichTextControl from source Word document to current Document.
        /// </summary>
        /// <param name="referenceElement">The OpenXmlElement dom from document.</param>
        /// <param name="document">The source document.</param>
        protected virtual void AppendIntoCurrentPackage(OpenXmlElement referenceElement, WordprocessingDocument document)
        {
            long opId = LoggingHelper.LogOperationStart(GetType(), "AppendIntoCurrentPackage");
            // The target is the static BaseTemplate.WordDocument, so merged parts and the
            // relationship search in AppendParts refer to the document open there.
            WordprocessingDocument currentDocument = BaseTemplate.WordDocument;

            IEnumerable<OpenXmlElement> elements = document.MainDocumentPart.Document.Body.Elements();
            if (elements == null)
            {
                LoggingHelper.LogOperationEnd(GetType(), opId, "AppendIntoCurrentPackage");
                return;
            }
            // Top-level body elements are cloned because an OpenXmlElement can have only one
            // parent; the clones go into the target while the source package stays intact until it
            // is disposed.
            List<OpenXmlElement> objRefElements = elements.Select(item => (OpenXmlElement)item.Clone()).ToList();
            // All source parts are collected before anything is copied; AddPart does the recursive
            // walk.
            HashSet<IdPartPair> openXmlParts = GetIdPairParts(document);

            // The body's section properties describe the source page layout, so the last
            // SectionProperties among the clones is dropped and that layout is not copied into the
            // control.
            OpenXmlElement sectProp = objRefElements.LastOrDefault(elem => elem is SectionProperties);
            if (sectProp != null)
            {
                objRefElements.Remove(sectProp);
            }

            // The clones must be appended before AppendParts runs. Image relationship ids are
            // rewritten by finding these clones in the current document, where they still carry
            // the source package's ids, and MoveNumberingPart shifts numbering ids through
            // _appendedContent.
            referenceElement.Append(objRefElements);
            // Overwritten on each append, so numbering ids are shifted only in the block appended
            // most recently.
            _appendedContent = referenceElement;
            AppendParts(openXmlParts, currentDocument);
        }

        /// <summary>
        /// Gets list of references for all parts existing in given document
        /// </summary>
        /// <param name="doc">document for which list of references for all parts is to be returned</param>
        /// <returns>Hash Set containing all the references for parts in given document</returns>
        private HashSet<IdPartPair> GetIdPairParts(WordprocessingDocument doc)
        {
            HashSet<IdPartPair> parts = new HashSet<IdPartPair>();
            // Starts from the package's direct relationships; AddPart then follows each part's own
            // relationships downward.
            foreach (IdPartPair part in doc.Parts)
            {
                AddPart(parts, part);
            }
            return parts;
        }

        /// <summary>
        /// Adds the part to the hashset specified if not already there.
        /// </summary>
        /// <param name="partList">The part list.</param>
        /// <param name="part">The part.</param>
        private static void AddPart(HashSet<IdPartPair> partList, IdPartPair part)
        {
            // A pair already in the set is not walked again. Because each new pair is added before
            // its children are visited, shared parts or a relationship cycle back to it stop here.
            if (partList.Contains(part))
            {
                return;
            }

            partList.Add(part);
            foreach (IdPartPair pair in part.OpenXmlPart.Parts)
            {
                AddPart(partList, pair);
            }
        }

        /// <summary>
        /// Appends all parts from the hashset to the current document.
        /// </summary>
        ///  <param name="openXmlParts">All parts of source document</param>
        /// <param name="currentDocument">The current document.</param>
        private void AppendParts(HashSet<IdPartPair> openXmlParts, WordprocessingDocument currentDocument)
        {
            // Looked up once; its OpenXmlPart is checked below before image relationship ids are
            // rewritten.
            IdPartPair idPartPairMainDoc = openXmlParts.ToList().Find(id => id.OpenXmlPart is MainDocumentPart);
            // HashSet enumeration order is not defined, so the numbering part may be merged before
            // or after numbering images. GetElementForRelationshipId finds a numbering image
            // element only once MoveNumberingPart has already copied it.
            foreach (IdPartPair idPartPair in openXmlParts)
            {
                OpenXmlPart sourcePart = idPartPair.OpenXmlPart;
                string sourcePartUri = sourcePart.Uri.ToString();
                MainDocumentPart ownerDoc = currentDocument.MainDocumentPart;

                // Parts are routed by exact type comparison; a part of any other type, such as a
                // header or font table, is not copied.
                if (sourcePart.GetType() == typeof(StyleDefinitionsPart))
                {
                    //styles part type
                    if (sourcePartUri == MainDocumentStylesPartPath)
                    {
                        // The target gets a style part if it has none, then receives only the
                        // styles whose ids it lacks.
                        StyleDefinitionsPart newStylePart = ownerDoc.StyleDefinitionsPart ??
                                                            ownerDoc.AddNewPart<StyleDefinitionsPart>();
                        MoveStyle(sourcePart, newStylePart);
                    }
                }
                else if (sourcePart.GetType() == typeof(GlossaryDocumentPart))
                {
                    //glossary part type
                    GlossaryDocumentPart glossaryPart = ownerDoc.GlossaryDocumentPart ??
                                                        ownerDoc.AddNewPart<GlossaryDocumentPart>();
                    // The glossary part is created in the target if missing; MoveGlossaryPart also
                    // merges the glossary's own style part.
                    MoveGlossaryPart(sourcePart, glossaryPart);
                }
                else
                {
                    // Read on every iteration, so a numbering part created earlier in this loop is
                    // seen by image parts handled later.
                    NumberingDefinitionsPart numberingPart = ownerDoc.NumberingDefinitionsPart;
                    if (sourcePart.GetType() == typeof(NumberingDefinitionsPart))
                    {
                        //numbering part type
                        NumberingDefinitionsPart newNumberingPart = numberingPart ??
                                                                    ownerDoc.AddNewPart<NumberingDefinitionsPart>();
                        // Numbering entries are renumbered past the template's own ids before
                        // they are added.
                        MoveNumberingPart(sourcePart, newNumberingPart);
                    }
                    else if (sourcePart.GetType() == typeof(ImagePart))
                    {
                        //image part type
                        ImagePart impartForMainDoc = sourcePart as ImagePart;
                        if (impartForMainDoc != null)
                        {
                            // Only the first parent decides where the image lands. A main-document
                            // image goes to the target's main part and a numbering image to the
                            // target's numbering part. An image owned by any other part, such as a
                            // header or the glossary, gets no new part and is skipped.
                            OpenXmlPart parentOfSourcePart = impartForMainDoc.GetParentParts().FirstOrDefault();
                            string contentTypeOfSourcePart = impartForMainDoc.ContentType;
                            ImagePart newImagePart = null;

                            if (parentOfSourcePart is MainDocumentPart)
                            {
                                // AddImagePart creates the part under a new relationship id chosen
                                // by the target, which is why the referencing element is repointed
                                // below.
                                newImagePart = ownerDoc.AddImagePart(contentTypeOfSourcePart);
                            }
                            else if (parentOfSourcePart is NumberingDefinitionsPart)
                            {
                                newImagePart = numberingPart.AddImagePart(contentTypeOfSourcePart);
                            }
                            if (newImagePart != null)
                            {
                                // The image bytes are streamed into the new part, and the source
                                // stream is closed once FeedData has copied them.
                                Stream oldStream = impartForMainDoc.GetStream();
                                newImagePart.FeedData(oldStream);
                                oldStream.Close();

                                if (idPartPairMainDoc.OpenXmlPart != null)
                                {
                                    // Finds the relationship the target created for the new image,
                                    // first among the main part's relationships and then among the
                                    // numbering part's.
                                    IdPartPair oldIdPartPair =
                                        ownerDoc.Parts.FirstOrDefault(p => p.OpenXmlPart == newImagePart)
                                        ?? numberingPart.Parts.FirstOrDefault(p => p.OpenXmlPart == newImagePart);

                                    // Looks up the first target element whose relationship id
                                    // equals the source id. VML ImageData and DrawingML Blip
                                    // reference images through different attributes, so each is
                                    // set its own way, and only that first element is changed.
                                    OpenXmlElement element = GetElementForRelationshipId(ownerDoc, parentOfSourcePart,
                                                                                         idPartPair);

                                    if (element is ImageData)
                                    {
                                        (element as ImageData).RelationshipId = oldIdPartPair.RelationshipId;
                                    }
                                    else if (element is Blip)
                                    {
                                        (element as Blip).Embed.Value = oldIdPartPair.RelationshipId;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Move Style from one Style Part to Another Style Part
        /// </summary>
        /// <param name="openXmlPart">Current Style Part on source document</param>
        /// <param name="newStyleDefinitionPart">Style Part on current document</param>
        private void MoveStyle(OpenXmlPart openXmlPart, StyleDefinitionsPart newStyleDefinitionPart)
        {
            // Returns with no change when the source is not a style part or has no Styles root;
            // this is also how a glossary without its own style part is skipped.
            StyleDefinitionsPart styleDefinitionsPart = openXmlPart as StyleDefinitionsPart;
            if (styleDefinitionsPart == null || styleDefinitionsPart.RootElement == null ||
                styleDefinitionsPart.Styles == null)
                return;
            // Any exception during the merge is swallowed, and styles appended before it stay in
            // place.
            try
            {
                if (newStyleDefinitionPart.Styles == null)
                {
                    newStyleDefinitionPart.Styles = new Styles();
                }
                // Every source child is cloned, but only Style elements are added, so document
                // defaults and latent styles are skipped. A style id already in the target keeps
                // the target's definition: with target ids Normal and Heading1 and source ids
                // Heading1 and Quote, only Quote is appended.
                foreach (var style in styleDefinitionsPart.Styles.Select(style => style.Clone() as OpenXmlElement))
                {
                    var styleInCurrentDocument = style as Style;
                    if (styleInCurrentDocument != null && !IsStyleIdInStyleDefinitionPart(newStyleDefinitionPart,
                                                                                            styleInCurrentDocument.
                                                                                                StyleId))
                    {
                        newStyleDefinitionPart.Styles.Append(style);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Checks if style id already exists in given style definition part
        /// </summary>
        /// <param name="styleDefinitionsPart">style definition part on which style id is to be checked</param>
        /// <param name="styleid">style id which is to be checked</param>
        /// <returns>true if styleId already exists, false otherwise</returns>
        private static bool IsStyleIdInStyleDefinitionPart(StylesPart styleDefinitionsPart, string styleid)
        {
            // Compares StyleId as a string; when the Styles root has no Style children the result
            // is false.
            Styles styles = styleDefinitionsPart.Styles;

            if (styles.Elements<Style>().Count() != 0)
                return styles.Elements<Style>().FirstOrDefault(st => (string)st.StyleId == styleid) != null;
            else
                return false;
        }

        /// <summary>
        /// Move Glossary Part from one Glossary Part to Another Glossary Part
        /// </summary>
        /// <param name="openXmlPart">Current Glossary Part on source document</param>
        /// <param name="newGlossaryDocumentPart">Glossary Part on current document</param>
        private void MoveGlossaryPart(OpenXmlPart openXmlPart, GlossaryDocumentPart newGlossaryDocumentPart)
        {
            GlossaryDocumentPart glossaryDocPart = openXmlPart as GlossaryDocumentPart;
            // Returns early when the source part has no glossary document to copy.
            if (glossaryDocPart == null || glossaryDocPart.RootElement == null || glossaryDocPart.GlossaryDocument == null)
                return;
            // Exceptions are swallowed, so building blocks appended before a failure remain.
            try
            {
                // The target's GlossaryDocument root and DocParts container are created when
                // absent, so the appends below have somewhere to go.
                if (newGlossaryDocumentPart.GlossaryDocument == null)
                {
                    newGlossaryDocumentPart.GlossaryDocument = new GlossaryDocument();
                }

                if (newGlossaryDocumentPart.GlossaryDocument.DocParts == null)
                {
                    newGlossaryDocumentPart.GlossaryDocument.DocParts = new DocParts();
                }

                // A DocPart is copied only when no target DocPart has identical inner XML, so a
                // building block copied in an earlier append is not duplicated, while one that
                // differs in any way is added as well.
                foreach (var docPart in glossaryDocPart.GlossaryDocument.DocParts.Select(docPart => docPart.Clone() as OpenXmlElement))
                {
                    if (newGlossaryDocumentPart.GlossaryDocument.DocParts.FirstOrDefault(st =>
                                                                                         st.InnerXml ==
                                                                                         docPart.InnerXml) == null)
                    {
                        newGlossaryDocumentPart.GlossaryDocument.DocParts.Append(docPart);
                    }
                }

                // The glossary keeps its own style part, separate from the main styles; MoveStyle
                // changes nothing if the source glossary has none.
                StyleDefinitionsPart styleDefinitionsPart = newGlossaryDocumentPart.StyleDefinitionsPart ??
                                                            newGlossaryDocumentPart.AddNewPart<StyleDefinitionsPart>();

                MoveStyle(glossaryDocPart.StyleDefinitionsPart, styleDefinitionsPart);
            }
            catch { }
        }

        /// <summary>
        /// Move Numbering Part from one Numbering Part to Another Numbering Part
        /// </summary>
        /// <param name="sourcePart">Current Numbering Part on source document</param>
        /// <param name="newNumberingDefinitionsPart">Numbering Part on current document</param>
        private void MoveNumberingPart(OpenXmlPart sourcePart, NumberingDefinitionsPart newNumberingDefinitionsPart)
        {
            NumberingDefinitionsPart numberingDefinitionsPartForMainDoc = sourcePart as NumberingDefinitionsPart;
            // Returns early when the source is not a numbering part or has no Numbering root.
            if (numberingDefinitionsPartForMainDoc == null || numberingDefinitionsPartForMainDoc.RootElement == null ||
                numberingDefinitionsPartForMainDoc.Numbering == null)
                return;
            // Exceptions are swallowed, and elements appended before a failure remain.
            try
            {
                if (newNumberingDefinitionsPart.Numbering == null)
                {
                    newNumberingDefinitionsPart.Numbering = new Numbering();
                }

                // Every child of the source numbering is added with ids shifted past the target's
                // own; abstract definitions go before the target's first instance.
                Numbering targetNumbering = newNumberingDefinitionsPart.Numbering;
                // Worked example: target abstract ids 0 and 1 with instance ids 1 and 2 give
                // abstractOffset 2 and numOffset 2, so source abstractNum 0 becomes 2, and source
                // num 1 becomes 3 and points at abstract 2. An empty target gives abstractOffset 0
                // (-1 plus 1) and numOffset 0, leaving ids unchanged. A missing id counts as 0 in
                // each maximum.
                int abstractOffset = targetNumbering.Elements<AbstractNum>()
                    .Select(a => a.AbstractNumberId != null ? a.AbstractNumberId.Value : 0).DefaultIfEmpty(-1).Max() + 1;
                int numOffset = targetNumbering.Elements<NumberingInstance>()
                    .Select(n => n.NumberID != null ? n.NumberID.Value : 0).DefaultIfEmpty(0).Max();
                // Captured before the loop, so every copied AbstractNum is inserted ahead of the
                // target's original first instance in source order, keeping abstract definitions
                // before instances; copied instances and other elements are appended at the end.
                NumberingInstance firstInstance = targetNumbering.Elements<NumberingInstance>().FirstOrDefault();
                foreach (var elem in numberingDefinitionsPartForMainDoc.Numbering.Elements())
                {
                    // Each source element is cloned, so the source numbering is left intact while
                    // its copy is renumbered.
                    var element = elem.Clone() as OpenXmlElement;
                    var abstractNum = element as AbstractNum;
                    var instance = element as NumberingInstance;
                    if (abstractNum != null && abstractNum.AbstractNumberId != null)
                        abstractNum.AbstractNumberId = abstractNum.AbstractNumberId.Value + abstractOffset;
                    if (instance != null && instance.NumberID != null)
                        instance.NumberID = instance.NumberID.Value + numOffset;
                    if (instance != null && instance.AbstractNumId != null && instance.AbstractNumId.Val != null)
                        instance.AbstractNumId.Val = instance.AbstractNumId.Val.Value + abstractOffset;
                    if (abstractNum != null && firstInstance != null)
                        targetNumbering.InsertBefore(element, firstInstance);
                    else if (element != null)
                        targetNumbering.Append(element);
                }
                // Paragraphs in the appended block still use source numbering ids, so each
                // NumberingId above 0 is shifted by numOffset to match the renumbered instances; 0
                // stays because numId 0 means no numbering in Word. With numOffset 2, a paragraph
                // using numId 1 now uses 3.
                if (numOffset > 0 && _appendedContent != null)
                {
                    foreach (var numberingId in _appendedContent.Descendants<NumberingId>())
                    {
                        if (numberingId.Val != null && numberingId.Val.Value > 0)
                            numberingId.Val = numberingId.Val.Value + numOffset;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Get Image Relationship Element
        /// </summary>
        /// <param name="mainDocumentPart">Main Document Part</param>
        /// <param name="parentPart">Id parent Part</param>
        /// <param name="id">Image Id</param>
        /// <returns>Element of Image</returns>
        private OpenXmlElement GetElementForRelationshipId(MainDocumentPart mainDocumentPart, OpenXmlPart parentPart,
                                                           IdPartPair id)
        {
            NumberingDefinitionsPart currentDocumentNumberingDefinitionsPart = mainDocumentPart.NumberingDefinitionsPart;
            OpenXmlElement elem = null;

            // Searches the current document's whole body, not the source: first the VML ImageData
            // whose RelationshipId matches, then the DrawingML Blip whose Embed matches.
            if (parentPart is MainDocumentPart)
            {
                elem = mainDocumentPart.Document.Body.Descendants<ImageData>().FirstOrDefault(
                    i =>
                    (string)i.RelationshipId == id.RelationshipId);

                if (elem == null)
                    elem =
                        mainDocumentPart.Document.Body.Descendants<Blip>().FirstOrDefault(
                            i => i.Embed.Value == id.RelationshipId);

                return elem;
            }
            else if (parentPart is NumberingDefinitionsPart)
            {
                // For a numbering parent the target's numbering is searched the same way; with no
                // numbering part the result is null, as it is for any other parent.
                if (currentDocumentNumberingDefinitionsPart != null)
                {
                    elem =
                        currentDocumentNumberingDefinitionsPart.Numbering.Descendants<ImageData>()
                        .FirstOrDefault(i => (string)i.RelationshipId == id.RelationshipId);
                }

                if (elem == null && currentDocumentNumberingDefinitionsPart != null)
                {
                    elem =
                        currentDocumentNumberingDefinitionsPart.Numbering.Descendants<Blip>().FirstOrDefault(
                            i => i.Embed.Value == id.RelationshipId);
                }
                return elem;
            }
            return null;
        }

        #endregion

        #region Code Generator Implementation

        /// <summary>
        /// Function to Get Content Control by value
        /// </summary>
        /// <returns>Document.OpenXmlElement</returns>
        public override OpenXmlElement GetEmptyControlForValue()
        {
            long opId = LoggingHelper.LogOperationStart(GetType(), "GetEmptyControlForValue");
            try
            {
                ShowingPlaceholder showingPlaceholder = Control.Descendants<ShowingPlaceholder>().FirstOrDefault();
                // A control without ShowingPlaceholder is returned unchanged; the finally block
                // still logs the end of the operation.
                if (showingPlaceholder == null)
                {
                    return Control;
                }
                // When the placeholder flag is present, it is removed and the first
                // SdtContentBlock is emptied, so the control comes back with no content and
                // without placeholder state.
                showingPlaceholder.Parent.RemoveChild(showingPlaceholder);

                SdtContentBlock sdtContentBlock = Control.Descendants<SdtContentBlock>().FirstOrDefault();
                if (sdtContentBlock != null) sdtContentBlock.RemoveAllChildren();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the control is returned in whatever state
                // it had reached.
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), opId, "GetEmptyControlForValue");
            }
            return Control;
        }

        #endregion

        #endregion
    }
}

namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Wordprocessing;


    using EVLENO.Utility;
    using EVLENO.XSD;

    using SmartWordInterface;
    using EVLENO.Domain.ContentControl.Xml;

    #endregion

    /// <summary>
    ///   Defines a type of element model that recognizes Form Template structure and applies to specified element.
    ///   <para type="description">
    ///   Represents the element model that managaes <see cref = "Form" /> controls.
    ///   A element model is recognized when some described structure is discovered in a Word document.
    ///   And provides a way to add the necessary SDT controls to structured elements,
    ///    in order to identify and verify the content inserted in a Word document.
    ///   The tagging process executes in its original state
    ///    as well as after user operations are performed in a Word document,
    ///    this is done to keep the Element Model and the Word document in sync.
    ///  </para>
    /// </summary>
    #region Requirements and Design Document Reference

    /// <design>D_WOAT_005_021</design>
    /// 2010-10-28

    #endregion
    internal class FormTemplate : AbstractTemplate
    {
        #region Constructor

        /// <summary>
        ///   Initializes a new instance of the FormTemplate class.
        /// </summary>
        /// <param name = "_documentReader">DocumentReader</param>
        public FormTemplate(DocumentReader _documentReader)
            : base(_documentReader)
        {
        }

        #endregion

        #region Public Methods
        #region Verify

        /// <summary>
        /// Verify group of structured elements that defines a Form Template structure
        /// </summary>
        /// <param name="startHeading">start heading paragraph</param>
        /// <param name="endHeading">end heading paragraph (null if is the last)</param>
        /// <param name="groupId">unique group id in the document</param>
        /// <returns>true if is Form Template</returns>
        public override bool Verify(
            OpenXmlElement startHeading,
            OpenXmlElement endHeading,
            int groupId)
        {
            var logStart = LoggingHelper.LogOperationStart(this.GetType(), "Verify");
            try
            {
                var startHeadingParagraph = startHeading;
                var descriptionBegin = startHeadingParagraph is SdtElement
                                                   ? startHeadingParagraph
                                                   : startHeadingParagraph.Descendants<SdtElement>().LastOrDefault();
                var isTagged = descriptionBegin != null;
                // Heading level comes from the context's precomputed heading map; a heading absent
                // from the map yields level 0, and a duplicate key would make SingleOrDefault
                // throw, which the catch turns into a false result.
                var level = documentReader.autoTagContext.HeadingParagraphsLevels.SingleOrDefault(x => x.Key == startHeadingParagraph).Value;
                OpenXmlElement descriptionEnd = null;
                var publishedGroupId = 0;
                var publishedGroupParentId = 0;

                var description = new List<OpenXmlElement>();
                var nextElement = startHeadingParagraph.NextSibling();
                // A SectionProperties sibling means the heading is the last block of the body, so
                // the group has no description and the walk starts from null.
                nextElement = nextElement is SectionProperties ? null : nextElement;   // group was in the end of document

                if (nextElement is DocumentFormat.OpenXml.Wordprocessing.Table)
                {
                    return false;           //Requirement changes. Form shouldn't start with a Table.
                }

                // Collects every sibling up to endHeading into description and returns the element
                // that ends the group: endHeading itself, or null when the body's
                // SectionProperties is reached first.
                descriptionEnd = GetDescription(description, nextElement, endHeading);

                // verify description content
                var updatedDescription = new List<OpenXmlElement>();
                var isPublished = false;
                // Only an untagged heading needs its description scanned for a control; a tagged
                // heading already supplies its own SdtElement as descriptionBegin.
                if (!isTagged)
                {
                    var controlFound = false;
                    descriptionBegin = VerifyDescription(description, ref controlFound, updatedDescription,
                                                         ref descriptionBegin, ref isTagged);
                }
                isPublished = false;
                if (descriptionBegin != null)
                {
                    this.documentReader.SetIdsOfPublishedGroup(descriptionBegin, ref publishedGroupId, ref publishedGroupParentId, ref isPublished);

                }
                // A table holding at least one content control anywhere in the description marks
                // the group as a list.
                var hasList = description.LastOrDefault(e => (e is DocumentFormat.OpenXml.Wordprocessing.Table) && e.Descendants<SdtElement>().Any()) != null;
                var group = new Group
                                {
                                    isForm = true,
                                    TemporaryId = groupId,
                                    Level = level,
                                    HeadingElement = startHeadingParagraph,
                                    SubElements = isTagged ? description : updatedDescription,
                                    NextElement = descriptionEnd,
                                    IsTagged = isTagged,
                                    ActualGroupId = publishedGroupId,
                                    ActualParentId = publishedGroupParentId,
                                    IsList = hasList,
                                    IsPublished = isPublished,
                                    ControlIds = new List<SdtId>()
                                };

                // A form always produces exactly one group, replacing any groups kept from an
                // earlier Verify.
                this.Groups = new List<Group> { group };
                return true;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), logStart, "Verify");
            }

            // Reached only after an exception, so a failure while recognizing reports the section
            // as not a form.
            return false;
        }

        /// <summary>
        /// Walks the description in order, keeping the last control seen in controlElement.
        /// Elements before the first control are copied to updatedDescription; everything from the
        /// first control on is left out. The walk stops at the first smart content control and sets
        /// isTagged.
        /// </summary>
        private OpenXmlElement VerifyDescription(IEnumerable<OpenXmlElement> descriptionElements, ref bool controlFound, List<OpenXmlElement> updatedDescription, ref OpenXmlElement controlElement, ref bool isTagged)
        {
            foreach (var element in descriptionElements)
            {
                var control = element is SdtElement ? element : element.Descendants<SdtElement>().LastOrDefault();
                if (control == null)
                {
                    if (!controlFound)
                        updatedDescription.Add(element);
                    continue;
                }
                controlFound = true;
                var id = control.Descendants<SdtId>().FirstOrDefault();
                var alreadyTagged = documentReader.IsSmartContentControl(id);
                controlElement = control;

                if (alreadyTagged)
                {
                    isTagged = true;
                    break;
                }
            }
            return controlElement;
        }
        #endregion

        #region Apply
        /// <summary>
        /// Apply data to Document.
        /// </summary>
        /// <returns>true if successful</returns>
        public override bool Apply()
        {
            var logStart = LoggingHelper.LogOperationStart(this.GetType(), "Apply");

            try
            {
                var Group = Groups.First();
                var autoTagMappings = ((GenericControlRepository)this.ContentControlRepository).EvlenoProperty.AutoTagMapping;
                var headingElement = Group.HeadingElement;
                var description = Group.SubElements;

                // Each heading level maps to at most one work item type; the first mapping for the
                // level wins, and an unmapped level leaves the document unchanged.
                var mapping = autoTagMappings.FirstOrDefault(map => map.Level == Group.Level);
                if (mapping == null)
                    return false;

                var artifactType = mapping.WorkItemType;
                var richTextField = mapping.RichTextField;

                var schema = ((GenericControlRepository)this.ContentControlRepository).EvlenoSchema;

                Element element = this.documentReader.GetComplexElementInSchema(schema.RootElements, artifactType, Group.Level);

                if (element == null)
                {
                    return false;
                }

                var titleControl = this.documentReader.GetControlElementBasedOnType(element, "system.title", false);

                // A failed title fill stops Apply before the description is touched; a schema
                // element with no title control skips this step.
                if (titleControl != null && !ApplySimpleControl(headingElement, titleControl, true))
                    return false;
                if (description != null && description.Count > 0)
                {
                    // A description made only of empty elements leaves the rich-text control
                    // unfilled but still counts as success.
                    if (! DoesDescriptionHaveContent(description))
                    {
                        return true;
                    }
                    var descriptionControl = this.documentReader.GetControlElementBasedOnType(element, richTextField, true);

                    if (descriptionControl != null)
                    {
                        ApplyHtmlControl(description, descriptionControl,true);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
                LoggingHelper.LogOperationEnd(this.GetType(), logStart, "Apply");
                return false;
            }

            LoggingHelper.LogOperationEnd(this.GetType(), logStart, "Apply");
            // A missing mapping, schema element or title fill, or an exception, gives false.
            return true;
        }

        #endregion
        #endregion

        #region Private Methods

        private bool DoesDescriptionHaveContent(IEnumerable<OpenXmlElement> groupDescription)
        {
            try
            {
                foreach (var oxe in groupDescription)
                {
                    if (this.documentReader.HasContent(oxe, true))
                        return true;
                }

            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            // Also false when HasContent throws partway, so the description is then treated as
            // empty.
            return false;
        }

        /// <summary>
        /// Walks the siblings of the section in a loop, one step per block
        /// element. Elements holding tracked deletions are skipped but the walk continues past
        /// them.
        /// </summary>
        private OpenXmlElement GetDescription(
            ICollection<OpenXmlElement> descriptionElements,
            OpenXmlElement sibling,
            OpenXmlElement endHeading)
        {
            var logStart = LoggingHelper.LogOperationStart(this.GetType(), "GetDescription");
            try
            {
                // Reference equality: the end heading is returned without being added, so it never
                // becomes part of this group's description. A null sibling with a null endHeading
                // also ends here.
                while (sibling != endHeading)
                {
                    if (!sibling.Descendants<Deleted>().Any())
                        descriptionElements.Add(sibling);

                    var next = sibling.NextSibling();
                    // The end of the body returns null, telling the caller the group runs to the end
                    // of the document.
                    if (next is SectionProperties)
                        return null;

                    sibling = next;
                }
                return sibling;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), logStart, "GetDescription");
            }

            return null;
        }




        #endregion
    }
}

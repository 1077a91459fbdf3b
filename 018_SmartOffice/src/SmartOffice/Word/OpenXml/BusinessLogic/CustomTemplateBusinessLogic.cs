/*
 * Renders a configured set of custom templates into an Open XML document in a temporary file,
 * inserts that file at the end of the active Word document, and then post-processes the content
 * controls Word creates. Execute drives the run: ApplyTemplate recurses through each template
 * tree, resolving its schema type through GetFieldElements and GetComplexElementInSchema, building
 * field filters with GetFilterElement and choosing a layout with GetTemplate. While rendering,
 * ApplyTemplate records the SdtId values it emits per group level in the static
 * DataContextTag.DictionaryControlId, and AddHiddenFields later reads them to find heading
 * controls. Group ids come from the shared counters _tempGroupId and _tempParentGroupId, and
 * Execute clears the static dictionary when it finishes.
 */
namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    #region Export Element Elements.

    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Wordprocessing;
    using Microsoft.Office.Interop.Word;
    using NTemplate;
    using SmartOffice.Word.BusinessLogic;
    using SmartOffice.Word.OpenXml.TemplateLibrary;
    using SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates;
    using SmartWordInterface;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Domain.ContentControl.Xml;
    using EVLENO.Utility;
    using EVLENO.XSD;
    using WordApplication = Microsoft.Office.Interop.Word.Application;
    using SectionType = global::SectionType;

    #endregion

    public partial class CustomTemplateBusinessLogic
    {
        /// <summary>
        /// Holds the templates to render; Execute iterates its top-level Templates list, and
        /// AddHiddenFields walks the same list recursively.
        /// </summary>
        private readonly TemplateConfig _templateConfig;

        /// <summary>
        /// Counter of group ids, pre-incremented by ApplyTemplate for every template, nested ones
        /// included, so the first template gets 1; Execute never resets it, so ids keep rising
        /// across top-level templates in one run.
        /// </summary>
        private int _tempGroupId;

        /// <summary>
        /// Parent group id for the next ApplyTemplate call, with 0 meaning top level; ApplyTemplate
        /// sets it before each child and Execute puts it back to 0 after each top-level template.
        /// </summary>
        private int _tempParentGroupId = 0;

        /* ---------------------------------------------- Public Members ---------------------------------------------- */

        /// <summary>
        /// Initializes a new instance of the CustomTemplateBusinessLogic class.
        /// </summary>
        /// <param name="templateConfig">TemplateConfig to insert.</param>
        /// <param name="repository">Repository to use when inserting the template.</param>
        /// <param name="iWordApplication">The Word application</param>
        public CustomTemplateBusinessLogic(TemplateConfig templateConfig, ContentControlRepository repository, IWordApplication iWordApplication)
        {
            this._templateConfig = templateConfig;

            // The repository supplies the schema and page width used while rendering, and records
            // the controls Word creates while the file is inserted.
            this._repository = repository;

            this._iWordApplication = iWordApplication;
        }

        /// <summary>Gets the first control in the inserted template.</summary>
        public int? TemplateStart { get; private set; }

        /// <summary>Gets the last control in the inserted template.</summary>
        public int? TemplateEnd { get; private set; }

        /// <summary>
        /// The execute.
        /// </summary>
        public bool Execute()
        {
            var templateInserted = false;

            var recordingStarted = false;

            byte[] contentBytes;

            // The generated document is later inserted into Word from this path with InsertFile.
            var path = TempManagerUtility.GetTempFileName();

            try
            {
                using (var smartStream = new MemoryStream())
                {
                    // All templates are rendered while the helper document is open; the finally
                    // block also calls DisposeDocument.
                    using (OpenXmlHelper.GetDocument(smartStream, path))
                    {
                        foreach (var customTemplate in this._templateConfig.Templates)
                        {
                            this.ApplyTemplate(customTemplate);
                            // ApplyTemplate leaves the counter at the last parent id it used, so
                            // the next top-level template needs 0 again.
                            this._tempParentGroupId = 0;
                        }
                    }

                    // Writing leaves the position at the end, so the stream is rewound before it
                    // is copied.
                    smartStream.Position = 0;

                    contentBytes = new byte[smartStream.Length];

                    smartStream.Read(contentBytes, 0, contentBytes.Length);
                }

                // The range is collapsed just before the document's final character, so the new
                // paragraph goes after existing content; for example, End 120 gives range
                // 119..119.
                var endPosition = this._iWordApplication.ActiveDocument.Content.End;

                var rng = this._iWordApplication.ActiveDocument.Range(endPosition - 1, endPosition - 1);

                rng.InsertParagraph();

                // End is read again because inserting the paragraph moved it, and both the range
                // and the selection are placed at the new end.
                var endInserted = rng.Document.Content.End;

                rng = this._iWordApplication.ActiveDocument.Range(endInserted - 1, endInserted - 1);

                this._iWordApplication.Application.Selection.SetRange(endInserted, endInserted);

                // Recording starts only after the paragraph is added, so the cache holds just the
                // controls created by the insert and by AddHiddenFields; the flag tells the catch
                // block to stop recording.
                this._repository.RecordNewControls(true);
                recordingStarted = true;
                
                try
                {
                    rng.InsertFile(path);
                }
                catch
                {
                    // If inserting at endInserted - 1 throws, the insert is retried one character
                    // earlier; if the retry also fails, the outer catch handles it.
                    rng = this._iWordApplication.ActiveDocument.Range(endInserted - 2, endInserted - 2);
                    this._iWordApplication.Application.Selection.SetRange(endInserted, endInserted);
                    rng.InsertFile(path);
                }

                // Assign The Start and End Range
                var controls = this._repository.CachedControls();

                // Sorting by StartRange puts the controls in document order; the template's bounds
                // are the first control's start and the end of the control that starts last, and
                // both properties stay null when nothing was recorded.
                var lstControl = controls.OrderBy(baseCc => baseCc.StartRange);

                var firstControl = lstControl.FirstOrDefault();
                var endControl = lstControl.LastOrDefault();

                if (firstControl != null)
                {
                    this.TemplateStart = firstControl.StartRange;
                }

                if (endControl != null)
                {
                    this.TemplateEnd = endControl.EndRange;
                }

                // A missing or unparsable DefaultValue setting leaves the flag false. When it is
                // true, ApplyTemplate left hidden fields out of rendering, so they are added here
                // and the cache is read again to include them.
                bool.TryParse(ConfigurationManager.AppSettings.Get("DefaultValue"), out var isdefaultTrue);

                if (isdefaultTrue)
                {
                    this.AddHiddenFields(this._templateConfig.Templates, this._repository);

                    controls = this._repository.CachedControls();
                }

                // Each recorded control that has metadata is marked as new, including hidden
                // controls added above.
                controls.ForEach(cc =>
                {
                    if (cc.MetaInfo != null)
                    {
                        cc.MetaInfo.IsNew = true;
                    }
                });

                // The method returns true only when at least one control was recorded. Any
                // exception here is logged, and the result is false.
                templateInserted = controls.Count > 0;

                // Group ids are assigned before parent links are set, and both steps run while
                // recording is still active.
                GroupManager.SetGroupId(controls);

                GroupManager.SetParent(controls);

                this._repository.TerminateRecordingControls();
                // The flag is cleared right after stopping, so a later exception does not
                // terminate recording twice.
                recordingStarted = false;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(this.GetType(), exception);

                templateInserted = false;

                // Failures before recording began, such as during rendering, skip this call.
                if (recordingStarted)
                {
                    this._repository.TerminateRecordingControls();
                }
            }
            finally
            {
                OpenXmlHelper.DisposeDocument();

                // Runs on success and on failure, so heading ids collected in one run are not read
                // by the next.
                DataContextTag.DictionaryControlId = null;
            }

            return templateInserted;
        }

        /// <summary>
        /// This method is used to add hidden content control to repository.
        /// </summary>
        /// <param name="templates">List of custom templates.</param>
        /// <param name="repository">Instance of ContentControlRepository.</param>
        private void AddHiddenFields(List<CustomTemplate> templates, ContentControlRepository repository)
        {
            try
            {
                // With a null template list or repository, nothing is added.
                if (templates == null || repository == null)
                {
                    return;
                }

                // The snapshot is taken once per call; recursive calls take a new one, so they
                // also see hidden controls added for their ancestors.
                var allControls = this._repository.CachedControls();

                BaseContentControl cc = null;

                // Maps a group level, as a string, to the SdtId values that ApplyTemplate
                // collected for templates at that level.
                var dictHeadingGroup = DataContextTag.DictionaryControlId;

                //Loop through each template.
                foreach (var template in templates)
                {
                    //Get the heading a/c to the template heading level.
                    if (dictHeadingGroup != null)
                    {
                        // The indexer throws when no ids were recorded for this level; the catch
                        // below logs it and the remaining templates in this call are not
                        // processed.
                        var list = dictHeadingGroup[template.GroupLevel.ToString()];
                        
                        // Find the heading in order to get the group id.
                        cc = allControls.FindAll(bcc => bcc.Element.ComplexType.Name.ToLower() == template.ComplexType.ToLower() && list.Contains(bcc.Id)).FirstOrDefault();
                    }

                    if (cc != null)
                    {
                        //Get Hidden fields in current template.
                        var hiddenFields = template.Fields.FindAll(field => field.HiddenField);

                        if (hiddenFields.Count > 0)
                        {
                            foreach (var hiddenField in hiddenFields)
                            {
                                var groupId = cc.GroupId;

                                //When the group id is null.
                                if (cc.ControlTag != null && string.IsNullOrEmpty(groupId))
                                {
                                    // With no group id, the third comma-separated part of the
                                    // heading's tag is used; for example, "a,b,7" gives "7", and a
                                    // tag with two or fewer parts leaves it empty.
                                    var strSplit = cc.ControlTag.Split(',');
                                    if (strSplit.Count() > 2)
                                    {
                                        groupId = strSplit[2];
                                    }
                                }

                                //Constructing control tag.
                                var controlTag = repository.TemplateGuid + "," + hiddenField.XsdTag + "," + groupId;

                                //Construct the evleno element.
                                var element = repository.EvlenoSchema.GetElementByXsdTag(hiddenField.XsdTag);

                                // Fields whose XsdTag has no element in the schema get no control.
                                if (element == null)
                                {
                                    continue;
                                }

                                var control = ContentControlFactory.CreateHiddenControl(element);

                                // Every hidden control gets a fresh GUID as its id.
                                control.MetaInfo.Id = System.Guid.NewGuid().ToString();

                                control.ControlTag = controlTag;

                                control.XsdTag = hiddenField.XsdTag;

                                control.MetaInfo.DefaultValue = hiddenField.DefaultValue;

                                //Add to the repository.
                                repository.AddCachedControl(control);
                                repository.Add(control);
                            }
                        }
                    }

                    // Implementing the recursion logic.
                    if (template.Templates != null && template.Templates.Count > 0)
                    {
                        // Nested templates are looked up under their own GroupLevel, which
                        // ApplyTemplate set while rendering.
                        this.AddHiddenFields(template.Templates, repository);
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(this.GetType(), exception);
            }
        }

        /* ---------------------------------------------- Private Methods ---------------------------------------------- */

        private int GetUniqueCodeForSmartPartNumbering()
        {
            int numberOfParts;
            var maxGroup = GroupManager.GetMaxGroup(this._repository.EvlenoProperty, false);
            // Appends the digit 9 to the highest group number, so a maximum of 12 gives "129" and
            // 129; if parsing fails, for example on overflow, the result is 0.
            int.TryParse(string.Format("{0}{1}", maxGroup, 9), out numberOfParts);
            return numberOfParts;
        }

        /// <summary>
        /// The apply template.
        /// </summary>
        /// <param name="customTemplate">
        /// The custom template.
        /// </param>
        private void ApplyTemplate(CustomTemplate customTemplate)
        {
            // Each template gets its own context, carrying the repository and page width used by
            // the renderers.
            DataContextTag dataContextTag = new DataContextTag(_iWordApplication)
            {
                Repository = this._repository, PageWidth = this._repository.PageWidth
            };

            // Level 1 is a top-level template; otherwise the level is the parent's plus one, so a
            // grandchild gets 3. It is stored on the template too, because children and
            // AddHiddenFields read it.
            if (customTemplate.Parent == null)
            {
                dataContextTag.GroupLevel = 1;
                customTemplate.GroupLevel = 1;
            }
            else
            {
                customTemplate.GroupLevel = customTemplate.Parent.GroupLevel + 1;

                dataContextTag.GroupLevel = customTemplate.GroupLevel;
            }


            // Pre-increment gives this template the next id; the parent id comes from the value
            // set before this call.
            dataContextTag.GroupId = ++this._tempGroupId;
            dataContextTag.ParentId = this._tempParentGroupId;

            // Stores the schema element for the template's complex type in dataContextTag.Element;
            // if the type is not found, the element is null and reading SubElements throws, which
            // Execute's catch logs.
            var fieldTypeslist = this.GetFieldElements(dataContextTag.Repository.EvlenoSchema, customTemplate.ComplexType, dataContextTag);

            var headingText = customTemplate.HeadingText;
            var headingFieldTemplate = customTemplate.HeadingField;

            bool.TryParse(ConfigurationManager.AppSettings.Get("DefaultValue"), out var isdefaultTrue);

            // When the setting is true, hidden fields are left out here and added later by
            // AddHiddenFields.
            var fields = isdefaultTrue ? customTemplate.Fields.FindAll(fld => !fld.HiddenField) : customTemplate.Fields;

            dataContextTag.Filter = this.GetFilterElement(fieldTypeslist, fields, headingText, headingFieldTemplate, dataContextTag);

            var templateHeaderSectionName = new CustomHeadingTemplate();

            // GetTemplate chooses the section layout, which becomes the only child of a heading
            // template; rendering produces the Open XML elements for this template.
            var actualSection = this.GetTemplate(customTemplate);
            
            templateHeaderSectionName.Children = new List<ITemplate<DataContextTag, List<OpenXmlElement>>> { actualSection };

            var templateGroupWithSectionOpenXmlElements = templateHeaderSectionName.ApplyTemplate(dataContextTag);

            if (templateGroupWithSectionOpenXmlElements != null && templateGroupWithSectionOpenXmlElements.Count > 0)
            {
                var list = new List<string>();

                // A top-level SdtBlock contributes the first SdtId among its descendants; any
                // other element contributes one id for each SdtBlock nested in it.
                foreach (var item in templateGroupWithSectionOpenXmlElements)
                {
                    if (item is SdtBlock)
                    {
                        var control = item.Descendants<SdtId>().FirstOrDefault();

                        if (control != null)
                        {
                            var id = control.Val;

                            list.Add(id);
                        }
                    }
                    else
                    {
                        var childItems = item.Descendants<SdtBlock>();

                        foreach (var childItem in childItems)
                        {
                            var control = childItem.Descendants<SdtId>().FirstOrDefault();

                            if (control != null)
                            {
                                var id = control.Val;

                                list.Add(id);
                            }
                        }
                    }
                }

                if (list.Count > 0)
                {
                    // Ids are grouped by level, so sibling templates at the same level append to
                    // one shared list. The static dictionary must be non-null when this runs.
                    if (!DataContextTag.DictionaryControlId.ContainsKey(customTemplate.GroupLevel.ToString()))
                    {
                        DataContextTag.DictionaryControlId.Add(customTemplate.GroupLevel.ToString(), list);
                    }
                    else
                    {
                        var list2 = DataContextTag.DictionaryControlId[customTemplate.GroupLevel.ToString()];

                        list2.AddRange(list);

                        DataContextTag.DictionaryControlId[customTemplate.GroupLevel.ToString()] = list2;
                    }
                }
            }

            foreach (var v in customTemplate.Templates)
            {
                // Set before each child because a child's own recursion overwrites it; for
                // example, if A has id 1, its child B has id 2 and B's child C has id 3, A's
                // second child D still gets parent 1.
                this._tempParentGroupId = dataContextTag.GroupId.Value;

                this.ApplyTemplate(v);
            }
        }

        private List<Element> GetFieldElements(Schema evlenoSchema, string type, DataContextTag dataContextTag)
        {
            var level = 0;
            // The search starts at level 0, which matches the schema's root elements themselves.
            var element = this.GetComplexElementInSchema(evlenoSchema.RootElements, type, level);
            dataContextTag.Element = element;

            return element.SubElements;
        }

        /// <summary>
        /// The get complex element.
        /// </summary>
        /// <param name="rootElements">
        /// The root elements.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        /// <param name="level">
        /// The level.
        /// </param>
        /// <returns>
        /// The EVLENO.XSD.Element
        /// </returns>
        private Element GetComplexElementInSchema(List<Element> rootElements, string type, int level)
        {
            // Null is returned when no element at any depth matches.
            Element complexElement = null;

            var complexElements = new List<Element>();

            foreach (var element in rootElements)
            {
                if (element == null)
                {
                    continue;
                }

                // At level 0, the given elements are compared by Name or FieldName, and every
                // non-null element that does not match is kept for the next level.
                if (level == 0)
                {
                    if (element.Name == type || element.FieldName == type)
                    {
                        return element;
                    }

                    complexElements.Add(element);
                }
                else if (level > 0 && element.SubElements != null)
                {
                    // Get the Element in the hiearchical structure.
                    foreach (var element1 in element.SubElements)
                    {
                        // At deeper levels, the sub-elements of each given element are compared,
                        // so a match at a shallower depth wins over one further down.
                        if (element1.Name == type || element1.FieldName == type)
                        {
                            return element1;
                        }

                        // Only complex, non-enum sub-elements are searched further; an element
                        // with a null Type is skipped as well.
                        if (element1.Type != null && element1.Type.IsEnum || !(element1.Type is ComplexType))
                        {
                            continue;
                        }

                        complexElements.Add(element1);
                    }
                }
            }

            // Recursion stops when no complex elements remain to search.
            if (complexElements.Count != 0)
            {
                level = level + 1;
                complexElement = this.GetComplexElementInSchema(complexElements, type, level);
            }

            return complexElement;
        }

        /// <summary>
        /// The get section type template.
        /// </summary>
        /// <param name="customTemplate">
        /// The custom template.
        /// </param>
        /// <returns>
        /// The base template.
        /// </returns>
        private BaseTemplate GetTemplate(CustomTemplate customTemplate)
        {
            BaseTemplate template = null;

            // Form, Bullet and Table each map to a template; any other style yields null.
            switch (customTemplate.SectionStyle)
            {
                case SectionType.Form:
                    template = new CustomFormTemplate();

                    break;
                case SectionType.Bullet:
                    template = new CustomBulletTemplate();

                    break;
                case SectionType.Table:
                    template = new CustomTableTemplate();
                    break;
                default:
                    break;
            }

            return template;
        }

        /// <summary>
        /// The get filter element.
        /// </summary>
        /// <param name="fieldTypeslist">
        /// The field typeslist.
        /// </param>
        /// <param name="fields">
        /// The fields.
        /// </param>
        /// <param name="headingText">
        /// The heading text.
        /// </param>
        /// <param name="headingFieldTemplate">
        /// The heading field template.
        /// </param>
        /// <param name="dataContext">
        /// The data context.
        /// </param>
        /// <returns>
        /// The list of data filters.
        /// </returns>
        private List<DataFilter> GetFilterElement(List<Element> fieldTypeslist, List<FieldTemplate> fields, string headingText, FieldTemplate headingFieldTemplate, DataContextTag dataContext)
        {
            var dataFilters = new List<DataFilter>();

            if (fields.Count != 0)
            {
                // The result follows field order, not schema order; a field whose ElementName
                // matches no schema element adds no filter.
                foreach (var fieldTemplate in fields)
                {
                    foreach (var element in fieldTypeslist)
                    {
                        if (fieldTemplate.ElementName == element.Name)
                        {
                            // Each match wraps the schema element and copies the field's display
                            // settings: default value, placeholder, label, element name and title.
                            var newElement = new CustomElement(element)
                                                 {
                                                     DefaultValue = fieldTemplate.DefaultValue,
                                                     PlaceHolder = fieldTemplate.Placeholder,
                                                     Label = fieldTemplate.Label,
                                                     ElementName = fieldTemplate.ElementName,
                                                     ControlTitle = fieldTemplate.ControlTitle
                                                 };

                            dataContext.HeadingText = headingText;

                            // Only the filter whose element name equals the heading field's is
                            // flagged as the heading.
                            if (headingFieldTemplate != null && headingFieldTemplate.ElementName == fieldTemplate.ElementName)
                            {
                                newElement.IsHeading = true;
                            }

                            dataFilters.Add(new DataFilter(newElement));
                        }
                    }
                }
            }
            else
            {
                // With no fields, the heading text is still set; with fields but no matches,
                // HeadingText is never assigned.
                dataContext.HeadingText = headingText;
            }

            return dataFilters;
        }
    }
}

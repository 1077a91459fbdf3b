/*
 * Wraps a Word interop content control together with its metadata record (MetaInfo) and the
 * repository that tracks the template's controls. The constructors either add a new control over a
 * range or adopt an existing one. They then fill MetaInfo from a cloned DataContextTag and
 * register the control with the repository. Unless the repository is recording controls, they also
 * stamp the Word tag, title, placeholder and default value. XPath, Dirty, CachedValue,
 * UpdateControlXml, IsXmlGenerated and WordMlExists form shared state: SetMapping binds or only
 * records a path, SetDirtyValue flags changed values, and the UpdateBoundDataXml methods write
 * control text back into the data XML. Lock and unlock helpers wrap every content edit so a locked
 * control returns to its lock state afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Office.Interop.Word;
using SmartWordInterface;
using Word = Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;

namespace EVLENO.Domain.ContentControl.Word
{
    using ContentControl = Microsoft.Office.Interop.Word.ContentControl;

    /// <summary>
    /// Several members test the runtime subclass (rich text, drop-down, combo box, picture, tabular
    /// rich text), so part of each subclass's behaviour is decided here rather than in an override.
    /// </summary>
    public abstract class BaseContentControl : GenericContentControl
    {
        /// <summary>
        /// Seprates element type, app info
        /// </summary>
        protected const string EntityNameSeperator = " ";
        /// <summary>
        /// Seprates Xsd tag and entity name
        /// </summary>
        private const string TagSeperator = " ";
        /// <summary>
        /// Placeholder text for rich text, plain text
        /// </summary>
        public const string ClickHereToEnterText = "Click here to enter text.";
        /// <summary>
        /// Placeholder text for combo box, drop down list
        /// </summary>
        public const string ChooseAnItem = "Choose an item.";
        /// <summary>
        /// Placeholder text for date
        /// </summary>
        public const string ClickHereToEnterDate = "Click here to enter a date.";
        /// <summary>
        /// Stored in MetaInfo.XPath to mark an unmapped control and returned by Reference when
        /// there are no SysRef entries; the XPath setter treats this text and an empty string
        /// alike.
        /// </summary>
        public const string None = "None";


        /// <summary>
        /// Sequence number to decide which content control should be first
        /// </summary>
        public static int ControlSequence;

        /// <summary>
        /// Word xml start place holder text for drop down
        /// </summary>
        protected const string DropDownPlaceHolerStart = "<Select ";
        /// <summary>
        /// Word xml end place holder text for drop down
        /// </summary>
        protected const string DropDownPlaceHolerEnd = ">";

        /// <summary>
        /// Set only in constructors. It stays null when the range constructor returns early for a
        /// multi-paragraph date range, and also for hidden-field instances; members that check
        /// Control for null cover those cases.
        /// </summary>
        private readonly ContentControl _control;

        /// <summary>
        /// Start and end offsets last read from Word. StartRange and EndRange reuse this cache
        /// while its start is at or before Repository.CachedRange.
        /// </summary>
        private ContentControlRange _contentControlRange;

        /// <summary>
        /// Starts as true; FillValues selects a default or given entry only while this is true.
        /// </summary>
        private bool _setDefaultValue = true;
        /// <summary>
        /// current value of a content control
        /// </summary>
        protected bool TempValue;
        /// <summary>
        /// Written by SetValue while the repository is recording controls and replayed by
        /// PersistData. Outside recording, SetValue changes the Word text only when TempValue is
        /// already true. Because TempValue starts false, the first write must come from recording
        /// or from RestoreValue.
        /// </summary>
        protected string Value;
        /// <summary>
        /// Negative cache for InsideQueryBlock. It is set when the control has no parent content
        /// control and is cleared when InsideQueryBlock is set to false.
        /// </summary>
        private bool _notInQueryControl;
        /// <summary>
        /// Positive cache for InsideQueryBlock. Once true, the getter answers without any interop
        /// call.
        /// </summary>
        private bool _insideQueryControl;

        /// <summary>
        /// Backing field for IsCreating, whose setter also copies the value into
        /// Repository.IsControlCreating.
        /// </summary>
        private bool _isCreating;

        /// <summary>
        /// Kept equal to WordMlExists by the IsXmlGenerated setter. Setting Dirty to true later
        /// clears WordMlExists without touching this field.
        /// </summary>
        private bool _isXmlGenerated;

        /// <summary>
        /// Cleared by Dirty = true, by SetDirtyValue's early XML-update path, and by any assignment
        /// to IsXmlGenerated.
        /// </summary>
        private bool _wordMlExists;
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="range"></param>
        /// <param name="controlType"></param>
        protected BaseContentControl(Range range, WdContentControlType controlType)
        {
           
            // A date control is not created over a range spanning several paragraphs. Returning
            // here leaves _control and MetaInfo null, and the chained DataContextTag constructor
            // checks for that null MetaInfo and stops.
            if ((range.Paragraphs.Count > 1) && controlType.Equals(WdContentControlType.wdContentControlDate))
            {
                return;
            }


            // Adds a new Word control exactly over the given range, so Control is available to
            // SetProperties and SetMetInfoProperties below.
            _control = Create(range, controlType);

            // Replaces MetaInfo with a fresh record holding Word's ID for the new control, which
            // is what Id then returns.
            SetProperties();
            if (Repository != null && !Repository.RecordingControls)
            {
                ResetDirty();
            }

            // A freshly created control is new and has no generated XML yet. IsXmlGenerated =
            // false also clears WordMlExists.
            MetaInfo.IsNew = true;
            IsXmlGenerated = false;
            MetaInfo.IsXmlGenerated = false;

            CacheRange();
        }

        /// <summary>
        /// Called from import template, undo/redo functionality
        /// </summary>
        /// <param name="control"></param>
        /// <param name="dataContextTag"></param>
        protected BaseContentControl(ContentControl control, DataContextTag dataContextTag)
        {
            // Adopts an existing Word control, for import or undo/redo, instead of creating one.
            _control = control;
            // Works on a clone of the caller's tag. If the clone is not a DataContextTag, the
            // constructor stops before MetaInfo is created.
            Datacontextcontrol = dataContextTag.Clone() as DataContextTag;
            if (Datacontextcontrol == null)
            {
                return;
            }
            // The repository comes from the tag, so ResetDirty and Add below act on that
            // repository.
            Repository = Datacontextcontrol.Repository as ContentControlRepository;
            SetProperties();
            SetMetInfoProperties();

            ResetDirty();

            // Registration happens before the recording check, so a control adopted while
            // recording is tracked even though its Word tag, title and placeholder are left as
            // they are.
            Datacontextcontrol.Repository.Add(this);


            if (Repository.RecordingControls)
            {
                return;
            }

            // Passing IsUndo through keeps the existing Word tag, title and placeholder when a
            // control comes back through undo/redo.
            SetControlProperties(Datacontextcontrol.IsUndo);

            IsXmlGenerated = false;
        }

        /// <summary>
        /// Nothing happens without a repository. During import the control is marked clean: the
        /// Dirty setter also clears UpdateControlXml. Otherwise MetaInfo is only flagged as
        /// false-dirty, which FalseDirty reports and the Dirty setter later clears.
        /// </summary>
        private void ResetDirty()
        {
            if (Repository != null)
            {
                if (Repository.ImportProcessInProgress)
                {
                    // MetaInfo may not be available in repository's new functionality
                    if (MetaInfo != null)
                    {
                        Dirty = false;
                    }
                }
                else
                {
                    // MetaInfo could be null sometimes. Add condition to check null.
                    if (MetaInfo != null)
                    {
                        MetaInfo.IsFalseDirty = true;
                    }
                }
            }
        }


        /// <summary>
        /// Called during template import
        /// </summary>
        /// <param name="control"></param>
        /// <param name="xmlContentControl"></param>
        /// <param name="repository"></param>
        protected BaseContentControl(ContentControl control, Xml.ContentControl xmlContentControl,
                                     ContentControlRepository repository)
        {
            _control = control;
            MetaInfo = xmlContentControl;
            Repository = repository;
            CacheRange();
            // The control already has a record in the template XML. Setting this true also sets
            // WordMlExists.
            IsXmlGenerated = true;
        }

        protected BaseContentControl(ContentControl control, Xml.ContentControl xmlContentControl,
                                     ContentControlRepository repository, DataContextTag dataContextTag)
        {
            // Same as the import constructor above, but it also keeps a clone of the data context
            // tag for later placeholder, title and default-value lookups.
            _control = control;
            Datacontextcontrol = dataContextTag.Clone() as DataContextTag;
            MetaInfo = xmlContentControl;
            Repository = repository;
            CacheRange();
            IsXmlGenerated = true;
        }


        /// <summary>
        /// Keeps Repository.CachedRange at the smallest start offset seen, with -1 meaning nothing
        /// cached yet. For example, starts of 120, 80 and 200 in turn leave it at 120, then 80,
        /// then still 80. Reading StartRange can itself refresh the value through CacheStartRange.
        /// </summary>
        private void CacheRange()
        {
            if (Repository != null)
            {
                if (Repository.CachedRange >= StartRange || Repository.CachedRange == -1)
                {
                    Repository.CachedRange = StartRange;
                }
            }
        }

        /// <summary>
        /// Creates content control as per the data tag passed
        /// </summary>
        /// <param name="datacontexttag"></param>
        /// <param name="controlType"></param>
        protected BaseContentControl(DataContextTag datacontexttag, WdContentControlType controlType)
            : this(datacontexttag.Range, controlType)
        {
            // This constructor's body runs after the chained range constructor has created the
            // Word control and MetaInfo.
            Datacontextcontrol = datacontexttag.Clone() as DataContextTag;
            // MetaInfo is still null when the chained constructor skipped creation for a
            // multi-paragraph date range. The object is then left without metadata, repository
            // entry or Word tag.
            if (Datacontextcontrol == null || MetaInfo == null)
            {
                return;
            }
            Repository = Datacontextcontrol.Repository as ContentControlRepository;

            ResetDirty();

            // Needs both Datacontextcontrol and Control, because it reads the element from the tag
            // and the XPath and type from the Word control.
            SetMetInfoProperties();

            Datacontextcontrol.Repository.Add(this);



            // While recording, the control is registered but its Word tag, title, placeholder and
            // default value are not written.
            if (Repository.RecordingControls)
            {
                return;
            }

            SetControlProperties();
        }

        /// <summary>
        /// Used for Hidden Control
        /// </summary>
        /// <param name="isHiddenField"></param>
        /// <param name="element"></param>
        protected BaseContentControl(bool isHiddenField, Element element)
        {
            // Hidden fields have no Word control. They get an empty metadata record, and only
            // element-related fields are filled below.
            SetHiddenProperties();

            IsHiddenField = isHiddenField;
            IsXmlGenerated = false;

            // SetHiddenProperties has just created MetaInfo, so this guard only skips the block
            // when no element is passed.
            if (MetaInfo != null && element != null)
            {
                MetaInfo.IsNew = true;
                MetaInfo.IsXmlGenerated = false;
                MetaInfo.ElementName = element.Name;
                Element = element;
                if ((Element != null) && (Element.XsdTag != null) && !string.IsNullOrEmpty(Element.XsdTag.GroupTag))
                {
                    MetaInfo.XsdGroupTag = Element.XsdTag.GroupTag;
                }
            }
        }

        /// <summary>
        /// Copies group, parent, schema and Word binding details onto MetaInfo. Group and parent
        /// ids are stored as strings, and Sequence takes the next value of the shared counter.
        /// </summary>
        private void SetMetInfoProperties()
        {
            MetaInfo.GroupId = Datacontextcontrol.GroupId.ToString();
            MetaInfo.ParentId = Datacontextcontrol.ParentId.ToString();
            MetaInfo.Sequence = ControlSequence++;
            MetaInfo.XsdTag = Datacontextcontrol.ElementCode;
            MetaInfo.ElementName = Datacontextcontrol.Element.Name;
            MetaInfo.Maxoccur = Datacontextcontrol.Element.MaxOccur;
            MetaInfo.Minoccur = Datacontextcontrol.Element.MinOccur;
            // Records whatever XPath the Word control is bound to at this moment.
            MetaInfo.XPath = Control.XMLMapping.XPath;
            MetaInfo.ElementType = Datacontextcontrol.Element.BaseType;

            Element = Datacontextcontrol.Element;
            if ((Datacontextcontrol.Element != null) && (Datacontextcontrol.Element.XsdTag != null) &&
                !string.IsNullOrEmpty(Datacontextcontrol.Element.XsdTag.GroupTag))
            {
                MetaInfo.XsdGroupTag = Datacontextcontrol.Element.XsdTag.GroupTag;
            }
            MetaInfo.ControlType = Control.Type.ToString();


            // An element whose type carries tabular-column app info is marked tabular. ResetValue
            // relies on this flag to initialise tabular controls.
            if ((Element.Type != null) && !string.IsNullOrEmpty(Element.Type.AppInfoTabularColumns))
            {
                MetaInfo.IsTabular = true;
            }
        }

        /// <summary>
        /// Set Default value
        /// </summary>
        [Browsable(false)]
        public bool SetDefaultValue
        {
            get { return _setDefaultValue; }
            set { _setDefaultValue = value; }
        }


        /// <summary>
        /// Keep track of Title of control while creating it
        /// </summary>
        [Browsable(false)]
        public string CacheTitle { get; set; }

        /// <summary>
        /// Cache control value
        /// </summary>
        [Browsable(false)]
        public virtual string CachedValue { get; set; }

        /// <summary>
        /// images need to be embedded in document
        /// </summary>
        [Browsable(false)]
        public virtual bool SaveImagesWithDocument { get; set; }

        [Browsable(false)]
        public virtual bool UpdateControlXml { get; set; }

        [Browsable(false)]
        public virtual bool IsReadOnly { get; set; }

        [Browsable(false)]
        public virtual string HiddenControlTag { get; set; }
        /// <summary>
        /// Binds XML node with the content control
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="prefix"></param>
        public void SetMapping(string xPath, string prefix = null)
        {
            // If it is a Rich text and office version is 2007(version 12) or 2010(14) then bindings won't be set.
            // Hence status - unmapped is saved in metainfo as XPath = None. 
            // And in case of downgrade scenario, if a template is saved with 2016 version 
            // and downgraded in 2010 version then these unmapped controls wouldn't be bound with xml.
            if ((this is RichTextContentControl) && (GetOfficeVersion() <= 14))
            {
                // Returns when the parsed version is 14 or lower. A version string that fails to
                // parse gives 0 and also lands here.
                return;
            }

            Control.XMLMapping.SetMapping(xPath, prefix);
        }


        /// <summary>
        /// Either records the path only or really binds the Word control. Binding happens only when
        /// the repository keeps control bindings and the control is not rich text on version 14 or
        /// lower.
        /// </summary>
        public virtual void SetMapping(string xPath, ContentControlRepository repository, Microsoft.Office.Core.CustomXMLPart customXmlPart, string prefix = null)
        {
            try
            {
                // Without kept bindings, only metadata changes: the XPath and every SysRef entry's
                // ObjectPath and XPath take the new path, and the Word control stays as it is.
                if (!repository.KeepControlsBinding)
                {
                    MetaInfo.XPath = xPath;
                    MetaInfo.SysRef.ForEach(sr =>
                                                {
                                                    sr.ObjectPath = xPath;
                                                    sr.XPath = xPath;
                                                });
                    return;
                }


                // If it is a Rich text and office version is 2007(version 12) or 2010(14) then bindings won't be set.
                // Hence status - unmapped is saved in metainfo as XPath = None. 
                // And in case of downgrade scenario, if a template is saved with 2016 version 
                // and downgraded in 2010 version then these unmapped controls wouldn't be bound with xml.
                if ((this is RichTextContentControl) && (repository.OfficeVersion <= 14))
                {
                    MetaInfo.XPath = xPath;
                    return;
                }

                // XPath = None runs the XPath setter, which deletes any existing Word mapping and
                // clears IsXmlGenerated before the new binding is made. The path is recorded in
                // MetaInfo only after Word accepts the binding.
                if (Control.ShowingPlaceholderText)
                {
                    XPath = None;
                    Control.XMLMapping.SetMapping(xPath, prefix, customXmlPart);
                    XPath = xPath;

                    // After binding, drop-down and combo box controls that were showing their
                    // placeholder are emptied again through SetPlaceHolder.
                    if ((this is DropdownContentControl) || (this is ComboBoxContentControl))
                        SetPlaceHolder();
                }
                else
                {
                    // For a control that already shows text, a rich text control is emptied before
                    // it is bound. If binding throws here, the failure is swallowed and XPath
                    // stays None because the assignment after it is skipped.
                    try
                    {
                        XPath = None;
                        if (this is RichTextContentControl)
                            SetPlaceHolder();
                        Control.XMLMapping.SetMapping(xPath, prefix, customXmlPart);
                        XPath = xPath;
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // If there are more than one contentcontrol having same bindings, 
                // then this exception. Repros when we paste a rich text twice in the template and bind it two different 
                // paragraphs.
                LoggingHelper.LogException(GetType(), ex);
            }
        }


        /// <summary>
        /// Returns current value of the content control
        /// </summary>
        /// <returns></returns>
        public virtual string GetValue()
        {
            // Any interop failure is swallowed and yields an empty string.
            try
            {
                // Text equal to the placeholder counts as no value, so a control showing its
                // prompt reports an empty string.
                if (Control.PlaceholderText.Value == Control.Range.Text)
                {
                    return string.Empty;
                }
                return Control.Range.Text;
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Creates control as per the data context tag
        /// </summary>
        /// <param name="newContentControl"></param>
        /// <param name="repository"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public static BaseContentControl CreateNewContentControl(ContentControl newContentControl, ContentControlRepository repository, Schema schema, IWordApplication wordApplication, bool isUndoRedo = false)
        {
            try
            {
                string xsdTag = null;

                // Controls without a tag were not created by this code and are ignored.
                if (string.IsNullOrWhiteSpace(newContentControl.Tag))
                {
                    return null;
                }
                if (schema == null)
                {
                    return null;
                }


                // The tag is either "guid,xsdTag" or a bare "xsdTag". With two or more parts, the
                // first must match the template GUID or the document GUID of the Evleno property,
                // otherwise the control belongs to another template and null is returned.
                var tag = newContentControl.Tag.Split(',');

                if (tag.Count() > 1)
                {
                    // Only the first two comma parts are used: a tag "g,x,t" gives guid "g" and
                    // xsd tag "x", and the third part is ignored.
                    xsdTag = tag[1];

                    var guid = tag[0];

                    if ((guid != repository.TemplateGuid) && ((repository.EvlenoProperty == null) || (repository.EvlenoProperty.DocumentGuid != guid)))
                    {
                        return null;
                    }
                }
                else if (tag.Count() == 1)
                {
                    xsdTag = tag[0];
                }

                if (xsdTag == null)
                {
                    return null;
                }

                // The xsd tag is resolved against the schema. An unknown tag means the control has
                // no element and is skipped.
                var element = schema.GetElementByXsdTag(xsdTag);

                if (element == null)
                {
                    return null;
                }

                var dataContextTag = new DataContextTag(wordApplication) { Repository = repository, Range = newContentControl.Range, Element = element, ElementCode = xsdTag, IsUndo = isUndoRedo };
                

                dataContextTag.Range = newContentControl.Range;

                // Group and parent ids are worked out here unless the repository asks to skip
                // group assignment. SetMetInfoProperties later copies them into MetaInfo.
                if (!repository.SkipGroupAssignment)
                {
                    GroupManager.SetGroupId(dataContextTag);
                }

                
                // The factory picks the concrete subclass, which runs the DataContextTag
                // constructor and so registers the control with the repository.
                var baseContentControl = ContentControlFactory.Create(newContentControl, dataContextTag);

                // Cached WordprocessingML is keyed by control Id. Entry 0 becomes CachedValue, and
                // entry 1, when present, becomes the rich text control's cached HTML. The entry is
                // removed so it is applied only once.
                if (repository.CachedRichMl != null && repository.CachedRichMl.ContainsKey(baseContentControl.Id))
                {
                    // If the control can't map xml part because it is a long text rich control in 2010 version of office
                    var cachedRichMlText = repository.CachedRichMl[baseContentControl.Id];
                    if (cachedRichMlText.Count > 0)
                    {
                        baseContentControl.CachedValue = cachedRichMlText[0];
                    }
                    var richTextContentControl = baseContentControl as RichTextContentControl;
                    if (richTextContentControl != null && cachedRichMlText.Count > 1)
                    {
                        richTextContentControl.CacheHtml = cachedRichMlText[1];
                    }

                    repository.CachedRichMl.Remove(baseContentControl.Id);
                }
                // An empty string goes through the XPath setter's None branch: any Word mapping is
                // deleted, MetaInfo.XPath becomes None and IsXmlGenerated becomes false.
                baseContentControl.XPath = string.Empty;

                // Only controls created outside undo/redo and outside recording are emptied and
                // given their element default value.
                if (!isUndoRedo && !repository.RecordingControls)
                {
                    baseContentControl.ResetValue();

                    // For tabular rich text controls on version 14 or lower, two spaces are
                    // inserted at the position right after the control's end.
                    if (repository.OfficeVersion <= 14 && baseContentControl is TabularRichTextContentControl)
                    {
                        try
                        {
                            var control = baseContentControl.Control;
                            var start = control.Range.End;
                            control.Application.ActiveDocument.Range(start, start).Text = "  ";
                        }

                        catch (System.Exception ex)
                        {
                            LoggingHelper.LogException(typeof(BaseContentControl), ex);
                        }
                        catch
                        {
                        }
                    }

                }

                // It was observed that if a document is opened and active XML data node gets reloaded/changed
                // then control created using ContentControlFactory wasn't freed and consumes memory unnecessarily.
                if (System.Runtime.InteropServices.Marshal.IsComObject(dataContextTag.Range)) System.Runtime.InteropServices.Marshal.ReleaseComObject(dataContextTag.Range);

                return baseContentControl;
            }
            catch (System.Exception ex)
            {
                LoggingHelper.LogException(typeof(BaseContentControl), ex);
            }
            // Reached only after an exception has been logged above.
            return null;
        }

        /// <summary>
        /// Sets control id if the control is coming from document which already contains some content controls
        /// </summary>
        private void SetProperties()
        {
            // Replaces any existing metadata with a new record holding only Word's control ID.
            MetaInfo = new Xml.ContentControl { Id = Control.ID };
        }

        private void SetHiddenProperties()
        {
            MetaInfo = new Xml.ContentControl();
        }

        /// <summary>
        /// Binds xml node with the content control
        /// </summary>
        public virtual void PersistData()
        {
            // SetValue writes the stored Value only when TempValue allows it. The control is then
            // rebound to its current XPath with an empty namespace prefix.
            SetValue(Value);
            _control.XMLMapping.SetMapping(XPath, ""); ;
        }


        /// <summary>
        /// Returns placeholder text for the content control
        /// </summary>
        /// <returns></returns>
        public virtual string GetPlaceholderTextForContentControl()
        {
            // The result is the normalized app-info prefix of the element's complex type, a space,
            // then the normalized element name. With no prefix, the raw element name is used as
            // is. Without an element, the result is empty.
            var element = Datacontextcontrol.Element;
            if (element == null)
            {
                return string.Empty;
            }

            var entityNamePrefix = GeneralUtitlity.NormalizeByUpperCase(element.ComplexType.AppInfo);


            var entityName = GeneralUtitlity.NormalizeByUpperCase(element.Name);
            return string.IsNullOrEmpty(entityNamePrefix)
                       ? element.Name
                       : entityNamePrefix + EntityNameSeperator + entityName;
        }

        /// <summary>
        /// Returns a valid title for the content control
        /// </summary>
        /// <returns></returns>
        public virtual string GetTitleForContentControl()
        {
            // Titles are shortened by GetValidTextForTitle only for versions 12 and 14.
            var officeVersion = GetOfficeVersion();

            var title = GetValidTextForTitle(officeVersion);
            return title;
        }

        /// <summary>
        /// Parses Application.Version, for example "14.0" gives 14. A failed parse leaves 0.
        /// </summary>
        protected double GetOfficeVersion()
        {
            double officeVersion;
            double.TryParse(Control.Application.Version, out officeVersion);

            return officeVersion;
        }

        /// <summary>
        /// Builds the same text as the placeholder. On versions 12 and 14 only, a title over 64
        /// characters falls back to the normalized element name alone, with no further trimming.
        /// For example, a 40-character prefix, a space and a 30-character name make 71 characters,
        /// so the title becomes the 30-character name.
        /// </summary>
        protected virtual string GetValidTextForTitle(double officeVersion)
        {
            var element = Datacontextcontrol.Element;
            if (element == null)
            {
                return string.Empty;
            }
            var entityNamePrefix = GeneralUtitlity.NormalizeByUpperCase(element.ComplexType.AppInfo);
            var entityName = GeneralUtitlity.NormalizeByUpperCase(element.Name);

            // We need to restrict title less than 64 character for office this limitation.
            var title = !string.IsNullOrEmpty(entityNamePrefix)
                ? entityNamePrefix + EntityNameSeperator + entityName
                : element.Name;
            
            // Set title same as element name if office version is 14(2010) or 12(2007)
            // and title length is more than 64 (64 is the maxlength of control title property)
            if (officeVersion == 12 || officeVersion == 14)
            {
                if (title.Length > 64) // Hard coding to avoid multiple interop call
                {
                    title = entityName;
                }
            }

            return title;
        }
        /// <summary>
        /// Sets default value for the parictular content control(if any)
        /// </summary>
        protected virtual void SetControlDefaultValue(bool isUndo)
        {
            // Writes the element's default value only into a control still showing its placeholder
            // and not content-locked, so text the user already entered is never replaced.
            if (Datacontextcontrol == null)
            {
                return;
            }

            var defaultValue = Datacontextcontrol.Element.DefaultValue;
            if (string.IsNullOrEmpty(defaultValue) || !Control.ShowingPlaceholderText)
            {
                return;
            }

            if (Control == null)
            {
                return;
            }

            var controlRange = Control.Range;

            if (controlRange == null)
            {
                return;
            }

            if (!Control.LockContents)
            {
                controlRange.Text = defaultValue;
            }
        }

        /// <summary>
        /// Sets all required properties of a content control
        /// </summary>
        /// <param name="isUndo"></param>
        public void SetControlProperties(bool isUndo = false)
        {
            // Stamps the Word control in a fixed order: the tag becomes the element code, then the
            // title is set, then the tag gets the template GUID in front. With GUID "G" and code
            // "E", the tag ends up as "G,E", the form CreateNewContentControl parses. Each step
            // has its own try, so one failing step does not stop the rest.
            try
            {
                if (Control == null)
                {
                    return;
                }

                // Placeholder and title are computed up front from the element. They need
                // Datacontextcontrol and its element, and its complex type is dereferenced.
                var elementCode = Datacontextcontrol.ElementCode;
                var placeholder = GetPlaceholderTextForContentControl();
                var title = GetTitleForContentControl();


                try
                {
                    if (!isUndo)
                    {
                        Control.Tag = elementCode;
                    }
                }
                catch
                {
                }

                try
                {
                    if (!isUndo)
                    {
                        Control.Title = title;
                    }
                }
                catch
                {
                }

                try
                {
                    if (!isUndo)
                    {
                        // Reads back the tag set above. If setting the element code failed, the
                        // GUID is put in front of the control's previous tag instead.
                        Control.Tag = Repository.TemplateGuid + "," + Control.Tag;
                    }
                }
                catch
                {
                }

                // While recording controls, tag and title are still written, but the control text,
                // placeholder and default value are left untouched.
                if (Repository == null || Repository.RecordingControls)
                {
                    return;
                }

                // Placeholder prompts are compared in their current-culture form, while
                // ChooseAnItem is compared as the plain constant.
                var pctext = ResourceReaderUtility.GetCurrentCultureValue(ClickHereToEnterText);
                var cdtext = ResourceReaderUtility.GetCurrentCultureValue(ClickHereToEnterDate);
                // Trimming applies only to real typed text. It skips empty text, text containing a
                // prompt, picture, drop-down list and checkbox controls, controls showing their
                // placeholder, and locked controls.
                if (!string.IsNullOrEmpty(Control.Range.Text)
                    && !Control.Range.Text.Contains(pctext)
                    && !Control.Range.Text.Contains(ChooseAnItem)
                    && !Control.Range.Text.Contains(cdtext)
                    && Control.Type != WdContentControlType.wdContentControlPicture
                    && Control.Type != WdContentControlType.wdContentControlDropdownList
                    && Control.Type != WdContentControlType.wdContentControlCheckBox
                    && !Control.ShowingPlaceholderText
                    && !Control.LockContents)
                {
                    try
                    {
                        // Trimming is also limited to non-undo calls on controls of at most one
                        // paragraph.
                        if ((Repository != null) && !Repository.RecordingControls && !isUndo && (Control.Range.Paragraphs.Count <= 1))
                        {
                            Control.Range.Text = Control.Range.Text.Trim();
                        }
                    }
                    catch
                    {
                    }
                }

                if (!isUndo)
                {
                    SetPlaceholder(placeholder, Datacontextcontrol);
                }

                // Runs after the placeholder is set, so the default value is written only if the
                // control is still showing that placeholder.
                SetControlDefaultValue(isUndo);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Sets place holder for a content control
        /// </summary>
        /// <param name="text"></param>
        /// <param name="datacontexttaq"></param>
        protected virtual void SetPlaceholder(string text, DataContextTag datacontexttaq)
        {
            // Sets the placeholder from plain text, passing no building block or range. Interop
            // failures are ignored.
            if (Control == null)
            {
                return;
            }
            try
            {
                Control.SetPlaceholderText(null, null, text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false and changes nothing when content is locked; unlike SetValue, this does not
        /// unlock.
        /// </summary>
        public virtual bool EditValue(string text)
        {
            if (Control.LockContents)
            {
                return false;
            }
            Control.Range.Text = text;
            return true;
        }

        /// <summary>
        /// Reset control value
        /// </summary>
        public override void ResetValue(bool considerCurrentValue = false)
        {
            // When the repository keeps default values and the caller asks to consider the current
            // value, the control is left as it is.
            if (Repository.KeepDefaultValues && considerCurrentValue)
                return;
            if (Repository.KeepDefaultValues)
            {
                if (considerCurrentValue && (!string.IsNullOrEmpty(GetValue())))
                    return;
            }
            // Remembers whether the control was locked so LockControl at the end restores that
            // state after the text is cleared.
            var isUnlock = UnLockControl();

            // Removes the Word binding first; a bound control's text would otherwise be tied to
            // its XML node while being cleared.
            XPath = None;

            // Controls restored by undo keep their content and only go through the default-value
            // and relock steps.
            if (Datacontextcontrol != null && !Datacontextcontrol.IsUndo)
            {
                try
                {
                    var element = Datacontextcontrol.Element;
                    Control.Range.Text = string.Empty;
                    if (((element != null) && (element.Type != null) && !string.IsNullOrEmpty(element.Type.AppInfoTabularColumns)) || MetaInfo.IsTabular)
                    {
                        // Initialise tabular control
                        // following case is applicable only for tabular control
                        // because 07 version issue of "new line at the end of document"
                        // doesn't occur with tabular control
                        
                        var tabularMyControl = this as TabularRichTextContentControl;
                        if (tabularMyControl != null)
                        {
                            tabularMyControl.InitializeControl();
                        }
                    }
                }
                catch
                {
                    // As mentioned above this exception occurs in case of 07 version
                    if (Control.Range.Text.EndsWith("\x0007"))
                    {
                        Control.Range.Delete();
                    }
                    
                    Control.Range.Text = string.Empty;
                }
            }
            // Refills the element default value, which happens only if clearing left the
            // placeholder showing.
            SetControlDefaultValue(false);
            LockControl(isUnlock);
        }

        /// <summary>
        /// Sets LockContents to the given flag, so passing UnLockControl's result restores the
        /// earlier lock state.
        /// </summary>
        public void LockControl(bool isUnlock)
        {
            Control.LockContents = isUnlock;
        }

        /// <summary>
        /// Returns true when the control was locked, after unlocking it. Returns false, changing
        /// nothing, when it was not locked.
        /// </summary>
        public bool UnLockControl()
        {
            var isUnlocked = Control.LockContents;
            if (isUnlocked)
            {
                Control.LockContents = false;
            }
            return isUnlocked;
        }

        [Browsable(false)]
        protected bool IsLockedControl
        {
            get { return Control.LockContents; }
        }
        /// <summary>
        /// Fill drop down items
        /// </summary>
        public void FillValues(string defaultValue = null)
        {
            if (Control == null)
            {
                return;
            }

            if (Control == null || (Control.Type != WdContentControlType.wdContentControlComboBox &&
                                    Control.Type != WdContentControlType.wdContentControlDropdownList))
            {
                return;
            }

            var isUnlock = UnLockControl();

            try
            {
                #region For other types

                var currentValue = string.Empty;
                ContentControlListEntries contentControlListEntries = null;

                try
                {
                    if (Control != null)
                    {
                        if (Control.Type == WdContentControlType.wdContentControlComboBox ||
                            Control.Type == WdContentControlType.wdContentControlDropdownList)
                        {
                            contentControlListEntries = Control.DropdownListEntries;
                        }
                    }
                }
                catch
                {
                }

                // If the entries cannot be read, the method returns here.
                if (contentControlListEntries == null)
                {
                    return;
                }

                try
                {
                    if (Control.Range != null)
                    {
                        currentValue = Control.Range.Text;
                    }
                }
                catch
                {
                }


                // if for a control no default value is provided in a template then
                // Set <Select> as the default place holder and populate this control
                // using Query Block, if query block is available.
                try
                {
                    // Without a default value, existing entries are cleared. The placeholder text
                    // is then added with an empty value unless an entry with that value already
                    // exists.
                    if (string.IsNullOrEmpty(defaultValue))
                    {
                        contentControlListEntries.Clear();
                        var placeHolder = Control.PlaceholderText.Value;

                        if (contentControlListEntries.Count > 0)
                        {
                            var contentControlListEntry = contentControlListEntries.Add(placeHolder, "");

                            foreach (var entry in contentControlListEntries.Cast<object>().TakeWhile(entry => contentControlListEntry.Index != 0).Where(entry => entry != null))
                            {
                                contentControlListEntry.MoveUp();
                            }

                            if (string.IsNullOrEmpty(currentValue))
                            {
                                contentControlListEntry.Select();
                            }

                            return;
                        }
                        else
                        {
                            // added this condition because on recovery, Placeholder text was getting added
                            if (!CheckValueEntry(contentControlListEntries, placeHolder))
                            {
                                contentControlListEntries.Add(placeHolder, "");
                            }
                        }

                    }
                }
                catch
                {
                }

                // for more than 25 elements, dropdown wasn't expanded on clicking, hence added default count.

                if (string.IsNullOrEmpty(defaultValue))
                {
                    var  elementType = Element.Type;
                    if (Element != null && elementType != null)
                    {
                        var elements = elementType.Elements;

                        int result;

                        if (int.TryParse(ConfigurationManager.AppSettings.Get("DropDownMaxCount"), out result))
                        {
                            if (elements.Count <= result)
                            {
                                foreach (var item in elements)
                                {
                                    try
                                    {
                                        // Values already present in the list are skipped, so
                                        // repeated calls do not duplicate entries.
                                        if (CheckValueEntry(contentControlListEntries, item.Name))
                                        {
                                            continue;
                                        }
                                        contentControlListEntries.Add(item.Name, item.Name);

                                    }

                                    catch
                                    {
                                        // ignoring in case new entry fails
                                    }
                                }
                            }
                        }
                    }
                }
                // A null defaultValue makes the selection step use the element's own default
                // value.
                if (SetDefaultValue)
                {
                    SetSelectedIndexOfContentControl(defaultValue);
                }


                #endregion
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }

            // Restores the lock state saved before the entries were edited, also after a logged
            // exception.
            LockControl(isUnlock);
        }

        /// <summary>
        /// Clears every entry when any entry has a non-empty value that is not in newEntries,
        /// rather than removing entries one by one. Entries A and B checked against [A] are all
        /// cleared because B is missing. Empty-valued entries, such as the placeholder, are left
        /// out of the test.
        /// </summary>
        public static void RemoveInvalidValues(ContentControlListEntries listEntries, List<string> newEntries)
        {
            if ((listEntries == null) || (listEntries.Count <= 0))
            {
                return;
            }
            if (listEntries.Cast<ContentControlListEntry>().Where(e => (!CheckValueEntry(newEntries, e.Value)) && (!string.IsNullOrEmpty(e.Value))).Any())
            {
                listEntries.Clear();
            }
        }
        /// <summary>
        /// Case-sensitive exact match against a list of strings. A null list gives false, and null
        /// items are skipped.
        /// </summary>
        private static bool CheckValueEntry(IEnumerable<string> listEntries, string newEntry)
        {
            var isMatch = false;
            if (listEntries == null)
            {
                return isMatch;
            }
            if (listEntries.Any(contentControlListEntry => contentControlListEntry != null && contentControlListEntry.Equals(newEntry)))
            {
                isMatch = true;
            }
            return isMatch;
        }

        /// <summary>
        /// Compares each entry's Value, not its Text, and stops at the first match. A null
        /// collection gives false.
        /// </summary>
        public static bool CheckValueEntry(ContentControlListEntries listEntries, string newEntry)
        {
            var isMatch = false;
            if (listEntries == null)
            {
                return isMatch;
            }
            foreach (ContentControlListEntry contentControlListEntry in listEntries)
            {
                if (contentControlListEntry.Value != null && contentControlListEntry.Value.Equals(newEntry))
                {
                    isMatch = true;
                    break;
                }
            }
            return isMatch;
        }
        /// <summary>
        /// fill drop down content control
        /// </summary>
        /// <param name="element"></param>
        public void FillDropDownValues(Element element)
        {
            // Unbind selected rich/plain/picture/date/checkboxes control and add item in drop down and bind with xml
            if (!Control.XMLMapping.SetMapping(XPath, ""))
            {
                // Any mapping that cannot be reapplied to the current XPath is deleted before the
                // list is edited.
                Control.XMLMapping.Delete();
            }

            var isUnlock = UnLockControl();
            // Existing entries are kept and each type item is added with the same text and value.
            // Any addition that throws is skipped.
            if (this is DropdownContentControl || this is ComboBoxContentControl)
            {
                var contentControlListEntries = Control.DropdownListEntries;
                if (element != null && element.Type != null)
                {
                    foreach (var item in element.Type.Elements)
                    {
                        try
                        {
                          contentControlListEntries.Add(item.Name, item.Name);
                        }
                        catch
                        {
                        }

                    }
                }
            }
            LockControl(isUnlock);
        }

        /// <summary>
        /// Selects an entry in a drop-down or combo box. With no value, it picks the element
        /// default; with a value, it picks the matching entry. A missing entry may be added first.
        /// The element comes from the data context tag, or from Element when there is no tag.
        /// </summary>
        private void SetSelectedIndexOfContentControl(string value = null)
        {
            try
            {
                var placeHolderText = Control.PlaceholderText.Value;
                var contentControlListEntries = Control.DropdownListEntries;

                var element = (Datacontextcontrol != null) ? Datacontextcontrol.Element : Element;

                var isFound = false;
                if (element == null)
                {
                    return;
                }

                // Default-value path: it acts only while the placeholder is showing. It matches
                // entries by Text, and when none matches it adds the default as a new entry and
                // selects it.
                if (value == null)
                {
                    var defaultValue = element.DefaultValue;

                    if (string.IsNullOrEmpty(defaultValue) || !Control.ShowingPlaceholderText)
                    {
                        return;
                    }

                    try
                    {
                        // changed ToList to avoid performance issue for combobox
                        foreach (ContentControlListEntry contentControlListEntry in contentControlListEntries)
                        {
                            if (contentControlListEntry.Text.Equals(defaultValue))
                            {
                                contentControlListEntry.Select();
                                isFound = true;
                                break;
                            }
                        }
                        if (!isFound)
                        {
                            contentControlListEntries.Add(defaultValue, defaultValue).Select();
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                    }
                }
                else
                {
                    // Looks the value up among the element type's item names.
                    var typeElement = element.Type.Elements.Find(elem => elem.Name == value);

                    var enclosingElement = element.Type as SimpleType;

                    /* If given element does not exist in drop-down list and it is not qublock control. 
                     * In this case, a value set to node type and text will be added.*/

                    if (typeElement == null && enclosingElement != null && !enclosingElement.IsSystemField)
                    {
                        return;
                    }

                    var itemExists = false;

                    // An entry whose Text already equals the value is selected and nothing is
                    // added.
                    foreach (ContentControlListEntry contentControlListEntry in contentControlListEntries)
                    {
                        try
                        {
                            if (contentControlListEntry.Text.Equals(value))
                            {
                                contentControlListEntry.Select();
                                itemExists = true;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingHelper.LogException(GetType(), ex);
                        }
                    }
                    if (itemExists)
                    {
                        return;
                    }

                    // A listed item that is missing from the drop-down is added and selected. For
                    // a system-field simple type, the placeholder entry is ensured first and the
                    // value is added as a new selected entry. An unknown value on a type that is
                    // not a simple type matches neither branch, so nothing is selected.
                    try
                    {
                        if (typeElement != null)
                        {
                            contentControlListEntries.Add(typeElement.Name, typeElement.Name).Select();
                        }
                        // Query Block Control value may not match with actual drop-down list, hence add new item in drop down list where selected item is Place holder text, Also need to refresh so Word OM might reflect changes made by Word XML.
                        else if (enclosingElement != null && enclosingElement.IsSystemField)
                        {
                            var placeHolderMatch = contentControlListEntries.Cast<ContentControlListEntry>().ToList().Find(list => list.Text == placeHolderText);
                            if (placeHolderMatch == null) contentControlListEntries.Add(placeHolderText, "");

                            contentControlListEntries.Add(value, value).Select();
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogException(GetType(), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Adds a content control to the document.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="controlType"></param>
        /// <returns></returns>
        private static ContentControl Create(Range range, WdContentControlType controlType)
        {
            // The interop Add method takes the range as a by-reference object, hence the boxed
            // copy.
            object targetRange = range;
            return range.Document.ContentControls.Add(controlType, ref targetRange);
        }

        /// <summary>
        /// Stores value temporarily, value will be restored later(if any)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="uri"></param>
        public virtual void RestoreValue(string value, Uri uri = null)
        {
            // Setting the flag first lets SetValue write the text even outside recording.
            TempValue = true;
            SetValue(value);
        }

        /// <summary>
        /// Sets value of the content control
        /// </summary>
        /// <param name="value"></param>
        public virtual void SetValue(string value)
        {
            // While recording, the value is only stored for PersistData. Otherwise it is written
            // only when TempValue is already true, and the lock state is restored afterwards.
            // Exceptions are swallowed.
            try
            {
                if (Repository.RecordingControls)
                {
                    Value = value;
                    TempValue = true;
                    return;
                }

                if (!TempValue)
                {
                    return;
                }

                var isUnlock = UnLockControl();

                _control.Range.Text = value;

                LockControl(isUnlock);

                TempValue = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the id as its decimal string, 42 becoming "42", through ParentId. ParentId marks
        /// the metadata false-dirty for any non-empty value.
        /// </summary>
        public void SetParentId(int parentId)
        {
            try
            {
                var groupId = Convert.ToString(parentId);
                ParentId = groupId;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Adds a new Word control of the same type over the given range and copies the content
        /// lock. The factory then wraps it with the given tag. The new control gets its own Word
        /// ID.
        /// </summary>
        public BaseContentControl CreateClone(Range range, DataContextTag dataContextTag)
        {
            var control = Create(range, Control.Type);
            control.LockContents = Control.LockContents;
            return ContentControlFactory.Create(control, dataContextTag);
        }

        /// <summary>
        /// Empties the control so Word shows its placeholder. Picture controls are left alone, and
        /// a locked control is unlocked only for the edit and relocked in the finally block.
        /// </summary>
        public virtual void SetPlaceHolder()
        {
            if (this is PictureContentControl)
            {
                return;
            }

            var lockContents = false;
            try
            {
                if (_control.LockContents)
                {
                    lockContents = true;
                    _control.LockContents = false;
                }
                _control.Range.Text = string.Empty;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                if (lockContents)
                    _control.LockContents = true;
            }
        }

        #region Instance Properties


        /// <summary>
        /// word object for content control
        /// </summary>
        [Browsable(false)]
        public ContentControlRepository Repository { get; protected set; }

        /// <summary>
        /// Returns whether control is the child of a query control or not
        /// </summary>
        [Browsable(false)]
        public virtual bool InsideQueryBlock
        {
            // Answers from the cached flags when one is set. Otherwise it finds the parent content
            // control's ID in the repository's query blocks and adds this control to that block's
            // list. With a parent that is not a query block, false is returned without caching, so
            // the next call asks again.
            get
            {
                var operationId = LoggingHelper.LogOperationStart(GetType());
                if (_insideQueryControl)
                {
                    LoggingHelper.LogOperationEnd(GetType(), operationId);
                    return true;
                }

                if (_notInQueryControl)
                {
                    LoggingHelper.LogOperationEnd(GetType(), operationId);
                    return false;
                }
                var parentContentControl = Control.ParentContentControl;
                if (Control == null || parentContentControl == null)
                {
                    LoggingHelper.LogOperationEnd(GetType(), operationId);
                    _notInQueryControl = true;
                    return false;
                }

                var queryBlockControl = Repository.GetQueryBlockControl(parentContentControl.ID);

                if (queryBlockControl == null)
                {
                    LoggingHelper.LogOperationEnd(GetType(), operationId);
                    return false;
                }

                if (!queryBlockControl.BaseContentControls.Contains(this))
                {
                    queryBlockControl.BaseContentControls.Add(this);
                }

                // During a work-item process the positive cache is switched off, so this call
                // still returns true but the next call recomputes.
                if (Repository.IsGetWorkItemProcess)
                {
                    InsideQueryBlock = false;
                }
                else
                {
                    InsideQueryBlock = true;
                }

                LoggingHelper.LogOperationEnd(GetType(), operationId);
                return true;
            }
            // Setting false clears both caches, so the next get rechecks the parent; setting true
            // makes the getter return true at once.
            set
            {
                _insideQueryControl = value;
                if (!_insideQueryControl)
                {
                    _notInQueryControl = false;
                }
            }
        }

        [Browsable(false)]
        public string QuerBlockId { get; set; }

        /// <summary>
        /// Is control creating while create controls from the selected range
        /// </summary>
        [Browsable(false)]
        public bool IsCreating
        {
            get { return _isCreating; }
            // Also copies the value into the repository, so Repository must be set before this is
            // assigned.
            set { Repository.IsControlCreating = _isCreating = value; }
        }
        /// <summary>
        /// Meta data objects for data you need to pass as an object of the content control
        /// </summary>
        [Browsable(false)]
        public DataContextTag Datacontextcontrol { get; private set; }

        /// <summary>
        /// Word interop content control
        /// </summary>
        [Browsable(false)]
        public ContentControl Control
        {
            get { return _control; }
        }

        /// <summary>
        /// Returns id of the control
        /// </summary>
        [Category("Control Info")]
        [ReadOnly(true)]
        public override string Id
        {
            get { return MetaInfo.Id; }
        }

        /// <summary>
        /// Indicates whether an object has changed data in case of group id
        /// The group id value has been changed in case of moving group, group delete, group assignment to new group 
        /// </summary>
        [Category("Control Info")]
        [ReadOnly(true)]
        [Browsable(false)]
        public bool Dirty
        {
            get { return MetaInfo.IsDirty; }

            // Setting true marks the record dirty and drops the false-dirty flag and WordMlExists.
            // Setting false only clears IsDirty. Either way UpdateControlXml follows the new
            // value, so a dirty control is due for an XML update and a clean one is not.
            set
            {
                var isValue = value;
                if (isValue)
                {
                    MetaInfo.IsDirty = true;
                    MetaInfo.IsFalseDirty = false;
                    WordMlExists = false;
                }
                else
                {
                    MetaInfo.IsDirty = false;
                }

                UpdateControlXml = isValue;

            }
        }

        /// <summary>
        /// Parent group id for the content control
        /// </summary>
        [Category("Group Info")]
        [ReadOnly(true)]
        [DisplayName("Parent Group")]
        public string ParentId
        {
            get { return MetaInfo.ParentId; }
            // Any non-empty parent id flags the metadata false-dirty.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    MetaInfo.IsFalseDirty = true;
                }

                MetaInfo.ParentId = value;
            }
        }

        /// <summary>
        /// Number of selected control for creating control tag
        /// </summary>
        [Category("Group Info")]
        [ReadOnly(true)]
        public int Sequence
        {
            get { return MetaInfo.Sequence; }
        }

        /// <summary>
        /// Title of content control	
        /// </summary>
        [Category("Control Info")]
        public string Title
        {
            get { return Control.Title; }
            set { Control.Title = value; }
        }

        /// <summary>
        /// Placeholder text for the content control
        /// </summary>
        [Category("Control Info")]
        public virtual string PlaceHolderText
        {
            // Returns null when Word cannot supply a placeholder building block.
            get
            {
                BuildingBlock placeholderText = null;
                try
                {
                    placeholderText = Control.PlaceholderText;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }

                if (placeholderText == null)
                {
                    return null;
                }

                return placeholderText.Value;
            }
            set
            {
                if (Control == null)
                {
                    return;
                }
                try
                {
                    Control.SetPlaceholderText(null, null, value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Id created from order of controls and group id
        /// </summary>
        [Category("Schema Info")]
        [DisplayName("XSD Tag")]
        public virtual string XsdTag
        {
            // When MetaInfo has no xsd tag or holds "0", the first space-separated token of the
            // Word tag is stored and returned. A tag "G,E" contains no space, so all of "G,E" is
            // taken; "E x" gives "E".
            get
            {
                if (string.IsNullOrEmpty(MetaInfo.XsdTag) || MetaInfo.XsdTag.Equals("0"))
                {
                    MetaInfo.XsdTag = _control.Tag.Split(TagSeperator.ToCharArray())[0];
                }
                return MetaInfo.XsdTag;
            }
            set { MetaInfo.XsdTag = value; }
        }

        [Browsable(false)]
        public string ParentXsdTag
        {
            // Text before the last hyphen of XsdTag: "A-B-C" gives "A-B". With no hyphen,
            // LastIndexOf returns -1 and Substring throws.
            get { return XsdTag.Substring(0, XsdTag.LastIndexOf('-')); }
        }

        [Browsable(false)]
        public virtual string ClassName { get; set; }

        [Category("Control Info")]
        [ReadOnly(true)]
        [DisplayName("Type")]
        public string ControlType
        {
            // Depends on the subclass's ToString.
            get { return ToString(); }
        }

        [Category("Schema Info")]
        [DisplayName("Element Name")]
        public string ElementName
        {
            get
            {
                if (Element != null)
                {
                    return Element.Name;
                }
                return string.Empty;
            }
        }

        [Category("Schema Info")]
        public long MaxOccur
        {
            get
            {
                if (Element != null)
                {
                    return Element.MaxOccur;
                }
                return 0;
            }
        }

        [Category("Schema Info")]
        public long MinOccur
        {
            get
            {
                if (Element != null)
                {
                    return Element.MinOccur;
                }
                return 0;
            }
        }
        [Category("Schema Info")]
        [DisplayName("Element Type")]
        public string ElementType
        {
            // Prefers the named element type and falls back to the base type name when the element
            // has no type object.
            get
            {
                if (Element != null)
                {
                    if (Element.Type == null)
                    {
                        return Element.BaseType;
                    }
                    return Element.Type.Name;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// On save, get xsdtag and element name for the content control from the XML part
        /// </summary>
        [Browsable(true)]
        [DefaultValue(None)]
        [Category("Control Info")]
        [TypeConverter(typeof(PropertyGridComboConverter))]
        public string XPath
        {
            // Returns the recorded path when there is one, else the live Word mapping, which it
            // also caches into MetaInfo. Because None is non-empty, a recorded None is returned
            // without asking Word. Interop failures end with None.
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(MetaInfo.XPath))
                    {
                        return MetaInfo.XPath;
                    }

                    if (Control.XMLMapping.IsMapped)
                    {
                        MetaInfo.XPath = Control.XMLMapping.XPath;
                        return MetaInfo.XPath;
                    }
                }
                catch
                {
                }

                return None;
            }
            // Empty or None removes the Word mapping, unlocking only for the delete, records None
            // and clears IsXmlGenerated and WordMlExists. Any other value is only recorded;
            // binding is done by SetMapping.
            set
            {
                if (string.IsNullOrEmpty(value) || value.Equals(None))
                {
                    try
                    {
                        var isLocked = UnLockControl();
                        if (Control.XMLMapping != null && Control.XMLMapping.IsMapped)
                        {
                            Control.XMLMapping.Delete();
                        }
                        LockControl(isLocked);
                    }
                    catch
                    {
                    }

                    MetaInfo.XPath = None;
                    IsXmlGenerated = false;
                    return;
                }

                MetaInfo.XPath = value;
            }
        }

        /// <summary>
        /// Returns element of the content control
        /// </summary>
        [Browsable(false)]
        public Element Element { get; set; }

        /// <summary>
        /// Returns start index of the content control
        /// </summary>
        [Browsable(false)]
        public int StartRange
        {
            // Returns the cached start while it is at or before Repository.CachedRange. Otherwise
            // it rereads the range from Word, refreshes both caches and may lower CachedRange. For
            // example, with CachedRange at 80, a cached start of 50 is reused and a cached start
            // of 120 is reread. On any failure it returns the last cached start, or 0.
            get
            {
                try
                {
                    if (Control == null)
                    {
                        // Used only to jump to the catch below, which then returns the cached
                        // start or 0.
                        throw new Exception("Template's start not found");
                    }
                    if (_contentControlRange != null && _contentControlRange.StartRange <= Repository.CachedRange)
                    {
                        return _contentControlRange.StartRange;
                    }
                    var controlRange = Control.Range;
                    var rangeStart = controlRange.Start;
                    var rangeEnd = controlRange.End;

                    _contentControlRange = new ContentControlRange(rangeStart, rangeEnd);
                    CacheStartRange(rangeStart);
                    return _contentControlRange.StartRange;
                }
                catch (Exception)
                {
                    return _contentControlRange != null ? _contentControlRange.StartRange : 0;
                }
            }
        }

        private void CacheStartRange(int start)
        {
            if (Repository != null)
            {
                if (Repository.CachedRange >= start || Repository.CachedRange == -1)
                {
                    Repository.CachedRange = start;
                }
            }
        }

        /// <summary>
        /// Returns end index of the control
        /// </summary>
        [Browsable(false)]
        public int EndRange
        {
            // Always reads the end from Word. The cache only decides whether the cached offsets
            // and CachedRange are refreshed first. On failure it returns the cached end, or 0.
            get
            {
                try
                {
                    if (Control == null)
                    {
                        throw new Exception("Template's start not found");
                    }
                    if (_contentControlRange != null && _contentControlRange.StartRange <= Repository.CachedRange)
                    {
                        return Control.Range.End;
                    }
                    var controlRange = Control.Range;
                    var rangeStart = controlRange.Start;
                    var rangeEnd = controlRange.End;
                    _contentControlRange = new ContentControlRange(rangeStart, rangeEnd);
                    CacheStartRange(rangeStart);
                    return Control.Range.End;
                }
                catch (Exception)
                {
                    return _contentControlRange != null ? _contentControlRange.EndRange : 0;
                }

            }
        }

        /// <summary>
        /// control is deleted or not
        /// </summary>
        [Browsable(false)]
        public bool Deleted
        {
            get { return MetaInfo.Deleted; }
        }


        /// <summary>
        /// Control is imported or it is local control
        /// </summary>
        [Browsable(false)]
        public bool IsImported { get; set; }


        [DefaultValue(None)]
        [TypeConverter(typeof(PropertyGridReferenceComboConverter))]
        [DisplayName("Reference")]
        [Browsable(true)]
        public string Reference
        {
            // Reports "List" when the metadata has at least one SysRef entry, otherwise None.
            get
            {
                if ((MetaInfo.SysRef != null) && (MetaInfo.SysRef.Count > 0))
                {
                    return "List";
                }


                return None;
            }
            set
            {

            }
        }

        [Browsable(false)]
        public bool InsideTable
        {
            // Asks Word whether the control's range is inside a table.
            get { return Control.Range.get_Information(WdInformation.wdWithInTable); }
        }

        [Browsable(false)]
        public virtual string ControlTag
        {
            // Returns null when Word cannot supply the tag.
            get
            {
                try
                {
                    return Control.Tag;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                Control.Tag = value;
            }
        }

        [Browsable(false)]
        public bool IsShowingPlaceholder
        {
            get
            {
                return Control.ShowingPlaceholderText;
            }
        }

        [Browsable(false)]
        public bool FalseDirty
        {
            get
            {
                // False when there is no metadata.
                return MetaInfo != null && MetaInfo.IsFalseDirty;
            }
        }

        [Browsable(false)]
        public bool IsMapped
        {
            get
            {
                // False when there is no Word control.
                if (Control == null)
                    return false;
                return Control.XMLMapping.IsMapped;
            }
        }

        [Browsable(false)]
        public bool Filled { get; set; }


        [Browsable(false)]
        public bool IsXmlGenerated
        {
            // Setting this writes the same value to WordMlExists.
            get { return _isXmlGenerated; }
            set
            {
                _isXmlGenerated = WordMlExists = value;
            }
        }

        [Browsable(false)]
        public bool WordMlExists
        {
            get
            {
                return _wordMlExists;
            }
            set
            {
                _wordMlExists = value;
            }
        }

        [Browsable(false)]
        public bool IsContentLock
        {
            get
            {
                return (Control != null && Control.LockContents);

            }
        }

        [Browsable(false)]
        public bool IsHiddenField
        {
            set
            {
                MetaInfo.IsHiddenField = value;
            }
            get
            {
                // Stored in the metadata record, so the flag travels with the control's XML
                // description.
                return MetaInfo.IsHiddenField;
            }
        }

        #endregion

        #region Instance Methods

        public void RemoveTempGroupInfo()
        {
            try
            {
                // Cuts the tag down to its first two comma parts, "G,E,T" becoming "G,E". A tag
                // with a single part throws on the second index, which is swallowed, leaving the
                // tag unchanged.
                var tag = Control.Tag.Split(',');
                var newTag = tag[0] + "," + tag[1];
                ControlTag = newTag;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes the control's range text into the data XML node at XPath. It returns early when
        /// Word keeps bindings on version 15 or later in both the running version and the
        /// document's compatibility mode. Unlike UpdateBoundDataXmlInXmlPart, there is no
        /// placeholder or cached-value check here.
        /// </summary>
        public virtual void UpdateBoundDataXml(XDocument xDocument, int officeCompatibilityVersion)
        {
            if (Repository != null && xDocument != null)
            {
                // Don't update bounding if compatibility wesion is 2013(15)
                // because 2013 will take care of updating dataxml
                if (Repository.KeepControlsBinding && Repository.OfficeVersion >= 15 && officeCompatibilityVersion >= 15)
                    return;

                var nav = new XmlNamespaceManager(new NameTable());
                if (xDocument.Root == null)
                {
                    return;
                }
                // The root's prefix is registered under the root namespace so XPath expressions
                // that use that prefix resolve.
                var prefix = xDocument.Root.GetPrefixOfNamespace(xDocument.Root.Name.Namespace);

                nav.AddNamespace(prefix, xDocument.Root.Name.NamespaceName);

                var elemToBind = xDocument.XPathSelectElement(XPath, nav);

                elemToBind.SetValue(Control.Range.Text);
                UpdateControlXml = false;

            }
        }

        public virtual void FillUserDefinedValue(string dropDownValue)
        {
        }


        /// <summary>
        /// Writes the control's value both into the data XDocument and into the Word custom XML
        /// part. It skips controls showing their placeholder, so a prompt is never stored as data.
        /// </summary>
        public virtual void UpdateBoundDataXmlInXmlPart(Microsoft.Office.Core.CustomXMLPart dataXmlPart, XDocument dataXml, int compatibilityMode)
        {
            if (Repository != null && dataXml != null)
            {
                // Don't update bounding if compatibility wesion is 2013(15)
                // because 2013 will take care of updating dataxml
                if (Repository.OfficeVersion >= 15 && compatibilityMode >= 15 && Repository.KeepControlsBinding)
                    return;

                if (Control.ShowingPlaceholderText)
                    return;
                var value = Control.Range.Text;

                if (dataXml.Root == null)
                    return;
                if (!Control.ShowingPlaceholderText)
                {
                    // A cached value is preferred over live text (a changed plain value has dropped it in
                    // SetDirtyValue). Text only counts when the placeholder is not showing.
                    var controlValue = CachedValue;
                    if (string.IsNullOrEmpty(controlValue))
                    {
                        controlValue = GetControlValue();
                    }
                    value = controlValue;
                }

                if (dataXml.Root == null)
                {
                    return;
                }

                XmlUtility.GetElementByXPath(dataXml, XPath).SetValue(value);

                // The custom XML part is queried with the prefix renamed: "/ns:root/ns:field"
                // becomes "/ns0:root/ns0:field".
                var node = XPath.Replace("/ns:", "/ns0:");
                dataXmlPart.DocumentElement.SelectSingleNode(node).Text = value;

                UpdateControlXml = false;
            }
        }

        /// <summary>
        /// Only unmapped controls snapshot their current text, which SetDirtyValue later compares
        /// against. Mapped controls keep whatever cache they had.
        /// </summary>
        public virtual void CacheControlValue(int officeVersion)
        {
            if (!IsMapped)
            {
                CachedValue = GetValue();
            }
        }
        /// <summary>
        /// Decides whether the control's XML needs rewriting. Without Word-kept bindings, during
        /// import or for an already dirty control, it flags an update and drops the caches.
        /// Otherwise unmapped controls compare cached and current text. For example, cached "abc"
        /// against current "abd" sets Dirty, which also sets UpdateControlXml.
        /// </summary>
        public virtual void SetDirtyValue()
        {
            try
            {
                if (!Repository.KeepControlsBinding || Repository.OfficeVersion < 15)
                {
                    // skip xml updation (xml updation is costly when you are moving document / group, modifying document)
                    // Set xml updation if control is new, moved (due to the grouping or normal manipulation), modified, deleted manually or non word 365
                    // Note: Do not do Dirty = true in the method SetDirty value as IsDirty turns True on group assignment
                    if (!Repository.IsTabKeyPress && !Repository.Publishing)
                    {
                        LoggingHelper.LogDebug(GetType(), "!Repository.IsTabKeyPress && !Repository.Publishing");

                        // update xml during import
                        if (Repository.ImportProcessInProgress || Dirty)
                        {
                            UpdateControlXml = true;
                            WordMlExists = false;
                            CachedValue = null;
                            return;
                        }

                    }
                }

                // Mapped controls are left alone here; their value moves through the Word binding.
                if (IsMapped)
                    return;


                var cachedValue = CachedValue;
                var value = GetValue();
                
                // Equal text, including null cache against a null value, means nothing changed.
                if (cachedValue == value)
                {
                    return;
                }
                // screen updating has been switch off to void flickering while text is changed.
                // Screen updating has been switch on after dirty value is set.
                try
                {
                    // Made screen updating false only if office version is higher than 07
                    if (Repository.OfficeVersion > 12)
                    {
                        Control.Application.ScreenUpdating = false;
                    }
                    if (MetaInfo != null)
                    {
                        // MetaInfo may not be available in repository's new functionality
                        Dirty = true;
                        // A changed value drops its cached value, as a dirty control does above, so the save
                        // writes the live text; rich text keeps its cached WordprocessingML, never its text.
                        if (!(this is RichTextContentControl)) CachedValue = null;
                    }
                    // Made screen updating true only if office version is higher than 07
                    if (Repository.OfficeVersion > 12)
                    {
                      Control.Application.ScreenUpdating = true;
                    }
                    
                }
                catch
                {
                    // Turns screen updating back on if anything above threw, so a failed update
                    // does not leave it off.
                    Control.Application.ScreenUpdating = true;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        public virtual void SetControlValueUnbinded(string value)
        {

        }

        /// <summary>
        /// Writes the cached value, or the control's text when no cache exists, into the node at
        /// XPath. A control showing its placeholder writes an empty string. It updates the
        /// XDocument only and then clears UpdateControlXml.
        /// </summary>
        public void UpdateXmlWithControlText(XDocument dataXml)
        {
            var value = string.Empty;
            if (!Control.ShowingPlaceholderText)
            {
                var controlValue = CachedValue;
                if (string.IsNullOrEmpty(controlValue))
                {
                    controlValue = GetControlValue();
                }
                value = controlValue;
            }

            if ((dataXml != null) && (dataXml.Root == null))
            {
                return;
            }
            XmlUtility.GetElementByXPath(dataXml, XPath).SetValue(value);
            UpdateControlXml = false;
        }

        /// <summary>
        /// Overridable source of the value written to XML when no cached value exists; by default
        /// it is the visible text, with the placeholder reported as empty.
        /// </summary>
        protected virtual string GetControlValue()
        {
            return GetValue();
        }

        #endregion
    }
}

/*
 * Captures a stretch of a Word document as a reusable template and can insert its repeatable row
 * or list item again later; the stretch is bounded by content controls or by a range. Each
 * template knows its first and last control, its XSD group tag, its complex type, and its parent
 * and child templates. Save walks that tree children first; each template without a QuickPart
 * computes StartRange and EndRange, temporarily rewrites control tags, mappings and values, stores
 * the range's WordOpenXML in a new QuickPart, and then puts the controls back. Parent links
 * between content controls are rebuilt from heading levels, from list levels, or from the group
 * and parent ids packed into control tags. State is shared through the repository, the quickpart
 * and hidden-field lists of _evlenoProperties, and per-instance caches that the cache and restore
 * steps use in pairs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using SmartWordInterface;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using JaltaNix.Word.TemplateLibrary;
using BuildingBlock = Microsoft.Office.Interop.Word.BuildingBlock;
using ContentControl = EVLENO.Domain.ContentControl.Xml.ContentControl;
using ContentControlListEntry = Microsoft.Office.Interop.Word.ContentControlListEntry;
using Element = EVLENO.XSD.Element;
using List = Microsoft.Office.Interop.Word.List;

namespace SmartOffice.Word.TemplateLibrary
{
    /// <summary>
    /// A dynamic template consits of one or more controls with data or not with dynamic hirearchial relation.
    /// </summary>
    public partial class DynamicTemplate
    {
        #region "Constructor"

        /// <summary>
        /// This constructor called when data need to be loaded while extracting the template
        /// </summary>
        /// <param name="firstControl">First control which forms the Template</param>
        /// <param name="lastControl">Last control which forms the Template</param>
        /// <param name="templateName">Name of the template</param>
        /// <param name="xsdElemet">Element from XSD of the Firstcontrol</param>
        /// <param name="complexType">ComplexType from XSD Element</param>
        /// <param name="evlenoProperties">EVLENOProperties Containing Template Guid, Buildigblocks etc.</param>
        public DynamicTemplate(BaseContentControl firstControl, BaseContentControl lastControl,
                               string templateName, Element xsdElemet, ComplexType complexType,
                               EVLENOProperties evlenoProperties, ContentControlRepository repository)
        {
            Repository = repository;
            _firstControl = firstControl;
            _lastControl = lastControl;
            _templateName = templateName;
            _element = xsdElemet;
            _complexType = complexType;
            _evlenoProperties = evlenoProperties;
            // The document is the one active in the first control's application, so this
            // constructor assumes the controls belong to the document that is active when it runs.
            _document = _firstControl.Control.Application.ActiveDocument;
            // _groupTag is read from the first control's own element, not from xsdElemet.
            // _repeatableQPName then becomes, for example, "Order" + "Repeatable" =
            // "OrderRepeatable", the XsdTag under which the repeatable row or list item quickpart
            // is stored.
            XsdTag xsdTag = new XsdTag(_firstControl.Element);
            _groupTag = xsdTag.GroupTag;
            _repeatableQPName = _groupTag + Repeatable;
        }

        /// <summary>
        /// This constructor is called when initially the Template is created
        /// </summary>
        /// <param name="range">Range Of the Selected Template</param>
        /// <param name="templateName">Name of the Template</param>
        /// <param name="complexType">ComplexType from the XSD element</param>
        /// <param name="activeDocument">Current Instance of the Document</param>
        /// <param name="evlenoProperties">EVLENOProperties Containing Template Guid, Buildigblocks etc.</param>
        public DynamicTemplate(Range range, string templateName, ComplexType complexType,
                               Document activeDocument, string xsdTag, EVLENOProperties evlenoProperties, ContentControlRepository repository)
        {
            Repository = repository;
            // Storing the selection bounds here makes StartRange return _startRange (any value of
            // 0 or more) and EndRange return _endRange (any value above 0) without reading
            // controls. This constructor leaves _firstControl and _lastControl null, and
            // CreateRepeatable later fills them from the controls inside the range.
            _startRange = range.Start;
            _endRange = range.End;
            _templateName = templateName;
            _complexType = complexType;
            _document = activeDocument;
            // Here the group tag is passed in directly instead of being derived from a control's
            // element.
            _groupTag = xsdTag;
            _evlenoProperties = evlenoProperties;
            _repeatableQPName = _groupTag + Repeatable;
        }

        /// <summary>
        /// This constructor is called while extracting the template
        /// </summary>
        /// <param name="quickPart">quickpart loaded from he SmartPart property</param>
        /// <param name="buildingBlock">Buildingblock loaded from attach template</param>
        /// <param name="activeDocument">Active Word document </param>
        /// <param name="templateGuid">Guid of the Root template of a document</param>
        public DynamicTemplate(QuickPart quickPart, BuildingBlock buildingBlock, Document activeDocument, string templateGuid, EVLENOProperties evlenoProperties, ContentControlRepository repository)
        {
            // Rebuilds a template from a stored quickpart: the group tag and name come from the
            // quickpart, and _buildingBlock is the block found in the attached template.
            // VerifyBuildingBlockIdInPropertyXml can later drop that block when its ID differs
            // from QuickPart.Id.
            QuickPart = quickPart;
            Repository = repository;
            _buildingBlock = buildingBlock;
            _groupTag = QuickPart.XsdTag;
            _templateName = quickPart.Name;
            _document = activeDocument;
            // _templateGuid is the building block category name that FindBuildingBlock searches.
            // The other constructors leave it empty until Save sets it to the document GUID.
            _templateGuid = templateGuid;
            _evlenoProperties = evlenoProperties;
            _repeatableQPName = _groupTag + Repeatable;
            if (QuickPart != null)
            {
                _keepDefaultValues = QuickPart.KeepDefaultValues;
            }
        }

        #endregion

        #region "Private Variables"

        /// <summary>
        /// Suffix appended to the group tag to form the XsdTag of the repeatable quickpart.
        /// </summary>
        protected const string Repeatable = "Repeatable";
        private readonly string _templateName;
        private readonly Element _element;
        private ComplexType _complexType;
        private readonly Document _document;
        private Range _headingRange = null;
        private string _templateGuid = string.Empty;
        private readonly EVLENOProperties _evlenoProperties;
        private DynamicTemplate _parentTemplate;
        /// <summary>
        /// Starts as an empty list; AddChildTemplate recreates it if Templates has been set to
        /// null.
        /// </summary>
        private List<DynamicTemplate> _childTemplates = new List<DynamicTemplate>();
        // Child templates extracted for a particular template
        public BuildingBlock _buildingBlock; // BuildingBlock associated with this template
        private BuildingBlock _repeatableBuildingBlock; //// BuildingBlock associated with Repeatable Quickpart
        protected string _groupTag; //// GroupTag tag is the Group Id of the first control and is also knows as xsdgroup tag
        /// <summary>
        /// -1 means the start is not yet known. StartRange computes the start on demand and caches
        /// it only on its paragraph-start path.
        /// </summary>
        private int _startRange = -1; // Starting Range Of the Dynamic Template
        /// <summary>
        /// EndRange treats any value of 0 or below as unknown, so only the range-based constructor
        /// gives it a cached value.
        /// </summary>
        protected int _endRange = -1; // Ending Ranbge of the Dynamic Template
        public const string NoDataExistsForSmartParts = "No data exists for Smart Parts";
        protected string _repeatableQPName = string.Empty; // Name of the Repeatable Quickpart
        protected QuickPart _repeatableQP = null; // The Repeatable Quickpart in case of tabular or ordered lists
        protected string _wordMl = string.Empty; // Wordml of Template Saved
        protected string _repeatablewordMl = string.Empty; // Wordml of Repeatable Quickpart
        protected bool _keepDefaultValues = false;
        private int _wordMLRangeStart = 0;  // Starting range of the smart part while doing a save
        private int _wordMLRangeEnd = 0; // End Range of th seleceted Smart Part while doing  a save
        /// <summary>
        /// CacheControlState fills this with each control's text, XPath, hyperlink Uri and mapping
        /// flag before that state is stripped, and RestoreControlState reads it back. An entry for
        /// a control that is already present is not overwritten.
        /// </summary>
        private readonly Dictionary<BaseContentControl, DtoForSmartPart> _xpathDict = new Dictionary<BaseContentControl, DtoForSmartPart>();
        /// <summary>
        /// Holds the original list entries of system-field dropdowns and comboboxes.
        /// CacheControlState saves them before clearing and refilling the list, and
        /// RestoreControlState adds them back.
        /// </summary>
        private readonly Dictionary<BaseContentControl, List<string>> listValues = new Dictionary<BaseContentControl, List<string>>();
        /// <summary>
        /// Static exception objects shared by all templates. CheckValidSelection throws Excep and
        /// CheckSiblingTemplates throws ExcepSibling, so every throw reuses the same instance.
        /// </summary>
        private static readonly SmartOfficeException Excep = new MultipleGroupException("More than one occurance of same group is not allowed for Smart Part");
        private static readonly SmartOfficeException ExcepSibling = new MultipleGroupException("Sibling level workitem is not allowed in Selection based smartpart");

        #endregion

        #region "Public Properties"

        /// <summary>
        /// The Default Value whether the MS Word Content Controls inside this template will have default value or not.
        /// </summary>
        public bool KeepDefaultValues
        {
            get
            {
                // With no QuickPart the getter reports false, whatever _keepDefaultValues holds.
                return QuickPart != null && QuickPart.KeepDefaultValues;
            }
            protected internal set
            {
                if (QuickPart != null)
                {
                    QuickPart.KeepDefaultValues = value;
                }
                else
                {
                    _keepDefaultValues = true;
                }
            }
        }

        /// <summary>
        /// Total number of paragraphs inclduing the smart part
        /// </summary>
        public int? ParagraphCount { get; set; }


        /// <summary>
        /// Start Range Of the Smart Part
        /// </summary>
        public int StartRange
        {
            get
            {
                // A cached value, from the range constructor or from an earlier paragraph-start
                // computation, takes precedence over every control-based lookup.
                if (_startRange >= 0)
                {
                    return _startRange;
                }

                try
                {
                    if (_firstControl != null)
                    {
                        // The style of the first control's paragraph decides whether to search for
                        // a heading above it: a paragraph whose style name starts with "Heading"
                        // is not searched from. A paragraph with no readable style gives an empty
                        // name and so triggers the search.
                        var htmlStyle = _firstControl.Control.Range.ParagraphFormat.get_Style() as Microsoft.Office.Interop.Word.Style;
                        string styleName = string.Empty;
                        if (htmlStyle != null) styleName = htmlStyle.NameLocal;
                        if (!styleName.StartsWith("Heading"))
                        {
                            try
                            {
                                // Errors from the heading search are logged and ignored, so
                                // StartRange still falls back to the table start or the paragraph
                                // start.
                                FindTemplateHeading();
                            }
                            catch (Exception e)
                            {
                                LoggingHelper.LogException(GetType(), e);
                            }
                        }
                    }

                    // When a heading range is known and the repository has no control for it, the
                    // template starts at the heading. The arithmetic reduces to
                    // _headingRange.Start: with the first control at 120 and the heading at 100,
                    // diff is 20 and 120 - 20 returns 100. This value is not cached.
                    if (_headingRange != null && Repository.GetBaseContentControl(_headingRange) == null && _firstControl != null)
                    {
                        int diff = _firstControl.StartRange - _headingRange.Start;
                        return _firstControl.StartRange - diff;
                    }


                    // CheckIfInsideTable may set _headingRange to a table whose first row has no
                    // content controls, which makes a table header row part of the template.
                    CheckIfInsideTable();
                    // The same reduction as above applies: the returned start is the start of the
                    // heading or table range, used when that range holds no Word content controls.
                    if (_headingRange != null && _headingRange.ContentControls.Count == 0)
                    {
                        int diff = _firstControl.StartRange - _headingRange.Start;
                        return _firstControl.StartRange - diff;
                    }
                    // Otherwise the template starts at the beginning of the first control's
                    // paragraph, so text before the control on that line is included. This is the
                    // only path that caches _startRange.
                    if (_firstControl != null)
                    {
                        var para = _firstControl.Control.Range.Paragraphs.Cast<Paragraph>().FirstOrDefault();
                        if (para != null)
                        {
                            _startRange = para.Range.Start;
                        }
                    }
                    // Returns -1 when there is no cached value and no first control with a
                    // paragraph.
                    return _startRange;
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
        }

        /// <summary>
        /// End Range of he Smart Part
        /// </summary>
        public virtual int EndRange
        {
            get
            {
                // Only a positive _endRange, which only the range constructor sets, is returned
                // directly; otherwise the end is recomputed on every call.
                if (_endRange > 0)
                {
                    return _endRange;
                }
                try
                {
                    // With no last control, the end is two characters past the first control: a
                    // control ending at 150 gives 152.
                    if (_lastControl == null)
                    {
                        return _firstControl.EndRange + 2;
                    }

                    // Normally the template ends at the end of the last control's last paragraph.
                    var paraLast = _lastControl.Control.Range.Paragraphs.Last.Range;
                    int endRange = paraLast.End;
                    try
                    {
                        // For a nested list item (level 2 or deeper), the paragraph range is
                        // collapsed to its end and the end of the first paragraph from there is
                        // used instead. Errors while reading list formatting are ignored and keep
                        // the paragraph end.
                        if (paraLast.ListFormat.ListLevelNumber > 1)
                        {
                            paraLast.Collapse(WdCollapseDirection.wdCollapseEnd);
                            endRange = paraLast.Paragraphs.First.Range.End;
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    // When the last control is a rich text control, the template ends one
                    // character past that control instead of at its paragraph end.
                    return _lastControl is RichTextContentControl ? _lastControl.EndRange + 1 : endRange;


                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The group tag of this template
        /// </summary>
        public string GoupXsdTag
        {
            get
            {
                return _groupTag;
            }
        }

        /// <summary>
        /// Name of the template
        /// </summary>
        public string Name
        {
            get { return _templateName; }
        }

        /// <summary>
        /// Whether the Smart Part is repeatable or not
        /// </summary>
        public bool Repeated
        {
            get
            {
                // True when _evlenoProperties holds a quickpart whose XsdTag is the group tag plus
                // "Repeatable". DeleteTemplate checks this flag before it removes the repeatable
                // building block and quickparts too.
                return _evlenoProperties.QuickParts.Exists(qp => qp.XsdTag == _repeatableQPName);
            }

        }

        /// <summary>
        /// The Repeatable Quickpart in case of tabular or ordered lists
        /// </summary>
        public QuickPart RepeatableQp
        {
            get
            {
                // Looked up again on every read, so it reflects quickparts that CreateRepeatable
                // or DeleteTemplate add or remove. The result is also kept in _repeatableQP and is
                // null when no repeatable quickpart exists.
                _repeatableQP = _evlenoProperties.QuickParts.Find(qp => qp.XsdTag == _repeatableQPName);
                return _repeatableQP;
            }
        }

        /// <summary>
        /// List of child dynamic templates
        /// </summary>
        public List<DynamicTemplate> Templates
        {
            get { return _childTemplates; }
            set { _childTemplates = value; }
        }

        /// <summary>
        /// First Control Of the Dynamic Template
        /// </summary>
        internal BaseContentControl FirstControl
        {
            get { return _firstControl; }
            set { _firstControl = value; }
        }

        /// <summary>
        /// Parent Template of the Dynamic Template
        /// </summary>
        public DynamicTemplate ParentTemplate
        {
            get { return _parentTemplate; }
            internal set
            {
                _parentTemplate = value;
            }
        }

        /// <summary>
        /// Last Control  of  the Dynamic Template
        /// </summary>
        public BaseContentControl LastControl
        {
            get { return _lastControl; }
            set { _lastControl = value; }
        }

        /// <summary>
        /// XSD Element of the Dynamic Template
        /// </summary>
        internal Element Element
        {
            get { return _element; }
        }

        /// <summary>
        /// Quickpart associated with this Dynamic Template
        /// </summary>
        public QuickPart QuickPart { get; internal set; }

        /// <summary>
        /// ComplexType from the XSD element
        /// </summary>
        public ComplexType ComplexType
        {
            get { return _complexType; }
            set { _complexType = value; }
        }

        /// <summary>
        /// Returns the attached template for this Dynamic Template
        /// </summary>
        private Template AttachTemplate
        {
            get
            {
                if (Repository == null || _document == null)
                {
                    return null;
                }
                Template attachedTemplate;
                // Documents not based on a smart template keep their quickparts in the Normal
                // template; all others use the document's attached template.
                if (Repository.IsNonSmartTemplateBasedDocument)
                {
                    attachedTemplate = _document.Application.NormalTemplate;

                }
                else
                {
                    attachedTemplate = _document.get_AttachedTemplate() as Template;
                }
                return attachedTemplate;
            }
        }

        /// <summary>
        /// Check if the Building block Exist for this smart part Template
        /// </summary>
        public bool IsBuildingBlockExist
        {
            get
            {
                // Looks up a building block named after the group tag; FindBuildingBlock also
                // requires the category and the ID to match.
                return FindBuildingBlock(GoupXsdTag) != null;
            }
        }

        #endregion
        #region "Public Methods"

        #region "save Method"
        //*****************************************************************************************************
        /// <summary>
        /// To Check Whether Sibling Templates are Selected or Not .
        /// If Yes  the Template is invalid , 
        /// Only  an Parent and Child Relationship is Supported
        /// </summary>
        public void CheckSiblingTemplates()
        {

            // Only a parent-child relation may appear in a selection. Controls in the template's
            // range are grouped by GroupId, and for each group, controls of other groups that
            // share its ParentId are collected as siblings.
            var range = _document.Range(StartRange, EndRange);
            var isValidSelection = true;
            var baseContentControls = Repository.GetRangeContentControls(range);
            var baseContentGroups = baseContentControls.GroupBy(cc => cc.GroupId).ToList();
            var siblingBaseContentControls = new List<BaseContentControl>();
            foreach (var baseContentControl in baseContentGroups)
            {
                var firstControl = baseContentControl.FirstOrDefault();
                var currentSiblings = baseContentControls.FindAll(cc => firstControl != null && cc.GroupId != firstControl.GroupId && cc.ParentId == firstControl.ParentId);
                if (currentSiblings.Any())
                {
                    siblingBaseContentControls.AddRange(currentSiblings);
                }
            }
            // Only the first sibling group is checked, because the loop breaks after it. The
            // selection stays valid when the range also holds that group's parent, meaning a
            // control whose GroupId equals the sibling's ParentId. Example: two item groups under
            // parent P are accepted only if a control of group P lies in the range too.
            foreach (var baseContentControl in siblingBaseContentControls.GroupBy(cc => cc.GroupId).ToList())
            {
                var firstControl = baseContentControl.FirstOrDefault();
                if (firstControl == null) continue;
                isValidSelection = baseContentControls.Exists(cc => cc.GroupId == firstControl.ParentId);
                break;
            }
            // With no siblings, isValidSelection stays true and nothing is thrown.
            if (!isValidSelection)
            {
                throw ExcepSibling;
            }
        }
        /// <summary>
        /// Among the tables in the first control's range, looks for one that starts before the
        /// control, has more than one row and has no content controls in its first row. That
        /// table's range goes into _headingRange, so StartRange can begin at the header row. Only
        /// the first such table is taken, and any interop error leaves _headingRange unchanged.
        /// </summary>
        private void CheckIfInsideTable()
        {
            try
            {
                //Check if table exists before the control inside word and if yes set start range 
                //to the starting of the table itself
                var range = _firstControl.Control.Range;
                var tables = range.Tables;
                if (tables.Count > 0)
                {
                    int firstControlRange = _firstControl.Control.Range.Start;
                    foreach (Table table in tables)
                    {
                        if (table.Range.Start < firstControlRange && table.Rows.Count > 1 && table.Rows[1].Range.ContentControls.Count == 0)
                        {
                            _headingRange = table.Range;
                            break;
                        }
                    }
                }
            }
            catch
            {
                // Ignored
            }
        }

        /// <summary>
        /// Insert Template inside this template
        /// </summary>
        /// <param name="dynamicTemplate"></param>
        public void AddChildTemplate(DynamicTemplate dynamicTemplate)
        {
            #region "Logging Code"
            var operationGuid = LoggingHelper.LogOperationStart(GetType(), "AddChildTemplate"); //For logging Purpose
            #endregion
            if (_childTemplates == null)
            {
                _childTemplates = new List<DynamicTemplate>();
            }
            // Children are unique by group tag. If a child with the same tag exists and both start
            // positions are known, the new template is dropped when it starts later than the
            // existing one. Otherwise the existing child is removed and the new one added. Reading
            // StartRange here may query the document.
            if (_childTemplates.Exists(childTemp => childTemp.GoupXsdTag == dynamicTemplate.GoupXsdTag))
            {
                //ALready exists

                #region "Logging Code"
                LoggingHelper.Log(GetType(), "ChildTemplate already exists");
                LoggingHelper.LogOperationEnd(GetType(), operationGuid, "AddChildTemplate");
                #endregion

                //get the existing control
                var control = _childTemplates.Find(childTemp => childTemp.GoupXsdTag == dynamicTemplate.GoupXsdTag);
                if (control != null)
                {
                    // check whether the current dynamictemplate qp actually falls within the existing qp range, we will delete and re add the qp
                    if (control.StartRange != -1 && dynamicTemplate.StartRange != -1
                        && dynamicTemplate.StartRange > control.StartRange)
                    {
                        return;
                    }

                    _childTemplates.Remove(control);
                }


            }
            _childTemplates.Add(dynamicTemplate);
            // This back link lets SetParentForChildTemplate reach the parent's complex type from
            // the child.
            dynamicTemplate.ParentTemplate = this;
            #region "Logging Code"
            LoggingHelper.LogOperationEnd(GetType(), operationGuid, "AddChildTemplate");
            #endregion
        }

        /// <summary>
        /// Remove Child Template from this Dynamic template
        /// </summary>
        /// <param name="childTemplate"></param>
        internal void RemoveChildTemplate(DynamicTemplate childTemplate)
        {
            // Removal is by reference; a null argument or a null list is ignored.
            if (Templates == null || childTemplate == null)
            {
                return;
            }
            Templates.Remove(childTemplate);
        }

        /// <summary>
        /// Sets ParentId on the repository's cached controls, which hold the controls of a freshly
        /// inserted template. When the template has a parent template, the parent group is searched
        /// in the document by heading level or list level. Otherwise the parent ids packed into the
        /// control tags are used. All exceptions are logged and swallowed, so a failure keeps
        /// whatever ParentId values were set before it.
        /// </summary>
        public void SetParentForChildTemplate(ContentControlRepository repository,
                                            DynamicTemplate dynamicTemplate)
        {
            try
            {
                if (repository == null || dynamicTemplate == null)
                {
                    return;
                }
                //To remmber the parent id of the newly inserted raplicated control
                List<BaseContentControl> cacheContentControls = repository.CachedControls();
                // Ordering by position makes the first non-hidden entry below the earliest visible
                // control of the inserted block; hidden controls have no place in the document to
                // measure from.
                var cachedControls = cacheContentControls.OrderBy(cc => cc.StartRange);

                //Now the actual code will start whic will determine the parent template at any point in time
                if (cachedControls.Count() > 0 && dynamicTemplate.ParentTemplate != null)
                {
                    BaseContentControl firstChildControl = null;
                    foreach (BaseContentControl t in cachedControls)
                    {
                        if (!(t is HiddenContentControl))
                        {
                            firstChildControl = t;
                            break;
                        }
                    }

                    bool childInQueyBlock = false;
                    string childQueryBlockId = string.Empty;
                    var childHeading = 0;
                    if (firstChildControl != null && firstChildControl.Control != null)
                    {
                        //Figure out the exact heading of first child inside word control, to skip all the lower heading level controls only 
                        // to be considered 

                        childHeading = GetControlImmediateHeading(firstChildControl.Control.Range);

                        // The child's heading level, taken from its own paragraph or from the
                        // nearest heading above it, is the reference for finding a parent exactly
                        // one level higher. Inside a query block, parents are searched only among
                        // controls of the same enclosing content control, identified by its ID.
                        childInQueyBlock = firstChildControl.InsideQueryBlock;
                        if (childInQueyBlock)
                        {
                            childQueryBlockId = firstChildControl.Control.ParentContentControl.ID;
                        }
                    }

                    ComplexType parentComplexType = dynamicTemplate.ParentTemplate.ComplexType;

                    if (parentComplexType != null)
                    {
                        // A candidate parent must have the parent template's complex type, end
                        // before the child starts, sit at a heading level exactly one above the
                        // child's, and not be inside a table. Example: a child under a Heading 3
                        // matches parent controls whose nearest heading is a Heading 2. Inside a
                        // query block the candidate must also belong to another group and share
                        // the child's query block.
                        var immediateParents = childInQueyBlock ? repository.BaseContentControls.FindAll(cc =>
                       {
                           if (cc.Control != null && cc.GroupId != firstChildControl.GroupId && cc.InsideQueryBlock &&
                               cc.Control.ParentContentControl.ID == childQueryBlockId)
                           {
                               if (cc.Element.ComplexType == parentComplexType && cc.Control != null &&
                                     cc.EndRange < firstChildControl.StartRange)
                               {
                                   if (childHeading - GetControlImmediateHeading(cc.Control != null ? cc.Control.Range : null) == 1)
                                   {
                                       //safe check to exclude controls that exist within the same table as that of the child.
                                       return cc.Control != null && !(bool)cc.Control.Range.Information[WdInformation.wdWithInTable];
                                   }
                               }
                               return false;
                           }
                           return false;
                       }) : repository.BaseContentControls.FindAll(cc =>
                       {
                           if (cc.Control != null && !cc.InsideQueryBlock && firstChildControl != null)
                           {
                               if (cc.Element.ComplexType == parentComplexType && cc.Control != null &&
                                    cc.EndRange < firstChildControl.StartRange)
                               {
                                   if (childHeading - GetControlImmediateHeading(cc.Control != null ? cc.Control.Range : null) == 1)
                                   {
                                       //safe check to exclude controls that exist within the same table as that of the child.
                                       return cc.Control != null && !(bool)cc.Control.Range.Information[WdInformation.wdWithInTable];
                                   }
                               }
                               return false;
                           }
                           return false;
                       });

                        // When no heading-based parent is found, the search is repeated with list
                        // levels, so a child at list level 2 matches parent controls at level 1.
                        // childHeading now holds the list level, and inside a query block the
                        // candidate's QuerBlockId is compared.
                        if (immediateParents.Count == 0 && firstChildControl != null && firstChildControl.Control != null)
                        {
                            childHeading = GetControlImmediateBulletLevel(firstChildControl.Control.Range);
                            immediateParents = childInQueyBlock ? repository.BaseContentControls.FindAll(cc => cc.Control != null && cc.GroupId != firstChildControl.GroupId && cc.InsideQueryBlock && cc.QuerBlockId == childQueryBlockId && (cc.Element.ComplexType == parentComplexType && cc.EndRange < firstChildControl.StartRange && childHeading - GetControlImmediateBulletLevel(cc.Control != null ? cc.Control.Range : null) == 1)) :
                                repository.BaseContentControls.FindAll(cc => !cc.InsideQueryBlock && cc.Control != null && (cc.Element.ComplexType == parentComplexType && cc.EndRange < firstChildControl.StartRange && childHeading - GetControlImmediateBulletLevel(cc.Control != null ? cc.Control.Range : null) == 1));
                        }
                        // Candidates are ordered from the latest start backwards and then grouped
                        // by GroupId, so the first group is the parent group closest above the
                        // child.
                        var baseContentControlGroups = immediateParents.OrderByDescending(cc => cc.Control.Range.Start).GroupBy(cc => cc.GroupId).Distinct();
                        var immediateParentGroup = baseContentControlGroups.FirstOrDefault();
                        // If every control of that parent group sits in a table, the row number
                        // comes from the first parent control that reports a row above 0. Only
                        // cached controls in that same row get the group as parent;
                        // parentRowNumber stays 0 when no parent control reports a row.
                        if (immediateParentGroup != null && immediateParentGroup.All(cc => cc.InsideTable))
                        {
                            int parentRowNumber = 0;
                            foreach (var baseContentControl in immediateParentGroup)
                            {
                                var intValue = baseContentControl.Control != null ? (int)baseContentControl.Control.Range.Information[WdInformation.wdStartOfRangeRowNumber] : 0;
                                if (intValue > 0)
                                {
                                    parentRowNumber = intValue;
                                    break;
                                }
                            }
                            cacheContentControls.ForEach(cc => { if (cc.Control != null && (int)cc.Control.Range.Information[WdInformation.wdStartOfRangeRowNumber] == parentRowNumber) { cc.ParentId = immediateParentGroup.Key; } });
                        }
                        else
                        {
                            // Otherwise every cached control gets the nearest parent group's key;
                            // when no group was found, the ParentId values are left as they are.
                            // SetParentWithinList then derives ParentId from the tags again when
                            // the block holds more than one group.
                            cacheContentControls.ForEach(cc =>
                                                             {
                                                                 if (immediateParentGroup != null)
                                                                 {
                                                                     cc.ParentId = immediateParentGroup.Key;
                                                                 }
                                                             });
                            SetParentWithinList(cacheContentControls);
                        }
                    }
                }
                else
                {
                    // Without a parent template, or with no cached controls, the hierarchy comes
                    // from the tags. Tag part 2 holds a control's group id and part 3 its parent's
                    // group id, as written by SetGroupAndParentIdInControls.
                    var baseContentControlGroups = cacheContentControls.OrderByDescending(cc => cc.GroupId).Distinct();
                    var containsQueryBlockControls = false;
                    List<string> queryBlockControlIds = new List<string>();
                    foreach (var baseContentControl in cacheContentControls)
                    {
                        var tags = baseContentControl.ControlTag.Split(',');
                        if (tags.Length > 2)
                        {
                            var queryBlockControlId = tags[2];
                            queryBlockControlIds.Add(queryBlockControlId);
                        }
                    }
                    // containsQueryBlockControls becomes true when a cached control names, in tag
                    // part 3, a group id found in tag part 2 of the cached controls, meaning the
                    // inserted block nests one group inside another.
                    foreach (var baseContentControl in cacheContentControls)
                    {
                        var tags = baseContentControl.ControlTag.Split(',');
                        if (tags.Length > 3)
                        {
                            var queryBlockParentControlId = tags[3];
                            if (queryBlockControlIds.Contains(queryBlockParentControlId))
                            {
                                containsQueryBlockControls = true;
                                break;
                            }
                        }
                    }
                    // A template that already has children and holds no such nesting keeps its
                    // current ParentId values.
                    if (dynamicTemplate._childTemplates != null && dynamicTemplate._childTemplates.Count > 0 && !containsQueryBlockControls)
                    {
                        return;
                    }
                    // Each cached control whose complex type differs from the template's own is
                    // passed, by its range, to
                    // HierarchyCreationBusinessLogic.SetParentSelectionControls. Errors are
                    // ignored control by control.
                    var hierarchyCreation = new HierarchyCreationBusinessLogic(repository, null);
                    foreach (var baseContentControl in baseContentControlGroups)
                    {
                        try
                        {
                            if (baseContentControl.Element.ComplexType == dynamicTemplate.ComplexType)
                            {
                                continue;
                            }
                            if (baseContentControl.Control != null)
                            {
                                hierarchyCreation.SetParentSelectionControls(baseContentControl.Control.Range);
                            }
                        }
                        catch
                        {
                            // Ignored
                        }

                    }
                    // Finally the parent ids found in the tags are applied to controls nested
                    // inside the block, and hidden fields may be added for the first nested
                    // control.
                    SetParentWithinList(cacheContentControls, dynamicTemplate);
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }


        }

        /// <summary>
        /// Set the parent id of the layered list controls, so that the correct hierarchy can be found
        /// </summary>
        /// <param name="cacheContentControls"></param>
        /// <param name="dynamicTemplate"></param>
        private void SetParentWithinList(List<BaseContentControl> cacheContentControls, DynamicTemplate dynamicTemplate = null)
        {
            // A block with a single group has no internal hierarchy, so nothing is changed.
            var baseContentGroups = cacheContentControls.GroupBy(cc => cc.GroupId).ToList();
            if (baseContentGroups.Count() == 1)
            {
                return;
            }
            List<BaseContentControl> controlsWithParents = new List<BaseContentControl>();
            foreach (var baseCc in cacheContentControls)
            {
                // Each control's ParentId is rebuilt from its tag: part 3 names the parent's group
                // id, and the parent is the cached control whose part 2 equals it. Example: tags
                // "t,x,G2,G1" and "t,y,G1" give the first control the second control's GroupId as
                // ParentId. A tag with three or fewer parts, or a parent that is not cached,
                // clears ParentId.
                var tags = baseCc.ControlTag.Split(',');
                if (tags.Length <= 3) { baseCc.ParentId = string.Empty; }
                else
                {
                    var parentId = tags[3];
                    var parent = cacheContentControls.Find(baseCc2 =>
                    {
                        var tags2 = baseCc2.ControlTag.Split(',');
                        if (tags2.Length > 2 && tags2[2] == parentId)
                        {
                            return true;
                        }
                        return false;
                    });
                    if (parent != null)
                    {
                        baseCc.ParentId = parent.GroupId;
                        controlsWithParents.Add(baseCc);
                    }
                    else
                    {
                        baseCc.ParentId = string.Empty;
                    }
                }

            }
            bool defaultValue = false;
            // The "DefaultValue" app setting is parsed with bool.TryParse, so an absent or
            // unparsable value counts as false.
            bool.TryParse(ConfigurationManager.AppSettings.Get("DefaultValue"), out defaultValue);
            // Only the first control that found a parent is used for hidden fields.
            // AddChildLevelHiddenFields returns at once when dynamicTemplate is null, as it is
            // when SetParentWithinList is called with one argument.
            if (defaultValue && controlsWithParents.Count > 0)
            {
                var controlWithParent = controlsWithParents.FirstOrDefault();
                // Hidden Fields for child controls
                AddChildLevelHiddenFields(controlWithParent, Repository, dynamicTemplate);
            }


        }

        /// <summary>
        /// Add Hidden lazy load hidden controls to th cached control collection
        /// </summary>
        /// <param name="cacheContentControl"></param>
        /// <param name="repository"></param>
        // ReSharper disable once UnusedParameter.Local
        private void AddChildLevelHiddenFields(BaseContentControl cacheContentControl, ContentControlRepository repository, DynamicTemplate dynamicTemplate)
        {
            try
            {
                // A null argument ends the method without any change.
                if (cacheContentControl == null || repository == null || dynamicTemplate == null)
                {
                    return;
                }
                if (cacheContentControl != null)
                {
                    string groupTag = cacheContentControl.MetaInfo.XsdGroupTag;
                    HiddenFields hiddenFields = null;
                    // The hidden-field set used is the first one that lists an entry with this
                    // control's XsdGroupTag.
                    foreach (HiddenFields hfc in repository.EvlenoProperty.HiddenFieldsCollection)
                    {
                        if (hfc.HiddenFieldsCollection.Exists(cc => cc.XsdGroupTag == groupTag))
                        {
                            hiddenFields = hfc;
                            break;
                        }
                    }

                    if (hiddenFields != null)
                    {
                        foreach (ContentControl contentControl in
                                        hiddenFields.HiddenFieldsCollection)
                        {
                            //creating guid from the Guid , the hidden field's xsd tag and the control id the
                            //hidden field is attached to.
                            string groupId = cacheContentControl.GroupId;
                            // A control without a GroupId takes its group id from tag part 2, when
                            // the tag has more than two parts.
                            if ((cacheContentControl.ControlTag != null) && String.IsNullOrEmpty(groupId))
                            {
                                string[] t = cacheContentControl.ControlTag.Split(',');
                                if (t.Count() > 2)
                                {
                                    groupId = t[2];
                                }
                            }

                            //lazy load logic starts
                            
                            string controlTag = repository.TemplateGuid + "," + contentControl.XsdTag + "," + groupId;
                            // The new hidden control's tag joins TemplateGuid, the hidden field's
                            // XsdTag and the group id with commas. An entry whose XsdTag has no
                            // schema element is skipped.
                            Element element = repository.EvlenoSchema.GetElementByXsdTag(contentControl.XsdTag);
                            if (element != null)
                            {
                                // Each hidden control gets a fresh GUID as Id and copies the
                                // source control's GroupId and ParentId. It is then added both to
                                // the cached controls and to the repository.
                                BaseContentControl currentControl = ContentControlFactory.CreateHiddenControl(element);
                                currentControl.MetaInfo.Id = Guid.NewGuid().ToString();
                                currentControl.ControlTag = controlTag;
                                currentControl.XsdTag = contentControl.XsdTag;
                                currentControl.MetaInfo.DefaultValue = contentControl.DefaultValue;
                                currentControl.MetaInfo.GroupId = cacheContentControl.GroupId;
                                currentControl.MetaInfo.ParentId = cacheContentControl.ParentId;
                                repository.AddCachedControl(currentControl);
                                repository.Add(currentControl);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed, so some hidden controls may already have been
                // added when a later one fails.
                LoggingHelper.LogException(GetType(), exc);
            }
        }

        /// <summary>
        /// Create the hidden fields for all the chldcontrols of this table
        /// </summary>
        private void AddHiddenFieldsWithSmartPart()
        {
            try
            {
                // Creates one hidden control for each entry of the hidden-field set registered
                // under this template's QuickPart XsdTag, all attached to the first cached
                // control's group.
                var cachedBaseContentControls = Repository.CachedControls();

                if (Repository.EvlenoProperty.HiddenFieldsCollection != null && Repository.EvlenoProperty.HiddenFieldsCollection.Count > 0)
                {
                    var hiddenFields = Repository.EvlenoProperty.HiddenFieldsCollection.Find(hfc => hfc != null && !string.IsNullOrEmpty(hfc.XsdTag) && hfc.XsdTag == QuickPart.XsdTag);
                    if (hiddenFields != null)
                    {
                        foreach (var contentControl in hiddenFields.HiddenFieldsCollection)
                        {
                            try
                            {
                                // The first cached control supplies the group and parent ids; when
                                // its GroupId is empty, they come from tag parts 2 and 3 instead.
                                var baseCc = cachedBaseContentControls.FirstOrDefault();
                                if (baseCc != null)
                                {
                                    var groupId = baseCc.GroupId;
                                    var parentGroupelementId = baseCc.ParentId;
                                    if (baseCc.ControlTag != null && string.IsNullOrEmpty(groupId))
                                    {
                                        var tags = baseCc.ControlTag.Split(',');
                                        if (tags.Count() > 2)
                                        {
                                            groupId = tags[2];
                                        }
                                        if (tags.Count() > 3)
                                        {
                                            parentGroupelementId = tags[3];
                                        }

                                    }
                                    //creating guid from the Guid , grouptag of smart part and the control id the
                                    //hidden field is attached to.
                                    var guid = Repository.TemplateGuid + "," + contentControl.XsdTag + "," + groupId;
                                    // The tag joins TemplateGuid, XsdTag and group id, plus the
                                    // parent id when one is known, for example "g,tag,G5,G1".
                                    if (!string.IsNullOrEmpty(parentGroupelementId))
                                    {
                                        guid += "," + parentGroupelementId;
                                    }
                                    var element = Repository.EvlenoSchema.GetElementByXsdTag(contentControl.XsdTag);
                                    if (element != null)
                                    {
                                        var createdControl = ContentControlFactory.CreateHiddenControl(element);
                                        createdControl.MetaInfo.Id = Guid.NewGuid().ToString();
                                        createdControl.XsdTag = contentControl.XsdTag;
                                        createdControl.ControlTag = guid;
                                        createdControl.MetaInfo.DefaultValue = contentControl.DefaultValue;
                                        createdControl.MetaInfo.GroupId = baseCc.GroupId;
                                        createdControl.MetaInfo.ParentId = baseCc.ParentId;
                                        // Unlike in AddChildLevelHiddenFields, the control is
                                        // added only to the repository and not to the cached
                                        // controls.
                                        Repository.Add(createdControl);
                                    }
                                }
                            }
                            catch
                            {
                                // Ignored
                            }

                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
        }

        /// <summary>
        /// Builds a group code by appending the digit 9 to the highest group number: a maximum of
        /// 12 formats as "129" and yields 129. A null maximum formats as empty and yields 9, and a
        /// result too large for int makes TryParse fail and return 0.
        /// </summary>
        private int GetUniqueCodeForSmartPartNumbering()
        {
            int? code = GroupManager.GetMaxGroup(_evlenoProperties, false);
            int intCode;
            int.TryParse(string.Format("{0}{1}", code, 9), out intCode);
            return intCode;
        }
        /// <summary>
        /// Adds a paragraph after the range's last paragraph and returns the range of the paragraph
        /// that is then last, which is the new one.
        /// </summary>
        private static Range InsertPara(Range range)
        {
            var tempRange = range.Paragraphs.Last.Range;
            tempRange.InsertParagraphAfter();
            range = tempRange.Paragraphs.Last.Range;
            return range;
        }

        /// <summary>
        /// Walks backwards over empty list paragraphs. Such a paragraph has list formatting, only a
        /// paragraph mark as text, and no content controls or inline shapes; it gets the culture's
        /// "Normal" style name from resources, and the previous paragraph is checked next. The
        /// first paragraph that fails a check stops the walk.
        /// </summary>
        private static void ClearFormatting(Range range, Paragraph paragraph)
        {
            if (range.ListFormat.ListType != WdListType.wdListNoNumbering)
            {
                if (paragraph.Range.Text == "\r" || paragraph.Range.Text == null)
                {
                    if (range.ContentControls.Count == 0 && range.InlineShapes.Count == 0)
                    {
                        var paraFormat = ResourceReaderUtility.GetCurrentCultureValue("Normal");
                        paragraph.set_Style(paraFormat);
                        Paragraph previousPara = paragraph.Previous();
                        if (previousPara != null)
                        {
                            ClearFormatting(previousPara.Range, previousPara);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps _buildingBlock only when its ID equals QuickPart.Id. A mismatch, or any exception
        /// while reading either ID, drops it, which sends DeleteTemplate to its search by ID.
        /// </summary>
        private void VerifyBuildingBlockIdInPropertyXml()
        {
            try
            {
                if (_buildingBlock.ID != QuickPart.Id)
                {
                    _buildingBlock = null;
                }
            }
            catch
            {
                _buildingBlock = null;
            }
        }

        /// <summary>
        /// Inserts one more repeatable row or list item at the selection and expects the repeatable
        /// quickpart to exist. With stored WordML the XML is inserted directly; otherwise the
        /// repeatable building block from the attached template is inserted and its WordML saved
        /// into the repeatable quickpart.
        /// </summary>
        private void ApplyRepeatable(Selection selection, Paragraph previousParagraph = null)
        {
            if (!string.IsNullOrEmpty(RepeatableQp.WordMl))
            {
                Range range = selection.Range;
                int rangeStart = range.End;

                // A temporary paragraph provides the insertion point and is deleted again at the
                // end.
                Paragraph para = range.Paragraphs.Add();

                // If adding the paragraph moved the range end, the range has tables, and the end
                // grew by more than one character, the insertion point moves one character back,
                // for example from 205 to 204.
                int feRange = range.End;
                if (feRange > rangeStart)
                {
                    if (range.Parent != null && range.Parent.Tables.Count > 0 && feRange - rangeStart != 1)
                    {
                        feRange = feRange - 1;
                    }
                }
                Range feRanges = _document.Application.ActiveDocument.Range(feRange, feRange);
                // Before insertion, the WordML is renumbered with a fresh group code from
                // GetUniqueCodeForSmartPartNumbering and its hyperlink controls are removed.
                // containsTable reports whether the XML holds a table.
                var groupId = GetUniqueCodeForSmartPartNumbering();
                bool containsTable;
                var updatedWordMl = XmlUtility.DoNumberingProcessingForSmartPart(RepeatableQp.WordMl, Repository.OfficeVersion, groupId, out containsTable);
                updatedWordMl = XmlUtility.RemoveHyperlinkControls(updatedWordMl);
                feRanges.InsertXML(updatedWordMl);

                // For list content, the inserted paragraphs take the previous paragraph's list
                // template and left indent. Read-only controls in the first inserted paragraph are
                // unlocked for this and locked again afterwards, and errors are ignored.
                if (previousParagraph != null && !containsTable)
                {
                    try
                    {
                        var objMissing = true;
                        var paraControls = feRanges.Paragraphs.First.Range.ContentControls;
                        var cachedControls = Repository.GetBaseContentControls(paraControls);
                        var lockedControls = new List<BaseContentControl>();
                        if (cachedControls.Count > 0)
                        {
                            lockedControls = cachedControls.FindAll(bcc => bcc.IsReadOnly);
                            lockedControls.ForEach(cc => cc.UnLockControl());
                        }
                        feRanges.ListFormat.ApplyListTemplateWithLevel(previousParagraph.Range.ListFormat.ListTemplate,
                                                                       objMissing, Type.Missing, Type.Missing,
                                                                       Type.Missing);
                        feRanges.Paragraphs.Last.LeftIndent = previousParagraph.LeftIndent;
                        if (lockedControls.Count > 0)
                        {
                            lockedControls.ForEach(cc => cc.LockControl(true));
                        }
                    }
                    catch (Exception)
                    {
                        // Ignored
                    }
                }
                para.Range.Delete();
            }
            else
            {
                // Without stored WordML, a building block named after the repeatable XsdTag must
                // exist in the attached template; otherwise an exception is thrown.
                _repeatableBuildingBlock = FindBuildingBlock(_repeatableQPName);
                if (_repeatableBuildingBlock == null)
                    throw new Exception("Smart Part has been deleted or never existed");

                if (_repeatableBuildingBlock != null)
                {
                    Range range = selection.Range;
                    // The control whose range matches the selection exactly shows whether the
                    // insertion point is in a list.
                    BaseContentControl cc = Repository.BaseContentControls.Find(c => c.Control != null && c.Control.Range.Start == selection.Range.Start && c.Control.Range.End == selection.Range.End);
                    int rangeStart = range.End;
                    // In a list, the new item goes after the list's last paragraph. If that
                    // paragraph holds content controls, a new list paragraph is added and its end
                    // is used instead.
                    if (cc != null && cc.Control.Range.ListFormat.List != null)
                    {
                        List list = cc.Control.Range.ListFormat.List;
                        Range listend = list.Range.Paragraphs.Last.Range;
                        if (listend != null)
                        {
                            rangeStart = listend.End;
                        }
                        if (listend != null && listend.ContentControls.Count > 0)
                        {
                            Paragraph para = list.Range.Paragraphs.Add();
                            rangeStart = para.Range.End;
                            range = para.Range;
                        }
                    }

                    // A paragraph is added when the range holds content controls; the insertion
                    // point itself is then taken from rangeStart.
                    if (range.ContentControls.Count > 0)
                    {
                        Paragraph para = range.Paragraphs.Add();
                        range = para.Range;
                    }
                    selection.SetRange(rangeStart, rangeStart);
                    range = selection.Range;
                    // Empty list paragraphs just before the insertion point lose their list style
                    // first.
                    ClearFormatting(range, range.Paragraphs.First);
                    try
                    {

                        Range rg = _repeatableBuildingBlock.Insert(range);

                        // The inserted range's WordML is stored in the repeatable quickpart, so
                        // later inserts take the WordML branch. The COM references are released
                        // once they are used.
                        SaveQuickPartWordMl(rg, RepeatableQp);
                        if (Marshal.IsComObject(rg)) Marshal.ReleaseComObject(rg);
                        if (Marshal.IsComObject(range)) Marshal.ReleaseComObject(range);
                        if (Marshal.IsComObject(selection)) Marshal.ReleaseComObject(selection);
                    }
                    catch (Exception)
                    {
                        // Invalid Building block so re add
                        Selection errorSelection = _document.Application.Selection;
                        // On failure the insertion is tried again: with stored WordML the XML goes
                        // into the prepared range, otherwise the building block is inserted at the
                        // current selection.
                        Range errorRange = errorSelection.Range;
                        if (Marshal.IsComObject(errorSelection)) Marshal.ReleaseComObject(errorSelection);
                        if (!string.IsNullOrEmpty(RepeatableQp.WordMl))
                        {
                            range.InsertXML(RepeatableQp.WordMl);
                        }
                        else
                        {
                            Range rg = _repeatableBuildingBlock.Insert(errorRange);
                            SaveQuickPartWordMl(rg, _repeatableQP);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find the building block with the given name in the quick parts of the attached template
        /// </summary>
        /// <param name="buildingBlockName"></param>
        /// <returns></returns>
        private BuildingBlock FindBuildingBlock(string buildingBlockName)
        {
            // Searches the Quick Parts building block type of the attached template. COM
            // collections are 1-based, so the loops run from 1 to Count.
            try
            {
                if (AttachTemplate == null)
                {
                    return null;
                }
                var categories = AttachTemplate.BuildingBlockTypes.Item(WdBuildingBlockTypes.wdTypeQuickParts).Categories;
                Category category = null;
                for (int i = 1; i <= categories.Count; i++)
                {
                    category = categories.Item(i);
                    // The category whose name equals _templateGuid holds this document's blocks.
                    if (category.Name == _templateGuid)
                    {
                        break;
                    }
                }
                if (category == null)
                {
                    return null;
                }
                for (int j = 1; j <= category.BuildingBlocks.Count; j++)
                {
                    var buildingBlock = category.BuildingBlocks.Item(j);
                    // A block matches when its name equals the requested name and its ID equals
                    // the QuickPart's ID or the repeatable quickpart's ID; without a QuickPart
                    // nothing matches. Errors are logged and give null.
                    if (QuickPart != null && buildingBlock.Name == buildingBlockName)
                    {
                        if (buildingBlock.ID == QuickPart.Id || (RepeatableQp != null && RepeatableQp.Id == buildingBlock.ID))
                        {
                            return buildingBlock;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
            return null;
        }

        /// <summary>
        /// Delete this template with its building blocks and quickparts
        /// </summary>
        public void DeleteTemplate()
        {
            #region "Logging Code"
            // Building blocks are deleted from the attached template before the quickparts are
            // removed from _evlenoProperties, because Repeated and FindBuildingBlock read those
            // quickparts.
            var operationGuid = LoggingHelper.LogOperationStart(GetType(), "DeleteTemplate"); //For logging Purpose
            #endregion
            if (_buildingBlock != null)
            {
                try
                {
                    _buildingBlock.Delete();
                    // The repeatable block is looked up by name each time. A failed deletion is
                    // tried once more and then only logged.
                    if (Repeated)
                    {
                        try
                        {
                            _repeatableBuildingBlock = null;
                            var repeatableBuildingBlock = FindBuildingBlock(_repeatableQPName);
                            if (repeatableBuildingBlock != null)
                            {
                                repeatableBuildingBlock.Delete();
                            }
                        }
                        catch
                        {
                            try
                            {
                                _repeatableBuildingBlock = null;
                                var repeatableBuildingBlock = FindBuildingBlock(_repeatableQPName);
                                if (repeatableBuildingBlock != null)
                                {
                                    repeatableBuildingBlock.Delete();
                                }
                            }
                            catch (Exception exc)
                            {
                                LoggingHelper.LogException(GetType(), exc);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    LoggingHelper.LogException(GetType(), exc);
                }
            }
            else
            {
                // Without a known block, the attached template's entries are scanned for one whose
                // ID equals QuickPart.Id; the first match is deleted and the quickpart's Id
                // cleared.
                for (int i = 1; i <= AttachTemplate.BuildingBlockEntries.Count; i++)
                {
                    var buildingBlock = AttachTemplate.BuildingBlockEntries.Item(i);
                    if (QuickPart != null && buildingBlock.ID == QuickPart.Id)
                    {
                        buildingBlock.Delete();
                        QuickPart.Id = string.Empty;
                        break;
                    }
                }
            }
            if (QuickPart != null && _evlenoProperties != null && _evlenoProperties.QuickParts != null)
            {
                // The quickpart itself is removed first. Then, when the "DefaultValue" setting
                // parses as true, the hidden-field set with the same XsdTag is removed too.
                _evlenoProperties.QuickParts.Remove(QuickPart);
                bool defaultValue;
                bool.TryParse(ConfigurationManager.AppSettings.Get("DefaultValue"), out defaultValue);
                if (defaultValue)
                {
                    try
                    {
                        var hiddenFields = _evlenoProperties.HiddenFieldsCollection.Find(hfc => hfc.XsdTag == QuickPart.XsdTag);
                        if (hiddenFields != null)
                        {
                            _evlenoProperties.HiddenFieldsCollection.Remove(hiddenFields);
                        }
                    }
                    catch (Exception exc)
                    {
                        LoggingHelper.LogException(GetType(), exc);
                    }
                }
                // Repeated still finds the repeatable quickparts here, since only the main
                // quickpart has been removed so far. Every quickpart with the repeatable XsdTag is
                // then dropped.
                if (Repeated)
                {
                    _evlenoProperties.QuickParts.RemoveAll(qp => qp.XsdTag == _repeatableQPName);
                }
            }
            #region "Logging Code"
            LoggingHelper.LogOperationEnd(GetType(), operationGuid, "DeleteTemplate");
            #endregion
        }

        #endregion

        #region "Save"

        /// <summary>
        /// This method is called to save the template
        /// </summary>
        /// <param name="evlenoProperty"></param>
        /// <param name="repository"></param>
        public void Save(EVLENOProperties evlenoProperty, ContentControlRepository repository)
        {

            #region "Logging Code"
            // Saves depth first: each child saves before its parent, so a child's range is
            // captured as its own quickpart before the parent captures the enclosing range.
            var operationGuid = LoggingHelper.LogOperationStart(GetType(), "Save"); //For logging Purpose
            #endregion
            if (_childTemplates != null)
            {
                //Set the DocumentGuid for whole if it is not exist
                if (evlenoProperty.DocumentGuid == null)
                {
                    // The document GUID is created once and shared by the whole tree. It becomes
                    // each saved template's _templateGuid, the category name FindBuildingBlock
                    // looks for.
                    evlenoProperty.DocumentGuid = Guid.NewGuid().ToString();
                }
                _templateGuid = evlenoProperty.DocumentGuid;
                foreach (DynamicTemplate dynamicTemplatex in _childTemplates)
                {
                    dynamicTemplatex.Save(evlenoProperty, repository);
                }
            }

            #region "Logging Code"
            LoggingHelper.LogDebug(GetType(), "DynamicTemplate Created for : " + GoupXsdTag);
            #endregion

            //Save the Dynamic templates in the Quicpart Extension element of the Attach template for this document
            SaveTemplatesInQuickPart(evlenoProperty, repository);

            // The flag comes from this instance's Repository, not from the repository argument,
            // and the setter stores it in QuickPart.
            KeepDefaultValues = Repository.KeepDefaultValues;
            #region "Logging Code"
            LoggingHelper.LogOperationEnd(GetType(), operationGuid, "Save"); //For logging Purpose
            #endregion

        }

        /// <summary>
        /// This method add the quickpart in the evleno properties
        /// </summary>
        /// <param name="evlenoProperties"></param>
        /// <param name="repository"></param>
        private void SaveTemplatesInQuickPart(EVLENOProperties evlenoProperties, ContentControlRepository repository)
        {
            #region "Logging Code"
            var operationGuid = LoggingHelper.LogOperationStart(GetType(), "SaveTemplatesInQuickPart"); //For logging Purpose
            #endregion
            // A template that already has a QuickPart was captured earlier and is not captured
            // again.
            if (QuickPart != null)
            {
                #region "Logging Code"
                LoggingHelper.Log(GetType(), "Quick Part is Null");
                LoggingHelper.LogOperationEnd(GetType(), operationGuid, "SaveTemplatesInQuickPart");
                #endregion
                return;
            }
            GetBuildingBlock(evlenoProperties, repository);
            #region "Logging Code"
            LoggingHelper.LogOperationEnd(GetType(), operationGuid, "SaveTemplatesInQuickPart");
            #endregion
        }

        /// <summary>
        /// This Method Created the Buildingblock for this template and inserts the control in Attach template
        /// </summary>
        /// <param name="evlenoProperties"></param>
        /// <param name="repository"></param>
        /// <returns></returns>
        private BuildingBlock GetBuildingBlock(EVLENOProperties evlenoProperties, ContentControlRepository repository)
        {
            #region "Logging Code"
            // Captures the template's range as WordML in a new QuickPart. Control tags, mappings
            // and values are altered only while the WordML is read and are restored afterwards,
            // also after a failed first attempt. The method returns null, so callers read the
            // result from QuickPart and evlenoProperties.QuickParts.
            var operationGuid = LoggingHelper.LogOperationStart(GetType(), "GetBuildingBlock"); //For logging Purpose
            #endregion
            int intStart;
            int intEnd;

            try
            {
                // If StartRange or EndRange throws, the template is skipped and gets no quickpart.
                intStart = StartRange;
                intEnd = EndRange;
            }
            catch (Exception)
            {
                #region "Logging Code"
                LoggingHelper.LogOperationEnd(GetType(), operationGuid, "GetBuildingBlock");
                #endregion
                return null;
            }
            var range = _document.Range(intStart, intEnd);
            // Remove all mapping from the content controls, to just save the path of the controly

            Dictionary<BaseContentControl, string> controlToTagMapping = null;
            CustomXMLPart customXmlPart = null;
            try
            {


                // When values are not kept, control values and XML mappings are stripped and
                // placeholders shown, so the saved WordML holds empty controls. When values are
                // kept, only rich text controls are prepared and their values stay.
                if (!repository.KeepDefaultValues)
                {
                    customXmlPart = CacheControlState(repository, range);
                }
                else
                {
                    SettingRichControlBeforeWordMlSave(repository, range);
                }
                // When the range ends inside a table but starts outside it, its end is extended to
                // the end of that row, so the WordML holds whole rows.
                CheckExistanceInsideTable(range, true);

                // STEP 1: Set the ID of the group and parent of each Content control
                controlToTagMapping = SetGroupAndParentIdInControls(range);

                // Each attempt creates a new quickpart, and SaveQuickPartWordMl fills its WordML
                // from the range.
                QuickPart = new QuickPart();

                // Step 2: Get the word ml of this selection
                SaveQuickPartWordMl(range, QuickPart);

                //STEP 3 : Create the repeatable quickpart
                CreateRepeatable(range);

                // STEP 4: Restore the control tags
                RestoreContentControls(controlToTagMapping);

                // Mappings and values are put back only when they were stripped above.
                if (!repository.KeepDefaultValues)
                {
                    RestoreControlState(customXmlPart);
                }

            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
                try
                {
                    // Tags the first attempt rewrote are put back first, so the mapping below
                    // records the original tags.
                    if (controlToTagMapping != null)
                    {
                        RestoreContentControls(controlToTagMapping);
                    }
                    // Controls the first attempt cleared are skipped here, so its part is kept.
                    customXmlPart = CacheControlState(repository, range) ?? customXmlPart;
                    // STEP 1: Set the ID of the group and parent of each Content control
                    controlToTagMapping = SetGroupAndParentIdInControls(range);
                    QuickPart = new QuickPart();

                    // Step 2: Get the word ml of this selection
                    SaveQuickPartWordMl(range, QuickPart);
                    RestoreContentControls(controlToTagMapping);
                    RestoreControlState(customXmlPart);
                }
                catch (Exception e)
                {
                    LoggingHelper.LogException(GetType(), e);
                    // Both attempts failed: the controls get their tags, values and mappings back,
                    // no quickpart is kept or stored, and the caller sees the failure.
                    if (controlToTagMapping != null)
                    {
                        RestoreContentControls(controlToTagMapping);
                    }
                    RestoreControlState(customXmlPart);
                    QuickPart = null;
                    throw;
                }
            }
            // Name, group tag and flag are set only after a successful capture, and the quickpart
            // is then registered with the document properties.
            QuickPart.Name = _templateName;
            QuickPart.XsdTag = _groupTag;
            QuickPart.KeepDefaultValues = repository.KeepDefaultValues;
            evlenoProperties.QuickParts.Add(QuickPart);
            bool defaultValue = false;
            bool.TryParse(ConfigurationManager.AppSettings.Get("DefaultValue"), out defaultValue);
            // Hidden fields for the quickpart are stored only when the "DefaultValue" app setting
            // parses as true.
            if (defaultValue)
            {
                CreateQuickPartHiddenFields(repository, range);
            }
            #region "Logging Code"
            LoggingHelper.LogOperationEnd(GetType(), operationGuid, "GetBuildingBlock");
            #endregion
            return null;
        }

        /// <summary>
        /// Copies the hidden-field content controls of the first range control's group into a new
        /// HiddenFields entry named after QuickPart, leaving out deleted ones. If there are no
        /// hidden controls, no controls in the range, or no hidden control of that group, nothing
        /// is added. Errors are logged.
        /// </summary>
        private void CreateQuickPartHiddenFields(ContentControlRepository repository, Range range)
        {
            try
            {
                var hiddenContentControls = repository.EvlenoProperty.ContentControls.FindAll(cc => cc != null && cc.IsHiddenField);
                if (hiddenContentControls.Count > 0)
                {
                    HiddenFields hiddenField = new HiddenFields();
                    hiddenField.Name = QuickPart.Name;
                    hiddenField.XsdTag = QuickPart.XsdTag;

                    List<BaseContentControl> contentControls = Repository.GetBaseContentControls(range);

                    //Save only one of the hidden controls for this Quickpart

                    if (contentControls.Count > 0)
                    {
                        var control = contentControls.FirstOrDefault();
                        if (control == null)
                        {
                            return;
                        }
                        var containedControls = hiddenContentControls.FindAll(cc => cc.GroupId == control.GroupId && !cc.Deleted);
                        if (containedControls.Count <= 0)
                        {
                            return;
                        }
                        var hiddenList = new List<ContentControl>();
                        foreach (var contentControl in containedControls)
                        {
                            // Each hidden control is copied field by field into a new
                            // ContentControl before it joins the stored set.
                            var contentCont = new ContentControl
                            {
                                GroupId = contentControl.GroupId,
                                DefaultValue = contentControl.DefaultValue,
                                Id = contentControl.Id,
                                IsDirty = contentControl.IsDirty,
                                IsFalseDirty = contentControl.IsFalseDirty,
                                IsHiddenField = contentControl.IsHiddenField,
                                IsNew = contentControl.IsNew,
                                IsTabular = contentControl.IsTabular,
                                IsXmlGenerated = contentControl.IsXmlGenerated,
                                LastModifiedTime = contentControl.LastModifiedTime,
                                Maxoccur = contentControl.Maxoccur,
                                Minoccur = contentControl.Minoccur,
                                ParentId = contentControl.ParentId,
                                XsdGroupTag = contentControl.XsdGroupTag,
                                XsdTag = contentControl.XsdTag,
                                Deleted = contentControl.Deleted,
                                ElementName = contentControl.ElementName,
                                ElementType = contentControl.ElementType
                            };
                            hiddenList.Add(contentCont);
                        }
                        hiddenField.HiddenFieldsCollection.AddRange(hiddenList);
                        repository.EvlenoProperty.HiddenFieldsCollection.Add(hiddenField);
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
        }

        /// <summary>
        /// Prepares rich text controls for a save that keeps values.
        /// DocumentUtility.MoveRichToNextLineIfLabelBeforeRich is applied to each one, and a
        /// control whose last paragraph has list formatting also gets DocumentUtility.AddParagraph
        /// at its end.
        /// </summary>
        private void SettingRichControlBeforeWordMlSave(ContentControlRepository repository, Range range)
        {
            //Confert the label before the control to normal word document context property before saving the word string.
            if (repository != null)
            {

                var baseContentControls = repository.GetBaseContentControls(range);
                var unlockedRichTextControls = baseContentControls.FindAll(p => p is RichTextContentControl);
                foreach (var cc in unlockedRichTextControls)
                {
                    DocumentUtility.MoveRichToNextLineIfLabelBeforeRich(cc.Control);
                    var currentRange = cc.Control.Range;
                    if (currentRange.Paragraphs.Last.Range.ListFormat.ListType != WdListType.wdListNoNumbering)
                    {
                        DocumentUtility.AddParagraph(currentRange.Application, currentRange.End, false);                       
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the range lies inside a table; every other case, including
        /// errors, returns false. With alterRangeForRow set, a range that starts outside a table
        /// but ends inside one has its End moved to the end of the row holding that end. Because
        /// range is the caller's Word Range object, the caller sees the widened range.
        /// </summary>
        private bool CheckExistanceInsideTable(Range range, bool alterRangeForRow = false)
        {
            #region "Logging Code"
            var operationGuid = LoggingHelper.LogOperationStart(GetType(), "CheckExistanceInsideTable"); //For logging Purpose
            #endregion
            try
            {
                if (range == null)
                {
                    return false;
                }
                if (DocumentUtility.InsideTable(range))
                {
                    return true;
                }

                var documentEndRange = range.Application.ActiveDocument.Content.End;
                // The end probe is clamped to the document end: a range ending at 900 in a
                // document ending at 850 is checked at 850.
                var endRange = documentEndRange <= range.End ? documentEndRange : range.End;

                LoggingHelper.LogDebug(GetType(), "Document end range: " + documentEndRange);
                LoggingHelper.LogDebug(GetType(), "End range: " + endRange);

                Range insertRange = range.Application.ActiveDocument.Range(endRange, endRange);
                var isTableExistAfter = DocumentUtility.InsideTable(insertRange);
                var beforeStartRange = range.Start;

                LoggingHelper.LogDebug(GetType(), "Start range: " + beforeStartRange);

                var isTableExistBefore = DocumentUtility.InsideTable(range.Application.ActiveDocument.Range(beforeStartRange, beforeStartRange));
                if (alterRangeForRow)
                {
                    if (isTableExistAfter && !isTableExistBefore)
                    {
                        Tables tables = insertRange.Tables;
                        foreach (Table table in tables)
                        {
                            foreach (Row row in table.Rows)
                            {
                                // A row matches when the range ends exactly at the row's end or
                                // strictly inside the row. Example: a range of 10..55 and a row
                                // spanning 50..80 set range.End to 80. The break leaves only the
                                // row loop, so later tables are still checked.
                                if (range.End == row.Range.End ||
                                    (range.End > row.Range.Start && row.Range.End > range.End))
                                {
                                    range.End = row.Range.End;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
            #region "Logging Code"
            LoggingHelper.LogOperationEnd(GetType(), operationGuid, "CheckExistanceInsideTable");
            #endregion
            return false;
        }

        /// <summary>
        /// This methods set all the controls like combobox,dropdown, and list's
        /// states in the cached controls
        /// </summary>
        /// <param name="customXmlPart"></param>
        private void RestoreControlState(CustomXMLPart customXmlPart)
        {
            //Restore Items in drow down
            try
            {
                // Adds back the entries that CacheControlState cleared from system-field lists,
                // using each entry's text as its value; an entry that fails is skipped.
                foreach (var keyValuePair in listValues)
                {
                    foreach (var item in keyValuePair.Value)
                    {
                        try
                        {
                            keyValuePair.Key.Control.DropdownListEntries.Add(item, item);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Builds the prefix mapping "xmlns:ns='<schema URI>'" for SetMapping, so XPaths using
            // the ns prefix resolve against the schema namespace.
            var scheamStringBuilder = new System.Text.StringBuilder();
            scheamStringBuilder.Append("xmlns:ns='");
            scheamStringBuilder.Append(Repository.EvlenoSchema.SchemaUri);
            scheamStringBuilder.Append("'");
            var schemaUrlString = scheamStringBuilder.ToString();
            foreach (KeyValuePair<BaseContentControl, DtoForSmartPart> keyValuePair in _xpathDict)
            {
                if (keyValuePair.Key != null)
                {
                    BaseContentControl currentControl = keyValuePair.Key;
                    DtoForSmartPart dto = keyValuePair.Value;
                    if (currentControl != null)
                    {
                        if (dto != null)
                        {
                            try
                            {
                                // Only controls that were mapped get a mapping again. On Word
                                // versions below 15, rich text controls stay unmapped; on later
                                // versions every mapped control is bound again, to the custom XML
                                // part from CacheControlState when there is one.
                                if (dto.IsMapped)
                                {
                                    bool isOfficeWord2010 = Repository.OfficeVersion < 15;
                                    var isRichTextControl = currentControl is RichTextContentControl;

                                    if (isOfficeWord2010)
                                    {
                                        if (!isRichTextControl)
                                        {
                                            if (customXmlPart != null)
                                            {
                                                currentControl.Control.XMLMapping.SetMapping(dto.Xpath, schemaUrlString, customXmlPart);
                                            }
                                            else
                                            {
                                                currentControl.Control.XMLMapping.SetMapping(dto.Xpath, string.Empty);
                                            }
                                        }

                                    }
                                    else
                                    {
                                        if (customXmlPart != null)
                                        {
                                            currentControl.Control.XMLMapping.SetMapping(dto.Xpath, schemaUrlString, customXmlPart);
                                        }
                                        else
                                        {
                                            currentControl.Control.XMLMapping.SetMapping(dto.Xpath, string.Empty);
                                        }
                                    }
                                }
                                // The XPath is restored for unmapped controls too. Errors in this
                                // block are ignored, so the value is still restored.
                                currentControl.XPath = dto.Xpath;
                            }
                            catch
                            {
                            }
                            try
                            {
                                // RestoreValue receives the text cached before the save (WordML
                                // for rich text) and the Uri. Failures are logged control by
                                // control.
                                currentControl.RestoreValue(dto.ControlText, dto.Uri);
                            }
                            catch (Exception e)
                            {
                                LoggingHelper.LogException(GetType(),e);
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// This methods caches the state of all the controls like combobox,dropdown, and list's
        /// state. 
        /// </summary>
        /// <param name="repository"></param>
        private CustomXMLPart CacheControlState(ContentControlRepository repository, Range range)
        {
            // Records and strips each control's state before the WordML is read. Controls showing
            // placeholders are skipped; the others have their text, XPath, Uri and mapping flag
            // stored in _xpathDict, their mapping deleted and their XPath cleared. Returns the
            // custom XML part of the first mapped control, or null.
            CustomXMLPart customXmlPart = null;
            if (repository != null)
            {
                var baseContentControls = repository.GetBaseContentControls(range);
                foreach (BaseContentControl baseCc in baseContentControls)
                {
                    try
                    {
                        if (baseCc.IsShowingPlaceholder) continue;
                        string xpath = baseCc.XPath;
                        string controlText = baseCc.Control.Range.Text;
                        if (baseCc is RichTextContentControl)
                        {
                            DocumentUtility.MoveRichToNextLineIfLabelBeforeRich(baseCc.Control);
                            var richTextControl = baseCc as RichTextContentControl;
                            // For rich text, the cached value is ModifiedWordMl instead of plain
                            // text, read after the label handling.
                            controlText = baseCc.IsShowingPlaceholder ? string.Empty : richTextControl.ModifiedWordMl;
                        }
                        Uri uri = null;
                        if (baseCc.Element != null)
                        {
                            var refName = baseCc.Element.RefNameAppInfo;
                            // For elements whose RefNameAppInfo is "system.id" in any case, the
                            // first hyperlink's address is cached as a Uri. An address the Uri
                            // constructor rejects throws here, and the catch then skips the whole
                            // control.
                            if (!string.IsNullOrEmpty(refName) && (refName.ToLower() == "system.id"))
                            {
                                var hyperLinks = baseCc.Control.Range.Hyperlinks.Cast<Hyperlink>().ToList();

                                if (hyperLinks != null && hyperLinks.Any())
                                {
                                    uri = new Uri(hyperLinks.FirstOrDefault().Address);
                                }
                            }

                        }

                        var isMapped = baseCc.Control.XMLMapping.IsMapped;
                        var dtoForSmartPart = new DtoForSmartPart(controlText, xpath, uri, isMapped);
                        // A control cached by an earlier call keeps its first record and is not
                        // stripped again.
                        if (_xpathDict.ContainsKey(baseCc))
                        {
                            continue;
                        }
                        _xpathDict.Add(baseCc, dtoForSmartPart);
                        // Only the first mapped control's custom XML part is kept, and
                        // RestoreControlState maps every control back to that one part.
                        if (customXmlPart == null && isMapped)
                        {
                            customXmlPart = baseCc.Control.XMLMapping.CustomXMLPart;
                        }
                        if (isMapped)
                        {
                            baseCc.Control.XMLMapping.Delete();
                        }
                        baseCc.XPath = string.Empty;
                        // System-field dropdowns and comboboxes have their entries saved to
                        // listValues, cleared, and refilled through FillValues before the save.
                        if (baseCc is DropdownContentControl || baseCc is ComboBoxContentControl)
                        {
                            if (baseCc.Element.IsSystemField)
                            {
                                var listEntries = baseCc.Control.DropdownListEntries.Cast<ContentControlListEntry>().ToList().Select(v => v.Text).ToList();
                                listValues.Add(baseCc, listEntries);
                                baseCc.Control.DropdownListEntries.Clear();
                                baseCc.FillValues();
                            }
                        }

                        // A placeholder is shown when values are not kept, or when the value is
                        // empty and the element's type has tabular column info.
                        if (!repository.KeepDefaultValues || (string.IsNullOrEmpty(controlText) && baseCc.Element != null && baseCc.Element.Type != null &&
                                                              !string.IsNullOrEmpty(baseCc.Element.Type.AppInfoTabularColumns)))
                        {
                            baseCc.SetPlaceHolder();
                        }
                    }
                    catch
                    {
                        // Ignored
                    }
                }

            }
            return customXmlPart;
        }


        /// <summary>
        /// Shows the placeholder on every tabular rich text control in the range, ignoring
        /// per-control errors. Returns all repository controls in the range, or an empty list when
        /// repository is null.
        /// </summary>
        public static List<BaseContentControl> SetTabularControlsPlaceHolder(ContentControlRepository repository, Range range)
        {
            List<BaseContentControl> baseContentControls = new List<BaseContentControl>();

            if (repository != null)
            {
                baseContentControls = repository.GetBaseContentControls(range);
                //Add Place holder to the tabular controls
                var tabularControls = baseContentControls.FindAll(bcc => bcc is TabularRichTextContentControl);
                foreach (var baseCc in tabularControls)
                {
                    try
                    {
                        baseCc.SetPlaceHolder();
                    }
                    catch
                    {
                        // Ignored
                    }
                }
            }
            return baseContentControls;
        }

        /// <summary>
        /// Stores the single unit that ApplyRepeatable inserts again: the table row of the first
        /// control, or its list paragraph. Any earlier repeatable quickpart with the same XsdTag is
        /// replaced. Errors are logged and leave no repeatable quickpart stored.
        /// </summary>
        private void CreateRepeatable(Range range)
        {
            try
            {
                // Range-based templates have no first control yet. It is set to the earliest
                // control in the range whose element group tag equals _groupTag, with
                // Repository.GetXsdTag as the fallback match, and the last control to the latest
                // such control.
                if (_firstControl == null)
                {
                    if (range == null)
                    {
                        return;
                    }
                    List<BaseContentControl> cacheContentControls = Repository.GetBaseContentControls(range);
                    if (cacheContentControls.Count == 0)
                    {
                        return;
                    }
                    var repeatableMember = cacheContentControls.FindAll(baseCc => baseCc.Element.XsdTag.GroupTag == _groupTag);
                    if (repeatableMember.Count == 0)
                    {
                        foreach (var baseContentControl in cacheContentControls)
                        {
                            if (Repository.GetXsdTag(baseContentControl) == _groupTag)
                            {
                                repeatableMember.Add(baseContentControl);
                            }
                        }
                    }

                    var isRepeatableGroupMember = repeatableMember.All(baseCc => baseCc.Control.Range.Information[WdInformation.wdWithInTable]);
                    var orderedMemeber = repeatableMember.OrderBy(baseCc => baseCc.StartRange).ToList();
                    _firstControl = orderedMemeber.FirstOrDefault();
                    _lastControl = orderedMemeber.LastOrDefault();
                    if (_firstControl == null)
                    {
                        return;
                    }
                }

                Range rangFirstControl = _firstControl.Control.Range;
                var tables = rangFirstControl.Tables;
                // In a table, the repeatable unit is the row holding the first control.
                if (tables.Count > 0)
                {
                    var rows = rangFirstControl.Rows;
                    if (rows.Count <= 0)
                    {
                        return;
                    }

                    var parentParaMember = rows[1];
                    var cell = rangFirstControl.Cells[1];
                    // If the control is not in the first column and an earlier cell holds other
                    // controls, the row is not treated as a repeatable unit and nothing is stored.
                    if (!cell.Column.IsFirst)
                    {
                        var isControlExists = ControlExistsBeforeCell(_firstControl, cell.ColumnIndex, rangFirstControl.Cells);
                        if (isControlExists)
                        {
                            return;
                        }
                    }
                    var containsContentControls = tables[1].Rows[1].Range.ContentControls.Count;

                    Range range2 = parentParaMember.Range;
                    QuickPart repeatableQp = new QuickPart { Name = _templateName, XsdTag = _repeatableQPName, Repeatable = true, KeepDefaultValues = _keepDefaultValues };
                    // The row's WordML goes into a new quickpart with the repeatable XsdTag and
                    // Repeatable set.
                    SaveQuickPartWordMl(range2, repeatableQp);
                    var exitistingRepeatableQPs = _evlenoProperties.QuickParts.FindAll(qp => qp.XsdTag == repeatableQp.XsdTag);
                    if (exitistingRepeatableQPs.Count > 0)
                    {
                        foreach (var existitingRepeatableQp in exitistingRepeatableQPs)
                        {
                            _evlenoProperties.QuickParts.Remove(existitingRepeatableQp);
                        }
                    }
                    _evlenoProperties.QuickParts.Add(repeatableQp);
                }
                else if (rangFirstControl.ListFormat.List != null)
                {

                    // In a list, a repeatable item is stored only when the first and last control
                    // are the same, or both lie in the first control's paragraph; a template
                    // spanning several list paragraphs gets none.
                    var paraTemp = _firstControl.Control.Range.Paragraphs.First.Range;
                    var isLayeredListControl = false;
                    if (_lastControl != null)
                    {
                        isLayeredListControl = _firstControl.Control.Range.InRange(paraTemp) && _lastControl.Control.Range.InRange(paraTemp);
                    }
                    if (_firstControl != _lastControl && !isLayeredListControl)
                    {
                        return;
                    }

                    if (rangFirstControl.ListFormat.List.ListParagraphs.Count > 0)
                    {
                        Paragraph paraFistControl = rangFirstControl.Paragraphs.First;
                        if (paraFistControl == null)
                        {
                            return;
                        }
                        var rangParaFirstControl = paraFistControl.Range;
                        QuickPart repeatableQp = new QuickPart { Name = _templateName, XsdTag = _repeatableQPName, Repeatable = true, KeepDefaultValues = _keepDefaultValues };
                        // The first control's whole paragraph is saved as the repeatable list
                        // item.
                        SaveQuickPartWordMl(rangParaFirstControl, repeatableQp);
                        var exitistingRepeatableQPs = _evlenoProperties.QuickParts.FindAll(qp => qp.XsdTag == repeatableQp.XsdTag);
                        if (exitistingRepeatableQPs.Count > 0)
                        {
                            foreach (var existitingRepeatableQp in exitistingRepeatableQPs)
                            {
                                _evlenoProperties.QuickParts.Remove(existitingRepeatableQp);
                            }
                        }
                        _evlenoProperties.QuickParts.Add(repeatableQp);
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
        }

        /// <summary>
        /// Only when values are kept, each cached control whose Word control shows real content
        /// rather than placeholder text is marked Dirty.
        /// </summary>
        private void SetControlAsDirty()
        {
            if (!KeepDefaultValues)
            {
                return;
            }
            foreach (var cachedBaseContentControl in Repository.CachedControls())
            {
                if (cachedBaseContentControl.Control != null && !cachedBaseContentControl.Control.ShowingPlaceholderText)
                {
                    cachedBaseContentControl.Dirty = true;
                }
            }
        }

        /// <summary>
        /// Reports whether any cell before coloumnIndex holds content other than firstControl;
        /// column 3, for example, checks cells 1 and 2. A cell with no controls, or with only
        /// firstControl, counts as empty, while a cell that cannot be fetched from cells counts as
        /// content.
        /// </summary>
        private bool ControlExistsBeforeCell(BaseContentControl firstControl, int coloumnIndex, Cells cells)
        {
            bool columnWithContent = false;

            for (int i = 1; i < coloumnIndex; i++)
            {
                Cell cellFirst = null;
                try
                {
                    cellFirst = cells[i];
                }
                catch
                {
                    // Ignored
                }

                if (cellFirst != null)
                {
                    // it could be that this, the cell is merged cell and hence has [some cells to it merged, so we check the content controle is the any cell after it.
                    //so instead ofcell column count we will check the cellFirst of this sussive columns
                    var bcc = Repository.GetRangeContentControls(cellFirst.Range);
                    if (bcc.Count == 0 || (bcc.Count == 1 && bcc.FirstOrDefault() == firstControl))
                    {
                        continue;
                    }
                }
                columnWithContent = true;
            }

            return columnWithContent;
        }

        /// <summary>
        /// Compares the selection's page with the document's page count. On the last page a new
        /// page and blank paragraphs are added, on the second-to-last page only blank paragraphs,
        /// and elsewhere nothing changes.
        /// </summary>
        public void CreateNewPage()
        {
            int numberOfPagesInDocument = _document.Content.Duplicate.ComputeStatistics(WdStatistic.wdStatisticPages);
            var numberOfPage = (int)_document.Application.Selection.Range.Information[WdInformation.wdActiveEndPageNumber];
            if (numberOfPage == numberOfPagesInDocument)
            {
                _document.Application.Selection.InsertNewPage();
                CreateNewParaEndOfDocument();
            }
            else if (numberOfPage == (numberOfPagesInDocument - 1))
            {
                CreateNewParaEndOfDocument();
            }
        }

        /// <summary>
        /// Create a new paragraph at end of the document for saving the style of the smart part
        /// </summary>
        internal void CreateNewParaEndOfDocument()
        {

            // Adds a run of empty paragraphs at the selection by typing, adding and inserting
            // paragraph marks, then releases the Selection COM reference.
            _document.Application.Selection.TypeParagraph();
            _document.Application.Selection.TypeParagraph();
            object objMissing = Type.Missing;
            _document.Application.Selection.Range.Paragraphs.Add(ref objMissing).Range.Text = "\r";
            _document.Application.Selection.InsertParagraph();
            _document.Application.Selection.Range.Paragraphs.Add(ref objMissing).Range.Text = "\r";
            _document.Application.Selection.InsertParagraph();
            _document.Application.Selection.Range.Paragraphs.Add(ref objMissing).Range.Text = "\r";
            _document.Application.Selection.InsertParagraph();
            _document.Application.Selection.Range.Paragraphs.Add(ref objMissing).Range.Text = "\r";
            _document.Application.Selection.InsertParagraph();
            _document.Application.Selection.Range.Paragraphs.Add(ref objMissing).Range.Text = "\r";
            if (Marshal.IsComObject(_document.Application.Selection)) Marshal.ReleaseComObject(_document.Application.Selection);

        }
        #endregion

        /// <summary>
        /// Check whether valid range
        /// </summary>
        public void CheckValidSelection()
        {
            // Throws NoSmartDataExecption when the range has no controls, or when its only control
            // reaches past the range on either side.
            var range = _document.Range(StartRange, EndRange);
            var baseContentControls = Repository.GetRangeContentControls(range);
            if (baseContentControls.Count == 1)
            {
                var baseCc = baseContentControls[0];
                if (baseCc.Control.Range.Start < range.Start || baseCc.Control.Range.End > range.End)
                {
                    throw new NoSmartDataExecption(NoDataExistsForSmartParts);
                }
            }

            // Controls are grouped by complex type, and a type with more than one GroupId means a
            // group occurs more than once. If two of those groups share a ParentId, Excep is
            // thrown: two address groups under the same parent fail, while groups under different
            // parents pass.
            var baseContentGroups = baseContentControls.GroupBy(bcc => bcc.Element.ComplexType).ToList();
            if (baseContentGroups.Count == 0)
            {
                throw new NoSmartDataExecption(NoDataExistsForSmartParts);
            }
            foreach (var baseContentControls1 in baseContentGroups.FindAll(complexTypeGroup =>
                                                       complexTypeGroup.GroupBy(bcc => bcc.GroupId).Count() > 1))
            {
                var baseCcs = baseContentControls1.ToList();
                var baseContentGroupControls = baseCcs.GroupBy(cc => cc.GroupId).ToList();
                foreach (var baseContentControl in baseContentGroupControls)
                {
                    var firstControl = baseContentControl.FirstOrDefault();
                    foreach (var baseContGrouControl in baseContentGroupControls)
                    {
                        if (baseContGrouControl.FirstOrDefault(cc => firstControl != null && (cc.GroupId != firstControl.GroupId && cc.ParentId == firstControl.ParentId)) != null)
                        {
                            throw Excep;
                        }
                    }

                }
            }
        }
        #endregion

        #region "Private methods"
        /// <summary>
        /// Check If the range is valid in the current range else, throw execption
        /// </summary>
        /// <param name="range"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public static bool IsValidRangeInDoc(object range, Document document)
        {
            bool isValidRange;
            try
            {
                // The same object is passed as both start and end. The range counts as valid when
                // Word accepts it, and any exception gives false.
                document.Range(ref range, ref range);
                isValidRange = true;
            }
            catch (Exception)
            {
                isValidRange = false;
            }
            return isValidRange;
        }

        /// <summary>
        /// Set the Word ml of the range in the passed quickpart
        /// </summary>
        /// <param name="range"></param>
        /// <param name="quickPart"></param>
        private void SaveQuickPartWordMl(Range range, QuickPart quickPart)
        {
            // If EvlenoProperty already holds a quickpart with the same XsdTag, both that one and
            // the passed one get the range's WordOpenXML, and the stored one takes
            // _keepDefaultValues. Otherwise only the passed one is filled, and it takes the
            // repository's flag.
            QuickPart quicPart = Repository.EvlenoProperty.QuickParts.Find(qP => qP.XsdTag == quickPart.XsdTag);
            if (quicPart != null)
            {
                quickPart.WordMl = range.WordOpenXML;
                quicPart.WordMl = range.WordOpenXML;
                quicPart.KeepDefaultValues = _keepDefaultValues;
            }
            else
            {
                quickPart.WordMl = range.WordOpenXML;
                quickPart.KeepDefaultValues = Repository.KeepDefaultValues;
            }
        }

        /// <summary>
        /// Set the group id and the parent id  of the control in the control string itself
        /// which then later can be used to restore the control
        /// </summary>
        /// <param name="range"></param>
        private Dictionary<BaseContentControl, string> SetGroupAndParentIdInControls(Range range)
        {
            // STEP 1: Set the ID of the group and parent of each Content control
            List<BaseContentControl> bContentControls
                = Repository.GetBaseContentControls(range);
            // Rewrites each control's tag to carry its group and parent id, and returns the
            // original tags for RestoreContentControls. Only the first two tag parts are kept:
            // "t,x" with GroupId G7 and ParentId G3 becomes "t,x,G7,G3", and a one-part tag "t"
            // becomes "t,G7". A tag that already holds ids has them replaced.
            Dictionary<BaseContentControl, string> controlToTagMapping = new Dictionary<BaseContentControl, string>();

            foreach (BaseContentControl baseContentControl in bContentControls)
            {
                string tag = baseContentControl.ControlTag;
                string[] tagParts = tag.Split(',');
                string newControlTag = string.Empty;
                if (tagParts.Length == 1)
                {
                    newControlTag = tagParts[0] + "," + baseContentControl.GroupId;
                }
                else if (tagParts.Length > 1)
                {
                    newControlTag = tagParts[0] + "," + tagParts[1] + "," + baseContentControl.GroupId;
                }

                if (!string.IsNullOrEmpty(baseContentControl.ParentId))
                {
                    newControlTag = newControlTag + "," + baseContentControl.ParentId;
                }

                controlToTagMapping.Add(baseContentControl, tag);
                baseContentControl.ControlTag = newControlTag;
            }

            return controlToTagMapping;
        }
        /// <summary>
        /// RRestore the content control tags
        /// </summary>
        /// <param name="controlToTagMapping"></param>
        private void RestoreContentControls(
            Dictionary<BaseContentControl, string> controlToTagMapping)
        {
            // Writes back every original tag, skipping entries with a null key or value.
            foreach (KeyValuePair<BaseContentControl, string> keyValuePair in controlToTagMapping)
            {
                if (keyValuePair.Value != null && keyValuePair.Key != null)
                {
                    keyValuePair.Key.ControlTag = keyValuePair.Value;
                }
            }
        }

        /// <summary>
        /// Check whether true change is there on the document
        /// </summary>
        /// <returns></returns>
        public bool UserDefineValueExists()
        {
            //This check will not work , if the user has tempered with the content control before
            //applying the template. Since re inserting this control will set default value on the cotrols
            if (QuickPart != null)
            {
                //This value does not need to be there.
                return false;
            }
            // A template that has a QuickPart, or lacks a first or last control, returns false.
            var firstControl = FirstControl;
            var lastControl = LastControl;
            if (firstControl == null || lastControl == null)
            {
                return false;
            }
            var startRange = firstControl.StartRange;
            var endRange = lastControl.EndRange;

            try
            {
                // True when any control between the first control's start and the last control's
                // end has a value. Tabular rich text counts when XmlUtility.ValidateSteps rejects
                // its value, and other controls count when their value is non-empty. Errors are
                // logged and give false.
                var range = firstControl.Control.Range.Document.Range(startRange, endRange);
                var controls = Repository.GetBaseContentControls(range);
                //------Verify all controls----------------

                return (controls.Any(baseCc =>
                                         {
                                             string controlText = baseCc.GetValue();
                                             if (baseCc is TabularRichTextContentControl)
                                             {
                                                 return !XmlUtility.ValidateSteps(controlText);
                                             }
                                             return !string.IsNullOrEmpty(controlText);
                                         }
                        ));
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
            return false;
        }

        /// <summary>
        /// Returns the heading level of the range's paragraph, or of the nearest preceding heading
        /// when that paragraph is not a heading; body text under a Heading 2 gives 2. Gives 0 for
        /// null or when no heading is found.
        /// </summary>
        private int GetControlImmediateHeading(Range range)
        {
            if (range == null)
            {
                return 0;
            }
            var controlHeadingLevel = ParagraphHeadingLevel(range.Paragraphs.First);
            var tempRange = controlHeadingLevel > 0 ? range : GotoPrevious(range);
            if (tempRange != null)
            {
                var headingLevel = ParagraphHeadingLevel(tempRange.Paragraphs.First);
                if (headingLevel <= 0)
                {
                    return 0;
                }
                return headingLevel;
            }
            return 0;
        }
        /// <summary>
        /// The same lookup for list levels. When the paragraph has no list level, GotoPrevious
        /// supplies the previous heading and that paragraph's list level is returned, or 0.
        /// </summary>
        private int GetControlImmediateBulletLevel(Range range)
        {
            if (range == null)
            {
                return 0;
            }
            var controlBulletLevel = ParagraphBulletLevel(range.Paragraphs.First);
            var tempRange = controlBulletLevel > 0 ? range : GotoPrevious(range);
            if (tempRange != null)
            {
                var bulletLevel = ParagraphBulletLevel(tempRange.Paragraphs.First);
                if (bulletLevel <= 0)
                {
                    return 0;
                }
                return bulletLevel;
            }
            return 0;
        }

        /// <summary>
        /// Get the heading level based on the paragraph paramater supplied to it.
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public int ParagraphHeadingLevel(Paragraph para)
        {
            if (para == null)
            {
                return 0;
            }
            // Compares the local style name with the culture's names for Heading1 to Heading9 read
            // from resources, and returns 1 to 9, or 0 for no match or no style.
            var htmlStyle = para.get_Style() as Microsoft.Office.Interop.Word.Style;
            int needed = 0;
            if (htmlStyle != null)
            {
                string styleName = htmlStyle.NameLocal;
                // Localized style names may carry comma-separated aliases, so only the first name
                // is compared.
                var styleNames = styleName.Split(',');
                if (styleNames.Count() > 1)
                {
                    //handle language specific style names
                    styleName = styleNames.FirstOrDefault();
                }
                string heading1 = ResourceReaderUtility.GetCurrentCultureValue("Heading1");
                string heading2 = ResourceReaderUtility.GetCurrentCultureValue("Heading2");
                string heading3 = ResourceReaderUtility.GetCurrentCultureValue("Heading3");
                string heading4 = ResourceReaderUtility.GetCurrentCultureValue("Heading4");
                string heading5 = ResourceReaderUtility.GetCurrentCultureValue("Heading5");
                string heading6 = ResourceReaderUtility.GetCurrentCultureValue("Heading6");
                string heading7 = ResourceReaderUtility.GetCurrentCultureValue("Heading7");
                string heading8 = ResourceReaderUtility.GetCurrentCultureValue("Heading8");
                string heading9 = ResourceReaderUtility.GetCurrentCultureValue("Heading9");
                if (styleName == heading1)
                {
                    needed = 1;
                }
                else if (styleName == heading2)
                {
                    needed = 2;
                }
                else if (styleName == heading3)
                {
                    needed = 3;
                }
                else if (styleName == heading4)
                {
                    needed = 4;
                }
                else if (styleName == heading5)
                {
                    needed = 5;
                }
                else if (styleName == heading6)
                {
                    needed = 6;
                }
                else if (styleName == heading7)
                {
                    needed = 7;
                }
                else if (styleName == heading8)
                {
                    needed = 8;
                }
                else if (styleName == heading9)
                {
                    needed = 9;
                }
            }
            return needed;
        }

        private Range GotoPrevious(Range range)
        {
            if (range == null)
            {
                return null;
            }
            // Moves to the previous heading in the document and returns it only if its paragraph
            // matches a resource heading name; otherwise returns null.
            var newRange = range.GoToPrevious(WdGoToItem.wdGoToHeading);
            return ParagraphHeadingLevel(newRange.Paragraphs.First) > 0 ? newRange : null;
        }
        /// <summary>
        /// Returns the ListFormat for bullet, picture bullet, simple, outline or mixed numbering,
        /// and null for any other list type, such as no list.
        /// </summary>
        public ListFormat IsBulletPara(Range range)
        {
            var isBulletPara = false;
            switch (range.ListFormat.ListType)
            {
                case WdListType.wdListBullet:
                    isBulletPara = true;
                    break;
                case WdListType.wdListMixedNumbering:
                    isBulletPara = true;
                    break;
                case WdListType.wdListOutlineNumbering:
                    isBulletPara = true;
                    break;
                case WdListType.wdListPictureBullet:
                    isBulletPara = true;
                    break;
                case WdListType.wdListSimpleNumbering:
                    isBulletPara = true;
                    break;

            }
            return isBulletPara ? range.ListFormat : null;
        }
        /// <summary>
        /// Get the bullet level based on the paragraph paramater supplied to it.
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public int ParagraphBulletLevel(Paragraph para)
        {
            if (para == null)
            {
                return 0;
            }
            var bulletLevel = 0;
            // The level is Word's ListLevelNumber, which starts at 1 for the top level; paragraphs
            // that are not list items give 0.
            if (IsBulletPara(para.Range) != null)
            {
                bulletLevel = para.Range.ListFormat.ListLevelNumber;
            }
            return bulletLevel;
        }
        #endregion
    }
}

/*
 * Shows an XSD schema as a tree inside a Word add-in and applies document templates to the chosen
 * element through a right-click menu, a double click, or a drag onto the document. PopulateTree
 * clears the tree, makes a node for each complex schema root, queues them, and fills one level
 * under each; the BeforeExpand handler then fills deeper levels only as branches open. On Load,
 * one menu item and one icon are made for each template from Templates, keyed by template name,
 * and ShowContextMenu reuses those items for the templates that apply to the clicked element. When
 * a drag from the tree leaves the control, an overlay window is placed over Word's document window
 * and parented to it, and drop-side code calls DragDropTemplateCreation, which reads the tree's
 * current selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NTemplate;
using Microsoft.Office.Interop.Word;
using EVLENO.BaseWordAddIn;
using EVLENO.BaseWordAddIn.Form;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using JaltaNix.Word.BusinessLogic;
using Element = EVLENO.XSD.Element;
using Attribute = EVLENO.XSD.Attribute;
using Rectangle = System.Drawing.Rectangle;

namespace TalleFen.UC
{
    public partial class InformationStructureUc : UserControl, ISearchable
    {
        /// <summary>
        /// Nodes matched by the last non-empty Search; RefreshControl resets their colours. Null
        /// until Search first runs Filter.
        /// </summary>
        private List<TreeNode> _selectedNodes;
        /// <summary>
        /// Menu items keyed by template name, filled once by LoadContextMenuItems; ShowContextMenu
        /// looks items up by name. Dictionary.Add throws on a repeated name, and the Load handler's
        /// empty catch then ends loading for the remaining templates.
        /// </summary>
        private readonly Dictionary<string, ToolStripMenuItem> _menuItemDictionary = new Dictionary<string, ToolStripMenuItem>();
        /// <summary>
        /// Prefix of embedded icon resources, used when the Office version is at most Ver14; V15 is
        /// used otherwise.
        /// </summary>
        public const string V14 = @"TalleFen.Resources.icon.v14.";
        public const string V15 = @"TalleFen.Resources.icon.v15.";
        /// <summary>
        /// Maps each XsdTag to the first TreeNode made for it, so GetTreeNodeByXsdTag can find a
        /// node from a schema tag.
        /// </summary>
        private Hashtable _hashTreeNodes = new Hashtable();
        /// <summary>
        /// Created on the first drag that leaves the tree and reused afterwards; recreated only
        /// when _rect has a negative Right or Bottom.
        /// </summary>
        private OverlayForm _overlayForm;
        /// <summary>
        /// Window rectangle read by GetWindowRect for Word's document window; it sizes the overlay
        /// and decides whether the overlay is rebuilt.
        /// </summary>
        private Rectangle _rect;
        public InformationStructureUc()
        {
            // Must run first so treeViewSchema exists before the ribbon style is applied to it.
            InitializeComponent();
            OfficeRibbonUtility.ChangeTreeViewStyle(treeViewSchema);
            // Menu loading waits for Load because Templates reads Globals.ThisAddIn.BaseUc.
            Load += InformationStructurLoad;
        }
        /// <summary>
        /// Returns whatever tree the field holds now, which after CreateTreeControl is the
        /// replacement tree, not the designer one.
        /// </summary>
        public TreeView TreeViewControl => treeViewSchema;
        /// <summary>
        /// Set when a drag starts from the tree; DragLeave reads it to decide whether to show the
        /// overlay, then clears it.
        /// </summary>
        public bool IsItemSelected { get; set; }
        /// <summary>
        /// Null when BaseUc is not a SmartPanelUc. LoadContextMenuItems checks for null; the other
        /// callers run inside try blocks.
        /// </summary>
        public IEnumerable<ITemplate<DataContextTag, string>> Templates
        {
            get
            {
                var applicationControlUc = Globals.ThisAddIn.BaseUc as SmartPanelUc;
                return applicationControlUc == null ? null : applicationControlUc.GetAllTemplates();
            }
        }
        private void InformationStructurLoad(object sender, EventArgs e)
        {
            // Any failure is swallowed, which leaves the menu dictionary partly filled and, when
            // it happens before the next line, the search box not wired to this control.
            try
            {
                LoadContextMenuItems();
                // The search control gets this ISearchable only after the menu items load, so a
                // throw above leaves searchUc1 without a target.
                searchUc1.SearchableControl = this;
            }
            catch { }
        }
        /// <summary>
        /// Fills nodes one level ahead of what is visible. When a node opens, each child that has
        /// no nodes yet and carries an XsdTag gets its own children, so those children show an
        /// expand glyph. Example: opening root A with empty children B and C builds the nodes under
        /// B and under C.
        /// </summary>
        private void TreeControlBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            foreach (TreeNode node in e.Node.Nodes)
            {
                // Children that already have nodes are skipped, so opening a branch again does not
                // add duplicates.
                if (node.Nodes.Count != 0) continue;
                var xsdTag = node.Tag as XsdTag;
                if (xsdTag == null) continue;
                var element = xsdTag.XsdElement;
                ReadElementBreadthFirstNew(element, node, treeViewSchema);
            }
        }
        private void TreeControlBeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            // The collapsing node is selected before the null check; assigning null just clears
            // the selection.
            var selectedNode = e.Node;
            treeViewSchema.SelectedNode = selectedNode;
            if (selectedNode == null) return;
            // Resets the node to white and black, removing any highlight a search left on it.
            treeViewSchema.SelectedNode.BackColor = Color.White;
            treeViewSchema.SelectedNode.ForeColor = Color.Black;
        }
        /// <summary>
        /// The clicked item's Tag holds the TemplateContainer that ShowContextMenu stored,
        /// including the cloned context and template filter.
        /// </summary>
        private void ContextMenuOnItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            TemplateContainer templateContainer = null;
            try
            {
                if (e == null)
                    return;
                templateContainer = e.ClickedItem.Tag as TemplateContainer;
                if (templateContainer == null)
                    return;
                if (Repository == null)
                    return;
                // Events are ignored while a group template is applied; the finally block turns
                // them back on even after the early returns below.
                if (templateContainer.Template.IsGroupTemplate)
                    Globals.ThisAddIn.IgnoreEvents = true;
                // The template is placed relative to the end position of the range captured at
                // right-click time.
                Repository.CachedRange = templateContainer.DataContext.Range.End;
                // For Office versions above 12, a document in compatibility mode is left unchanged
                // and a message is shown instead.
                if (Repository.OfficeVersion > 12 && DocumentUtility.CheckCompatibilityMode(templateContainer.DataContext.Range.Document))
                {
                    ShowCompatibilityMessage();
                    return;
                }
                TemplateUtility.ApplyTemplate(templateContainer, WordSmartApplication);
            }
            finally
            {
                if (templateContainer != null && templateContainer.Template.IsGroupTemplate)
                    Globals.ThisAddIn.IgnoreEvents = false;

            }
        }
        private void ShowCompatibilityMessage()
        {
            MessageBoxEx.Show("Document is in compatibility mode. Change the mode to proceed", WordSmartApplication.MessageTitle, 5000);
        }
        private void TreeControlNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A left click only selects the node; the template menu opens only on a right click
            // over a node with an XsdTag.
            if (e.Node == null) return;
            treeViewSchema.SelectedNode = e.Node;
            if (e.Button != MouseButtons.Right) return;
            var xsdTag = e.Node.Tag as XsdTag;
            if (xsdTag == null) return;
            // The Word selection at click time becomes the insertion range, so the template goes
            // where the cursor is, not where the mouse is.
            var cachedRange = WordSmartApplication.ActiveDocument.Application.Selection.Range;
            var dataContextTag = new DataContextTag(WordSmartApplication)
            {
                Element = xsdTag.XsdElement,
                ElementCode = xsdTag.TagString,
                Range = cachedRange,
                Repository = Repository,
                PageWidth = Repository.PageWidth,
                Sort = new TfsFieldSort()
            };
            ShowContextMenu(dataContextTag);
        }
        private void TreeControlNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only leaf nodes apply a template. A double click on a branch returns before changing
            // the selection, so the tree's own expand and collapse still happen.
            if (e.Node.Nodes.Count != 0) return;
            var node = e.Node;
            treeViewSchema.SelectedNode = node;

            var xsdTag = node.Tag as XsdTag;
            if (xsdTag == null) return;
            // Screen updating is off while the template is applied and back on afterwards.
            // GetDefaultTemplate catches its own exceptions, so the restore below still runs when
            // applying fails.
            if (Repository.OfficeVersion > 12)
            {
                Repository.Document.Application.ScreenUpdating = false;
            }
            var cachedRange = WordSmartApplication.ActiveDocument.Application.Selection.Range;
            var dataContextTag = new DataContextTag(WordSmartApplication)
            {
                Element = xsdTag.XsdElement,
                ElementCode = xsdTag.TagString,
                Range = cachedRange,
                Repository = Repository,
                PageWidth = Repository.PageWidth,
            };
            // Applies the first applicable template directly, with no menu.
            GetDefaultTemplate(dataContextTag);
            if (Repository.OfficeVersion > 12)
            {
                Repository.Document.Application.ScreenUpdating = true;
            }
        }
        private void TreeViewSchemaDragLeave(object sender, EventArgs e)
        {
            // Only a drag that started in this tree shows the overlay. The overlay sits over
            // Word's document window so the drop can land in the document.
            if (IsItemSelected)
            {
                OverlayForm();
                if (_overlayForm != null)
                {
                    _overlayForm.IsPatternPanel = true;
                }
            }
            // Cleared every time, so a later DragLeave without a new ItemDrag does nothing.
            IsItemSelected = false;
        }
        private void PopulateTreeNodes(Schema schema, TreeView tree)
        {
            var methodId = LoggingHelper.LogOperationStart(GetType(), "PopulateTreeNodes(Schema schema, TreeView tree)");
            bool isApplyPatchForSmartPanelIssue;
            // A missing or unparsable setting makes TryParse give false, so the existing tree is
            // kept.
            bool.TryParse(ConfigurationManager.AppSettings.Get("ApplyPatchForSmartPanelIssue"), out isApplyPatchForSmartPanelIssue);
            if (isApplyPatchForSmartPanelIssue)
            {
                LoggingHelper.LogDebug(GetType(), "if (ApplyPatchForSmartPanelIssue is true");
                // The tree control is rebuilt, and the tree argument is redirected to the new
                // instance so the nodes go into the control that is actually shown.
                CreateTreeControl();
                tree = treeViewSchema;
            }
            // TreeProcess only creates the root containers; ReadQueueElementsNew then builds the
            // first level under each.
            var elementQueue = TreeProcess(schema, tree);
            LoggingHelper.LogDebug(GetType(), "if (elementQueue != null) ReadQueueElementsNew(elementQueue);");
            if (elementQueue != null) ReadQueueElementsNew(elementQueue);
            LoggingHelper.LogOperationEnd(GetType(), methodId, "PopulateTreeNodes(Schema schema, TreeView tree)");
        }
        private void CreateTreeControl()
        {
            // The old tree is removed from its parent before it is disposed, so the parent does
            // not keep a disposed child.
            treeViewSchema.Parent.Controls.Remove(treeViewSchema);
            treeViewSchema.Dispose();
            // Repeats the designer's settings so the replacement looks and behaves like the
            // original.
            treeViewSchema = new TreeView
            {
                AllowDrop = true,
                ContextMenuStrip = contextMenuStrip1,
                Dock = DockStyle.Fill,
                ImageIndex = 0,
                ImageList = imageList1,
                ItemHeight = 25,
                Location = new Point(0, 42),
                Name = "treeViewSchema",
                SelectedImageIndex = 0,
                ShowNodeToolTips = true,
                Size = new Size(401, 365),
                StateImageList = imageList1,
                TabIndex = 1
            };
            // A new instance has no handlers, so the designer's full set of handlers is attached
            // again.
            treeViewSchema.BeforeCollapse += TreeControlBeforeCollapse;
            treeViewSchema.BeforeExpand += TreeControlBeforeExpand;
            treeViewSchema.ItemDrag += TreeControlItemDrag;
            treeViewSchema.NodeMouseClick += TreeControlNodeMouseClick;
            treeViewSchema.NodeMouseDoubleClick += TreeControlNodeMouseDoubleClick;
            treeViewSchema.DragDrop += TreeControlDragDrop;
            treeViewSchema.DragLeave += TreeViewSchemaDragLeave;
            // Added to this control, whatever the old tree's parent was.
            Controls.Add(treeViewSchema);
        }
        /// <summary>
        /// Loads the element and attribute icons, clears the tree, and returns a queue with one
        /// container per complex root element. Each root node uses the schema URI as its text and
        /// tooltip, so all root nodes share the same label. The root node is not put into the tree
        /// here.
        /// </summary>
        private Queue<TreeElementContainer> TreeProcess(Schema schema, TreeView treeViewSchema)
        {
            var methodId = LoggingHelper.LogOperationStart(GetType(), "Queue<TreeElementContainer> TreeProcess(Schema schema, TreeView treeViewSchema)");
            LoggingHelper.LogDebug(GetType(), "LoadControlImages();");
            LoadControlImages();
            LoggingHelper.LogDebug(GetType(), "treeViewSchema.Nodes.Clear();");
            if (treeViewSchema.Nodes.Count > 0)
            {
                treeViewSchema.Nodes.Clear();
            }
            LoggingHelper.LogDebug(GetType(), "var rootElements = schema.RootElements;");
            var rootElements = schema.RootElements;

            LoggingHelper.LogDebug(GetType(), "var elementQueue = new Queue<TreeElementContainer>();");
            // For an help to debug
            int iterationNumber = 0;

            var elementQueue = new Queue<TreeElementContainer>();
            LoggingHelper.LogDebug(GetType(), "foreach (var element in rootElements)");
            foreach (var element in rootElements)
            {
                try
                {
                    // Roots without a type or with a simple type get no node.
                    if (element.Type == null || element.Type is SimpleType) continue;

                    LoggingHelper.LogDebug(GetType(), "List<Element> elements = element.SubElements;");
                    var elements = element.SubElements;

                    LoggingHelper.LogDebug(GetType(), "int iconId = imageList1.Images.IndexOfKey(\"element\");");
                    var iconId = imageList1.Images.IndexOfKey("element");

                    LoggingHelper.LogDebug(GetType(), "var rootNode = new TreeNode(schema.SchemaUri, iconId, iconId) {Tag = new XsdTag(element)};");
                    var rootNode = new TreeNode(schema.SchemaUri, iconId, iconId) { Tag = new XsdTag(element) };
                    LoggingHelper.LogDebug(GetType(), "_hashTreeNodes.Add(rootNode.Tag, rootNode);");
                    // Hashtable.Add throws if an equal tag is already a key. The catch below logs
                    // it, and that root is not queued.
                    _hashTreeNodes.Add(rootNode.Tag, rootNode);

                    var text = element.Type.Name;
                    rootNode.ToolTipText = schema.SchemaUri;

                    LoggingHelper.LogDebug(GetType(), "var treeElementContainer = new TreeElementContainer(element, rootNode, treeViewSchema);");
                    var treeElementContainer = new TreeElementContainer(element, rootNode, treeViewSchema);

                    LoggingHelper.LogDebug(GetType(), "elementQueue.Enqueue(treeElementContainer);");
                    elementQueue.Enqueue(treeElementContainer);
                }
                catch (Exception exception)
                {
                    LoggingHelper.LogException(GetType(), exception);
                }
                finally
                {
                    // For an help to debug
                    iterationNumber++;
                }
            }
            LoggingHelper.LogDebug(GetType(), "end foreach (var element in rootElements)");
            var treeNodeCollection = treeViewSchema.Nodes;
            // Selects the first top-level node, if there is one.
            if (treeNodeCollection.Count > 0)
                treeViewSchema.SelectedNode = treeNodeCollection[0];
            LoggingHelper.LogOperationEnd(GetType(), methodId, "Queue<TreeElementContainer> TreeProcess(Schema schema, TreeView treeViewSchema)");
            return elementQueue;
        }
        /// <summary>
        /// Drains the queue, filling one level under each queued node. Nothing is queued during the
        /// loop, so deeper levels come only from BeforeExpand.
        /// </summary>
        internal void ReadQueueElementsNew(Queue<TreeElementContainer> localQueue)
        {
            var methodId = LoggingHelper.LogOperationStart(GetType(), "ReadQueueElementsNew(Queue<TreeElementContainer> localQueue)");
            // A null queue is an error here; PopulateTreeNodes checks for null before calling.
            if (localQueue == null)
                throw new Exception("No Node to be expanded");
            LoggingHelper.LogDebug(GetType(), "while (localQueue.Count != 0)");
            while (localQueue.Count != 0)
            {
                LoggingHelper.LogDebug(GetType(), "var container = localQueue.Dequeue();");
                var container = localQueue.Dequeue();
                LoggingHelper.LogDebug(GetType(), "ReadElementBreadthFirstNew(container.XsdElement, container.Node, container.TreeControl);");
                ReadElementBreadthFirstNew(container.XsdElement, container.Node, container.TreeControl);

            }
            LoggingHelper.LogOperationEnd(GetType(), methodId, "ReadQueueElementsNew(Queue<TreeElementContainer> localQueue)");
        }
        /// <summary>
        /// Adds child nodes for element under treeNode, sorted by FieldName. It stops early when
        /// the type has no elements, when the node repeats its parent's type, or when another node
        /// in the same hierarchy already holds the type. Optional children that have sub-elements
        /// are flattened.
        /// </summary>
        internal void ReadElementBreadthFirstNew(Element element, TreeNode treeNode, TreeView treeView)
        {
            var methodId = LoggingHelper.LogOperationStart(GetType(), "ReadElementBreadthFirstNew(Element element, TreeNode treeNode, TreeView treeView)");
            if (element.Type == null || element.Type.Elements == null || element.Type.Elements.Count <= 0) return;

            // Don't populate when creating child element which has the same type with its parent - Infinite loop Problem
            LoggingHelper.LogDebug(GetType(), "var parentElementType = treeNode.Parent.GetElementTypeOfTreeNode();");
            var parentElementType = treeNode.Parent.GetElementTypeOfTreeNode();
            var treeElementType = treeNode.GetElementTypeOfTreeNode();
            // Example: a node of type Address whose parent is also an Address is not filled, so a
            // type that contains itself stops after one level.
            if (parentElementType != null && treeElementType != null && treeElementType.Equals(parentElementType)) return;

            // Don't populate this node as it is already been populated - Infinite loop Problem
            LoggingHelper.LogDebug(GetType(), "TreeNode hierarchyRoot = TreeNodeUtility.GetRootOfThisHierarchy(treeNode);");
            // Only the first node of a given type under the hierarchy root gets filled. It also
            // stops when that first instance has the same type as the root itself.
            var hierarchyRoot = TreeNodeUtility.GetRootOfThisHierarchy(treeNode);
            if (hierarchyRoot != null)
            {
                LoggingHelper.LogDebug(GetType(), "var firsInstance = hierarchyRoot.Nodes.GetFirstInstanceInTreeNodeCollectionNew(treeElementType);");
                var firsInstance = hierarchyRoot.Nodes.GetFirstInstanceInTreeNodeCollectionNew(treeElementType);
                LoggingHelper.LogDebug(GetType(), "if (firsInstance != null && (firsInstance.GetElementTypeOfTreeNode().Equals(hierarchyRoot.GetElementTypeOfTreeNode()) || !firsInstance.Equals(treeNode)))");
                if (firsInstance != null && (firsInstance.GetElementTypeOfTreeNode().Equals(hierarchyRoot.GetElementTypeOfTreeNode()) || !firsInstance.Equals(treeNode)))
                    return;
            }
            LoggingHelper.LogDebug(GetType(), "var elements = element.SubElements;");
            var elements = element.SubElements;
            LoggingHelper.LogDebug(GetType(), "List<Element> elements1 = elements.OrderBy(elem => elem.FieldName).ToList();");
            // Ordered with the default string comparer, so tree order follows FieldName before the
            // TreeNodeSorter is applied.
            var elements1 = elements.OrderBy(elem => elem.FieldName).ToList();

            LoggingHelper.LogDebug(GetType(), "if (element.Type is SimpleType) return;");
            // Simple types have no child nodes; this is checked after the Elements test above.
            if (element.Type is SimpleType) return;
            LoggingHelper.LogDebug(GetType(), "foreach (var childElement in elements1)");
            foreach (var childElement in elements1)
            {
                LoggingHelper.LogDebug(GetType(), "if (childElement.MinOccur == 0 && childElement.SubElements != null && childElement.SubElements.Count > 0)");
                // An optional child (MinOccur 0) that has its own sub-elements is not shown
                // itself. Its sub-elements with a FieldName are added directly under treeNode, and
                // also as tree roots while treeNode is not in the tree (a schema root), and
                // their non-complex children are attached one level below them.
                if (childElement.MinOccur == 0 && childElement.SubElements != null && childElement.SubElements.Count > 0)
                {
                    LoggingHelper.LogDebug(GetType(), "foreach (var subElement in childElement.SubElements)");
                    foreach (var subElement in childElement.SubElements)
                    {
                        LoggingHelper.LogDebug(GetType(), "if (string.IsNullOrEmpty(subElement.FieldName)) continue;");
                        // Sub-elements without a FieldName would give an unlabelled node, so they
                        // are skipped.
                        if (String.IsNullOrEmpty(subElement.FieldName)) continue;
                        LoggingHelper.LogDebug(GetType(), "var childPopulating = ChildPopulating(treeNode, subElement);");
                        var childPopulating = ChildPopulating(treeNode, subElement);
                        LoggingHelper.LogDebug(GetType(), "if (childPopulating != null)");
                        if (childPopulating != null)
                        {
                            LoggingHelper.LogDebug(GetType(), "treeView.Nodes.Add(childPopulating);");
                            if (treeNode.TreeView == null)
                                treeView.Nodes.Add(childPopulating);
                            LoggingHelper.LogDebug(GetType(), "if (subElement.SubElements.Count > 0)");
                            if (subElement.SubElements.Count > 0)
                            {
                                LoggingHelper.LogDebug(GetType(), "List<Element> list = subElement.SubElements.OrderBy(subElem => subElem.FieldName).ToList();");
                                var list = subElement.SubElements.OrderBy(subElem => subElem.FieldName).ToList();
                                LoggingHelper.LogDebug(GetType(), "foreach (var subElement1 in list)");
                                foreach (var subElement1 in list)
                                {
                                    LoggingHelper.LogDebug(GetType(), "if (subElement1.Type is ComplexType) continue;");
                                    if (subElement1.Type is ComplexType) continue;
                                    LoggingHelper.LogDebug(GetType(), "ChildPopulating(childPopulating, subElement1);");
                                    ChildPopulating(childPopulating, subElement1);
                                }
                            }
                        }
                    }
                }
                else
                {
                    LoggingHelper.LogDebug(GetType(), "else {ChildPopulating(treeNode, childElement);}");
                    // Required children, and optional ones without sub-elements, get a node
                    // directly under treeNode.
                    ChildPopulating(treeNode, childElement);
                }
            }
            LoggingHelper.LogOperationEnd(GetType(), methodId, "ReadElementBreadthFirstNew(Element element, TreeNode treeNode, TreeView treeView)");
        }
        /// <summary>
        /// Builds one node for subElement, appends it under treeNode, and returns it. The node has
        /// the FieldName as text, the element or attribute icon, the XsdTag as Tag, and a "name :
        /// type" tooltip. Example: FieldName "Amount", Type null, BaseType "decimal" gives "Amount
        /// : decimal". If both type names are empty, the tooltip is "Amount : Amount".
        /// </summary>
        private TreeNode ChildPopulating(TreeNode treeNode, Element subElement)
        {
            var methodId = LoggingHelper.LogOperationStart(GetType(), "TreeNode ChildPopulating(TreeNode treeNode, Element subElement)");
            LoggingHelper.LogDebug(GetType(), "var tag = subElement.XsdTag;");
            var tag = subElement.XsdTag;
            LoggingHelper.LogDebug(GetType(), "var iconId = imageList1.Images.IndexOfKey(\"element\");");
            // IndexOfKey returns -1 when the key is missing, which happens if LoadControlImages
            // has not added the image.
            var iconId = imageList1.Images.IndexOfKey("element");
            LoggingHelper.LogDebug(GetType(), "var attribute = subElement is Attribute;");
            var attribute = subElement is Attribute;
            LoggingHelper.LogDebug(GetType(), "if (attribute)");
            if (attribute)
            {
                LoggingHelper.LogDebug(GetType(), "iconId = imageList1.Images.IndexOfKey(\"attribute\");");
                iconId = imageList1.Images.IndexOfKey("attribute");
            }
            LoggingHelper.LogDebug(GetType(), "var childNode = new TreeNode(subElement.FieldName, iconId, iconId);");
            var childNode = new TreeNode(subElement.FieldName, iconId, iconId);
            LoggingHelper.LogDebug(GetType(), "var dataType = (subElement.Type == null) ? subElement.BaseType : subElement.Type.Name;");
            var dataType = (subElement.Type == null) ? subElement.BaseType : subElement.Type.Name;
            LoggingHelper.LogDebug(GetType(), "childNode.ToolTipText = subElement.FieldName + \" : \" + (String.IsNullOrEmpty(dataType) ? subElement.FieldName : dataType);");
            childNode.ToolTipText = subElement.FieldName + " : " + (String.IsNullOrEmpty(dataType) ? subElement.FieldName : dataType);
            LoggingHelper.LogDebug(GetType(), "childNode.Tag = tag;");
            childNode.Tag = tag;
            LoggingHelper.LogDebug(GetType(), "if (!_hashTreeNodes.Contains(childNode.Tag)) _hashTreeNodes.Add(childNode.Tag, childNode);");
            // The first node made for a tag is kept; later nodes with an equal tag are not
            // registered.
            if (!_hashTreeNodes.Contains(childNode.Tag))
                _hashTreeNodes.Add(childNode.Tag, childNode);
            LoggingHelper.LogDebug(GetType(), "if (subElement.SubElements == null || subElement.SubElements.Count == 0 || (subElement.Type != null && subElement.Type.IsEnum))");
            // Only leaves and enum-typed elements with MinOccur exactly 1 turn red. Branches, and
            // elements with MinOccur 0 or above 1, keep the default colour.
            if (subElement.SubElements == null || subElement.SubElements.Count == 0 ||
                (subElement.Type != null && subElement.Type.IsEnum))
            {
                LoggingHelper.LogDebug(GetType(), "if (subElement.MinOccur == 1) childNode.ForeColor = Color.Red;");
                if (subElement.MinOccur == 1)
                {
                    childNode.ForeColor = Color.Red;
                }
            }
            LoggingHelper.LogDebug(GetType(), "treeNode.Nodes.Add(childNode);");
            treeNode.Nodes.Add(childNode);
            LoggingHelper.LogOperationEnd(GetType(), methodId, "TreeNode ChildPopulating(TreeNode treeNode, Element subElement)");
            return childNode;
        }
        private void TreeControlDragDrop(object sender, DragEventArgs e)
        {
            // A drop back onto the tree hides the overlay; the form is kept for reuse.
            HideOverlayForm();
        }
        private void TreeControlItemDrag(object sender, ItemDragEventArgs e)
        {
            try
            {
                // The dragged node becomes the selection, because the drag carries only an empty
                // string. The drop side reads the selection instead, through
                // DragDropTemplateCreation.
                treeViewSchema.SelectedNode = e.Item as TreeNode;
                IsItemSelected = true;
                if (treeViewSchema.SelectedNode != null)
                {
                    // DoDragDrop blocks until the drag ends, and DragLeave shows the overlay
                    // during it.
                    DoDragDrop(String.Empty, DragDropEffects.Move);
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// For each template, creates a menu item named after it and loads its icon under the same
        /// name. The item's Tag starts as the template, and ShowContextMenu later replaces it with
        /// a TemplateContainer.
        /// </summary>
        private void LoadContextMenuItems()
        {
            if (Templates == null) return;
            foreach (var applicableTemplate in Templates)
            {
                var toolStripMenuItem = new ToolStripMenuItem
                {
                    Name = applicableTemplate.Name,
                    Tag = applicableTemplate,
                    Text = applicableTemplate.Name,
                };
                {
                    AddTemplateImageInImageList(applicableTemplate, WordSmartApplication.OfficeVersion);
                    _menuItemDictionary.Add(applicableTemplate.Name, toolStripMenuItem);
                }
            }
        }
        public void GetDefaultTemplate(DataContextTag dataContextTag)
        {
            try
            {
                // Takes the first non-null template that applies to the context.
                var resultTemplate = Templates.GetApplicableTemplates(dataContextTag).FirstOrDefault(template => template != null);
                var templateContainer = new TemplateContainer(resultTemplate, dataContextTag);
                if (Repository == null)
                    return;
                // This path sets CachedRange to 1, while the menu path uses the end of the
                // selected range.
                Repository.CachedRange = 1;
                if (Repository.OfficeVersion > 12)
                {

                    if (DocumentUtility.CheckCompatibilityMode(templateContainer.DataContext.Range.Document))
                    {
                        ShowCompatibilityMessage();
                        return;
                    }
                }
                TemplateUtility.ApplyTemplate(templateContainer, WordSmartApplication);
            }
            catch (Exception exception)
            {
                // Exceptions are logged, not rethrown, so callers continue as if the template was
                // applied.
                LoggingHelper.LogException(GetType(), exception);
            }
            catch { }
        }
        public void PopulateTree(Schema schema)
        {
            var methodId = LoggingHelper.LogOperationStart(GetType(), "PopulateTree(Schema schema)");
            // PopulateTreeNodes may replace treeViewSchema, so the sorter below goes to whichever
            // tree now holds the nodes.
            PopulateTreeNodes(schema, treeViewSchema);
            // Setting the sorter sorts the nodes already in the tree.
            treeViewSchema.TreeViewNodeSorter = new TreeNodeSorter();
            LoggingHelper.LogOperationEnd(GetType(), methodId, "PopulateTree(Schema schema)");
        }
        private void ShowContextMenu(DataContextTag dataContextTag)
        {
            try
            {
                // Without an element there is nothing to match templates against, so no menu
                // opens.
                if (dataContextTag.Element == null) return;
                var filteredTemplateCollection = Templates.GetApplicableTemplates(dataContextTag);
                // The menu is rebuilt for each right click from the preloaded items, so earlier
                // entries disappear.
                contextMenuStrip1.Items.Clear();
                foreach (var filteredTemplate in filteredTemplateCollection)
                {
                    if (filteredTemplate == null) continue;
                    // A name with no loaded item throws here, and the empty catch below then stops
                    // the menu from opening.
                    var templateMenu = _menuItemDictionary[filteredTemplate.Name];
                    // Each template gets its own clone because SetTemplateFilter writes Filter,
                    // and one shared context would carry the last template's filter into every
                    // item.
                    var newContext = dataContextTag.Clone() as DataContextTag;
                    SetTemplateFilter(filteredTemplate.Name, newContext);
                    var templateContainer = new TemplateContainer(filteredTemplate, newContext);
                    templateMenu.Tag = templateContainer;
                    templateMenu.Image = imageList1.Images[filteredTemplate.Name];
                    templateMenu.TextImageRelation = TextImageRelation.ImageBeforeText;
                    contextMenuStrip1.Items.Add(templateMenu);
                }
                // Opens at the screen position of the mouse.
                contextMenuStrip1.Show(Cursor.Position.X, Cursor.Position.Y);
            }
            catch
            {

            }
        }
        private void SetTemplateFilter(string templateName, DataContextTag dataContextTag)
        {
            if (String.IsNullOrEmpty(templateName) || dataContextTag == null) return;
            var element = dataContextTag.Element;
            if (element == null) return;
            // Only the exact names "Table", "Form" and "Bullet" set a filter; any other template
            // keeps the Filter the context already had.
            switch (templateName)
            {
                case "Table":
                    dataContextTag.Filter = DataImportBusinessLogic.GetTableFilter(element);
                    break;
                case "Form":
                    dataContextTag.Filter = DataImportBusinessLogic.GetFormFilter(element);
                    break;
                case "Bullet":
                    dataContextTag.Filter = DataImportBusinessLogic.GetBulletFilter(element);
                    break;
            }
        }
        private void AddTemplateImageInImageList(ITemplate<DataContextTag, string> applicableTemplate, int officeVersion)
        {
            // Resource name example: template "Table" with OfficeVersion 15 gives
            // "TalleFen.Resources.icon.v15.table.ico". Versions up to Ver14 use the
            // v14 folder.
            var icon = officeVersion <= (int)OfficeVersion.Ver14 ? ResourceReaderUtility.ReadResourceIcon(Assembly.GetExecutingAssembly(), V14 + applicableTemplate.Name.ToLower() + ".ico")
                : ResourceReaderUtility.ReadResourceIcon(Assembly.GetExecutingAssembly(), V15 + applicableTemplate.Name.ToLower() + ".ico");
            // A missing resource adds no image, and ShowContextMenu then gets null for that name,
            // so the item shows no icon.
            if (icon == null) return;
            Image image = icon.ToBitmap();
            imageList1.Images.Add(applicableTemplate.Name, image);
        }
        private void LoadControlImages()
        {
            // Picks the same v14 or v15 folder rule as the template icons.
            string version = WordSmartApplication.OfficeVersion <= (int)OfficeVersion.Ver14 ? V14 : V15;
            var executingAssembly = Assembly.GetExecutingAssembly();
            var elementImage = ResourceReaderUtility.ReadResourceImage(executingAssembly, version + "element.ico");
            var attributeImage = ResourceReaderUtility.ReadResourceImage(executingAssembly, version + "attribute.ico");
            // The images are added only once, under the keys "element" and "attribute" that
            // TreeProcess and ChildPopulating look up with IndexOfKey.
            if (!imageList1.Images.ContainsKey("element"))
                imageList1.Images.Add("element", elementImage);
            if (!imageList1.Images.ContainsKey("attribute"))
                imageList1.Images.Add("attribute", attributeImage);
        }
        /// <summary>
        /// Called with the drop range. Builds the context from the tree's current selection, which
        /// ItemDrag set, using the table filter, and applies the first applicable template. The
        /// repository argument goes into the context, while GetDefaultTemplate's checks use the
        /// Repository property.
        /// </summary>
        public void DragDropTemplateCreation(Range range, ContentControlRepository repository)
        {
            try
            {
                var selectedNode = treeViewSchema.SelectedNode;
                if (selectedNode != null)
                {

                    var xsdTag = selectedNode.Tag as XsdTag;
                    if (xsdTag == null) return;
                    var cachedRange = range;
                    var dataContextTag = new DataContextTag(WordSmartApplication)
                    {
                        Element = xsdTag.XsdElement,
                        ElementCode = xsdTag.TagString,
                        Range = cachedRange,
                        Repository = repository,
                        Filter = DataImportBusinessLogic.GetTableFilter(xsdTag.XsdElement),
                        Sort = new TfsFieldSort(),
                        PageWidth = repository.PageWidth,
                    };
                    GetDefaultTemplate(dataContextTag);
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }
        internal TreeNode GetTreeNodeByXsdTag(string xsdTag, Schema schema)
        {
            // The tag string is resolved to a schema element, and that element's XsdTag is the
            // lookup key in _hashTreeNodes.
            var element = schema.GetElementByXsdTag(xsdTag);
            var xsd = element.XsdTag;
            // Tags that never got a node return null.
            if (!_hashTreeNodes.ContainsKey(xsd)) return null;
            var treeNode = _hashTreeNodes[xsd] as TreeNode;
            // When the stored value is not a TreeNode, the lookup is retried with the raw string
            // as the key.
            if (treeNode == null && _hashTreeNodes.Count > 0)
            {
                var oldTagString = xsd.TagString;
                var substring = oldTagString.Substring(0, oldTagString.LastIndexOf('-')).Split('-');
                treeNode = _hashTreeNodes[xsdTag] as TreeNode;
            }
            return treeNode;
        }
        private void OverlayForm()
        {
            try
            {
                // Exceptions from the Win32 calls are logged so a failed overlay does not break
                // the drag.
                OverlayFormProcess();
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }

        }
        /// <summary>
        /// Builds the overlay on first use. When the saved rectangle has a negative Right or
        /// Bottom, the overlay is closed, disposed and rebuilt. Otherwise the existing form is
        /// shown. A true isShow prepares the form without showing it. _rect is refreshed only when
        /// the form is rebuilt.
        /// </summary>
        private void OverlayFormProcess(bool isShow = false)
        {
            if (_overlayForm == null)
            {
                WinApiProcess();
                SetOverlayFormPropertyForDragDrop();
                if (_overlayForm != null && !isShow)
                    _overlayForm.Show();
            }
            else if (_rect.Right < 0 || _rect.Bottom < 0)
            {
                _overlayForm.Close();
                _overlayForm.Dispose();
                WinApiProcess();
                SetOverlayFormPropertyForDragDrop();                
                if (!isShow)
                    _overlayForm.Show();
            }
            else if (!isShow)
            {
                _overlayForm.Show();
            }
        }
        /// <summary>
        /// Makes a new overlay, finds Word's document window, and reads its rectangle. It then
        /// sizes the overlay from the rectangle's Right and Bottom at position 0,0 and makes it a
        /// child of that window, so it covers the document area.
        /// </summary>
        private void WinApiProcess()
        {
            _overlayForm = new OverlayForm(WordSmartApplication) { AllowDrop = true };
            var intPtr = GetCurrentWindowHandle();
            _rect = new Rectangle();
            WinAPI.GetWindowRect(intPtr, ref _rect);
            var width = _rect.Right;
            var height = _rect.Bottom;
            var top = _rect.Top;
            var left = _rect.Left;
            LoggingHelper.LogDebug(GetType(), "Rectangle Top: " + top);
            LoggingHelper.LogDebug(GetType(), "Rectangle Bottom: " + height);
            LoggingHelper.LogDebug(GetType(), "Rectangle Left: " + left);
            LoggingHelper.LogDebug(GetType(), "Rectangle Right: " + width);
            // SWP_NOZORDER | SWP_NOACTIVATE: the call keeps the z-order and does not activate the
            // overlay, so the window-handle argument is ignored.
            const uint setWindowPosition = 0x0004 | 0x0010;
            WinAPI.SetWindowPos((uint)_overlayForm.Handle.ToInt32(), intPtr.ToInt32(), 0, 0, width, height, setWindowPosition);
            // Reparenting after sizing puts the overlay inside Word's window, so 0,0 is that
            // window's corner.
            WinAPI.SetParent(_overlayForm.Handle, intPtr);
        }
        /// <summary>
        /// Walks Word's window class chain OpusApp, then _WwF, _WwB and _WwG, taking the first
        /// match at each level. FindWindow returns one OpusApp window, which need not belong to the
        /// active document.
        /// </summary>
        private static IntPtr GetCurrentWindowHandle()
        {
            var wordHandle = IntPtr.Zero;
            var opusAppHandle = WinAPI.FindWindow("OpusApp", null);
            // IntPtr.Zero as the child-after argument makes each search start at the parent's
            // first child.
            var wwfHandle = WinAPI.FindWindowEx(opusAppHandle, wordHandle, "_WwF", null);
            var wwbHandle = WinAPI.FindWindowEx(wwfHandle, wordHandle, "_WwB", null);
            var wwgHandle = WinAPI.FindWindowEx(wwbHandle, wordHandle, "_WwG", null);

            return wwgHandle;
        }
        private void SetOverlayFormPropertyForDragDrop()
        {
            _overlayForm.AllowTransparency = true;
        }
        private void HideOverlayForm()
        {
            if (_overlayForm == null) return;
            // Only a visible overlay is hidden; a null form means no drag has left the tree yet.
            if (_overlayForm.Visible)
                _overlayForm.Hide();
        }
        public bool Search(string nodeText)
        {
            try
            {
                // Empty text returns false and leaves the previous matches in place.
                if (String.IsNullOrEmpty(nodeText)) return false;
                // The tree is searched through the Filter extension, and the matches are kept so
                // RefreshControl can later undo their highlight.
                _selectedNodes = nodeText.Filter(treeViewSchema);
                if (_selectedNodes.Count > 0) return true;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
                return false;
            }
            return false;
        }
        /// <summary>
        /// Resets the last matches to system text and window colours. The list is kept, so calling
        /// this again does the same.
        /// </summary>
        public void RefreshControl()
        {
            if (_selectedNodes != null && _selectedNodes.Count > 0)
            {
                foreach (var treeNode in _selectedNodes)
                {
                    treeNode.ForeColor = SystemColors.ControlText;
                    treeNode.BackColor = SystemColors.Window;
                }
            }
        }
    }
}

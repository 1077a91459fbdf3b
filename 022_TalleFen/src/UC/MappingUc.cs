/*
 * Shows an XML data document as a tree in a Word add-in panel and colors each node by whether a
 * content control in the document is bound to its absolute XPath. LoadUnMappedXmlDocument builds
 * the top-level nodes on the UI thread, then starts ChildThread to fill children; AddTreeNode
 * routes every tree change through Invoke so it runs on the UI thread. _treeXpath maps XPath
 * strings to nodes and is shared by the highlight, search and lookup methods. _dataSource is
 * created by that load, so label editing, menus and recoloring that look up a
 * DataToTemplateMapping expect it to have run first. Editing a leaf label writes the content
 * control and then the XML element, and dragging a node shows an overlay window reparented into
 * Word's document window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using SmartOffice.Word.BusinessLogic;
using TalleFen.Properties;
using EVLENO.Adaptor;
using EVLENO.BaseWordAddIn;
using EVLENO.BaseWordAddIn.Form;
using EVLENO.BaseWordAddIn.ImageData;
using EVLENO.BaseWordAddIn.UC;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using ContentControlRepository = EVLENO.Domain.ContentControl.Word.ContentControlRepository;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using Control = System.Windows.Forms.Control;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using TreeNode = System.Windows.Forms.TreeNode;
using TreeView = System.Windows.Forms.TreeView;
using WinAPI = EVLENO.Utility.WinAPI;

namespace TalleFen.UC
{
    public partial class MappingUc : UserControl, ISearchable
    {
        private const string Root = "Root";

        public const string None = "None";

        public const string IncompatibleInformationStructure = "Incompatible Information Structure";

        /// <summary>
        /// Labels of the items offered in the context menu for a mapped leaf node; see
        /// TreeViewMappingNodeMouseClick.
        /// </summary>
        private const string CrossReference = "Cross-reference";

        private const string Hyperlink = "Hyperlink";

        private const string DataOnly = "Data only";

        /// <summary>
        /// Overlay shown over Word's document window once a drag leaves the tree; rect is that
        /// window's rectangle as last read by WinApiProcess, and OverlayForm rebuilds the overlay
        /// when rect.Right or rect.Bottom is negative.
        /// </summary>
        private OverlayForm _overlayFormMappingUc;
        private Rectangle rect;

        public const string ImportDataAsFormTemplateMessage = "No Smart parts exists, Do you want import data in \"Form\" style.";

        public const string ImagesPath = "TalleFen.Resources.icon.workitem.";

        /// <summary>
        /// Nodes matched by the last successful Search; RefreshControl and RefreshDataTree reset
        /// their colors.
        /// </summary>
        private List<TreeNode> _selectedNodes;

        /// <summary>
        /// Replaced on every LoadUnMappedXmlDocument; each GetDataToTemplateMapping lookup goes
        /// through it.
        /// </summary>
        private DataSource _dataSource;

        private Schema _schema;

        private bool _dataXmlLoaded;

        private bool _isDataSourceSelected;

        private bool _isExternalDataSource;

        /// <summary>
        /// Holds the dragged node only while DoDragDrop runs in treeViewMapping_ItemDrag; cleared
        /// afterwards and on drop.
        /// </summary>
        private TreeNode _appliedFromContextMenu;

        private bool _applyDefaultTemplate;

        private XDocument _dataXml;

        /// <summary>
        /// Background thread started by LoadUnMappedXmlDocument to fill child nodes; KillThread
        /// aborts it.
        /// </summary>
        internal Thread ChildThread;

        /// <summary>
        /// AddTreeNode adds a node here when it finds the node mapped; the Contains check keeps a
        /// leaf from being added twice.
        /// </summary>
        private readonly List<TreeNode> _treeNodesUnMappedData = new List<TreeNode>();

        /// <summary>
        /// Absolute XPath to the first node created for it. When AddTreeNode runs without
        /// checkIsMapped the key is the empty string, so only the first such node is kept under "".
        /// </summary>
        private readonly Dictionary<string, TreeNode> _treeXpath = new Dictionary<string, TreeNode>();

        private Dictionary<string, DataToTemplateMapping> _dataToTemplateMappings = new Dictionary<string, DataToTemplateMapping>();

        public MappingUc()
        {
            InitializeComponent();
            // Menu starts with a single "Apply" item; right-clicks rebuild the item list each
            // time.
            contextMenuStrip1.Items.Add("Apply");
            contextMenuStrip1.ItemClicked += ContextMenuStrip1ItemClicked;
            treeViewMapping.NodeMouseClick += TreeViewMappingNodeMouseClick;
            treeViewMapping.NodeMouseDoubleClick += TreeViewMappingNodeMouseDoubleClick;
            // Reading Handle inside ChangeTreeViewStyle forces the tree's window to be created at
            // this point.
            ChangeTreeViewStyle(treeViewMapping);
            // Editing is allowed here, but TreeViewMappingAfterLabelEdit cancels it for any node
            // that has children.
            treeViewMapping.LabelEdit = true;
            treeViewMapping.AfterLabelEdit += TreeViewMappingAfterLabelEdit;
            treeViewMapping.KeyDown += TreeViewMappingKeyDown;
            treeViewMapping.ImageList = imgList;
        }

        private void TreeViewMappingKeyDown(object sender, KeyEventArgs e)
        {
            // F2 starts editing only on a selected leaf node; other keys and group nodes are
            // ignored.
            if (e.KeyCode != Keys.F2)
            {
                return;
            }

            var node = treeViewMapping.SelectedNode;

            if (node == null)
            {
                return;
            }

            if (node.Nodes.Count != 0)
            {
                return;
            }

            node.BeginEdit();
        }

        private void TreeViewMappingAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            var rootNode = e.Node;

            // Only leaves hold a value, so an edit on a node with children is rejected.
            if ((rootNode == null) || (rootNode.Nodes.Count != 0))
            {
                e.CancelEdit = true;

                return;
            }

            // WinForms passes a null Label when the user leaves the text unchanged or cancels;
            // PerformEditTreeNode returns early on null.
            var label = e.Label;

            PerformEditTreeNode(e, rootNode, label);
        }

        /// <summary>
        /// Writes the edited label to the document's content control first and to the XML second.
        /// Only nodes whose XElement in Tag has a DataToTemplateMapping take part. Nodes without a
        /// mapping return without cancelling.
        /// </summary>
        private void PerformEditTreeNode(NodeLabelEditEventArgs e, TreeNode treeNode, string label)
        {
            var dataToTemplateMapping = GetDataToTemplateMapping(treeNode);

            if (dataToTemplateMapping == null)
            {
                return;
            }

            var xPath = dataToTemplateMapping.Xpath;

            var elemName = dataToTemplateMapping.Element.Name;

            // The content control must match the mapping's XPath exactly; without one the edit is
            // cancelled and nothing is written.
            var control = _repository.BaseContentControls.Find(bcc => bcc.XPath == xPath);

            if (control == null)
            {
                e.CancelEdit = true;

                return;
            }

            // Same placeholder AddTreeNode shows for empty leaves, e.g. element "Title" gives
            // "[Title is Empty]".
            var emptyText = $"[{elemName} is Empty]";

            if (label == null)
            {
                return;
            }

            // Typing the placeholder itself is read as clearing the value, so it becomes an empty
            // label.
            if (label == emptyText)
            {
                treeNode.Text = emptyText;

                treeNode.Name = emptyText;

                dataToTemplateMapping.Xelement.SetValue(string.Empty);

                label = string.Empty;
            }

            if (label == string.Empty)
            {
                treeNode.Name = emptyText;

                treeNode.Text = emptyText;
            }

            // EditValue returning false cancels the edit and returns before the XML element is
            // touched.
            try
            {
                if (!control.EditValue(label))
                {
                    e.CancelEdit = true;

                    return;
                }
            }
            catch (Exception)
            {
                e.CancelEdit = true;
            }

            dataToTemplateMapping.Xelement.SetValue(label);

            // Repaint so the placeholder text set above is shown.
            treeViewMapping.Refresh();
        }

        public bool ConnectionSelected { get; set; }

        public TreeNode SelectedNode { get; set; }

        public bool IsDataXmlLoaded
        {
            get { return _dataXmlLoaded; }

            set { _dataXmlLoaded = value; }
        }

        public XDocument DataXml
        {
            get { return _dataXml; }

            set { _dataXml = value; }
        }

        /// <summary>
        /// Loaded from the repository on the first read while null; a later RepositoryUpdated does
        /// not replace a schema already cached here, and setting null makes the next read reload.
        /// </summary>
        [Browsable(false)]
        public Schema Schema
        {
            get
            {
                if (_schema == null)
                {
                    _schema = _repository.EvlenoSchema;
                }

                return _schema;
            }

            set { _schema = value; }
        }

        public bool ApplyDefaultTemplate
        {
            get { return _applyDefaultTemplate; }
        }

        public bool ImportDataAsFormTemplate { get; set; }

        protected XDocument DataDocument { get; set; }

        public bool ContentUpdated { get; set; }

        public bool IsLoadedFirstTime { get; set; }

        public DataSource DataSource
        {
            get { return _dataSource; }
        }

        public bool IsLeafNode()
        {
            // True only when a node is selected and it has no child nodes.
            if ((treeViewMapping.SelectedNode != null) && (treeViewMapping.SelectedNode.Nodes.Count == 0))
            {
                return true;
            }

            return false;
        }

        private void ShowContexMenu(TreeNode node)
        {
        }

        private void UpdateNodeHierarchyForApply(TreeNode treeNode)
        {
        }

        internal static void SetProgressBarProperties(int percentageIncrement)
        {
        }

        internal void UpdateProgress()
        {
        }

        //--**Steps adding child node to the tree**--//
        private bool AddTreeNode(XElement xElement, TreeNode rootNode, bool checkIsMapped = false, int loadchildren = 0)
        {
            // Builds one node for xElement, attaches it under rootNode or at the top level, colors
            // it and returns whether it counts as mapped. It is called from the UI thread and from
            // ChildThread, so every change to the tree and the shared lists goes through Invoke.
            // mapped starts true, so without checkIsMapped a node is treated as mapped unless a
            // loaded child or a missing repository makes it false.
            var mapped = true;

            var imageIndex = -1;

            var localName = xElement.Name.LocalName;

            // Known names for ID and title fields, lower-cased; the first child whose local name
            // matches one, ignoring case, supplies the ID or title shown in a group node's text.
            var listid = LanguagePack.GetList(MyField.Id).ToList().Select(s => s.ToLower()).Distinct();

            var listtitle = LanguagePack.GetList(MyField.Title).ToList().Select(s => s.ToLower()).Distinct();

            var idElement = xElement.Elements().FirstOrDefault(elem => listid.Contains(elem.Name.LocalName.ToLower()));
            
            var titleElement = xElement.Elements().FirstOrDefault(elem => listtitle.Contains(elem.Name.LocalName.ToLower()));

            if (xElement.HasElements)
            {
                // Group nodes take an image named after their lower-cased local name, e.g. "Task"
                // gives "task.png"; unknown names fall back to "workItem.png". Leaf nodes keep
                // index -1.
                imageIndex = imgList.Images.IndexOfKey($"{localName.ToLower()}.png");

                if (imageIndex == -1)
                {
                    imageIndex = imgList.Images.IndexOfKey("workItem.png");
                }
            }

            var treeNode = new TreeNode
            {
                ToolTipText = localName,
                Name = localName,
                ImageIndex = imageIndex,
                SelectedImageIndex = imageIndex
            };

            // E.g. "Task" with ID child "42" and title child "Fix" gives "Task - 42 - Fix"; a
            // missing ID or title leaves an empty part, as in "Task -  - ".
            var groupNodeText = $"{localName} - {idElement?.Value ?? string.Empty} - {titleElement?.Value ?? string.Empty}";

            var xPath = string.Empty;

            if (checkIsMapped)
            {
                // The XPath is computed only when mapping is checked; otherwise the empty string
                // serves as the lookup key.
                xPath = XmlUtility.GetAbsoluteXPath(xElement);
            }

            // The first node registered for an XPath stays; later nodes with the same key are not
            // added. Like the tree, the lookup is changed only on the UI thread.
            Invoke(new MethodInvoker(() =>
            {
                if (!_treeXpath.ContainsKey(xPath))
                {
                    _treeXpath.Add(xPath, treeNode);
                }
            }));

            if (rootNode != null)
            {
                Invoke(new MethodInvoker(() => { rootNode.Nodes.Add(treeNode); }));
            }
            else
            {
                Invoke(new MethodInvoker(() => { treeViewMapping.Nodes.Add(treeNode); }));
            }

            // Tag links the node back to its element; PopulateChildren and
            // GetDataToTemplateMapping read it.
            Invoke(new MethodInvoker(() => { treeNode.Tag = xElement; }));

            var elemList = xElement.Elements().ToList();

            if (xElement.HasElements)
            {
                Invoke(new MethodInvoker(() => { treeNode.Text = groupNodeText; }));

                if (checkIsMapped)
                {
                    var bcc = Globals.ThisAddIn.BaseUc?.Repository?.BaseContentControls;

                    if (bcc == null)
                    {
                        // Without a repository the node stays attached but is returned as unmapped
                        // and is left uncolored.
                        return false;
                    }

                    // A group counts as mapped when every child that has children of its own is
                    // the start of some content control's XPath; leaf children are not checked
                    // here. E.g. child "/r/a/b" is matched by a control at "/r/a/b/c".
                    mapped = elemList.TrueForAll(elem =>
                    {
                        var childMapped = true;

                        var path = XmlUtility.GetAbsoluteXPath(elem);

                        if (elem.HasElements)
                        {
                            childMapped = bcc.Exists(cc => cc.XPath.StartsWith(path));
                        }

                        return childMapped;
                    });
                }

                if (loadchildren > 0)
                {
                    // The child calls use the default loadchildren of 0 and no mapping check, so
                    // this goes one level deep; any child returning false marks the parent
                    // unmapped.
                    elemList.ForEach(elem => { if (!AddTreeNode(elem, treeNode)) mapped = false; });
                }
            }
            else
            {
                // Values of up to 100 characters are shown whole, and an empty value shows the
                // "[Name is Empty]" placeholder.
                if (xElement.Value.Length <= 100)
                {
                    Invoke(new MethodInvoker(() =>
                    {
                        treeNode.Text = string.IsNullOrEmpty(xElement.Value) ? $"[{localName} is Empty]" : xElement.Value;
                    }));
                }
                else
                {
                    var bcc = Globals.ThisAddIn.BaseUc?.Repository;

                    if (bcc == null)
                    {
                        return false;
                    }

                    var xpath = XmlUtility.GetAbsoluteXPath(xElement);

                    // Longer values consult the schema for the element: HTML or rich text shows as
                    // "[Name]", other text is cut to its first 100 characters, e.g. 250 characters
                    // become 100.
                    var element = bcc.EvlenoSchema.GetElementByXpathNew(xpath);

                    Invoke(new MethodInvoker(() =>
                    {
                        treeNode.Text = element.IsHtml || (element.IsRichtext) ? $"[{localName}]" : xElement.Value.Substring(0, 100);
                    }));
                }

                if (checkIsMapped)
                {
                    var bcc = Globals.ThisAddIn.BaseUc?.Repository;

                    if (bcc == null)
                    {
                        return false;
                    }

                    var contentControls = bcc.BaseContentControls;

                    if (contentControls == null)
                    {
                        return false;
                    }

                    // A leaf is mapped only when some content control's XPath equals its own XPath
                    // exactly.
                    var mappedControl = contentControls.Exists(cc => cc.XPath == xPath);

                    mapped = mappedControl;

                    if (mapped)
                    {
                        Invoke(new MethodInvoker(() => _treeNodesUnMappedData.Add(treeNode)));
                    }
                }
            }

            if (mapped)
            {
                // Mapped nodes get InactiveCaptionText and unmapped ones HotTrack;
                // HighlightTreeNode, Set and RefreshControl use the same two colors.
                Invoke(new MethodInvoker(() =>
                {
                    treeNode.ForeColor = SystemColors.InactiveCaptionText;
                    if (!_treeNodesUnMappedData.Contains(treeNode))
                    {
                        _treeNodesUnMappedData.Add(treeNode);
                    }
                }));
            }
            else
            {
                Invoke(new MethodInvoker(() => treeNode.ForeColor = SystemColors.HotTrack));
            }

            return mapped;
        }

        public void LoadUnMappedXmlDocument(XDocument xDocument, Schema schema)
        {
            // Repaints the control before the slow load starts.
            Update();

            _dataSource = new DataSource(xDocument, schema, _repository);

            _dataSource.LoadDataInMemory();

            // Tree and lookup are cleared together so no XPath key keeps pointing at a removed
            // node.
            treeViewMapping.Nodes.Clear();

            _treeXpath.Clear();

            var element = xDocument.Root;

            if (element == null)
            {
                return;
            }

            var elementList = element.Elements().ToList();

            var childElements = new List<XElement>();

            // The top level of the tree is the root's grandchildren: a root child contributes its
            // children only when each of them has children. E.g. root/Items/Item where every Item
            // has fields makes each Item a top-level node; a root child whose children are all
            // leaves contributes nothing.
            elementList.ForEach(xelem =>
            {
                if (xelem.Elements().All(elem => elem.HasElements))
                {
                    childElements.AddRange(xelem.Elements());
                }
            });

            panel2.BringToFront();

            panel2.Dock = DockStyle.Fill;

            UseWaitCursor = true;

            // Top-level nodes are built here on the UI thread with a mapping check; their children
            // are filled by ChildThread.
            childElements.ToList().ForEach(childElement => { AddTreeNode(childElement, null, true); });

            panel2.Update();

            IsDataXmlLoaded = true;

            DataXml = xDocument;

            // The wait cursor set above is cleared by ChildrenPopulatingThread when it finishes.
            ChildThread = new Thread(ChildrenPopulatingThread);

            ChildThread.Start();
        }

        private void ChildrenPopulatingThread()
        {
            try
            {
                // Runs on ChildThread and passes each current top-level node to PopulateChildren
                // without loading grandchildren.
                treeViewMapping.Nodes.Cast<TreeNode>().ToList().ForEach(node => PopulateChildren(node));

                // BeginInvoke returns the UI work to the UI thread without waiting for it.
                BeginInvoke(new MethodInvoker(() =>
                {
                    UseWaitCursor = false;

                    panel2.Update();
                }));
            }
            catch
            {
            }
        }

        public void DataUpdated()
        {
            // Only clears the loaded flag; callers read IsDataXmlLoaded to decide whether to load
            // again.
            IsDataXmlLoaded = false;
        }

        public void UpdateUnMappedData(BaseContentControl baseContentControl, bool deleted)
        {
        }

        private void UpdateNodeHierarchyForDeleteNew(XElement xElement)
        {
            // Marks the element's parent and then each ancestor unmapped, recoloring each through
            // HighlightTreeNode and stopping at the first ancestor without a mapping. E.g. for
            // /r/a/b/c it marks b, then a, then r, and stops because r has no parent.
            if (xElement == null)
            {
                return;
            }

            var xElementParent = xElement.Parent;

            if (xElementParent == null)
            {
                return;
            }

            var dataToTemplateMapping = _dataSource.GetDataToTemplateMapping(xElementParent);

            if (dataToTemplateMapping != null)
            {
                dataToTemplateMapping.IsMapped = false;

                HighlightTreeNode(dataToTemplateMapping);
            }

            var dataToTemplateMapping1 = _dataSource.GetDataToTemplateMapping(xElementParent);

            if (dataToTemplateMapping1 != null)
            {
                dataToTemplateMapping1.IsMapped = false;

                HighlightTreeNode(dataToTemplateMapping1);
            }

            while ((xElementParent != null) && (xElementParent.Parent != null))
            {
                dataToTemplateMapping1 = null;

                dataToTemplateMapping1 = _dataSource.GetDataToTemplateMapping(xElementParent.Parent);

                if (dataToTemplateMapping1 == null)
                {
                    break;
                }

                dataToTemplateMapping1.IsMapped = false;

                HighlightTreeNode(dataToTemplateMapping1);

                if (xElementParent != null)
                {
                    xElementParent = xElementParent.Parent;
                }
            }
        }

        private void HighlightTreeNode(DataToTemplateMapping datatoTemp, bool enabled = false)
        {
            // enabled true gives the mapped color; the default gives the unmapped color and clears
            // the tree selection.
            _treeXpath.TryGetValue(datatoTemp.Xpath, out var treeNode);

            if (treeNode != null)
            {
                if (enabled)
                {
                    treeNode.ForeColor = SystemColors.InactiveCaptionText;
                }
                else
                {
                    treeNode.ForeColor = SystemColors.HotTrack;
                    treeViewMapping.SelectedNode = null;
                }
            }
        }

        public void HighLightNode(string xPath, BaseContentControl control, bool deSelect = false)
        {
            // Picture content controls never change the tree.
            if (control is PictureContentControl)
            {
                return;
            }

            _treeXpath.TryGetValue(xPath, out var treeNode);

            if (treeNode == null)
            {
                // On a lookup miss the method goes on only when GetDataFromDocument reports true,
                // then resolves the node through GetContentControlTreeNode, which may expand
                // branches to create it.
                var settings = GetDataFromDocument();

                if (!settings)
                {
                    return;
                }

                treeNode = GetContentControlTreeNode(xPath, control);
            }

            // deSelect resets the colors of whatever node is selected now, not of the node found
            // for xPath.
            if (deSelect)
            {
                if (treeViewMapping.SelectedNode == null)
                {
                    return;
                }

                treeViewMapping.SelectedNode.BackColor = Color.White;

                treeViewMapping.SelectedNode.ForeColor = SystemColors.InactiveCaptionText;

                return;
            }

            if (treeNode == null)
            {
                return;
            }

            // The node for xPath becomes the selection and takes the system highlight colors until
            // a deSelect call or RefreshControl resets them.
            treeViewMapping.SelectedNode = treeNode;
            treeViewMapping.SelectedNode.BackColor = Color.White;

            treeViewMapping.SelectedNode = treeNode;
            treeViewMapping.SelectedNode.BackColor = SystemColors.Highlight;
            treeViewMapping.SelectedNode.ForeColor = SystemColors.HighlightText;
        }

        public void SchemaChanged()
        {
            IsDataXmlLoaded = false;
        }

        public void ClearData()
        {
            // Tree and lookup are cleared together so the lookup holds no nodes that are gone.
            treeViewMapping.Nodes.Clear();

            _treeXpath.Clear();
        }

        public void ImportAllProcess(object sender)
        {
        }

        internal void KillThread()
        {
            // Stops the background fill if it is still running and drops the reference so a later
            // load can start a new thread.
            if ((ChildThread != null) && ChildThread.IsAlive)
            {
                ChildThread.Abort();

                ChildThread = null;
            }
        }

        private void smartDocsBl_ProgressBarUpdateHandler()
        {
            UpdateProgress();
        }

        private void SmartDocsBlSetProgressBarHandler(int childCount)
        {
            SetProgressBarProperties(childCount);
        }

        private bool ExistsInContentControl(XElement xElement)
        {
            // Recursive check: a null element or a leaf counts as present. A group is present when
            // some content control's XPath starts with its absolute XPath and each child group is
            // present too; the first child group that fails ends the search with false.
            if ((xElement == null) || !xElement.HasElements)
            {
                return true;
            }

            var xPath = XmlUtility.GetAbsoluteXPath(xElement);

            var exists = _repository.BaseContentControls.Exists(bcc => bcc.XPath.StartsWith(xPath));

            if (exists)
            {
                foreach (var elem in xElement.Elements())
                {
                    if (!elem.HasElements)
                    {
                        continue;
                    }

                    exists = ExistsInContentControl(elem);

                    if (!exists)
                    {
                        return exists;
                    }
                }
            }

            return exists;
        }

        public bool SearchDataTreeView(string text)
        {
            return false;
        }

        internal void RefreshDataTree()
        {
            // Resets every node found by the last Search to white with its mapped or unmapped
            // color; does nothing before a successful Search.
            if (_selectedNodes == null || _selectedNodes.Count <= 0)
            {
                return;
            }

            foreach (var node in _selectedNodes)
            {
                var dataToTemplateMapping = GetDataToTemplateMapping(node);

                if ((dataToTemplateMapping != null) && dataToTemplateMapping.IsMapped)
                {
                    node.ForeColor = SystemColors.InactiveCaptionText;

                    node.BackColor = Color.White;
                }
                else
                {
                    node.ForeColor = SystemColors.HotTrack;

                    node.BackColor = Color.White;
                }
            }
        }

        public bool CheckForAllChildMapping(TreeNode treeNode)
        {
            // Looks at direct children only; children without a mapping are ignored, and a node
            // with no children yields true.
            var shouldMap = true;

            foreach (TreeNode node in treeNode.Nodes)
            {
                var dataToTemplateMapping = GetDataToTemplateMapping(node);

                if (dataToTemplateMapping != null && !dataToTemplateMapping.IsMapped)
                {
                    shouldMap = false;

                    break;
                }
            }

            return shouldMap;
        }

        private void ExpandChildNodes(TreeNode treeNode)
        {
            // Expands depth-first each descendant that has children; leaves are left as they are.
            if (treeNode.Nodes.Count <= 0)
            {
                return;
            }

            treeNode.Expand();

            foreach (TreeNode node in treeNode.Nodes)
            {
                ExpandChildNodes(node);
            }
        }

        /// <summary>
        /// Adds nodes for xElement's children that have none yet, matching node to element by the
        /// reference in Tag. Without loadGrandChildren, a missing child node is created only while
        /// treeNode has no child nodes at all. With it, each child group also gets nodes for its
        /// own children whenever its node count differs from its element count, so a child already
        /// filled is left alone: 3 elements and 0 nodes add 3, 3 and 3 add none. Errors are logged,
        /// not thrown.
        /// </summary>
        private void PopulateChildren(TreeNode treeNode, bool loadGrandChildren = false)
        {
            try
            {
                var xElement = treeNode.Tag as XElement;

                if (xElement == null)
                {
                    return;
                }

                if (!xElement.HasElements)
                {
                    return;
                }

                var treeNodeList = treeNode.Nodes.Cast<TreeNode>().ToList();

                foreach (var nextElement in xElement.Elements().ToList())
                {
                    var elementTreeNode = treeNodeList.Find(node =>
                        ReferenceEquals(node.Tag as XElement, nextElement));

                    var hasElements = nextElement.HasElements;

                    //If the node doesn't exist yet, create it and
                    //add it to the TreeNode where the collection
                    //should be stored
                    if (elementTreeNode == null)
                    {
                        if (loadGrandChildren || (treeNode.Nodes.Count == 0))
                        {
                           AddTreeNode(nextElement, treeNode, true);
                        }

                        if (!hasElements)
                        {
                            continue;
                        }

                        // The list is read again after the add so the new node can be found for
                        // the grandchild step below.
                        treeNodeList = treeNode.Nodes.Cast<TreeNode>().ToList();

                        elementTreeNode = treeNodeList.Find(node => ReferenceEquals(node.Tag as XElement, nextElement));
                    }

                    if (!loadGrandChildren)
                    {
                        continue;
                    }
                    
                    if (!hasElements)
                    {
                        continue;
                    }

                    var childElementList = nextElement.Elements().ToList();

                    if (elementTreeNode.Nodes.Count != childElementList.Count)
                    {
                        childElementList.ForEach(elem => AddTreeNode(elem, elementTreeNode, checkIsMapped: true));
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        private string GetBookmarkedPath(XElement xelem)
        {
            var path = XmlUtility.GetAbsoluteXPath(xelem);

            // Returns the path only when the repository reports a bookmark in it, otherwise null.
            return _repository.IsBookmarkExistsInPath(path) ? path : null;
        }

        internal TreeNode GetContentControlTreeNode(string xPath, BaseContentControl contentControl)
        {
            try
            {
                // First tries the exact key. On a miss, with a non-empty lookup and a control, the
                // control's XPath is split on '/', empty segments and segments containing "root"
                // are dropped, and each remaining segment picks the first lookup key that contains
                // it. Expanding those nodes fires BeforeExpand, which adds and registers more
                // nodes, so the second lookup of key can succeed where the first failed. E.g.
                // "/root/Items/Item/Title" uses segments "Items", "Item" and "Title".
                if (!string.IsNullOrEmpty(xPath))
                {
                    var key = xPath;

                    TreeNode treeNode = null;

                    try
                    {
                        _treeXpath.TryGetValue(key, out treeNode);
                    }
                    catch
                    {
                        // ignored
                    }

                    if (treeNode == null && _treeXpath.Count > 0)
                    {
                        if (contentControl != null)
                        {
                            // loading the group tree node
                            var treeNodes = contentControl.XPath.Split('/').Where(s => !string.IsNullOrWhiteSpace(s) && !s.Contains("root")).Select(s1 => _treeXpath.ToList().Find(obj => obj.Key.Contains(s1))).Where(keyValuePair => keyValuePair.Value != null).Distinct().ToDictionary(keyValuePair => keyValuePair.Key, keyValuePair => keyValuePair.Value);

                            foreach (var keyValuePair in treeNodes)
                            {
                                // A node with a parent is expanded from its parent, so its
                                // siblings and their descendants open as well.
                                if (keyValuePair.Value.Parent != null)
                                {
                                    keyValuePair.Value.Parent.Expand();

                                    foreach (TreeNode node in keyValuePair.Value.Parent.Nodes)
                                    {
                                        ExpandChildNodes(node);
                                    }
                                }
                                else
                                {
                                    keyValuePair.Value.Expand();

                                    foreach (TreeNode node in keyValuePair.Value.Nodes)
                                    {
                                        ExpandChildNodes(node);
                                    }
                                }
                            }
                        }

                        try
                        {
                            // The indexer throws when the key is still missing; the catch leaves
                            // treeNode null.
                            treeNode = _treeXpath[key];
                        }
                        catch
                        {
                        }
                    }

                    return treeNode;
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        public bool IsAnyUnMappedDataExist()
        {
            return false;
        }

        public void ChangeTreeViewStyle(TreeView treeView)
        {
            try
            {
                // Applies the "explorer" window theme; any failure is logged and the tree keeps
                // its default look.
                WinAPI.SetWindowTheme(treeView.Handle, "explorer", null);

                treeView.HotTracking = true; //for Vista, without the blue back, looks better 
                treeView.FullRowSelect = true;
                treeView.ShowLines = false;
                treeView.Height = 14;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(MappingUc), exception);
            }
        }

        private void TreeViewMappingNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            SelectedNode = e.Node;

            if (e.Button == MouseButtons.Right)
            {
                // Items from the previous right-click are cleared before the menu is rebuilt for
                // this node.
                contextMenuStrip1.Items.Clear();

                // A top-level node whose mapped children are all mapped gets no menu.
                if ((e.Node.Parent == null) && CheckForAllChildMapping(e.Node))
                {
                    contextMenuStrip1.Visible = false;

                    contextMenuStrip1.Items.Clear();

                    return;
                }

                var dataToTemplateMapping = GetDataToTemplateMapping(e.Node);

                // A mapped leaf offers the three link styles; a mapped group gets no menu. Any
                // other node falls through and gets "Apply".
                if ((dataToTemplateMapping != null) && dataToTemplateMapping.IsMapped)
                {
                    if (e.Node.Nodes.Count == 0)
                    {
                        contextMenuStrip1.Items.Clear();
                        contextMenuStrip1.Items.Add(CrossReference);
                        contextMenuStrip1.Items.Add(Hyperlink);
                        contextMenuStrip1.Items.Add(DataOnly);
                    }
                    else
                    {
                        contextMenuStrip1.Visible = false;

                        contextMenuStrip1.Items.Clear();

                        return;
                    }
                }

                if (contextMenuStrip1.Items.Count == 0)
                {
                    contextMenuStrip1.Items.Add("Apply");
                }

                ShowContexMenu(e.Node);
            }
        }

        private void TreeViewMappingNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            var treeNode = e.Node;

            // ProcessNodeForAction fills the list, and HighlightTreeNodes then recolors the nodes
            // it names.
            var dataToTemplateMappings = new List<DataToTemplateMapping>();

            ProcessNodeForAction(treeNode, dataToTemplateMappings);

            HighlightTreeNodes(dataToTemplateMappings);
        }

        private void ContextMenuStrip1ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
        }


        public void HighlightTreeNodes(List<DataToTemplateMapping> dataToTemplateMappings)
        {
            foreach (var dataToTemplateMapping in dataToTemplateMappings)
            {
                // Only mapped or group mappings are recolored; the rest keep their current color.
                if (dataToTemplateMapping.IsMapped || dataToTemplateMapping.IsGroup)
                {
                    Set(dataToTemplateMapping);
                }
            }
        }

        public void Set(DataToTemplateMapping map)
        {
            // Nodes missing from the lookup are skipped silently.
            _treeXpath.TryGetValue(map.Xpath, out var node);

            if (node != null)
            {
                node.ForeColor = SystemColors.InactiveCaptionText;
                UpdateNodeHierarchyForApply(node);
            }
        }

        private void BookMarkedControl(TreeNode treeNode, BasePanelUc evlenoPatternPanelUc, DataToTemplateMapping dataToTemplateMapping)
        {
        }

        private void ProcessNodeForAction(TreeNode treeNode, List<DataToTemplateMapping> dataToTemplateMappings)
        {
        }

        private DataToTemplateMapping GetDataToTemplateMapping(TreeNode node)
        {
            // Returns null when the node's Tag is not an XElement; lookup goes through the
            // _dataSource created by the last load.
            if (node.Tag is XElement xElement)
            {
                return _dataSource.GetDataToTemplateMapping(xElement);
            }

            return null;
        }

        internal bool SplitButtonAdaptorClick(IAdaptor adaptor)
        {
            return false;
        }

        private void CreateHyerlinkPattern(string xPath, ImageData imageData)
        {
        }

        internal bool GetDataFromDocument()
        {            
            return false;
        }

        internal void RefreshDataFromDocument()
        {
        }

        private void TreeViewMappingBeforeExpand(object sender, TreeViewCancelEventArgs treeViewCancelEventArgs)
        {
            var treeNode = treeViewCancelEventArgs.Node;

            _ = treeNode.Parent;

            // Loads children and grandchildren before the node opens, so child groups already have
            // nodes and show their expand glyph.
            PopulateChildren(treeNode, loadGrandChildren: true);
        }

        private void OverlayForm()
        {
            // The first call creates and shows the overlay. Later calls show the same overlay,
            // except when the stored rect has a negative Right or Bottom: then the overlay is
            // closed, disposed and rebuilt, and the new one is shown only on the next call.
            if (_overlayFormMappingUc == null)
            {
                WinApiProcess();

                SetOverlayFormPropertyForDragDrop();

                _overlayFormMappingUc?.Show();
            }
            else
            {
                var _ = rect;

                if ((rect.Right < 0) || (rect.Bottom < 0))
                {
                    _overlayFormMappingUc.Close();
                    _overlayFormMappingUc.Dispose();
                    WinApiProcess();
                    return;
                }

                _overlayFormMappingUc.Show();
            }
        }

        private void WinApiProcess()
        {
            // Creates the overlay, reads the rectangle of the window found by
            // GetCurrentWindowHandle, places the overlay at 0,0 with rect.Right as width and
            // rect.Bottom as height without changing z-order or activating it, then makes that
            // window its parent.
            _overlayFormMappingUc = new OverlayForm(WordApplication) {AllowDrop = true};
            var currentWindowHandle = GetCurrentWindowHandle();
            rect = new Rectangle();
            WinAPI.GetWindowRect(currentWindowHandle, ref rect);
            const WinAPI.SetWindowPosFlags uflags = WinAPI.SetWindowPosFlags.SWP_NOZORDER | WinAPI.SetWindowPosFlags.SWP_NOACTIVATE;

            var handle = _overlayFormMappingUc.Handle;

            WinAPI.SetWindowPos((uint)handle.ToInt32(), currentWindowHandle.ToInt32(), 0, 0, rect.Right, rect.Bottom, (uint)uflags);

            WinAPI.SetParent(_overlayFormMappingUc.Handle, currentWindowHandle);
        }

        private void SetOverlayFormPropertyForDragDrop()
        {
  
        }

        private IntPtr GetCurrentWindowHandle()
        {
            var hWndParent = IntPtr.Zero;

            const string className1 = "OpusApp";

            const string className2 = "_WwF";

            const string className3 = "_WwB";

            const string className4 = "_WwG";

            // Descends from the top-level window of class "OpusApp" through the first child of
            // class "_WwF", then "_WwB", then "_WwG".
            hWndParent = WinAPI.FindWindowEx(WinAPI.FindWindowEx(WinAPI.FindWindowEx(WinAPI.FindWindow(className1, null), IntPtr.Zero, className2, null), IntPtr.Zero, className3, null), IntPtr.Zero, className4, null);

            return hWndParent;
        }

        public void HideOverlayForm()
        {
            // Hides without disposing, so OverlayForm can show the same overlay again.
            if ((_overlayFormMappingUc != null) && _overlayFormMappingUc.Visible)
            {
                _overlayFormMappingUc.Hide();
            }
        }

        private void treeViewMapping_DragLeave(object sender, EventArgs e)
        {
            // When a drag leaves the tree, the overlay is shown over the document window and
            // flagged as coming from the mapping panel.
            OverlayForm();

            if (_overlayFormMappingUc != null)
            {
                _overlayFormMappingUc.IsMappingPanel = true;
            }
        }

        private void treeViewMapping_DragDrop(object sender, DragEventArgs e)
        {
            // A drop back on the tree hides the overlay and forgets the dragged node.
            HideOverlayForm();

            _appliedFromContextMenu = null;
        }

        private void treeViewMapping_ItemDrag(object sender, ItemDragEventArgs e)
        {
            treeViewMapping.SelectedNode = e.Item as TreeNode;

            SelectedNode = e.Item as TreeNode;

            if (treeViewMapping.SelectedNode != null)
            {
                _appliedFromContextMenu = treeViewMapping.SelectedNode;

                // DoDragDrop blocks until the drag ends; the data is an empty string and the
                // dragged node is passed through _appliedFromContextMenu instead.
                DoDragDrop(string.Empty, DragDropEffects.Move);

                _appliedFromContextMenu = null;
            }
        }

        public void RepositoryUpdated(ContentControlRepository contentControlRepository)
        {
            // Later content control lookups use the new repository; a schema already cached by the
            // Schema getter is kept.
            _repository = contentControlRepository;
        }

        public void LoadDataXml(XDocument xDocument, Schema schema)
        {
            LoadUnMappedXmlDocument(xDocument, schema);
        }

        public bool Search(string nodeText)
        {
            try
            {
                // Empty text returns false and leaves the previous results in _selectedNodes.
                if (string.IsNullOrEmpty(nodeText))
                {
                    return false;
                }

                // The matches are kept so RefreshControl can reset their colors later; exceptions
                // are logged and reported as false.
                _selectedNodes = GeneralUtitlity.Filter(nodeText, treeViewMapping);

                if (_selectedNodes.Count <= 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);

                return false;
            }
        }

        public void RefreshControl()
        {
            // Resets every node found by the last Search to white with its mapped or unmapped
            // color; does nothing before a successful Search.
            if (_selectedNodes == null || _selectedNodes.Count <= 0)
            {
                return;
            }

            foreach (var node in _selectedNodes)
            {
                var dataToTemplateMapping = GetDataToTemplateMapping(node);

                if ((dataToTemplateMapping != null) && dataToTemplateMapping.IsMapped)
                {
                    node.ForeColor = SystemColors.InactiveCaptionText;

                    node.BackColor = Color.White;
                }
                else
                {
                    node.ForeColor = SystemColors.HotTrack;

                    node.BackColor = Color.White;
                }
            }
        }

        public class XpathManager
        {
            /// <summary>
            /// Lazily created single instance that caches each element's absolute XPath.
            /// </summary>
            private static XpathManager _xpathManager;

            /// <summary>
            /// Keyed by XElement instance, which compares by reference, so a cached path stays as
            /// it is after the element moves until ResetXpath clears the cache.
            /// </summary>
            private readonly Dictionary<XElement, string> _elementXpath = new Dictionary<XElement, string>();

            private XpathManager()
            {
            }

            public static XpathManager GetObject
            {
                get
                {
                    if (_xpathManager != null)
                    {
                        return _xpathManager;
                    }

                    _xpathManager = new XpathManager();

                    return _xpathManager;
                }
            }

            public void ResetXpath()
            {
                _elementXpath.Clear();
            }

            public void AddXpath(XElement xElement, string xpath)
            {
                // Dictionary.Add throws when the element is already cached, whether by this method
                // or by GetElementXpath.
                _elementXpath?.Add(xElement, xpath);
            }

            public string GetElementXpath(XElement xElement)
            {
                // A null element yields an empty string; a miss computes the path and caches it
                // for later calls.
                if (xElement == null)
                {
                    return string.Empty;
                }

                if (_elementXpath.TryGetValue(xElement, out var result))
                {
                    return result;
                }

                result = XmlUtility.GetAbsoluteXPath(xElement);

                _elementXpath.Add(xElement, result);

                return result;
            }
        }
    }
}

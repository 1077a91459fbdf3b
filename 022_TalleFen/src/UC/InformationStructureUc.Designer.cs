namespace TalleFen.UC
{
    partial class InformationStructureUc
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.treeViewSchema = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.searchUc1 = new SearchUc();
            this.SuspendLayout();
            // 
            // treeViewSchema
            // 
            this.treeViewSchema.AllowDrop = true;
            this.treeViewSchema.ContextMenuStrip = this.contextMenuStrip1;
            this.treeViewSchema.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewSchema.ImageIndex = 0;
            this.treeViewSchema.ImageList = this.imageList1;
            this.treeViewSchema.ItemHeight = 25;
            this.treeViewSchema.Location = new System.Drawing.Point(0, 42);
            this.treeViewSchema.Name = "treeViewSchema";
            this.treeViewSchema.SelectedImageIndex = 0;
            this.treeViewSchema.ShowNodeToolTips = true;
            this.treeViewSchema.Size = new System.Drawing.Size(401, 365);
            this.treeViewSchema.StateImageList = this.imageList1;
            this.treeViewSchema.TabIndex = 1;
            this.treeViewSchema.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeControlBeforeCollapse);
            this.treeViewSchema.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeControlBeforeExpand);
            this.treeViewSchema.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.TreeControlItemDrag);
            this.treeViewSchema.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.TreeControlNodeMouseClick);
            this.treeViewSchema.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.TreeControlNodeMouseDoubleClick);
            this.treeViewSchema.DragDrop += new System.Windows.Forms.DragEventHandler(this.TreeControlDragDrop);
            this.treeViewSchema.DragLeave += new System.EventHandler(this.TreeViewSchemaDragLeave);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            this.contextMenuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ContextMenuOnItemClicked);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // searchUc1
            // 
            this.searchUc1.Dock = System.Windows.Forms.DockStyle.Top;
            this.searchUc1.Location = new System.Drawing.Point(0, 0);
            this.searchUc1.Name = "searchUc1";
            this.searchUc1.SearchableControl = null;
            this.searchUc1.Size = new System.Drawing.Size(401, 42);
            this.searchUc1.TabIndex = 2;
            // 
            // InformationStructureUc
            // 
            this.Controls.Add(this.treeViewSchema);
            this.Controls.Add(this.searchUc1);
            this.Name = "InformationStructureUc";
            this.Size = new System.Drawing.Size(401, 407);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TreeView treeViewSchema;
        private SearchUc searchUc1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ImageList imageList1;
    }
}

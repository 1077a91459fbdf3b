namespace TalleFen.UC
{
    partial class MappingUc
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MappingUc));
            this.treeViewMapping = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.imgList = new System.Windows.Forms.ImageList(this.components);
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeViewMapping
            // 
            this.treeViewMapping.AllowDrop = true;
            this.treeViewMapping.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewMapping.Location = new System.Drawing.Point(0, 0);
            this.treeViewMapping.Name = "treeViewMapping";
            this.treeViewMapping.ShowNodeToolTips = true;
            this.treeViewMapping.Size = new System.Drawing.Size(327, 540);
            this.treeViewMapping.TabIndex = 0;
            this.treeViewMapping.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeViewMappingBeforeExpand);
            this.treeViewMapping.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeViewMapping_ItemDrag);
            this.treeViewMapping.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeViewMapping_DragDrop);
            this.treeViewMapping.DragLeave += new System.EventHandler(this.treeViewMapping_DragLeave);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.treeViewMapping);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(327, 540);
            this.panel2.TabIndex = 3;
            // 
            // imgList
            // 
            this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
            this.imgList.TransparentColor = System.Drawing.Color.Transparent;
            this.imgList.Images.SetKeyName(0, "element.png");
            this.imgList.Images.SetKeyName(1, "workItem.png");
            this.imgList.Images.SetKeyName(2, "task.png");
            this.imgList.Images.SetKeyName(3, "requirement.png");
            // 
            // MappingUc
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.panel2);
            this.Name = "MappingUc";
            this.Size = new System.Drawing.Size(327, 540);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TreeView treeViewMapping;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ImageList imgList;
    }
}

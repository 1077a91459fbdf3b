namespace SmartOffice.TFSComponent.UC
{
    partial class AllLinksUC
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (createLinkedWorkItemUC1 != null)
            {
                createLinkedWorkItemUC1.OnCreateNew -= new global::SmartOffice.TFSComponent.UC.CreateLinkedWorkItemUC.OnEnterEventHandler(this.CreateLinkedWorkItemUCOnCreateNew);
            }
            if (_mWiResultsGrid != null)
            {
                _mWiResultsGrid.CellMouseDoubleClick -= new global::SmartOffice.TFSLibrary.WorkItemResultGridUC.CellMouseDoubleClickEventHandler(this.MWiResultsGridCellMouseDoubleClick);
                _mWiResultsGrid.GridMouseClick -= new global::SmartOffice.TFSLibrary.WorkItemResultGridUC.GridMouseClickEventHandler(this.WIResultsGrid_GridMouseClick);
                _mWiResultsGrid.KeyDown -= new global::SmartOffice.TFSLibrary.WorkItemResultGridUC.KeyDownEventHandler(this.KeyDown_Event);
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AllLinksUC));
            this.pnlFill = new System.Windows.Forms.Panel();
            this.pnlGrid = new System.Windows.Forms.Panel();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.btnMakePrimary = new System.Windows.Forms.Button();
            this.btnCreateWorkItem = new System.Windows.Forms.Button();
            this.btnOpenWorkItem = new System.Windows.Forms.Button();
            this.btnBreakLink = new System.Windows.Forms.Button();
            this.lblSelectedItem = new System.Windows.Forms.Label();
            this.txtSelectedItem = new System.Windows.Forms.TextBox();
            this.createLinkedWorkItemUC1 = new global::SmartOffice.TFSComponent.UC.CreateLinkedWorkItemUC();
            this.pnlFill.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlFill
            // 
            this.pnlFill.Controls.Add(this.pnlGrid);
            this.pnlFill.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFill.Location = new System.Drawing.Point(0, 224);
            this.pnlFill.Name = "pnlFill";
            this.pnlFill.Size = new System.Drawing.Size(400, 253);
            this.pnlFill.TabIndex = 0;
            // 
            // pnlGrid
            // 
            this.pnlGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlGrid.Location = new System.Drawing.Point(0, 0);
            this.pnlGrid.Name = "pnlGrid";
            this.pnlGrid.Size = new System.Drawing.Size(400, 253);
            this.pnlGrid.TabIndex = 1;
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.createLinkedWorkItemUC1);
            this.pnlTop.Controls.Add(this.btnMakePrimary);
            this.pnlTop.Controls.Add(this.btnCreateWorkItem);
            this.pnlTop.Controls.Add(this.btnOpenWorkItem);
            this.pnlTop.Controls.Add(this.btnBreakLink);
            this.pnlTop.Controls.Add(this.lblSelectedItem);
            this.pnlTop.Controls.Add(this.txtSelectedItem);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(400, 224);
            this.pnlTop.TabIndex = 1;
            this.pnlTop.TabStop = true;
            // 
            // btnMakePrimary
            // 
            this.btnMakePrimary.Image = ((System.Drawing.Image)(resources.GetObject("btnMakePrimary.Image")));
            this.btnMakePrimary.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnMakePrimary.Location = new System.Drawing.Point(7, 43);
            this.btnMakePrimary.Name = "btnMakePrimary";
            this.btnMakePrimary.Size = new System.Drawing.Size(84, 23);
            this.btnMakePrimary.TabIndex = 2;
            this.btnMakePrimary.Text = "Link to";
            this.btnMakePrimary.UseVisualStyleBackColor = true;
            this.btnMakePrimary.Click += new System.EventHandler(this.btnLinkedTo_Click);
            // 
            // btnCreateWorkItem
            // 
            this.btnCreateWorkItem.Location = new System.Drawing.Point(360, 40);
            this.btnCreateWorkItem.Name = "btnCreateWorkItem";
            this.btnCreateWorkItem.Size = new System.Drawing.Size(15, 18);
            this.btnCreateWorkItem.TabIndex = 4;
            this.btnCreateWorkItem.TabStop = false;
            this.btnCreateWorkItem.Text = "Create Linked Object";
            this.btnCreateWorkItem.UseVisualStyleBackColor = true;
            this.btnCreateWorkItem.Visible = false;
            this.btnCreateWorkItem.Click += new System.EventHandler(this.btnCreateWorkItem_Click);
            // 
            // btnOpenWorkItem
            // 
            this.btnOpenWorkItem.Enabled = false;
            this.btnOpenWorkItem.Image = ((System.Drawing.Image)(resources.GetObject("btnOpenWorkItem.Image")));
            this.btnOpenWorkItem.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOpenWorkItem.Location = new System.Drawing.Point(97, 43);
            this.btnOpenWorkItem.Name = "btnOpenWorkItem";
            this.btnOpenWorkItem.Size = new System.Drawing.Size(114, 23);
            this.btnOpenWorkItem.TabIndex = 3;
            this.btnOpenWorkItem.Text = "Open Work Item";
            this.btnOpenWorkItem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnOpenWorkItem.UseVisualStyleBackColor = true;
            this.btnOpenWorkItem.Click += new System.EventHandler(this.btnOpenWorkItem_Click);
            // 
            // btnBreakLink
            // 
            this.btnBreakLink.Enabled = false;
            this.btnBreakLink.Image = ((System.Drawing.Image)(resources.GetObject("btnBreakLink.Image")));
            this.btnBreakLink.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnBreakLink.Location = new System.Drawing.Point(217, 43);
            this.btnBreakLink.Name = "btnBreakLink";
            this.btnBreakLink.Size = new System.Drawing.Size(90, 23);
            this.btnBreakLink.TabIndex = 4;
            this.btnBreakLink.Text = "Delete Link";
            this.btnBreakLink.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBreakLink.UseVisualStyleBackColor = true;
            this.btnBreakLink.Click += new System.EventHandler(this.btnBreakLink_Click);
            // 
            // lblSelectedItem
            // 
            this.lblSelectedItem.AutoSize = true;
            this.lblSelectedItem.Location = new System.Drawing.Point(4, 6);
            this.lblSelectedItem.Name = "lblSelectedItem";
            this.lblSelectedItem.Size = new System.Drawing.Size(72, 13);
            this.lblSelectedItem.TabIndex = 1;
            this.lblSelectedItem.Text = "Selected Item";
            // 
            // txtSelectedItem
            // 
            this.txtSelectedItem.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSelectedItem.Location = new System.Drawing.Point(82, 3);
            this.txtSelectedItem.Name = "txtSelectedItem";
            this.txtSelectedItem.ReadOnly = true;
            this.txtSelectedItem.Size = new System.Drawing.Size(296, 20);
            this.txtSelectedItem.TabIndex = 0;
            this.txtSelectedItem.TabStop = false;
            // 
            // createLinkedWorkItemUC1
            // 
            this.createLinkedWorkItemUC1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.createLinkedWorkItemUC1.Location = new System.Drawing.Point(0, 89);
            this.createLinkedWorkItemUC1.Name = "createLinkedWorkItemUC1";
            this.createLinkedWorkItemUC1.Size = new System.Drawing.Size(400, 135);
            this.createLinkedWorkItemUC1.TabIndex = 6;
            this.createLinkedWorkItemUC1.WorkitemTypes = null;
            // 
            // AllLinksUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlFill);
            this.Controls.Add(this.pnlTop);
            this.Name = "AllLinksUC";
            this.Size = new System.Drawing.Size(400, 477);
            this.Load += new System.EventHandler(this.AllLinksUC_Load);
            this.pnlFill.ResumeLayout(false);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlFill;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.TextBox txtSelectedItem;
        private System.Windows.Forms.Label lblSelectedItem;
        private System.Windows.Forms.Button btnBreakLink;
        private System.Windows.Forms.Button btnOpenWorkItem;
        private System.Windows.Forms.Button btnCreateWorkItem;
        private System.Windows.Forms.Button btnMakePrimary;
        private System.Windows.Forms.Panel pnlGrid;
        private CreateLinkedWorkItemUC createLinkedWorkItemUC1;
    }
}

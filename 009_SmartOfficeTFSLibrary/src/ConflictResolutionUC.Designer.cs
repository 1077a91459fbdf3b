namespace SmartOffice.TFSLibrary
{
    partial class ConflictResolutionUC
    {
        private System.ComponentModel.IContainer components = null;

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
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pnlBottomButtons = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnPublish = new System.Windows.Forms.Button();
            this.pnlTopText = new System.Windows.Forms.Panel();
            this.lblHeader = new System.Windows.Forms.Label();
            this.pnlUnpublishedWI = new System.Windows.Forms.Panel();
            this.pnlUnpublishedWIGrid = new System.Windows.Forms.Panel();
            this.dgServerWorkitems = new System.Windows.Forms.DataGridView();
            this.ID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Title = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Issue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.serverWorkItemsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.pnlUnpublishedWILabel = new System.Windows.Forms.Panel();
            this.lblUnpublishedWI = new System.Windows.Forms.Label();
            this.pnlDetails = new System.Windows.Forms.Panel();
            this.pnlDetailsGrid = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.dgConflictFields = new System.Windows.Forms.DataGridView();
            this.conflictFieldsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnLocalVersion = new System.Windows.Forms.Button();
            this.btnServerWorkItem = new System.Windows.Forms.Button();
            this.pnlDetailsValidation = new System.Windows.Forms.Panel();
            this.btnLocalWorkItem = new System.Windows.Forms.Button();
            this.lblExceptionMessage = new System.Windows.Forms.Label();
            this.pnlDetailsLabel = new System.Windows.Forms.Panel();
            this.lblDetails = new System.Windows.Forms.Label();
            this.Conflictingfield = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LocalVersionCheckBox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.LocalVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ServerVersionCheckBox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ServerVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tableLayoutPanel1.SuspendLayout();
            this.pnlBottomButtons.SuspendLayout();
            this.pnlTopText.SuspendLayout();
            this.pnlUnpublishedWI.SuspendLayout();
            this.pnlUnpublishedWIGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgServerWorkitems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.serverWorkItemsBindingSource)).BeginInit();
            this.pnlUnpublishedWILabel.SuspendLayout();
            this.pnlDetails.SuspendLayout();
            this.pnlDetailsGrid.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgConflictFields)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.conflictFieldsBindingSource)).BeginInit();
            this.panel2.SuspendLayout();
            this.pnlDetailsValidation.SuspendLayout();
            this.pnlDetailsLabel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.pnlBottomButtons, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.pnlTopText, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.pnlUnpublishedWI, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.pnlDetails, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.81407F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 41.70854F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 45.47739F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 49F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(569, 448);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // pnlBottomButtons
            // 
            this.pnlBottomButtons.Controls.Add(this.btnCancel);
            this.pnlBottomButtons.Controls.Add(this.btnPublish);
            this.pnlBottomButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBottomButtons.Location = new System.Drawing.Point(3, 401);
            this.pnlBottomButtons.Name = "pnlBottomButtons";
            this.pnlBottomButtons.Size = new System.Drawing.Size(563, 44);
            this.pnlBottomButtons.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(485, 12);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnPublish
            // 
            this.btnPublish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPublish.Enabled = false;
            this.btnPublish.Location = new System.Drawing.Point(394, 12);
            this.btnPublish.Name = "btnPublish";
            this.btnPublish.Size = new System.Drawing.Size(75, 23);
            this.btnPublish.TabIndex = 0;
            this.btnPublish.Text = "&Publish";
            this.btnPublish.UseVisualStyleBackColor = true;
            this.btnPublish.Click += new System.EventHandler(this.btnPublish_Click);
            // 
            // pnlTopText
            // 
            this.pnlTopText.Controls.Add(this.lblHeader);
            this.pnlTopText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTopText.Location = new System.Drawing.Point(3, 3);
            this.pnlTopText.Name = "pnlTopText";
            this.pnlTopText.Size = new System.Drawing.Size(563, 45);
            this.pnlTopText.TabIndex = 2;
            // 
            // lblHeader
            // 
            this.lblHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.lblHeader.AutoSize = true;
            this.lblHeader.Location = new System.Drawing.Point(4, 15);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(71, 13);
            this.lblHeader.TabIndex = 0;
            this.lblHeader.Text = "Header Label";
            // 
            // pnlUnpublishedWI
            // 
            this.pnlUnpublishedWI.Controls.Add(this.pnlUnpublishedWIGrid);
            this.pnlUnpublishedWI.Controls.Add(this.pnlUnpublishedWILabel);
            this.pnlUnpublishedWI.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlUnpublishedWI.Location = new System.Drawing.Point(3, 54);
            this.pnlUnpublishedWI.Name = "pnlUnpublishedWI";
            this.pnlUnpublishedWI.Size = new System.Drawing.Size(563, 160);
            this.pnlUnpublishedWI.TabIndex = 3;
            // 
            // pnlUnpublishedWIGrid
            // 
            this.pnlUnpublishedWIGrid.Controls.Add(this.dgServerWorkitems);
            this.pnlUnpublishedWIGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlUnpublishedWIGrid.Location = new System.Drawing.Point(0, 24);
            this.pnlUnpublishedWIGrid.Name = "pnlUnpublishedWIGrid";
            this.pnlUnpublishedWIGrid.Size = new System.Drawing.Size(563, 136);
            this.pnlUnpublishedWIGrid.TabIndex = 2;
            // 
            // dgServerWorkitems
            // 
            this.dgServerWorkitems.AllowUserToAddRows = false;
            this.dgServerWorkitems.AllowUserToDeleteRows = false;
            this.dgServerWorkitems.AutoGenerateColumns = false;
            this.dgServerWorkitems.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgServerWorkitems.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgServerWorkitems.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dgServerWorkitems.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgServerWorkitems.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ID,
            this.Title,
            this.Issue,
            this.Status});
            this.dgServerWorkitems.DataSource = this.serverWorkItemsBindingSource;
            this.dgServerWorkitems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgServerWorkitems.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgServerWorkitems.GridColor = System.Drawing.SystemColors.Control;
            this.dgServerWorkitems.Location = new System.Drawing.Point(0, 0);
            this.dgServerWorkitems.MultiSelect = false;
            this.dgServerWorkitems.Name = "dgServerWorkitems";
            this.dgServerWorkitems.RowHeadersVisible = false;
            this.dgServerWorkitems.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgServerWorkitems.Size = new System.Drawing.Size(563, 136);
            this.dgServerWorkitems.TabIndex = 0;
            this.dgServerWorkitems.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgServerWorkitems_CellFormatting);
            // 
            // ID
            // 
            this.ID.DataPropertyName = "Id";
            this.ID.HeaderText = "ID";
            this.ID.Name = "ID";
            this.ID.ReadOnly = true;
            // 
            // Title
            // 
            this.Title.DataPropertyName = "Title";
            this.Title.HeaderText = "Title";
            this.Title.Name = "Title";
            this.Title.ReadOnly = true;
            // 
            // Issue
            // 
            this.Issue.DataPropertyName = "Issue";
            this.Issue.HeaderText = "Issue";
            this.Issue.Name = "Issue";
            this.Issue.ReadOnly = true;
            // 
            // Status
            // 
            this.Status.DataPropertyName = "Status";
            this.Status.HeaderText = "Status";
            this.Status.Name = "Status";
            // 
            // serverWorkItemsBindingSource
            // 
            this.serverWorkItemsBindingSource.DataSourceChanged += new System.EventHandler(this.serverWorkItemsBindingSource_DataSourceChanged);
            this.serverWorkItemsBindingSource.CurrentChanged += new System.EventHandler(this.serverWorkItemsBindingSource_CurrentChanged);
            // 
            // pnlUnpublishedWILabel
            // 
            this.pnlUnpublishedWILabel.Controls.Add(this.lblUnpublishedWI);
            this.pnlUnpublishedWILabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlUnpublishedWILabel.Location = new System.Drawing.Point(0, 0);
            this.pnlUnpublishedWILabel.Name = "pnlUnpublishedWILabel";
            this.pnlUnpublishedWILabel.Size = new System.Drawing.Size(563, 24);
            this.pnlUnpublishedWILabel.TabIndex = 1;
            // 
            // lblUnpublishedWI
            // 
            this.lblUnpublishedWI.AutoSize = true;
            this.lblUnpublishedWI.Location = new System.Drawing.Point(3, 5);
            this.lblUnpublishedWI.Name = "lblUnpublishedWI";
            this.lblUnpublishedWI.Size = new System.Drawing.Size(122, 13);
            this.lblUnpublishedWI.TabIndex = 0;
            this.lblUnpublishedWI.Text = "Unpublished work items:";
            // 
            // pnlDetails
            // 
            this.pnlDetails.Controls.Add(this.pnlDetailsGrid);
            this.pnlDetails.Controls.Add(this.pnlDetailsValidation);
            this.pnlDetails.Controls.Add(this.pnlDetailsLabel);
            this.pnlDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDetails.Location = new System.Drawing.Point(3, 220);
            this.pnlDetails.Name = "pnlDetails";
            this.pnlDetails.Size = new System.Drawing.Size(563, 175);
            this.pnlDetails.TabIndex = 4;
            // 
            // pnlDetailsGrid
            // 
            this.pnlDetailsGrid.Controls.Add(this.panel1);
            this.pnlDetailsGrid.Controls.Add(this.panel2);
            this.pnlDetailsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDetailsGrid.Location = new System.Drawing.Point(0, 24);
            this.pnlDetailsGrid.Name = "pnlDetailsGrid";
            this.pnlDetailsGrid.Size = new System.Drawing.Size(563, 151);
            this.pnlDetailsGrid.TabIndex = 2;
            this.pnlDetailsGrid.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.dgConflictFields);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(563, 116);
            this.panel1.TabIndex = 1;
            // 
            // dgConflictFields
            // 
            this.dgConflictFields.AllowUserToAddRows = false;
            this.dgConflictFields.AllowUserToDeleteRows = false;
            this.dgConflictFields.AutoGenerateColumns = false;
            this.dgConflictFields.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgConflictFields.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgConflictFields.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dgConflictFields.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Conflictingfield,
            this.LocalVersionCheckBox,
            this.LocalVersion,
            this.ServerVersionCheckBox,
            this.ServerVersion});
            this.dgConflictFields.DataSource = this.conflictFieldsBindingSource;
            this.dgConflictFields.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgConflictFields.GridColor = System.Drawing.SystemColors.Control;
            this.dgConflictFields.Location = new System.Drawing.Point(0, 0);
            this.dgConflictFields.Name = "dgConflictFields";
            this.dgConflictFields.RowHeadersVisible = false;
            this.dgConflictFields.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgConflictFields.Size = new System.Drawing.Size(563, 116);
            this.dgConflictFields.TabIndex = 0;
            this.dgConflictFields.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgConflictFields_CellContentClick);
            this.dgConflictFields.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgConflictFields_CellEndEdit);
            this.dgConflictFields.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgConflictFields_CellFormatting);
            // 
            // conflictFieldsBindingSource
            // 
            this.conflictFieldsBindingSource.DataSourceChanged += new System.EventHandler(this.conflictFieldsBindingSource_DataSourceChanged);
            this.conflictFieldsBindingSource.CurrentChanged += new System.EventHandler(this.conflictFieldsBindingSource_CurrentChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnLocalVersion);
            this.panel2.Controls.Add(this.btnServerWorkItem);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 116);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(563, 35);
            this.panel2.TabIndex = 2;
            // 
            // btnLocalVersion
            // 
            this.btnLocalVersion.Location = new System.Drawing.Point(0, 6);
            this.btnLocalVersion.Name = "btnLocalVersion";
            this.btnLocalVersion.Size = new System.Drawing.Size(89, 23);
            this.btnLocalVersion.TabIndex = 1;
            this.btnLocalVersion.Text = "&Local Version";
            this.btnLocalVersion.UseVisualStyleBackColor = true;
            this.btnLocalVersion.Click += new System.EventHandler(this.btnLocalVersion_Click);
            // 
            // btnServerWorkItem
            // 
            this.btnServerWorkItem.Location = new System.Drawing.Point(104, 6);
            this.btnServerWorkItem.Name = "btnServerWorkItem";
            this.btnServerWorkItem.Size = new System.Drawing.Size(89, 23);
            this.btnServerWorkItem.TabIndex = 0;
            this.btnServerWorkItem.Text = "&Server Version";
            this.btnServerWorkItem.UseVisualStyleBackColor = true;
            this.btnServerWorkItem.Click += new System.EventHandler(this.btnServerWorkItem_Click);
            // 
            // pnlDetailsValidation
            // 
            this.pnlDetailsValidation.Controls.Add(this.btnLocalWorkItem);
            this.pnlDetailsValidation.Controls.Add(this.lblExceptionMessage);
            this.pnlDetailsValidation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDetailsValidation.Location = new System.Drawing.Point(0, 24);
            this.pnlDetailsValidation.Name = "pnlDetailsValidation";
            this.pnlDetailsValidation.Size = new System.Drawing.Size(563, 151);
            this.pnlDetailsValidation.TabIndex = 3;
            this.pnlDetailsValidation.Visible = false;
            // 
            // btnLocalWorkItem
            // 
            this.btnLocalWorkItem.Location = new System.Drawing.Point(15, 70);
            this.btnLocalWorkItem.Name = "btnLocalWorkItem";
            this.btnLocalWorkItem.Size = new System.Drawing.Size(88, 23);
            this.btnLocalWorkItem.TabIndex = 1;
            this.btnLocalWorkItem.Text = "&Edit WorkItem";
            this.btnLocalWorkItem.UseVisualStyleBackColor = true;
            this.btnLocalWorkItem.Click += new System.EventHandler(this.btnLocalWorkItem_Click);
            // 
            // lblExceptionMessage
            // 
            this.lblExceptionMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblExceptionMessage.Location = new System.Drawing.Point(12, 26);
            this.lblExceptionMessage.Name = "lblExceptionMessage";
            this.lblExceptionMessage.Size = new System.Drawing.Size(491, 69);
            this.lblExceptionMessage.TabIndex = 0;
            this.lblExceptionMessage.Text = "ExceptionMessage";
            // 
            // pnlDetailsLabel
            // 
            this.pnlDetailsLabel.Controls.Add(this.lblDetails);
            this.pnlDetailsLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlDetailsLabel.Location = new System.Drawing.Point(0, 0);
            this.pnlDetailsLabel.Name = "pnlDetailsLabel";
            this.pnlDetailsLabel.Size = new System.Drawing.Size(563, 24);
            this.pnlDetailsLabel.TabIndex = 1;
            // 
            // lblDetails
            // 
            this.lblDetails.AutoSize = true;
            this.lblDetails.Location = new System.Drawing.Point(3, 5);
            this.lblDetails.Name = "lblDetails";
            this.lblDetails.Size = new System.Drawing.Size(42, 13);
            this.lblDetails.TabIndex = 0;
            this.lblDetails.Text = "&Details:";
            // 
            // Conflictingfield
            // 
            this.Conflictingfield.DataPropertyName = "FieldTitleDisplay";
            this.Conflictingfield.HeaderText = "Conflicting field";
            this.Conflictingfield.Name = "Conflictingfield";
            this.Conflictingfield.ReadOnly = true;
            this.Conflictingfield.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // LocalVersionCheckBox
            // 
            this.LocalVersionCheckBox.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.LocalVersionCheckBox.DataPropertyName = "SelectedLocal";
            this.LocalVersionCheckBox.FillWeight = 76.0499F;
            this.LocalVersionCheckBox.HeaderText = "";
            this.LocalVersionCheckBox.Name = "LocalVersionCheckBox";
            this.LocalVersionCheckBox.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.LocalVersionCheckBox.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.LocalVersionCheckBox.Width = 19;
            // 
            // LocalVersion
            // 
            this.LocalVersion.DataPropertyName = "LocalVersionDisplay";
            this.LocalVersion.FillWeight = 93.79488F;
            this.LocalVersion.HeaderText = "Local Version";
            this.LocalVersion.Name = "LocalVersion";
            this.LocalVersion.ReadOnly = true;
            this.LocalVersion.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.LocalVersion.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ServerVersionCheckBox
            // 
            this.ServerVersionCheckBox.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.ServerVersionCheckBox.DataPropertyName = "SelectedServer";
            this.ServerVersionCheckBox.FillWeight = 71.25396F;
            this.ServerVersionCheckBox.HeaderText = "";
            this.ServerVersionCheckBox.Name = "ServerVersionCheckBox";
            this.ServerVersionCheckBox.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ServerVersionCheckBox.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.ServerVersionCheckBox.Width = 19;
            // 
            // ServerVersion
            // 
            this.ServerVersion.DataPropertyName = "ServerVersionDisplay";
            this.ServerVersion.FillWeight = 93.79488F;
            this.ServerVersion.HeaderText = "Server Version";
            this.ServerVersion.MinimumWidth = 50;
            this.ServerVersion.Name = "ServerVersion";
            this.ServerVersion.ReadOnly = true;
            this.ServerVersion.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ServerVersion.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ConflictResolutionUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ConflictResolutionUC";
            this.Size = new System.Drawing.Size(569, 448);
            this.Load += new System.EventHandler(this.ConflictResolutionUC_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.pnlBottomButtons.ResumeLayout(false);
            this.pnlTopText.ResumeLayout(false);
            this.pnlTopText.PerformLayout();
            this.pnlUnpublishedWI.ResumeLayout(false);
            this.pnlUnpublishedWIGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgServerWorkitems)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.serverWorkItemsBindingSource)).EndInit();
            this.pnlUnpublishedWILabel.ResumeLayout(false);
            this.pnlUnpublishedWILabel.PerformLayout();
            this.pnlDetails.ResumeLayout(false);
            this.pnlDetailsGrid.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgConflictFields)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.conflictFieldsBindingSource)).EndInit();
            this.panel2.ResumeLayout(false);
            this.pnlDetailsValidation.ResumeLayout(false);
            this.pnlDetailsLabel.ResumeLayout(false);
            this.pnlDetailsLabel.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel pnlBottomButtons;
        protected System.Windows.Forms.Button btnCancel;
        protected System.Windows.Forms.Button btnPublish;
        private System.Windows.Forms.Panel pnlTopText;
        private System.Windows.Forms.Panel pnlUnpublishedWI;
        private System.Windows.Forms.Panel pnlUnpublishedWIGrid;
        protected System.Windows.Forms.DataGridView dgServerWorkitems;
        private System.Windows.Forms.Panel pnlUnpublishedWILabel;
        private System.Windows.Forms.Label lblUnpublishedWI;
        protected System.Windows.Forms.Panel pnlDetails;
        protected System.Windows.Forms.Panel pnlDetailsGrid;
        protected System.Windows.Forms.DataGridView dgConflictFields;
        private System.Windows.Forms.Panel pnlDetailsLabel;
        private System.Windows.Forms.Label lblDetails;
        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.BindingSource serverWorkItemsBindingSource;
        private System.Windows.Forms.BindingSource conflictFieldsBindingSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn ID;
        private System.Windows.Forms.DataGridViewTextBoxColumn Title;
        private System.Windows.Forms.DataGridViewTextBoxColumn Issue;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        protected System.Windows.Forms.Panel pnlDetailsValidation;
        protected System.Windows.Forms.Label lblExceptionMessage;
        private System.Windows.Forms.Button btnLocalWorkItem;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnServerWorkItem;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnLocalVersion;
        private System.Windows.Forms.DataGridViewTextBoxColumn Conflictingfield;
        private System.Windows.Forms.DataGridViewCheckBoxColumn LocalVersionCheckBox;
        private System.Windows.Forms.DataGridViewTextBoxColumn LocalVersion;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ServerVersionCheckBox;
        private System.Windows.Forms.DataGridViewTextBoxColumn ServerVersion;
    }
}

using EVLENO.UI.BAL.ControlAbstractInstances;

namespace EVLENO.UI.UC
{
    partial class WizardUC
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardUC));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.BasePanel = new System.Windows.Forms.Panel();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.TreeviewWorkItem = new Telerik.WinControls.UI.RadTreeView();
            this.toolStripIcons = new System.Windows.Forms.ToolStrip();
            this.btnNewSibling = new System.Windows.Forms.ToolStripButton();
            this.btnNewChild = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.btnPasteAsChild = new System.Windows.Forms.ToolStripButton();
            this.btnWIUp = new System.Windows.Forms.ToolStripButton();
            this.btnWIDown = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.panel6 = new System.Windows.Forms.Panel();
            this.panel10 = new System.Windows.Forms.Panel();
            this.dgvSelectedFields = new System.Windows.Forms.DataGridView();
            this.HiddenField = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.elementNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.labelDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.controlTitleDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.placeholderDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.defaultValueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fieldTypeBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.panel9 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.panel7 = new System.Windows.Forms.Panel();
            this.btnUpField = new System.Windows.Forms.Button();
            this.btnDownField = new System.Windows.Forms.Button();
            this.panel5 = new System.Windows.Forms.Panel();
            this.btnSelectField = new System.Windows.Forms.Button();
            this.btnUnselectField = new System.Windows.Forms.Button();
            this.panel4 = new System.Windows.Forms.Panel();
            this.listAvailableFields = new System.Windows.Forms.ListBox();
            this.panel8 = new System.Windows.Forms.Panel();
            this.lblAvailable = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.HeadingGroup = new System.Windows.Forms.GroupBox();
            this.txtHeading = new System.Windows.Forms.TextBox();
            this.templateTypeBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.cmbSectionName = new System.Windows.Forms.ComboBox();
            this.sectionGroup = new System.Windows.Forms.GroupBox();
            this.cmbSectiontype = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbWorkitemType = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnRefreshConfig = new System.Windows.Forms.Button();
            this.btnSaveConfig = new System.Windows.Forms.Button();
            this.btnLoadConfig = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.BasePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TreeviewWorkItem)).BeginInit();
            this.toolStripIcons.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSelectedFields)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldTypeBindingSource)).BeginInit();
            this.panel9.SuspendLayout();
            this.panel7.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel8.SuspendLayout();
            this.panel3.SuspendLayout();
            this.HeadingGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.templateTypeBindingSource)).BeginInit();
            this.sectionGroup.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // BasePanel
            // 
            this.BasePanel.Controls.Add(this.splitContainer2);
            this.BasePanel.Controls.Add(this.panel1);
            this.BasePanel.Controls.Add(this.panel2);
            this.BasePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BasePanel.Location = new System.Drawing.Point(0, 0);
            this.BasePanel.MinimumSize = new System.Drawing.Size(940, 468);
            this.BasePanel.Name = "BasePanel";
            this.BasePanel.Size = new System.Drawing.Size(1009, 468);
            this.BasePanel.TabIndex = 13;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 47);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.AutoScroll = true;
            this.splitContainer2.Panel1.Controls.Add(this.TreeviewWorkItem);
            this.splitContainer2.Panel1.Controls.Add(this.toolStripIcons);
            this.splitContainer2.Panel1MinSize = 180;
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.panel6);
            this.splitContainer2.Panel2.Controls.Add(this.panel7);
            this.splitContainer2.Panel2.Controls.Add(this.panel5);
            this.splitContainer2.Panel2.Controls.Add(this.panel4);
            this.splitContainer2.Panel2.Controls.Add(this.panel3);
            this.splitContainer2.Panel2MinSize = 530;
            this.splitContainer2.Size = new System.Drawing.Size(1009, 373);
            this.splitContainer2.SplitterDistance = 180;
            this.splitContainer2.SplitterWidth = 12;
            this.splitContainer2.TabIndex = 16;
            // 
            // TreeviewWorkItem
            // 
            this.TreeviewWorkItem.AllowEdit = true;
            this.TreeviewWorkItem.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.TreeviewWorkItem.Cursor = System.Windows.Forms.Cursors.Default;
            this.TreeviewWorkItem.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TreeviewWorkItem.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.TreeviewWorkItem.ForeColor = System.Drawing.Color.Black;
            this.TreeviewWorkItem.FullRowSelect = false;
            this.TreeviewWorkItem.HideSelection = false;
            this.TreeviewWorkItem.LineStyle = Telerik.WinControls.UI.TreeLineStyle.Solid;
            this.TreeviewWorkItem.Location = new System.Drawing.Point(0, 27);
            this.TreeviewWorkItem.Name = "TreeviewWorkItem";
            this.TreeviewWorkItem.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.TreeviewWorkItem.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 27, 150, 250);
            this.TreeviewWorkItem.ShowLines = true;
            this.TreeviewWorkItem.ShowNodeToolTips = true;
            this.TreeviewWorkItem.Size = new System.Drawing.Size(180, 346);
            this.TreeviewWorkItem.SpacingBetweenNodes = 2;
            this.TreeviewWorkItem.TabIndex = 1;
            this.TreeviewWorkItem.Text = "TreeviewWorkItem";
            this.TreeviewWorkItem.ThemeName = "ControlDefault";
            this.TreeviewWorkItem.ValueValidating += new Telerik.WinControls.UI.TreeNodeValidatingEventHandler(this.TreeviewWorkItem_ValueValidating);
            this.TreeviewWorkItem.SelectedNodeChanging += new Telerik.WinControls.UI.RadTreeView.RadTreeViewCancelEventHandler(this.TreeviewWorkItem_SelectedNodeChanging);
            this.TreeviewWorkItem.SelectedNodeChanged += new Telerik.WinControls.UI.RadTreeView.RadTreeViewEventHandler(this.TreeviewWorkItemSelectedNodeChanged);
            this.TreeviewWorkItem.NodeAdded += new Telerik.WinControls.UI.RadTreeView.RadTreeViewEventHandler(this.TreeviewWorkItem_NodeAdded);
            // 
            // toolStripIcons
            // 
            this.toolStripIcons.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripIcons.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnNewSibling,
            this.btnNewChild,
            this.btnCopy,
            this.btnPasteAsChild,
            this.btnWIUp,
            this.btnWIDown,
            this.btnDelete});
            this.toolStripIcons.Location = new System.Drawing.Point(0, 0);
            this.toolStripIcons.Name = "toolStripIcons";
            this.toolStripIcons.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.toolStripIcons.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripIcons.Size = new System.Drawing.Size(180, 27);
            this.toolStripIcons.TabIndex = 0;
            this.toolStripIcons.Text = "toolStrip1";
            // 
            // btnNewSibling
            // 
            this.btnNewSibling.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnNewSibling.Image = ((System.Drawing.Image)(resources.GetObject("btnNewSibling.Image")));
            this.btnNewSibling.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNewSibling.Name = "btnNewSibling";
            this.btnNewSibling.Size = new System.Drawing.Size(24, 24);
            this.btnNewSibling.Text = "Create section";
            this.btnNewSibling.Click += new System.EventHandler(this.BtnNewSiblingClick);
            // 
            // btnNewChild
            // 
            this.btnNewChild.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnNewChild.Image = ((System.Drawing.Image)(resources.GetObject("btnNewChild.Image")));
            this.btnNewChild.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNewChild.Name = "btnNewChild";
            this.btnNewChild.Size = new System.Drawing.Size(24, 24);
            this.btnNewChild.Text = "Create sub section";
            this.btnNewChild.Click += new System.EventHandler(this.BtnNewChildClick);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(24, 24);
            this.btnCopy.Text = "Copy WorkItem";
            this.btnCopy.ToolTipText = "Copy ";
            this.btnCopy.Click += new System.EventHandler(this.BtnCopyClick);
            // 
            // btnPasteAsChild
            // 
            this.btnPasteAsChild.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPasteAsChild.Image = ((System.Drawing.Image)(resources.GetObject("btnPasteAsChild.Image")));
            this.btnPasteAsChild.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPasteAsChild.Name = "btnPasteAsChild";
            this.btnPasteAsChild.Size = new System.Drawing.Size(24, 24);
            this.btnPasteAsChild.Text = "Paste";
            this.btnPasteAsChild.Click += new System.EventHandler(this.PasteAsChildToolStripMenuItemClick);
            // 
            // btnWIUp
            // 
            this.btnWIUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnWIUp.Image = ((System.Drawing.Image)(resources.GetObject("btnWIUp.Image")));
            this.btnWIUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWIUp.Name = "btnWIUp";
            this.btnWIUp.Size = new System.Drawing.Size(24, 24);
            this.btnWIUp.Text = "Move Up WorkItem";
            this.btnWIUp.ToolTipText = "Move Up";
            this.btnWIUp.Click += new System.EventHandler(this.BtnWiUpClick);
            // 
            // btnWIDown
            // 
            this.btnWIDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnWIDown.Image = ((System.Drawing.Image)(resources.GetObject("btnWIDown.Image")));
            this.btnWIDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWIDown.Name = "btnWIDown";
            this.btnWIDown.Size = new System.Drawing.Size(24, 24);
            this.btnWIDown.Text = "Move Down WorkItem";
            this.btnWIDown.ToolTipText = "Move Down";
            this.btnWIDown.Click += new System.EventHandler(this.BtnWiDownClick);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(24, 24);
            this.btnDelete.Text = "Remove";
            this.btnDelete.Click += new System.EventHandler(this.BtnDeleteClick);
            // 
            // panel6
            // 
            this.panel6.AutoScroll = true;
            this.panel6.Controls.Add(this.panel10);
            this.panel6.Controls.Add(this.panel9);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(204, 93);
            this.panel6.Name = "panel6";
            this.panel6.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.panel6.Size = new System.Drawing.Size(569, 280);
            this.panel6.TabIndex = 12;
            // 
            // panel10
            // 
            this.panel10.Controls.Add(this.dgvSelectedFields);
            this.panel10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel10.Location = new System.Drawing.Point(0, 34);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(569, 246);
            this.panel10.TabIndex = 21;
            // 
            // dgvSelectedFields
            // 
            this.dgvSelectedFields.AllowUserToAddRows = false;
            this.dgvSelectedFields.AllowUserToDeleteRows = false;
            this.dgvSelectedFields.AutoGenerateColumns = false;
            this.dgvSelectedFields.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvSelectedFields.CausesValidation = false;
            this.dgvSelectedFields.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.dgvSelectedFields.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSelectedFields.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.HiddenField,
            this.elementNameDataGridViewTextBoxColumn,
            this.labelDataGridViewTextBoxColumn,
            this.controlTitleDataGridViewTextBoxColumn,
            this.placeholderDataGridViewTextBoxColumn,
            this.defaultValueDataGridViewTextBoxColumn});
            this.dgvSelectedFields.DataSource = this.fieldTypeBindingSource;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvSelectedFields.DefaultCellStyle = dataGridViewCellStyle1;
            this.dgvSelectedFields.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvSelectedFields.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnF2;
            this.dgvSelectedFields.Location = new System.Drawing.Point(0, 0);
            this.dgvSelectedFields.Name = "dgvSelectedFields";
            this.dgvSelectedFields.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvSelectedFields.ShowCellErrors = false;
            this.dgvSelectedFields.ShowRowErrors = false;
            this.dgvSelectedFields.Size = new System.Drawing.Size(569, 246);
            this.dgvSelectedFields.TabIndex = 9;
            this.dgvSelectedFields.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.DgvSelectedFieldsCellBeginEdit);
            this.dgvSelectedFields.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgvSelectedFieldsCellContentClick);
            this.dgvSelectedFields.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSelectedFields_CellContentDoubleClick);
            this.dgvSelectedFields.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgvSelectedFieldsCellEnter);
            this.dgvSelectedFields.CellLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgvSelectedFieldsCellLeave);
            this.dgvSelectedFields.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.DgvSelectedFieldsCellValidating);
            this.dgvSelectedFields.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSelectedFields_CellValueChanged);
            this.dgvSelectedFields.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dgvSelectedFields_ColumnWidthChanged);
            this.dgvSelectedFields.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvSelectedFields_DataError);
            this.dgvSelectedFields.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSelectedFields_RowEnter);
            this.dgvSelectedFields.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dgvSelectedFields_RowsAdded);
            this.dgvSelectedFields.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dgvSelectedFields_RowsRemoved);
            this.dgvSelectedFields.RowLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgvSelectedFieldsLeave);
            // 
            // HiddenField
            // 
            this.HiddenField.DataPropertyName = "HiddenField";
            this.HiddenField.FillWeight = 50F;
            this.HiddenField.HeaderText = "Hidden";
            this.HiddenField.Name = "HiddenField";
            this.HiddenField.Resizable = System.Windows.Forms.DataGridViewTriState.False;

            bool defaultValueConfig = false; ;
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings.Get("DefaultValue"), out defaultValueConfig);

            if (defaultValueConfig)
            {
                this.HiddenField.Visible = true;
            }
            else
            {
                this.HiddenField.Visible = false;
            }
            // 
            // elementNameDataGridViewTextBoxColumn
            // 
            this.elementNameDataGridViewTextBoxColumn.DataPropertyName = "ElementName";
            this.elementNameDataGridViewTextBoxColumn.FillWeight = 89.54314F;
            this.elementNameDataGridViewTextBoxColumn.HeaderText = "Field";
            this.elementNameDataGridViewTextBoxColumn.Name = "elementNameDataGridViewTextBoxColumn";
            this.elementNameDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // labelDataGridViewTextBoxColumn
            // 
            this.labelDataGridViewTextBoxColumn.DataPropertyName = "Label";
            this.labelDataGridViewTextBoxColumn.FillWeight = 89.54314F;
            this.labelDataGridViewTextBoxColumn.HeaderText = "Label";
            this.labelDataGridViewTextBoxColumn.MaxInputLength = 100;
            this.labelDataGridViewTextBoxColumn.Name = "labelDataGridViewTextBoxColumn";
            // 
            // controlTitleDataGridViewTextBoxColumn
            // 
            this.controlTitleDataGridViewTextBoxColumn.DataPropertyName = "ControlTitle";
            this.controlTitleDataGridViewTextBoxColumn.FillWeight = 89.54314F;
            this.controlTitleDataGridViewTextBoxColumn.HeaderText = "Control Title";
            this.controlTitleDataGridViewTextBoxColumn.MaxInputLength = 64;
            this.controlTitleDataGridViewTextBoxColumn.Name = "controlTitleDataGridViewTextBoxColumn";
            // 
            // placeholderDataGridViewTextBoxColumn
            // 
            this.placeholderDataGridViewTextBoxColumn.DataPropertyName = "Placeholder";
            this.placeholderDataGridViewTextBoxColumn.FillWeight = 89.54314F;
            this.placeholderDataGridViewTextBoxColumn.HeaderText = "Placeholder";
            this.placeholderDataGridViewTextBoxColumn.MaxInputLength = 100;
            this.placeholderDataGridViewTextBoxColumn.Name = "placeholderDataGridViewTextBoxColumn";
            // 
            // defaultValueDataGridViewTextBoxColumn
            // 
            this.defaultValueDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.defaultValueDataGridViewTextBoxColumn.DataPropertyName = "DefaultValue";
            this.defaultValueDataGridViewTextBoxColumn.FillWeight = 89.54314F;
            this.defaultValueDataGridViewTextBoxColumn.HeaderText = "Default Value";
            this.defaultValueDataGridViewTextBoxColumn.Name = "defaultValueDataGridViewTextBoxColumn";
            // 
            // fieldTypeBindingSource
            // 
            this.fieldTypeBindingSource.DataSource = typeof(FieldTemplate);
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.label5);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel9.Location = new System.Drawing.Point(0, 10);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(569, 24);
            this.panel9.TabIndex = 20;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 2);
            this.label5.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(79, 13);
            this.label5.TabIndex = 19;
            this.label5.Text = "Selected Fields";
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.btnUpField);
            this.panel7.Controls.Add(this.btnDownField);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel7.Location = new System.Drawing.Point(773, 93);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(44, 280);
            this.panel7.TabIndex = 13;
            // 
            // btnUpField
            // 
            this.btnUpField.Image = ((System.Drawing.Image)(resources.GetObject("btnUpField.Image")));
            this.btnUpField.Location = new System.Drawing.Point(6, 154);
            this.btnUpField.Name = "btnUpField";
            this.btnUpField.Size = new System.Drawing.Size(31, 37);
            this.btnUpField.TabIndex = 10;
            this.btnUpField.UseVisualStyleBackColor = true;
            this.btnUpField.Click += new System.EventHandler(this.BtnUpFieldClick);
            // 
            // btnDownField
            // 
            this.btnDownField.Image = ((System.Drawing.Image)(resources.GetObject("btnDownField.Image")));
            this.btnDownField.Location = new System.Drawing.Point(6, 198);
            this.btnDownField.Name = "btnDownField";
            this.btnDownField.Size = new System.Drawing.Size(31, 37);
            this.btnDownField.TabIndex = 11;
            this.btnDownField.UseVisualStyleBackColor = true;
            this.btnDownField.Click += new System.EventHandler(this.BtnDownFieldClick);
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.btnSelectField);
            this.panel5.Controls.Add(this.btnUnselectField);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel5.Location = new System.Drawing.Point(160, 93);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(44, 280);
            this.panel5.TabIndex = 11;
            // 
            // btnSelectField
            // 
            this.btnSelectField.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectField.Image")));
            this.btnSelectField.Location = new System.Drawing.Point(6, 154);
            this.btnSelectField.Name = "btnSelectField";
            this.btnSelectField.Size = new System.Drawing.Size(31, 41);
            this.btnSelectField.TabIndex = 7;
            this.btnSelectField.UseVisualStyleBackColor = true;
            this.btnSelectField.Click += new System.EventHandler(this.BtnSelectFieldClick);
            // 
            // btnUnselectField
            // 
            this.btnUnselectField.Image = ((System.Drawing.Image)(resources.GetObject("btnUnselectField.Image")));
            this.btnUnselectField.Location = new System.Drawing.Point(6, 198);
            this.btnUnselectField.Name = "btnUnselectField";
            this.btnUnselectField.Size = new System.Drawing.Size(31, 41);
            this.btnUnselectField.TabIndex = 8;
            this.btnUnselectField.UseVisualStyleBackColor = true;
            this.btnUnselectField.Click += new System.EventHandler(this.BtnUnselectFieldClick);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.listAvailableFields);
            this.panel4.Controls.Add(this.panel8);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel4.Location = new System.Drawing.Point(0, 93);
            this.panel4.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.panel4.Name = "panel4";
            this.panel4.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.panel4.Size = new System.Drawing.Size(160, 280);
            this.panel4.TabIndex = 10;
            // 
            // listAvailableFields
            // 
            this.listAvailableFields.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listAvailableFields.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listAvailableFields.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listAvailableFields.FormattingEnabled = true;
            this.listAvailableFields.HorizontalScrollbar = true;
            this.listAvailableFields.Location = new System.Drawing.Point(0, 34);
            this.listAvailableFields.Name = "listAvailableFields";
            this.listAvailableFields.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listAvailableFields.Size = new System.Drawing.Size(160, 246);
            this.listAvailableFields.TabIndex = 16;
            this.listAvailableFields.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.ListAvailableFieldsDrawItem);
            this.listAvailableFields.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.listAvailableFields_MeasureItem);
            this.listAvailableFields.SelectedIndexChanged += new System.EventHandler(this.ListAvailableFieldsSelectedIndexChanged);
            this.listAvailableFields.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ListAvailableFieldsMouseDoubleClick);
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.lblAvailable);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel8.Location = new System.Drawing.Point(0, 10);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(160, 24);
            this.panel8.TabIndex = 15;
            // 
            // lblAvailable
            // 
            this.lblAvailable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.lblAvailable.AutoSize = true;
            this.lblAvailable.Location = new System.Drawing.Point(3, 3);
            this.lblAvailable.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.lblAvailable.Name = "lblAvailable";
            this.lblAvailable.Size = new System.Drawing.Size(80, 13);
            this.lblAvailable.TabIndex = 14;
            this.lblAvailable.Text = "Available Fields";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.HeadingGroup);
            this.panel3.Controls.Add(this.sectionGroup);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(817, 93);
            this.panel3.TabIndex = 9;
            // 
            // HeadingGroup
            // 
            this.HeadingGroup.Controls.Add(this.txtHeading);
            this.HeadingGroup.Controls.Add(this.label1);
            this.HeadingGroup.Controls.Add(this.cmbSectionName);
            this.HeadingGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.HeadingGroup.Location = new System.Drawing.Point(352, 5);
            this.HeadingGroup.Name = "HeadingGroup";
            this.HeadingGroup.Size = new System.Drawing.Size(351, 82);
            this.HeadingGroup.TabIndex = 8;
            this.HeadingGroup.TabStop = false;
            // 
            // txtHeading
            // 
            this.txtHeading.CausesValidation = false;
            this.txtHeading.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.templateTypeBindingSource, "HeadingText", true));
            this.txtHeading.Location = new System.Drawing.Point(98, 17);
            this.txtHeading.Name = "txtHeading";
            this.txtHeading.Size = new System.Drawing.Size(237, 20);
            this.txtHeading.TabIndex = 3;
            this.txtHeading.Leave += new System.EventHandler(this.txtHeading_Leave);
            // 
            // templateTypeBindingSource
            // 
            this.templateTypeBindingSource.DataSource = typeof(CustomTemplate);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(86, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Section Heading";
            // 
            // cmbSectionName
            // 
            this.cmbSectionName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSectionName.FormattingEnabled = true;
            this.cmbSectionName.Items.AddRange(new object[] {
            "Fixed Text"});
            this.cmbSectionName.Location = new System.Drawing.Point(98, 43);
            this.cmbSectionName.Name = "cmbSectionName";
            this.cmbSectionName.Size = new System.Drawing.Size(237, 21);
            this.cmbSectionName.TabIndex = 5;
            this.cmbSectionName.SelectedIndexChanged += new System.EventHandler(this.CmbSectionNameSelectedIndexChanged);
            // 
            // sectionGroup
            // 
            this.sectionGroup.Controls.Add(this.cmbSectiontype);
            this.sectionGroup.Controls.Add(this.label2);
            this.sectionGroup.Controls.Add(this.cmbWorkitemType);
            this.sectionGroup.Controls.Add(this.label3);
            this.sectionGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.sectionGroup.Location = new System.Drawing.Point(6, 6);
            this.sectionGroup.Name = "sectionGroup";
            this.sectionGroup.Size = new System.Drawing.Size(334, 82);
            this.sectionGroup.TabIndex = 7;
            this.sectionGroup.TabStop = false;
            // 
            // cmbSectiontype
            // 
            this.cmbSectiontype.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", this.templateTypeBindingSource, "SectionStyle", true));
            this.cmbSectiontype.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSectiontype.FormattingEnabled = true;
            this.cmbSectiontype.Location = new System.Drawing.Point(106, 50);
            this.cmbSectiontype.Name = "cmbSectiontype";
            this.cmbSectiontype.Size = new System.Drawing.Size(206, 21);
            this.cmbSectiontype.TabIndex = 2;
            this.cmbSectiontype.SelectedIndexChanged += new System.EventHandler(this.CmbSectiontypeSelectedIndexChanged);
            this.cmbSectiontype.SelectionChangeCommitted += new System.EventHandler(this.CmbSectiontypeSelectionChangeCommitted);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Section Type";
            // 
            // cmbWorkitemType
            // 
            this.cmbWorkitemType.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.templateTypeBindingSource, "ComplexType", true));
            this.cmbWorkitemType.DataBindings.Add(new System.Windows.Forms.Binding("SelectedItem", this.templateTypeBindingSource, "ComplexType", true));
            this.cmbWorkitemType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbWorkitemType.FormattingEnabled = true;
            this.cmbWorkitemType.Location = new System.Drawing.Point(106, 17);
            this.cmbWorkitemType.Name = "cmbWorkitemType";
            this.cmbWorkitemType.Size = new System.Drawing.Size(206, 21);
            this.cmbWorkitemType.TabIndex = 4;
            this.cmbWorkitemType.SelectedIndexChanged += new System.EventHandler(this.CmbWorkitemTypeSelectedIndexChanged);
            this.cmbWorkitemType.SelectionChangeCommitted += new System.EventHandler(this.CmbWorkitemTypeSelectionChangeCommitted);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 20);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(80, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "WorkItem Type";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnRefreshConfig);
            this.panel1.Controls.Add(this.btnSaveConfig);
            this.panel1.Controls.Add(this.btnLoadConfig);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1009, 47);
            this.panel1.TabIndex = 12;
            this.panel1.Visible = false;
            // 
            // btnRefreshConfig
            // 
            this.btnRefreshConfig.Location = new System.Drawing.Point(24, 11);
            this.btnRefreshConfig.Name = "btnRefreshConfig";
            this.btnRefreshConfig.Size = new System.Drawing.Size(150, 23);
            this.btnRefreshConfig.TabIndex = 2;
            this.btnRefreshConfig.Text = "Refresh Configuration";
            this.btnRefreshConfig.UseVisualStyleBackColor = true;
            this.btnRefreshConfig.Click += new System.EventHandler(this.btnRefreshConfig_Click);
            // 
            // btnSaveConfig
            // 
            this.btnSaveConfig.Location = new System.Drawing.Point(315, 11);
            this.btnSaveConfig.Name = "btnSaveConfig";
            this.btnSaveConfig.Size = new System.Drawing.Size(141, 23);
            this.btnSaveConfig.TabIndex = 1;
            this.btnSaveConfig.Text = "Save Configuration As..";
            this.btnSaveConfig.UseVisualStyleBackColor = true;
            this.btnSaveConfig.Click += new System.EventHandler(this.btnSaveConfig_Click);
            // 
            // btnLoadConfig
            // 
            this.btnLoadConfig.Location = new System.Drawing.Point(180, 11);
            this.btnLoadConfig.Name = "btnLoadConfig";
            this.btnLoadConfig.Size = new System.Drawing.Size(129, 23);
            this.btnLoadConfig.TabIndex = 0;
            this.btnLoadConfig.Text = "load Configuration";
            this.btnLoadConfig.UseVisualStyleBackColor = true;
            this.btnLoadConfig.Click += new System.EventHandler(this.BtnLoadConfigClick);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnCancel);
            this.panel2.Controls.Add(this.btnSave);
            this.panel2.Controls.Add(this.btnApply);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 420);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1009, 48);
            this.panel2.TabIndex = 15;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.AutoSize = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(891, 8);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 30);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancelClick);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.AutoSize = true;
            this.btnSave.Location = new System.Drawing.Point(809, 9);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 30);
            this.btnSave.TabIndex = 13;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.BtnSaveClick);
            // 
            // btnApply
            // 
            this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnApply.AutoSize = true;
            this.btnApply.Location = new System.Drawing.Point(721, 9);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 30);
            this.btnApply.TabIndex = 12;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.BtnApplyClick);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // WizardUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.BasePanel);
            this.Name = "WizardUC";
            this.Size = new System.Drawing.Size(1009, 468);
            this.Load += new System.EventHandler(this.WizardUC_Load);
            this.Resize += new System.EventHandler(this.WizardUC_Resize);
            this.BasePanel.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TreeviewWorkItem)).EndInit();
            this.toolStripIcons.ResumeLayout(false);
            this.toolStripIcons.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSelectedFields)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldTypeBindingSource)).EndInit();
            this.panel9.ResumeLayout(false);
            this.panel9.PerformLayout();
            this.panel7.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.panel8.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.HeadingGroup.ResumeLayout(false);
            this.HeadingGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.templateTypeBindingSource)).EndInit();
            this.sectionGroup.ResumeLayout(false);
            this.sectionGroup.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel BasePanel;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ToolStrip toolStripIcons;
        private System.Windows.Forms.ToolStripButton btnNewSibling;
        private System.Windows.Forms.ToolStripButton btnNewChild;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripButton btnPasteAsChild;
        private System.Windows.Forms.ToolStripButton btnWIUp;
        private System.Windows.Forms.ToolStripButton btnWIDown;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private Telerik.WinControls.UI.RadTreeView TreeviewWorkItem;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.DataGridView dgvSelectedFields;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Button btnUpField;
        private System.Windows.Forms.Button btnDownField;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Button btnSelectField;
        private System.Windows.Forms.Button btnUnselectField;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.ListBox listAvailableFields;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Label lblAvailable;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.GroupBox HeadingGroup;
        private System.Windows.Forms.TextBox txtHeading;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbSectionName;
        private System.Windows.Forms.GroupBox sectionGroup;
        private System.Windows.Forms.ComboBox cmbSectiontype;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbWorkitemType;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnRefreshConfig;
        private System.Windows.Forms.Button btnSaveConfig;
        private System.Windows.Forms.Button btnLoadConfig;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.BindingSource templateTypeBindingSource;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.BindingSource fieldTypeBindingSource;
        private System.Windows.Forms.DataGridViewCheckBoxColumn HiddenField;
        private System.Windows.Forms.DataGridViewTextBoxColumn elementNameDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn labelDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn controlTitleDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn placeholderDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn defaultValueDataGridViewTextBoxColumn;
    }
}

namespace SmartOffice.TFSComponent.UC
{
    partial class DiscussionBoardUC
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiscussionBoardUC));
            Telerik.WinControls.UI.RadListDataItem radListDataItem1 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem2 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem3 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem4 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem5 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem6 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem7 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem8 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem9 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem10 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem11 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem12 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem13 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem14 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem15 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem16 = new Telerik.WinControls.UI.RadListDataItem();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlDescription = new System.Windows.Forms.Panel();
            this.pnlDescriptionControl = new System.Windows.Forms.Panel();
            this.txtDescription = new Telerik.WinControls.RichTextBox.RadRichTextBox();
            this.pnlDescriptionButton = new System.Windows.Forms.Panel();
            this.btnAdd = new System.Windows.Forms.Button();
            this.pnlDescriptionToolbar = new System.Windows.Forms.Panel();
            this.radBtnRefresh = new Telerik.WinControls.UI.RadButton();
            this.radBtnIncreaseIndent = new Telerik.WinControls.UI.RadButton();
            this.radBtnDecreaseIndent = new Telerik.WinControls.UI.RadButton();
            this.radBtnNumberingList = new Telerik.WinControls.UI.RadToggleButton();
            this.radBtnBulletList = new Telerik.WinControls.UI.RadToggleButton();
            this.radBtnInsertImage = new Telerik.WinControls.UI.RadButton();
            this.radBtnInsertHyperlink = new Telerik.WinControls.UI.RadButton();
            this.radBtnUnderlineStyle = new Telerik.WinControls.UI.RadToggleButton();
            this.radBtnItalicStyle = new Telerik.WinControls.UI.RadToggleButton();
            this.radBtnBoldStyle = new Telerik.WinControls.UI.RadToggleButton();
            this.pnlFill = new System.Windows.Forms.Panel();
            this.rchtxtAllComments = new Telerik.WinControls.RichTextBox.RadRichTextBox();
            this.radDropDownListFont = new Telerik.WinControls.UI.RadDropDownList();
            this.radDropDownListFontSize = new Telerik.WinControls.UI.RadDropDownList();
            this.object_a786596a_253c_4d12_916e_399981867d62 = new Telerik.WinControls.RootRadElement();
            this.object_50105413_5102_47d1_9abc_19848cd8f441 = new Telerik.WinControls.RootRadElement();
            this.customShape1 = new Telerik.WinControls.OldShapeEditor.CustomShape();
            this.object_159192c2_c75e_41b9_9bea_f5107b601acc = new Telerik.WinControls.RootRadElement();
            this.object_68e848fd_5ef2_40e6_887a_0cb52da9cabe = new Telerik.WinControls.RootRadElement();
            this.pnlWorkItemInfo = new System.Windows.Forms.Panel();
            this.lblWorkItemInfo = new System.Windows.Forms.Label();
            this.windows8Theme1 = new Telerik.WinControls.Themes.Windows8Theme();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.pnlMain.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.pnlDescription.SuspendLayout();
            this.pnlDescriptionControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription)).BeginInit();
            this.pnlDescriptionButton.SuspendLayout();
            this.pnlDescriptionToolbar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnRefresh)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnIncreaseIndent)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnDecreaseIndent)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnNumberingList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnBulletList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnInsertImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnInsertHyperlink)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnUnderlineStyle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnItalicStyle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnBoldStyle)).BeginInit();
            this.pnlFill.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rchtxtAllComments)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListFont)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListFontSize)).BeginInit();
            this.pnlWorkItemInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlMain.Controls.Add(this.pnlTop);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(376, 150);
            this.pnlMain.TabIndex = 0;
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.SystemColors.Control;
            this.pnlTop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlTop.Controls.Add(this.pnlDescription);
            this.pnlTop.Controls.Add(this.pnlDescriptionToolbar);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(374, 148);
            this.pnlTop.TabIndex = 0;
            // 
            // pnlDescription
            // 
            this.pnlDescription.Controls.Add(this.pnlDescriptionControl);
            this.pnlDescription.Controls.Add(this.pnlDescriptionButton);
            this.pnlDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDescription.Location = new System.Drawing.Point(0, 27);
            this.pnlDescription.Name = "pnlDescription";
            this.pnlDescription.Size = new System.Drawing.Size(372, 119);
            this.pnlDescription.TabIndex = 0;
            // 
            // pnlDescriptionControl
            // 
            this.pnlDescriptionControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlDescriptionControl.Controls.Add(this.txtDescription);
            this.pnlDescriptionControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDescriptionControl.Location = new System.Drawing.Point(0, 0);
            this.pnlDescriptionControl.Name = "pnlDescriptionControl";
            this.pnlDescriptionControl.Size = new System.Drawing.Size(372, 88);
            this.pnlDescriptionControl.TabIndex = 2;
            // 
            // txtDescription
            // 
            this.txtDescription.AutoScroll = true;
            this.txtDescription.BackColor = System.Drawing.Color.White;
            this.txtDescription.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.txtDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtDescription.ForeColor = System.Drawing.Color.Black;
            this.txtDescription.HyperlinkToolTipFormatString = null;
            this.txtDescription.LayoutMode = Telerik.WinControls.RichTextBox.Model.DocumentLayoutMode.Flow;
            this.txtDescription.Location = new System.Drawing.Point(0, 0);
            this.txtDescription.Name = "txtDescription";
            // 
            // 
            // 
            this.txtDescription.RootElement.AccessibleDescription = null;
            this.txtDescription.RootElement.AccessibleName = null;
            this.txtDescription.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 200, 200);
            this.txtDescription.Size = new System.Drawing.Size(370, 86);
            this.txtDescription.TabIndex = 0;
            // 
            // pnlDescriptionButton
            // 
            this.pnlDescriptionButton.BackColor = System.Drawing.SystemColors.Control;
            this.pnlDescriptionButton.Controls.Add(this.btnAdd);
            this.pnlDescriptionButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlDescriptionButton.Location = new System.Drawing.Point(0, 88);
            this.pnlDescriptionButton.Name = "pnlDescriptionButton";
            this.pnlDescriptionButton.Size = new System.Drawing.Size(372, 31);
            this.pnlDescriptionButton.TabIndex = 1;
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdd.BackColor = System.Drawing.SystemColors.Control;
            this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.btnAdd.Location = new System.Drawing.Point(288, 4);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "Submit";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.OnbtnAdd_Click);
            // 
            // pnlDescriptionToolbar
            // 
            this.pnlDescriptionToolbar.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pnlDescriptionToolbar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlDescriptionToolbar.Controls.Add(this.radBtnRefresh);
            this.pnlDescriptionToolbar.Controls.Add(this.radBtnIncreaseIndent);
            this.pnlDescriptionToolbar.Controls.Add(this.radBtnDecreaseIndent);
            this.pnlDescriptionToolbar.Controls.Add(this.radBtnNumberingList);
            this.pnlDescriptionToolbar.Controls.Add(this.radBtnBulletList);
            this.pnlDescriptionToolbar.Controls.Add(this.radBtnInsertImage);
            this.pnlDescriptionToolbar.Controls.Add(this.radBtnInsertHyperlink);
            this.pnlDescriptionToolbar.Controls.Add(this.radBtnUnderlineStyle);
            this.pnlDescriptionToolbar.Controls.Add(this.radBtnItalicStyle);
            this.pnlDescriptionToolbar.Controls.Add(this.radBtnBoldStyle);
            this.pnlDescriptionToolbar.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlDescriptionToolbar.Location = new System.Drawing.Point(0, 0);
            this.pnlDescriptionToolbar.Name = "pnlDescriptionToolbar";
            this.pnlDescriptionToolbar.Size = new System.Drawing.Size(372, 27);
            this.pnlDescriptionToolbar.TabIndex = 0;
            // 
            // radBtnRefresh
            // 
            this.radBtnRefresh.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radBtnRefresh.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.radBtnRefresh.Dock = System.Windows.Forms.DockStyle.Left;
            this.radBtnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("radBtnRefresh.Image")));
            this.radBtnRefresh.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.radBtnRefresh.Location = new System.Drawing.Point(216, 0);
            this.radBtnRefresh.Name = "radBtnRefresh";
            // 
            // 
            // 
            this.radBtnRefresh.RootElement.AccessibleDescription = null;
            this.radBtnRefresh.RootElement.AccessibleName = null;
            this.radBtnRefresh.RootElement.ControlBounds = new System.Drawing.Rectangle(216, 0, 110, 24);
            this.radBtnRefresh.Size = new System.Drawing.Size(24, 25);
            this.radBtnRefresh.TabIndex = 12;
            this.radBtnRefresh.ThemeName = "Windows8";
            this.radBtnRefresh.Click += new System.EventHandler(this.radBtnRefresh_Click);
            this.radBtnRefresh.MouseLeave += new System.EventHandler(this.radBtnRefresh_MouseLeave);
            this.radBtnRefresh.MouseHover += new System.EventHandler(this.radBtnRefresh_MouseHover);
            // 
            // radBtnIncreaseIndent
            // 
            this.radBtnIncreaseIndent.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radBtnIncreaseIndent.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.radBtnIncreaseIndent.Dock = System.Windows.Forms.DockStyle.Left;
            this.radBtnIncreaseIndent.Image = ((System.Drawing.Image)(resources.GetObject("radBtnIncreaseIndent.Image")));
            this.radBtnIncreaseIndent.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.radBtnIncreaseIndent.Location = new System.Drawing.Point(192, 0);
            this.radBtnIncreaseIndent.Name = "radBtnIncreaseIndent";
            // 
            // 
            // 
            this.radBtnIncreaseIndent.RootElement.AccessibleDescription = null;
            this.radBtnIncreaseIndent.RootElement.AccessibleName = null;
            this.radBtnIncreaseIndent.RootElement.ControlBounds = new System.Drawing.Rectangle(192, 0, 110, 24);
            this.radBtnIncreaseIndent.Size = new System.Drawing.Size(24, 25);
            this.radBtnIncreaseIndent.TabIndex = 8;
            this.radBtnIncreaseIndent.Text = "II";
            this.radBtnIncreaseIndent.ThemeName = "Windows8";
            this.radBtnIncreaseIndent.Click += new System.EventHandler(this.radBtnIncreaseIndent_Click);
            this.radBtnIncreaseIndent.MouseLeave += new System.EventHandler(this.radBtnIncreaseIndent_MouseLeave);
            this.radBtnIncreaseIndent.MouseHover += new System.EventHandler(this.radBtnIncreaseIndent_MouseHover);
            // 
            // radBtnDecreaseIndent
            // 
            this.radBtnDecreaseIndent.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radBtnDecreaseIndent.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.radBtnDecreaseIndent.Dock = System.Windows.Forms.DockStyle.Left;
            this.radBtnDecreaseIndent.Image = ((System.Drawing.Image)(resources.GetObject("radBtnDecreaseIndent.Image")));
            this.radBtnDecreaseIndent.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.radBtnDecreaseIndent.Location = new System.Drawing.Point(168, 0);
            this.radBtnDecreaseIndent.Name = "radBtnDecreaseIndent";
            // 
            // 
            // 
            this.radBtnDecreaseIndent.RootElement.AccessibleDescription = null;
            this.radBtnDecreaseIndent.RootElement.AccessibleName = null;
            this.radBtnDecreaseIndent.RootElement.ControlBounds = new System.Drawing.Rectangle(168, 0, 110, 24);
            this.radBtnDecreaseIndent.Size = new System.Drawing.Size(24, 25);
            this.radBtnDecreaseIndent.TabIndex = 9;
            this.radBtnDecreaseIndent.Text = "DI";
            this.radBtnDecreaseIndent.ThemeName = "Windows8";
            this.radBtnDecreaseIndent.Click += new System.EventHandler(this.radBtnDecreaseIndent_Click);
            this.radBtnDecreaseIndent.MouseLeave += new System.EventHandler(this.radBtnDecreaseIndent_MouseLeave);
            this.radBtnDecreaseIndent.MouseHover += new System.EventHandler(this.radBtnDecreaseIndent_MouseHover);
            // 
            // radBtnNumberingList
            // 
            this.radBtnNumberingList.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radBtnNumberingList.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.radBtnNumberingList.Dock = System.Windows.Forms.DockStyle.Left;
            this.radBtnNumberingList.EnableTheming = false;
            this.radBtnNumberingList.Image = ((System.Drawing.Image)(resources.GetObject("radBtnNumberingList.Image")));
            this.radBtnNumberingList.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.radBtnNumberingList.Location = new System.Drawing.Point(144, 0);
            this.radBtnNumberingList.Name = "radBtnNumberingList";
            // 
            // 
            // 
            this.radBtnNumberingList.RootElement.AccessibleDescription = null;
            this.radBtnNumberingList.RootElement.AccessibleName = null;
            this.radBtnNumberingList.RootElement.ControlBounds = new System.Drawing.Rectangle(144, 0, 110, 24);
            this.radBtnNumberingList.Size = new System.Drawing.Size(24, 25);
            this.radBtnNumberingList.TabIndex = 10;
            this.radBtnNumberingList.Text = "NB";
            this.radBtnNumberingList.ThemeName = "Windows8";
            this.radBtnNumberingList.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.radBtnNumberingList_ToggleStateChanged);
            this.radBtnNumberingList.MouseLeave += new System.EventHandler(this.radBtnNumberingList_MouseLeave);
            this.radBtnNumberingList.MouseHover += new System.EventHandler(this.radBtnNumberingList_MouseHover);
            // 
            // radBtnBulletList
            // 
            this.radBtnBulletList.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radBtnBulletList.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.radBtnBulletList.Dock = System.Windows.Forms.DockStyle.Left;
            this.radBtnBulletList.EnableTheming = false;
            this.radBtnBulletList.Image = ((System.Drawing.Image)(resources.GetObject("radBtnBulletList.Image")));
            this.radBtnBulletList.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.radBtnBulletList.Location = new System.Drawing.Point(120, 0);
            this.radBtnBulletList.Name = "radBtnBulletList";
            // 
            // 
            // 
            this.radBtnBulletList.RootElement.AccessibleDescription = null;
            this.radBtnBulletList.RootElement.AccessibleName = null;
            this.radBtnBulletList.RootElement.ControlBounds = new System.Drawing.Rectangle(120, 0, 110, 24);
            this.radBtnBulletList.Size = new System.Drawing.Size(24, 25);
            this.radBtnBulletList.TabIndex = 1;
            this.radBtnBulletList.Text = "BB";
            this.radBtnBulletList.ThemeName = "Windows8";
            this.radBtnBulletList.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.radBtnBulletList_ToggleStateChanged);
            this.radBtnBulletList.MouseLeave += new System.EventHandler(this.radBtnBulletList_MouseLeave);
            this.radBtnBulletList.MouseHover += new System.EventHandler(this.radBtnBulletList_MouseHover);
            // 
            // radBtnInsertImage
            // 
            this.radBtnInsertImage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radBtnInsertImage.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.radBtnInsertImage.Dock = System.Windows.Forms.DockStyle.Left;
            this.radBtnInsertImage.Image = ((System.Drawing.Image)(resources.GetObject("radBtnInsertImage.Image")));
            this.radBtnInsertImage.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.radBtnInsertImage.Location = new System.Drawing.Point(96, 0);
            this.radBtnInsertImage.Name = "radBtnInsertImage";
            // 
            // 
            // 
            this.radBtnInsertImage.RootElement.AccessibleDescription = null;
            this.radBtnInsertImage.RootElement.AccessibleName = null;
            this.radBtnInsertImage.RootElement.ControlBounds = new System.Drawing.Rectangle(96, 0, 110, 24);
            this.radBtnInsertImage.Size = new System.Drawing.Size(24, 25);
            this.radBtnInsertImage.TabIndex = 3;
            this.radBtnInsertImage.Text = "IM";
            this.radBtnInsertImage.ThemeName = "Windows8";
            this.radBtnInsertImage.Click += new System.EventHandler(this.radBtnInsertImage_Click);
            this.radBtnInsertImage.MouseLeave += new System.EventHandler(this.radBtnInsertImage_MouseLeave);
            this.radBtnInsertImage.MouseHover += new System.EventHandler(this.radBtnInsertImage_MouseHover);
            // 
            // radBtnInsertHyperlink
            // 
            this.radBtnInsertHyperlink.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radBtnInsertHyperlink.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.radBtnInsertHyperlink.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.radBtnInsertHyperlink.Dock = System.Windows.Forms.DockStyle.Left;
            this.radBtnInsertHyperlink.ForeColor = System.Drawing.SystemColors.Control;
            this.radBtnInsertHyperlink.Image = ((System.Drawing.Image)(resources.GetObject("radBtnInsertHyperlink.Image")));
            this.radBtnInsertHyperlink.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.radBtnInsertHyperlink.Location = new System.Drawing.Point(72, 0);
            this.radBtnInsertHyperlink.Name = "radBtnInsertHyperlink";
            // 
            // 
            // 
            this.radBtnInsertHyperlink.RootElement.AccessibleDescription = null;
            this.radBtnInsertHyperlink.RootElement.AccessibleName = null;
            this.radBtnInsertHyperlink.RootElement.ControlBounds = new System.Drawing.Rectangle(72, 0, 110, 24);
            this.radBtnInsertHyperlink.Size = new System.Drawing.Size(24, 25);
            this.radBtnInsertHyperlink.TabIndex = 11;
            this.radBtnInsertHyperlink.Text = "IH";
            this.radBtnInsertHyperlink.ThemeName = "Windows8";
            this.radBtnInsertHyperlink.Click += new System.EventHandler(this.radBtnInsertHyperlink_Click);
            this.radBtnInsertHyperlink.MouseLeave += new System.EventHandler(this.radBtnInsertHyperlink_MouseLeave);
            this.radBtnInsertHyperlink.MouseHover += new System.EventHandler(this.radBtnInsertHyperlink_MouseHover);
            // 
            // radBtnUnderlineStyle
            // 
            this.radBtnUnderlineStyle.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radBtnUnderlineStyle.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.radBtnUnderlineStyle.Dock = System.Windows.Forms.DockStyle.Left;
            this.radBtnUnderlineStyle.Image = ((System.Drawing.Image)(resources.GetObject("radBtnUnderlineStyle.Image")));
            this.radBtnUnderlineStyle.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.radBtnUnderlineStyle.Location = new System.Drawing.Point(48, 0);
            this.radBtnUnderlineStyle.Name = "radBtnUnderlineStyle";
            // 
            // 
            // 
            this.radBtnUnderlineStyle.RootElement.AccessibleDescription = null;
            this.radBtnUnderlineStyle.RootElement.AccessibleName = null;
            this.radBtnUnderlineStyle.RootElement.ControlBounds = new System.Drawing.Rectangle(48, 0, 110, 24);
            this.radBtnUnderlineStyle.Size = new System.Drawing.Size(24, 25);
            this.radBtnUnderlineStyle.TabIndex = 2;
            this.radBtnUnderlineStyle.Text = "U";
            this.radBtnUnderlineStyle.ThemeName = "Windows8";
            this.radBtnUnderlineStyle.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.radBtnUnderlineStyle_ToggleStateChanged);
            this.radBtnUnderlineStyle.MouseLeave += new System.EventHandler(this.radBtnUnderlineStyle_MouseLeave);
            this.radBtnUnderlineStyle.MouseHover += new System.EventHandler(this.radBtnUnderlineStyle_MouseHover);
            // 
            // radBtnItalicStyle
            // 
            this.radBtnItalicStyle.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radBtnItalicStyle.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.radBtnItalicStyle.Dock = System.Windows.Forms.DockStyle.Left;
            this.radBtnItalicStyle.Image = ((System.Drawing.Image)(resources.GetObject("radBtnItalicStyle.Image")));
            this.radBtnItalicStyle.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.radBtnItalicStyle.Location = new System.Drawing.Point(24, 0);
            this.radBtnItalicStyle.Name = "radBtnItalicStyle";
            // 
            // 
            // 
            this.radBtnItalicStyle.RootElement.AccessibleDescription = null;
            this.radBtnItalicStyle.RootElement.AccessibleName = null;
            this.radBtnItalicStyle.RootElement.ControlBounds = new System.Drawing.Rectangle(24, 0, 110, 24);
            this.radBtnItalicStyle.Size = new System.Drawing.Size(24, 25);
            this.radBtnItalicStyle.TabIndex = 1;
            this.radBtnItalicStyle.Text = "I";
            this.radBtnItalicStyle.ThemeName = "Windows8";
            this.radBtnItalicStyle.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.radBtnItalicStyle_ToggleStateChanged);
            this.radBtnItalicStyle.MouseLeave += new System.EventHandler(this.radBtnItalicStyle_MouseLeave);
            this.radBtnItalicStyle.MouseHover += new System.EventHandler(this.radBtnItalicStyle_MouseHover);
            // 
            // radBtnBoldStyle
            // 
            this.radBtnBoldStyle.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radBtnBoldStyle.DisplayStyle = Telerik.WinControls.DisplayStyle.Image;
            this.radBtnBoldStyle.Dock = System.Windows.Forms.DockStyle.Left;
            this.radBtnBoldStyle.EnableTheming = false;
            this.radBtnBoldStyle.ForeColor = System.Drawing.SystemColors.Window;
            this.radBtnBoldStyle.Image = ((System.Drawing.Image)(resources.GetObject("radBtnBoldStyle.Image")));
            this.radBtnBoldStyle.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.radBtnBoldStyle.Location = new System.Drawing.Point(0, 0);
            this.radBtnBoldStyle.Name = "radBtnBoldStyle";
            // 
            // 
            // 
            this.radBtnBoldStyle.RootElement.AccessibleDescription = null;
            this.radBtnBoldStyle.RootElement.AccessibleName = null;
            this.radBtnBoldStyle.RootElement.ClickMode = Telerik.WinControls.ClickMode.Release;
            this.radBtnBoldStyle.RootElement.ClipDrawing = false;
            this.radBtnBoldStyle.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 110, 24);
            this.radBtnBoldStyle.RootElement.Opacity = 1D;
            this.radBtnBoldStyle.RootElement.Shape = null;
            this.radBtnBoldStyle.RootElement.UseDefaultDisabledPaint = true;
            this.radBtnBoldStyle.Size = new System.Drawing.Size(24, 25);
            this.radBtnBoldStyle.TabIndex = 0;
            this.radBtnBoldStyle.Text = "B";
            this.radBtnBoldStyle.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.radBtnBoldStyle.ThemeName = "Windows8";
            this.radBtnBoldStyle.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.radToggleButton1_ToggleStateChanged);
            this.radBtnBoldStyle.MouseLeave += new System.EventHandler(this.radBtnBoldStyle_MouseLeave);
            this.radBtnBoldStyle.MouseHover += new System.EventHandler(this.radBtnBoldStyle_MouseHover);
            // 
            // pnlFill
            // 
            this.pnlFill.AutoScroll = true;
            this.pnlFill.BackColor = System.Drawing.SystemColors.Control;
            this.pnlFill.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlFill.Controls.Add(this.rchtxtAllComments);
            this.pnlFill.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFill.Location = new System.Drawing.Point(0, 0);
            this.pnlFill.Name = "pnlFill";
            this.pnlFill.Size = new System.Drawing.Size(376, 347);
            this.pnlFill.TabIndex = 1;
            // 
            // rchtxtAllComments
            // 
            this.rchtxtAllComments.AutoScroll = true;
            this.rchtxtAllComments.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rchtxtAllComments.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rchtxtAllComments.Font = new System.Drawing.Font("Arial", 10F);
            this.rchtxtAllComments.HyperlinkToolTipFormatString = null;
            this.rchtxtAllComments.IsReadOnly = true;
            this.rchtxtAllComments.LayoutMode = Telerik.WinControls.RichTextBox.Model.DocumentLayoutMode.Flow;
            this.rchtxtAllComments.Location = new System.Drawing.Point(0, 0);
            this.rchtxtAllComments.Name = "rchtxtAllComments";
            // 
            // 
            // 
            this.rchtxtAllComments.RootElement.AccessibleDescription = null;
            this.rchtxtAllComments.RootElement.AccessibleName = null;
            this.rchtxtAllComments.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 200, 200);
            this.rchtxtAllComments.Size = new System.Drawing.Size(374, 345);
            this.rchtxtAllComments.TabIndex = 0;
            // 
            // radDropDownListFont
            // 
            this.radDropDownListFont.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radDropDownListFont.Enabled = false;
            this.radDropDownListFont.Location = new System.Drawing.Point(2, 3);
            this.radDropDownListFont.Name = "radDropDownListFont";
            // 
            // 
            // 
            this.radDropDownListFont.RootElement.AccessibleDescription = null;
            this.radDropDownListFont.RootElement.AccessibleName = null;
            this.radDropDownListFont.RootElement.ControlBounds = new System.Drawing.Rectangle(2, 3, 125, 20);
            this.radDropDownListFont.RootElement.Enabled = false;
            this.radDropDownListFont.RootElement.StretchVertically = true;
            this.radDropDownListFont.Size = new System.Drawing.Size(140, 20);
            this.radDropDownListFont.TabIndex = 6;
            this.radDropDownListFont.Visible = false;
            this.radDropDownListFont.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.radDropDownListFont_SelectedIndexChanged);
            // 
            // radDropDownListFontSize
            // 
            this.radDropDownListFontSize.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radDropDownListFontSize.Enabled = false;
            radListDataItem1.Text = "8";
            radListDataItem1.TextWrap = true;
            radListDataItem2.Text = "9";
            radListDataItem2.TextWrap = true;
            radListDataItem3.Text = "10";
            radListDataItem3.TextWrap = true;
            radListDataItem4.Text = "11";
            radListDataItem4.TextWrap = true;
            radListDataItem5.Text = "12";
            radListDataItem5.TextWrap = true;
            radListDataItem6.Text = "14";
            radListDataItem6.TextWrap = true;
            radListDataItem7.Text = "16";
            radListDataItem7.TextWrap = true;
            radListDataItem8.Text = "18";
            radListDataItem8.TextWrap = true;
            radListDataItem9.Text = "20";
            radListDataItem9.TextWrap = true;
            radListDataItem10.Text = "22";
            radListDataItem10.TextWrap = true;
            radListDataItem11.Text = "24";
            radListDataItem11.TextWrap = true;
            radListDataItem12.Text = "26";
            radListDataItem12.TextWrap = true;
            radListDataItem13.Text = "28";
            radListDataItem13.TextWrap = true;
            radListDataItem14.Text = "36";
            radListDataItem14.TextWrap = true;
            radListDataItem15.Text = "48";
            radListDataItem15.TextWrap = true;
            radListDataItem16.Text = "72";
            radListDataItem16.TextWrap = true;
            this.radDropDownListFontSize.Items.Add(radListDataItem1);
            this.radDropDownListFontSize.Items.Add(radListDataItem2);
            this.radDropDownListFontSize.Items.Add(radListDataItem3);
            this.radDropDownListFontSize.Items.Add(radListDataItem4);
            this.radDropDownListFontSize.Items.Add(radListDataItem5);
            this.radDropDownListFontSize.Items.Add(radListDataItem6);
            this.radDropDownListFontSize.Items.Add(radListDataItem7);
            this.radDropDownListFontSize.Items.Add(radListDataItem8);
            this.radDropDownListFontSize.Items.Add(radListDataItem9);
            this.radDropDownListFontSize.Items.Add(radListDataItem10);
            this.radDropDownListFontSize.Items.Add(radListDataItem11);
            this.radDropDownListFontSize.Items.Add(radListDataItem12);
            this.radDropDownListFontSize.Items.Add(radListDataItem13);
            this.radDropDownListFontSize.Items.Add(radListDataItem14);
            this.radDropDownListFontSize.Items.Add(radListDataItem15);
            this.radDropDownListFontSize.Items.Add(radListDataItem16);
            this.radDropDownListFontSize.Location = new System.Drawing.Point(143, 3);
            this.radDropDownListFontSize.Name = "radDropDownListFontSize";
            // 
            // 
            // 
            this.radDropDownListFontSize.RootElement.AccessibleDescription = null;
            this.radDropDownListFontSize.RootElement.AccessibleName = null;
            this.radDropDownListFontSize.RootElement.ControlBounds = new System.Drawing.Rectangle(143, 3, 125, 20);
            this.radDropDownListFontSize.RootElement.Enabled = false;
            this.radDropDownListFontSize.RootElement.StretchVertically = true;
            this.radDropDownListFontSize.Size = new System.Drawing.Size(50, 20);
            this.radDropDownListFontSize.TabIndex = 7;
            this.radDropDownListFontSize.Visible = false;
            this.radDropDownListFontSize.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.radDropDownListFontSize_SelectedIndexChanged);
            // 
            // object_a786596a_253c_4d12_916e_399981867d62
            // 
            this.object_a786596a_253c_4d12_916e_399981867d62.StretchHorizontally = true;
            this.object_a786596a_253c_4d12_916e_399981867d62.StretchVertically = true;
            // 
            // object_50105413_5102_47d1_9abc_19848cd8f441
            // 
            this.object_50105413_5102_47d1_9abc_19848cd8f441.StretchHorizontally = true;
            this.object_50105413_5102_47d1_9abc_19848cd8f441.StretchVertically = true;
            // 
            // customShape1
            // 
            this.customShape1.Dimension = new System.Drawing.Rectangle(0, 0, 0, 0);
            // 
            // object_159192c2_c75e_41b9_9bea_f5107b601acc
            // 
            this.object_159192c2_c75e_41b9_9bea_f5107b601acc.ClickMode = Telerik.WinControls.ClickMode.Release;
            this.object_159192c2_c75e_41b9_9bea_f5107b601acc.ClipDrawing = false;
            this.object_159192c2_c75e_41b9_9bea_f5107b601acc.Opacity = 1D;
            this.object_159192c2_c75e_41b9_9bea_f5107b601acc.Shape = null;
            this.object_159192c2_c75e_41b9_9bea_f5107b601acc.StretchHorizontally = true;
            this.object_159192c2_c75e_41b9_9bea_f5107b601acc.StretchVertically = true;
            this.object_159192c2_c75e_41b9_9bea_f5107b601acc.UseDefaultDisabledPaint = true;
            // 
            // object_68e848fd_5ef2_40e6_887a_0cb52da9cabe
            // 
            this.object_68e848fd_5ef2_40e6_887a_0cb52da9cabe.StretchHorizontally = true;
            this.object_68e848fd_5ef2_40e6_887a_0cb52da9cabe.StretchVertically = true;
            // 
            // pnlWorkItemInfo
            // 
            this.pnlWorkItemInfo.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.pnlWorkItemInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlWorkItemInfo.Controls.Add(this.lblWorkItemInfo);
            this.pnlWorkItemInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlWorkItemInfo.Location = new System.Drawing.Point(0, 0);
            this.pnlWorkItemInfo.Name = "pnlWorkItemInfo";
            this.pnlWorkItemInfo.Size = new System.Drawing.Size(376, 25);
            this.pnlWorkItemInfo.TabIndex = 1;
            // 
            // lblWorkItemInfo
            // 
            this.lblWorkItemInfo.AutoSize = true;
            this.lblWorkItemInfo.Location = new System.Drawing.Point(6, 6);
            this.lblWorkItemInfo.Name = "lblWorkItemInfo";
            this.lblWorkItemInfo.Size = new System.Drawing.Size(33, 13);
            this.lblWorkItemInfo.TabIndex = 0;
            this.lblWorkItemInfo.Text = "None";
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.pnlMain);
            this.splitContainer1.Panel1MinSize = 15;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.pnlFill);
            this.splitContainer1.Size = new System.Drawing.Size(376, 501);
            this.splitContainer1.SplitterDistance = 150;
            this.splitContainer1.TabIndex = 2;
            // 
            // DiscussionBoardUC
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.pnlWorkItemInfo);
            this.Name = "DiscussionBoardUC";
            this.Size = new System.Drawing.Size(376, 526);
            this.Load += new System.EventHandler(this.DiscussionBoardUC_Load);
            this.pnlMain.ResumeLayout(false);
            this.pnlTop.ResumeLayout(false);
            this.pnlDescription.ResumeLayout(false);
            this.pnlDescriptionControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription)).EndInit();
            this.pnlDescriptionButton.ResumeLayout(false);
            this.pnlDescriptionToolbar.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radBtnRefresh)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnIncreaseIndent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnDecreaseIndent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnNumberingList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnBulletList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnInsertImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnInsertHyperlink)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnUnderlineStyle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnItalicStyle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radBtnBoldStyle)).EndInit();
            this.pnlFill.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.rchtxtAllComments)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListFont)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radDropDownListFontSize)).EndInit();
            this.pnlWorkItemInfo.ResumeLayout(false);
            this.pnlWorkItemInfo.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Panel pnlTop;
        private Telerik.WinControls.RichTextBox.RadRichTextBox txtDescription;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Panel pnlFill;
        private System.Windows.Forms.Panel pnlDescription;
        private System.Windows.Forms.Panel pnlDescriptionToolbar;
        private Telerik.WinControls.RichTextBox.RadRichTextBox rchtxtAllComments;
        private Telerik.WinControls.UI.RadToggleButton radBtnUnderlineStyle;
        private Telerik.WinControls.UI.RadToggleButton radBtnItalicStyle;
        private Telerik.WinControls.UI.RadToggleButton radBtnBoldStyle;
        private Telerik.WinControls.RootRadElement object_a786596a_253c_4d12_916e_399981867d62;
        private Telerik.WinControls.RootRadElement object_50105413_5102_47d1_9abc_19848cd8f441;
        private Telerik.WinControls.UI.RadButton radBtnInsertImage;
        private Telerik.WinControls.UI.RadDropDownList radDropDownListFont;
        private Telerik.WinControls.UI.RadDropDownList radDropDownListFontSize;
        private Telerik.WinControls.UI.RadButton radBtnDecreaseIndent;
        private Telerik.WinControls.UI.RadButton radBtnIncreaseIndent;
        private Telerik.WinControls.UI.RadToggleButton radBtnNumberingList;
        private Telerik.WinControls.UI.RadToggleButton radBtnBulletList;
        private Telerik.WinControls.UI.RadButton radBtnInsertHyperlink;
        private Telerik.WinControls.OldShapeEditor.CustomShape customShape1;
        private Telerik.WinControls.RootRadElement object_159192c2_c75e_41b9_9bea_f5107b601acc;
        private Telerik.WinControls.RootRadElement object_68e848fd_5ef2_40e6_887a_0cb52da9cabe;
        private Telerik.WinControls.UI.RadButton radBtnRefresh;
        private System.Windows.Forms.Panel pnlWorkItemInfo;
        private System.Windows.Forms.Label lblWorkItemInfo;
        private System.Windows.Forms.Panel pnlDescriptionButton;
        private System.Windows.Forms.Panel pnlDescriptionControl;
        public Telerik.WinControls.Themes.Windows8Theme windows8Theme1;
        private System.Windows.Forms.SplitContainer splitContainer1;
    }
}

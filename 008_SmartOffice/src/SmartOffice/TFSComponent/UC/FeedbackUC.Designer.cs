namespace SmartOffice.TFSComponent.UC
{
    partial class FeedbackUC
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedbackUC));
            this.dockWindowPlaceholder1 = new Telerik.WinControls.UI.Docking.DockWindowPlaceholder();
            this.dockWindowPlaceholder2 = new Telerik.WinControls.UI.Docking.DockWindowPlaceholder();
            this.pnlList = new System.Windows.Forms.Panel();
            this.radPageView1 = new Telerik.WinControls.UI.RadPageView();
            this.pnlChart = new System.Windows.Forms.Panel();
            this.pnlFeedbackEditor = new System.Windows.Forms.Panel();
            this.chkBoxShowOnly = new System.Windows.Forms.CheckBox();
            this.tstripFeedbackUC = new System.Windows.Forms.ToolStrip();
            this.toolStripBtnRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbtnFeedbackList = new System.Windows.Forms.ToolStripButton();
            this.tsbtnSummary = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsBtnCompleteDocument = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.pnlSpliter = new System.Windows.Forms.Panel();
            this.feedbackSplitContainer = new System.Windows.Forms.SplitContainer();
            this.pnlFeedbackUc = new System.Windows.Forms.Panel();
            this.windows8Theme1 = new Telerik.WinControls.Themes.Windows8Theme();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.feedbackEditorUC1 = new FeedbackEditorUC();
            this.ratingVotesUC1 = new RatingVotesUC();
            this.pnlList.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radPageView1)).BeginInit();
            this.pnlChart.SuspendLayout();
            this.pnlFeedbackEditor.SuspendLayout();
            this.tstripFeedbackUC.SuspendLayout();
            this.pnlSpliter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.feedbackSplitContainer)).BeginInit();
            this.feedbackSplitContainer.Panel1.SuspendLayout();
            this.feedbackSplitContainer.Panel2.SuspendLayout();
            this.feedbackSplitContainer.SuspendLayout();
            this.pnlFeedbackUc.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dockWindowPlaceholder1
            // 
            this.dockWindowPlaceholder1.DockWindowName = "feedbackViewer";
            this.dockWindowPlaceholder1.DockWindowText = "Feedback List";
            this.dockWindowPlaceholder1.Location = new System.Drawing.Point(0, 0);
            this.dockWindowPlaceholder1.Name = "dockWindowPlaceholder1";
            this.dockWindowPlaceholder1.PreviousDockState = Telerik.WinControls.UI.Docking.DockState.Docked;
            this.dockWindowPlaceholder1.Text = "dockWindowPlaceholder1";
            // 
            // dockWindowPlaceholder2
            // 
            this.dockWindowPlaceholder2.DockWindowName = "Summary";
            this.dockWindowPlaceholder2.DockWindowText = "Feedbacks Summary";
            this.dockWindowPlaceholder2.Location = new System.Drawing.Point(0, 0);
            this.dockWindowPlaceholder2.Name = "dockWindowPlaceholder2";
            this.dockWindowPlaceholder2.PreviousDockState = Telerik.WinControls.UI.Docking.DockState.Docked;
            this.dockWindowPlaceholder2.Text = "dockWindowPlaceholder2";
            // 
            // pnlList
            // 
            this.pnlList.AutoScroll = true;
            this.pnlList.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlList.BackColor = System.Drawing.SystemColors.Control;
            this.pnlList.Controls.Add(this.radPageView1);
            this.pnlList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlList.Location = new System.Drawing.Point(0, 0);
            this.pnlList.Name = "pnlList";
            this.pnlList.Size = new System.Drawing.Size(399, 227);
            this.pnlList.TabIndex = 1;
            // 
            // radPageView1
            // 
            this.radPageView1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radPageView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radPageView1.EnableTheming = false;
            this.radPageView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radPageView1.Location = new System.Drawing.Point(0, 0);
            this.radPageView1.Name = "radPageView1";
            this.radPageView1.RootElement.AccessibleDescription = null;
            this.radPageView1.RootElement.AccessibleName = null;
            this.radPageView1.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 399, 227);
            this.radPageView1.Size = new System.Drawing.Size(399, 227);
            this.radPageView1.TabIndex = 1;
            this.radPageView1.Text = "radPageView1";
            this.radPageView1.ThemeName = "Windows8";
            this.radPageView1.ViewMode = Telerik.WinControls.UI.PageViewMode.ExplorerBar;
            // 
            // pnlChart
            // 
            this.pnlChart.Controls.Add(this.ratingVotesUC1);
            this.pnlChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlChart.Location = new System.Drawing.Point(0, 0);
            this.pnlChart.Name = "pnlChart";
            this.pnlChart.Size = new System.Drawing.Size(399, 149);
            this.pnlChart.TabIndex = 2;
            // 
            // pnlFeedbackEditor
            // 
            this.pnlFeedbackEditor.Controls.Add(this.chkBoxShowOnly);
            this.pnlFeedbackEditor.Controls.Add(this.feedbackEditorUC1);
            this.pnlFeedbackEditor.Controls.Add(this.tstripFeedbackUC);
            this.pnlFeedbackEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFeedbackEditor.Location = new System.Drawing.Point(0, 0);
            this.pnlFeedbackEditor.Name = "pnlFeedbackEditor";
            this.pnlFeedbackEditor.Size = new System.Drawing.Size(399, 215);
            this.pnlFeedbackEditor.TabIndex = 0;
            // 
            // chkBoxShowOnly
            // 
            this.chkBoxShowOnly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.chkBoxShowOnly.AutoSize = true;
            this.chkBoxShowOnly.BackColor = System.Drawing.SystemColors.Control;
            this.chkBoxShowOnly.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkBoxShowOnly.Location = new System.Drawing.Point(32, 3);
            this.chkBoxShowOnly.Name = "chkBoxShowOnly";
            this.chkBoxShowOnly.Size = new System.Drawing.Size(139, 17);
            this.chkBoxShowOnly.TabIndex = 2;
            this.chkBoxShowOnly.Text = "Show only last feedback";
            this.chkBoxShowOnly.UseVisualStyleBackColor = false;
            this.chkBoxShowOnly.CheckedChanged += new System.EventHandler(this.chkBoxShowOnly_CheckedChanged);
            this.chkBoxShowOnly.Click += new System.EventHandler(this.chkBoxShowOnly_Click);
            // 
            // tstripFeedbackUC
            // 
            this.tstripFeedbackUC.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tstripFeedbackUC.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripBtnRefresh,
            this.toolStripSeparator1,
            this.tsbtnFeedbackList,
            this.tsbtnSummary,
            this.toolStripSeparator2,
            this.tsBtnCompleteDocument,
            this.toolStripSeparator3});
            this.tstripFeedbackUC.Location = new System.Drawing.Point(0, 0);
            this.tstripFeedbackUC.Name = "tstripFeedbackUC";
            this.tstripFeedbackUC.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.tstripFeedbackUC.Size = new System.Drawing.Size(399, 25);
            this.tstripFeedbackUC.TabIndex = 1;
            this.tstripFeedbackUC.Text = "toolStrip2";
            // 
            // toolStripBtnRefresh
            // 
            this.toolStripBtnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripBtnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("toolStripBtnRefresh.Image")));
            this.toolStripBtnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripBtnRefresh.Name = "toolStripBtnRefresh";
            this.toolStripBtnRefresh.Size = new System.Drawing.Size(23, 22);
            this.toolStripBtnRefresh.ToolTipText = "Refresh";
            this.toolStripBtnRefresh.Click += new System.EventHandler(this.toolStripBtnRefresh_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbtnFeedbackList
            // 
            this.tsbtnFeedbackList.CheckOnClick = true;
            this.tsbtnFeedbackList.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnFeedbackList.Image = ((System.Drawing.Image)(resources.GetObject("tsbtnFeedbackList.Image")));
            this.tsbtnFeedbackList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnFeedbackList.Name = "tsbtnFeedbackList";
            this.tsbtnFeedbackList.Size = new System.Drawing.Size(23, 22);
            this.tsbtnFeedbackList.Text = "Feedback List";
            this.tsbtnFeedbackList.ToolTipText = "Show Feedback List";
            this.tsbtnFeedbackList.Visible = false;
            this.tsbtnFeedbackList.Click += new System.EventHandler(this.tsbtnFeedbackList_Click);
            // 
            // tsbtnSummary
            // 
            this.tsbtnSummary.CheckOnClick = true;
            this.tsbtnSummary.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbtnSummary.Image = ((System.Drawing.Image)(resources.GetObject("tsbtnSummary.Image")));
            this.tsbtnSummary.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtnSummary.Name = "tsbtnSummary";
            this.tsbtnSummary.Size = new System.Drawing.Size(23, 22);
            this.tsbtnSummary.Text = "Show Summary";
            this.tsbtnSummary.Visible = false;
            this.tsbtnSummary.Click += new System.EventHandler(this.tsbtnSummary_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            this.toolStripSeparator2.Visible = false;
            // 
            // tsBtnCompleteDocument
            // 
            this.tsBtnCompleteDocument.CheckOnClick = true;
            this.tsBtnCompleteDocument.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsBtnCompleteDocument.Image = ((System.Drawing.Image)(resources.GetObject("tsBtnCompleteDocument.Image")));
            this.tsBtnCompleteDocument.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsBtnCompleteDocument.Name = "tsBtnCompleteDocument";
            this.tsBtnCompleteDocument.Size = new System.Drawing.Size(23, 22);
            this.tsBtnCompleteDocument.Text = "Complete Document";
            this.tsBtnCompleteDocument.Visible = false;
            this.tsBtnCompleteDocument.Click += new System.EventHandler(this.tsBtnCompleteDocument_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            this.toolStripSeparator3.Visible = false;
            // 
            // pnlSpliter
            // 
            this.pnlSpliter.Controls.Add(this.feedbackSplitContainer);
            this.pnlSpliter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSpliter.Location = new System.Drawing.Point(0, 0);
            this.pnlSpliter.Name = "pnlSpliter";
            this.pnlSpliter.Size = new System.Drawing.Size(399, 380);
            this.pnlSpliter.TabIndex = 5;
            // 
            // feedbackSplitContainer
            // 
            this.feedbackSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.feedbackSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.feedbackSplitContainer.Name = "feedbackSplitContainer";
            this.feedbackSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // feedbackSplitContainer.Panel1
            // 
            this.feedbackSplitContainer.Panel1.Controls.Add(this.pnlChart);
            // 
            // feedbackSplitContainer.Panel2
            // 
            this.feedbackSplitContainer.Panel2.Controls.Add(this.pnlList);
            this.feedbackSplitContainer.Size = new System.Drawing.Size(399, 380);
            this.feedbackSplitContainer.SplitterDistance = 149;
            this.feedbackSplitContainer.TabIndex = 0;
            // 
            // pnlFeedbackUc
            // 
            this.pnlFeedbackUc.Controls.Add(this.splitContainer1);
            this.pnlFeedbackUc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFeedbackUc.Location = new System.Drawing.Point(0, 0);
            this.pnlFeedbackUc.Name = "pnlFeedbackUc";
            this.pnlFeedbackUc.Size = new System.Drawing.Size(399, 599);
            this.pnlFeedbackUc.TabIndex = 6;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.pnlFeedbackEditor);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.pnlSpliter);
            this.splitContainer1.Size = new System.Drawing.Size(399, 599);
            this.splitContainer1.SplitterDistance = 215;
            this.splitContainer1.TabIndex = 3;
            // 
            // feedbackEditorUC1
            // 
            this.feedbackEditorUC1.BackColor = System.Drawing.SystemColors.Control;
            this.feedbackEditorUC1.CurrConnection = null;
            this.feedbackEditorUC1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.feedbackEditorUC1.IsMultipleWorkitemSelected = false;
            this.feedbackEditorUC1.IsPlainDescriptionControl = false;
            this.feedbackEditorUC1.IsRichDescriptionControl = false;
            this.feedbackEditorUC1.IsSingleWorkitemSelected = false;
            this.feedbackEditorUC1.Location = new System.Drawing.Point(0, 25);
            this.feedbackEditorUC1.Name = "feedbackEditorUC1";
            this.feedbackEditorUC1.RatingAllowedValues = ((System.Collections.Generic.List<string>)(resources.GetObject("feedbackEditorUC1.RatingAllowedValues")));
            this.feedbackEditorUC1.Size = new System.Drawing.Size(399, 190);
            this.feedbackEditorUC1.TabIndex = 0;
            this.feedbackEditorUC1.WorkItemId = -1;
            this.feedbackEditorUC1.WorkItemWrapper = null;
            // 
            // ratingVotesUC1
            // 
            this.ratingVotesUC1.AutoScroll = true;
            this.ratingVotesUC1.AutoScrollMinSize = new System.Drawing.Size(300, 140);
            this.ratingVotesUC1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ratingVotesUC1.Location = new System.Drawing.Point(0, 0);
            this.ratingVotesUC1.Name = "ratingVotesUC1";
            this.ratingVotesUC1.Rating = ((System.Collections.Generic.List<string>)(resources.GetObject("ratingVotesUC1.Rating")));
            this.ratingVotesUC1.Size = new System.Drawing.Size(399, 149);
            this.ratingVotesUC1.TabIndex = 0;
            // 
            // FeedbackUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(256, 599);
            this.AutoSize = true;
            this.Controls.Add(this.pnlFeedbackUc);
            this.Name = "FeedbackUC";
            this.Size = new System.Drawing.Size(399, 599);
            this.Load += new System.EventHandler(this.FeedbackUC_Load);
            this.pnlList.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radPageView1)).EndInit();
            this.pnlChart.ResumeLayout(false);
            this.pnlFeedbackEditor.ResumeLayout(false);
            this.pnlFeedbackEditor.PerformLayout();
            this.tstripFeedbackUC.ResumeLayout(false);
            this.tstripFeedbackUC.PerformLayout();
            this.pnlSpliter.ResumeLayout(false);
            this.feedbackSplitContainer.Panel1.ResumeLayout(false);
            this.feedbackSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.feedbackSplitContainer)).EndInit();
            this.feedbackSplitContainer.ResumeLayout(false);
            this.pnlFeedbackUc.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlFeedbackEditor;
        private FeedbackEditorUC feedbackEditorUC1;
        private System.Windows.Forms.Panel pnlList;
        private System.Windows.Forms.CheckBox chkBoxShowOnly;
        private System.Windows.Forms.ToolStrip tstripFeedbackUC;
        private System.Windows.Forms.ToolStripButton toolStripBtnRefresh;
        private System.Windows.Forms.Panel pnlChart;
        private RatingVotesUC ratingVotesUC1;
        private System.Windows.Forms.ToolStripButton tsbtnFeedbackList;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsBtnCompleteDocument;
        private System.Windows.Forms.ToolStripButton tsbtnSummary;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private Telerik.WinControls.UI.Docking.DockWindowPlaceholder dockWindowPlaceholder1;
        private Telerik.WinControls.UI.Docking.DockWindowPlaceholder dockWindowPlaceholder2;
        private Telerik.WinControls.UI.RadPageView radPageView1;
        private System.Windows.Forms.Panel pnlSpliter;
        private System.Windows.Forms.SplitContainer feedbackSplitContainer;
        private System.Windows.Forms.Panel pnlFeedbackUc;
        private Telerik.WinControls.Themes.Windows8Theme windows8Theme1;
        private System.Windows.Forms.SplitContainer splitContainer1;
    }
}

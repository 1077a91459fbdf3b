namespace SmartOffice.TFSComponent.UC
{
    partial class FeedbackViewerUC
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
            this.pnlTop = new System.Windows.Forms.Panel();
            this.lblWorkitemId = new System.Windows.Forms.LinkLabel();
            this.lblRate = new System.Windows.Forms.Label();
            this.radRating1 = new Telerik.WinControls.UI.RadRating();
            this.ratingStarVisualElement1 = new Telerik.WinControls.UI.RatingStarVisualElement();
            this.ratingStarVisualElement2 = new Telerik.WinControls.UI.RatingStarVisualElement();
            this.ratingStarVisualElement3 = new Telerik.WinControls.UI.RatingStarVisualElement();
            this.ratingStarVisualElement4 = new Telerik.WinControls.UI.RatingStarVisualElement();
            this.ratingStarVisualElement5 = new Telerik.WinControls.UI.RatingStarVisualElement();
            this.lblCurrentState = new System.Windows.Forms.Label();
            this.lblCreatedDate = new System.Windows.Forms.Label();
            this.lblCreatedBy = new System.Windows.Forms.Label();
            this.lblId = new System.Windows.Forms.Label();
            this.lblState = new System.Windows.Forms.Label();
            this.lblWhen = new System.Windows.Forms.Label();
            this.lblFeedFrom = new System.Windows.Forms.Label();
            this.shapeContainer1 = new Microsoft.VisualBasic.PowerPacks.ShapeContainer();
            this.lineShape1 = new Microsoft.VisualBasic.PowerPacks.LineShape();
            this.pnlCenter = new System.Windows.Forms.Panel();
            this.richtxtDescription = new Telerik.WinControls.RichTextBox.RadRichTextBox();
            this.plainTextDescription = new System.Windows.Forms.TextBox();
            this.windows8Theme1 = new Telerik.WinControls.Themes.Windows8Theme();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radRating1)).BeginInit();
            this.pnlCenter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.richtxtDescription)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.SystemColors.Control;
            this.pnlTop.Controls.Add(this.lblWorkitemId);
            this.pnlTop.Controls.Add(this.lblRate);
            this.pnlTop.Controls.Add(this.radRating1);
            this.pnlTop.Controls.Add(this.lblCurrentState);
            this.pnlTop.Controls.Add(this.lblCreatedDate);
            this.pnlTop.Controls.Add(this.lblCreatedBy);
            this.pnlTop.Controls.Add(this.lblId);
            this.pnlTop.Controls.Add(this.lblState);
            this.pnlTop.Controls.Add(this.lblWhen);
            this.pnlTop.Controls.Add(this.lblFeedFrom);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Location = new System.Drawing.Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(318, 74);
            this.pnlTop.TabIndex = 0;
            // 
            // lblWorkitemId
            // 
            this.lblWorkitemId.ActiveLinkColor = System.Drawing.Color.Black;
            this.lblWorkitemId.AutoSize = true;
            this.lblWorkitemId.LinkColor = System.Drawing.SystemColors.Highlight;
            this.lblWorkitemId.Location = new System.Drawing.Point(238, 10);
            this.lblWorkitemId.Name = "lblWorkitemId";
            this.lblWorkitemId.Size = new System.Drawing.Size(21, 13);
            this.lblWorkitemId.TabIndex = 7;
            this.lblWorkitemId.TabStop = true;
            this.lblWorkitemId.Text = "ID:";
            this.lblWorkitemId.Click += new System.EventHandler(this.lblWorkitemId_Click);
            // 
            // lblRate
            // 
            this.lblRate.AutoSize = true;
            this.lblRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRate.Location = new System.Drawing.Point(7, 54);
            this.lblRate.Name = "lblRate";
            this.lblRate.Size = new System.Drawing.Size(33, 13);
            this.lblRate.TabIndex = 1;
            this.lblRate.Text = "Rate:";
            // 
            // radRating1
            // 
            this.radRating1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.radRating1.BackColor = System.Drawing.SystemColors.Control;
            this.radRating1.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.ratingStarVisualElement1,
            this.ratingStarVisualElement2,
            this.ratingStarVisualElement3,
            this.ratingStarVisualElement4,
            this.ratingStarVisualElement5});
            this.radRating1.Location = new System.Drawing.Point(46, 47);
            this.radRating1.Maximum = 5D;
            this.radRating1.Name = "radRating1";
            this.radRating1.ReadOnly = true;
            this.radRating1.RootElement.ControlBounds = new System.Drawing.Rectangle(46, 47, 336, 112);
            this.radRating1.SelectionMode = Telerik.WinControls.UI.RatingSelectionMode.HalfItem;
            this.radRating1.Size = new System.Drawing.Size(86, 21);
            this.radRating1.TabIndex = 0;
            this.radRating1.Text = "radRating1";
            this.radRating1.ThemeName = "ControlDefault";
            // 
            // ratingStarVisualElement1
            // 
            this.ratingStarVisualElement1.AutoSize = false;
            this.ratingStarVisualElement1.AutoSizeMode = Telerik.WinControls.RadAutoSizeMode.FitToAvailableSize;
            this.ratingStarVisualElement1.BorderDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.ratingStarVisualElement1.Bounds = new System.Drawing.Rectangle(0, 0, 15, 15);
            this.ratingStarVisualElement1.DrawBorder = true;
            this.ratingStarVisualElement1.EnableImageTransparency = false;
            this.ratingStarVisualElement1.FlipText = false;
            this.ratingStarVisualElement1.Name = "ratingStarVisualElement1";
            this.ratingStarVisualElement1.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // ratingStarVisualElement2
            // 
            this.ratingStarVisualElement2.AutoSize = false;
            this.ratingStarVisualElement2.Bounds = new System.Drawing.Rectangle(0, 0, 15, 15);
            this.ratingStarVisualElement2.Name = "ratingStarVisualElement2";
            this.ratingStarVisualElement2.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // ratingStarVisualElement3
            // 
            this.ratingStarVisualElement3.AutoSize = false;
            this.ratingStarVisualElement3.Bounds = new System.Drawing.Rectangle(0, 0, 15, 15);
            this.ratingStarVisualElement3.Name = "ratingStarVisualElement3";
            this.ratingStarVisualElement3.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // ratingStarVisualElement4
            // 
            this.ratingStarVisualElement4.AutoSize = false;
            this.ratingStarVisualElement4.Bounds = new System.Drawing.Rectangle(0, 0, 15, 15);
            this.ratingStarVisualElement4.Name = "ratingStarVisualElement4";
            this.ratingStarVisualElement4.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // ratingStarVisualElement5
            // 
            this.ratingStarVisualElement5.AutoSize = false;
            this.ratingStarVisualElement5.Bounds = new System.Drawing.Rectangle(0, 0, 15, 15);
            this.ratingStarVisualElement5.Name = "ratingStarVisualElement5";
            this.ratingStarVisualElement5.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // lblCurrentState
            // 
            this.lblCurrentState.AutoSize = true;
            this.lblCurrentState.Location = new System.Drawing.Point(238, 32);
            this.lblCurrentState.Name = "lblCurrentState";
            this.lblCurrentState.Size = new System.Drawing.Size(35, 13);
            this.lblCurrentState.TabIndex = 6;
            this.lblCurrentState.Text = "State:";
            // 
            // lblCreatedDate
            // 
            this.lblCreatedDate.AutoSize = true;
            this.lblCreatedDate.Location = new System.Drawing.Point(47, 32);
            this.lblCreatedDate.Name = "lblCreatedDate";
            this.lblCreatedDate.Size = new System.Drawing.Size(39, 13);
            this.lblCreatedDate.TabIndex = 5;
            this.lblCreatedDate.Text = "When:";
            // 
            // lblCreatedBy
            // 
            this.lblCreatedBy.AutoSize = true;
            this.lblCreatedBy.Location = new System.Drawing.Point(94, 10);
            this.lblCreatedBy.Name = "lblCreatedBy";
            this.lblCreatedBy.Size = new System.Drawing.Size(81, 13);
            this.lblCreatedBy.TabIndex = 4;
            this.lblCreatedBy.Text = "Feedback from:";
            // 
            // lblId
            // 
            this.lblId.AutoSize = true;
            this.lblId.Location = new System.Drawing.Point(211, 10);
            this.lblId.Name = "lblId";
            this.lblId.Size = new System.Drawing.Size(21, 13);
            this.lblId.TabIndex = 3;
            this.lblId.Text = "ID:";
            // 
            // lblState
            // 
            this.lblState.AutoSize = true;
            this.lblState.Location = new System.Drawing.Point(197, 32);
            this.lblState.Name = "lblState";
            this.lblState.Size = new System.Drawing.Size(35, 13);
            this.lblState.TabIndex = 2;
            this.lblState.Text = "State:";
            // 
            // lblWhen
            // 
            this.lblWhen.AutoSize = true;
            this.lblWhen.Location = new System.Drawing.Point(7, 32);
            this.lblWhen.Name = "lblWhen";
            this.lblWhen.Size = new System.Drawing.Size(39, 13);
            this.lblWhen.TabIndex = 1;
            this.lblWhen.Text = "When:";
            // 
            // lblFeedFrom
            // 
            this.lblFeedFrom.AutoSize = true;
            this.lblFeedFrom.Location = new System.Drawing.Point(7, 10);
            this.lblFeedFrom.Name = "lblFeedFrom";
            this.lblFeedFrom.Size = new System.Drawing.Size(81, 13);
            this.lblFeedFrom.TabIndex = 0;
            this.lblFeedFrom.Text = "Feedback from:";
            // 
            // shapeContainer1
            // 
            this.shapeContainer1.Location = new System.Drawing.Point(0, 0);
            this.shapeContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.shapeContainer1.Name = "shapeContainer1";
            this.shapeContainer1.Shapes.AddRange(new Microsoft.VisualBasic.PowerPacks.Shape[] {
            this.lineShape1});
            this.shapeContainer1.Size = new System.Drawing.Size(318, 164);
            this.shapeContainer1.TabIndex = 1;
            this.shapeContainer1.TabStop = false;
            // 
            // lineShape1
            // 
            this.lineShape1.Name = "lineShape1";
            this.lineShape1.X1 = -8;
            this.lineShape1.X2 = 324;
            this.lineShape1.Y1 = 85;
            this.lineShape1.Y2 = 85;
            // 
            // pnlCenter
            // 
            this.pnlCenter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlCenter.BackColor = System.Drawing.SystemColors.Control;
            this.pnlCenter.Controls.Add(this.richtxtDescription);
            this.pnlCenter.Controls.Add(this.plainTextDescription);
            this.pnlCenter.Location = new System.Drawing.Point(0, 74);
            this.pnlCenter.Name = "pnlCenter";
            this.pnlCenter.Size = new System.Drawing.Size(318, 90);
            this.pnlCenter.TabIndex = 2;
            // 
            // richtxtDescription
            // 
            this.richtxtDescription.AutoScroll = true;
            this.richtxtDescription.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.richtxtDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richtxtDescription.HyperlinkToolTipFormatString = null;
            this.richtxtDescription.IsReadOnly = true;
            this.richtxtDescription.LayoutMode = Telerik.WinControls.RichTextBox.Model.DocumentLayoutMode.Flow;
            this.richtxtDescription.Location = new System.Drawing.Point(0, 0);
            this.richtxtDescription.Name = "richtxtDescription";
            this.richtxtDescription.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 200, 200);
            this.richtxtDescription.Size = new System.Drawing.Size(318, 90);
            this.richtxtDescription.TabIndex = 0;
            this.richtxtDescription.Text = "radRichTextBox1";
            this.richtxtDescription.ThemeName = "Windows8";
            // 
            // plainTextDescription
            // 
            this.plainTextDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plainTextDescription.Location = new System.Drawing.Point(0, 0);
            this.plainTextDescription.Multiline = true;
            this.plainTextDescription.Name = "plainTextDescription";
            this.plainTextDescription.ReadOnly = true;
            this.plainTextDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.plainTextDescription.ShortcutsEnabled = false;
            this.plainTextDescription.Size = new System.Drawing.Size(318, 90);
            this.plainTextDescription.TabIndex = 3;
            this.plainTextDescription.Visible = false;
            // 
            // FeedbackViewerUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.pnlCenter);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.shapeContainer1);
            this.Name = "FeedbackViewerUC";
            this.Size = new System.Drawing.Size(318, 164);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radRating1)).EndInit();
            this.pnlCenter.ResumeLayout(false);
            this.pnlCenter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.richtxtDescription)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Label lblId;
        private System.Windows.Forms.Label lblState;
        private System.Windows.Forms.Label lblWhen;
        private System.Windows.Forms.Label lblFeedFrom;
        private Microsoft.VisualBasic.PowerPacks.ShapeContainer shapeContainer1;
        private Microsoft.VisualBasic.PowerPacks.LineShape lineShape1;
        private System.Windows.Forms.Panel pnlCenter;
        private Telerik.WinControls.RichTextBox.RadRichTextBox richtxtDescription;
        private Telerik.WinControls.UI.RadRating radRating1;
        private Telerik.WinControls.UI.RatingStarVisualElement ratingStarVisualElement1;
        private Telerik.WinControls.UI.RatingStarVisualElement ratingStarVisualElement2;
        private Telerik.WinControls.UI.RatingStarVisualElement ratingStarVisualElement3;
        private Telerik.WinControls.UI.RatingStarVisualElement ratingStarVisualElement4;
        private Telerik.WinControls.UI.RatingStarVisualElement ratingStarVisualElement5;
        private System.Windows.Forms.Label lblRate;
        private System.Windows.Forms.Label lblCurrentState;
        private System.Windows.Forms.Label lblCreatedDate;
        private System.Windows.Forms.Label lblCreatedBy;
        private System.Windows.Forms.LinkLabel lblWorkitemId;
        private System.Windows.Forms.TextBox plainTextDescription;
    }
}

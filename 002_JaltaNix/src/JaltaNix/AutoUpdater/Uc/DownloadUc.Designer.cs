namespace JaltaNix.AutoUpdater.Uc
{
    partial class DownloadUc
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadUc));
            this.grpBoxMain = new System.Windows.Forms.GroupBox();
            this.lblPercentage = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblDetails = new System.Windows.Forms.LinkLabel();
            this.lblTop = new System.Windows.Forms.Label();
            this.picBox = new System.Windows.Forms.PictureBox();
            this.btnDownload = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnInstall = new System.Windows.Forms.Button();
            this.pnlUninstallation = new System.Windows.Forms.Panel();
            this.picBoxUninstallation = new System.Windows.Forms.PictureBox();
            this.lblSuccessful = new System.Windows.Forms.Label();
            this.grpBoxMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBox)).BeginInit();
            this.pnlUninstallation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxUninstallation)).BeginInit();
            this.SuspendLayout();
            // 
            // grpBoxMain
            // 
            this.grpBoxMain.Controls.Add(this.pnlUninstallation);
            this.grpBoxMain.Controls.Add(this.lblPercentage);
            this.grpBoxMain.Controls.Add(this.progressBar1);
            this.grpBoxMain.Controls.Add(this.lblDetails);
            this.grpBoxMain.Controls.Add(this.lblTop);
            this.grpBoxMain.Controls.Add(this.picBox);
            this.grpBoxMain.Location = new System.Drawing.Point(16, 8);
            this.grpBoxMain.Name = "grpBoxMain";
            this.grpBoxMain.Size = new System.Drawing.Size(445, 293);
            this.grpBoxMain.TabIndex = 0;
            this.grpBoxMain.TabStop = false;
            // 
            // lblPercentage
            // 
            this.lblPercentage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPercentage.BackColor = System.Drawing.Color.Transparent;
            this.lblPercentage.CausesValidation = false;
            this.lblPercentage.Location = new System.Drawing.Point(115, 208);
            this.lblPercentage.Name = "lblPercentage";
            this.lblPercentage.Size = new System.Drawing.Size(215, 19);
            this.lblPercentage.TabIndex = 4;
            this.lblPercentage.Text = "0%";
            this.lblPercentage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblPercentage.Visible = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(29, 185);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(386, 19);
            this.progressBar1.TabIndex = 3;
            this.progressBar1.Visible = false;
            // 
            // lblDetails
            // 
            this.lblDetails.AutoSize = true;
            this.lblDetails.Location = new System.Drawing.Point(23, 248);
            this.lblDetails.Name = "lblDetails";
            this.lblDetails.Size = new System.Drawing.Size(39, 13);
            this.lblDetails.TabIndex = 2;
            this.lblDetails.TabStop = true;
            this.lblDetails.Text = "Details";
            this.lblDetails.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblDetails_LinkClicked);
            // 
            // lblTop
            // 
            this.lblTop.AutoSize = true;
            this.lblTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTop.Location = new System.Drawing.Point(134, 51);
            this.lblTop.Name = "lblTop";
            this.lblTop.Size = new System.Drawing.Size(208, 20);
            this.lblTop.TabIndex = 1;
            this.lblTop.Text = "Update is ready to install";
            // 
            // picBox
            // 
            this.picBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.picBox.Image = ((System.Drawing.Image)(resources.GetObject("picBox.Image")));
            this.picBox.Location = new System.Drawing.Point(23, 28);
            this.picBox.Name = "picBox";
            this.picBox.Size = new System.Drawing.Size(81, 111);
            this.picBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picBox.TabIndex = 0;
            this.picBox.TabStop = false;
            // 
            // btnDownload
            // 
            this.btnDownload.Location = new System.Drawing.Point(305, 309);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(74, 23);
            this.btnDownload.TabIndex = 0;
            this.btnDownload.Text = "Download";
            this.btnDownload.UseVisualStyleBackColor = true;
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(385, 309);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(74, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnInstall
            // 
            this.btnInstall.Location = new System.Drawing.Point(225, 309);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(74, 23);
            this.btnInstall.TabIndex = 2;
            this.btnInstall.Text = "Install";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Visible = false;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // pnlUninstallation
            // 
            this.pnlUninstallation.Controls.Add(this.lblSuccessful);
            this.pnlUninstallation.Controls.Add(this.picBoxUninstallation);
            this.pnlUninstallation.Location = new System.Drawing.Point(23, 213);
            this.pnlUninstallation.Name = "pnlUninstallation";
            this.pnlUninstallation.Size = new System.Drawing.Size(169, 34);
            this.pnlUninstallation.TabIndex = 5;
            this.pnlUninstallation.Visible = false;
            // 
            // picBoxUninstallation
            // 
            this.picBoxUninstallation.Image = ((System.Drawing.Image)(resources.GetObject("picBoxUninstallation.Image")));
            this.picBoxUninstallation.Location = new System.Drawing.Point(6, 8);
            this.picBoxUninstallation.Name = "picBoxUninstallation";
            this.picBoxUninstallation.Size = new System.Drawing.Size(16, 16);
            this.picBoxUninstallation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picBoxUninstallation.TabIndex = 0;
            this.picBoxUninstallation.TabStop = false;
            // 
            // lblSuccessful
            // 
            this.lblSuccessful.AutoSize = true;
            this.lblSuccessful.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSuccessful.Location = new System.Drawing.Point(27, 10);
            this.lblSuccessful.Name = "lblSuccessful";
            this.lblSuccessful.Size = new System.Drawing.Size(123, 13);
            this.lblSuccessful.TabIndex = 1;
            this.lblSuccessful.Text = "Uninstallation successful";
            // 
            // DownloadUc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.btnDownload);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.grpBoxMain);
            this.Name = "DownloadUc";
            this.Size = new System.Drawing.Size(480, 339);
            this.grpBoxMain.ResumeLayout(false);
            this.grpBoxMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBox)).EndInit();
            this.pnlUninstallation.ResumeLayout(false);
            this.pnlUninstallation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxUninstallation)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox grpBoxMain;
        private System.Windows.Forms.Button btnDownload;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblTop;
        private System.Windows.Forms.PictureBox picBox;
        private System.Windows.Forms.LinkLabel lblDetails;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblPercentage;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Panel pnlUninstallation;
        private System.Windows.Forms.Label lblSuccessful;
        private System.Windows.Forms.PictureBox picBoxUninstallation;


    }
}

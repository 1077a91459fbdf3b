namespace LMLib
{
    partial class ActivationForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.topPnl = new System.Windows.Forms.Panel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.topLabel = new System.Windows.Forms.Label();
            this.bottomPnl = new System.Windows.Forms.Panel();
            this.chkbxActivateOffline = new System.Windows.Forms.CheckBox();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_Next = new System.Windows.Forms.Button();
            this.btn_GenerateRequestFile = new System.Windows.Forms.Button();
            this.centerPnl = new System.Windows.Forms.Panel();
            this.onlineActivationUc1 = new LMLib.UC.OnlineActivationUc();
            this.lblOfflineActivationDesc = new System.Windows.Forms.Label();
            this.stepsPnl = new System.Windows.Forms.Panel();
            this.topPnl.SuspendLayout();
            this.bottomPnl.SuspendLayout();
            this.centerPnl.SuspendLayout();
            this.SuspendLayout();
            // 
            // topPnl
            // 
            this.topPnl.Controls.Add(this.lblDescription);
            this.topPnl.Controls.Add(this.topLabel);
            this.topPnl.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPnl.Location = new System.Drawing.Point(0, 0);
            this.topPnl.Name = "topPnl";
            this.topPnl.Size = new System.Drawing.Size(559, 49);
            this.topPnl.TabIndex = 0;
            // 
            // lblDescription
            // 
            this.lblDescription.AutoSize = true;
            this.lblDescription.Location = new System.Drawing.Point(22, 31);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(78, 13);
            this.lblDescription.TabIndex = 1;
            this.lblDescription.Text = "< Description >";
            this.lblDescription.Visible = false;
            // 
            // topLabel
            // 
            this.topLabel.AutoSize = true;
            this.topLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.topLabel.Location = new System.Drawing.Point(19, 14);
            this.topLabel.Name = "topLabel";
            this.topLabel.Size = new System.Drawing.Size(123, 13);
            this.topLabel.TabIndex = 0;
            this.topLabel.Text = "1. Activate Your License";
            // 
            // bottomPnl
            // 
            this.bottomPnl.Controls.Add(this.chkbxActivateOffline);
            this.bottomPnl.Controls.Add(this.btn_Cancel);
            this.bottomPnl.Controls.Add(this.btn_Next);
            this.bottomPnl.Controls.Add(this.btn_GenerateRequestFile);
            this.bottomPnl.Dock = System.Windows.Forms.DockStyle.Top;
            this.bottomPnl.Location = new System.Drawing.Point(0, 182);
            this.bottomPnl.Name = "bottomPnl";
            this.bottomPnl.Size = new System.Drawing.Size(559, 41);
            this.bottomPnl.TabIndex = 2;
            // 
            // chkbxActivateOffline
            // 
            this.chkbxActivateOffline.AutoSize = true;
            this.chkbxActivateOffline.Location = new System.Drawing.Point(22, 14);
            this.chkbxActivateOffline.Name = "chkbxActivateOffline";
            this.chkbxActivateOffline.Size = new System.Drawing.Size(98, 17);
            this.chkbxActivateOffline.TabIndex = 3;
            this.chkbxActivateOffline.Text = "Activate Offline";
            this.chkbxActivateOffline.UseVisualStyleBackColor = true;
            this.chkbxActivateOffline.CheckStateChanged += new System.EventHandler(this.chkbxActivateOffline_CheckStateChanged);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(476, 8);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 2;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            // 
            // btn_Next
            // 
            this.btn_Next.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Next.Location = new System.Drawing.Point(395, 8);
            this.btn_Next.Name = "btn_Next";
            this.btn_Next.Size = new System.Drawing.Size(75, 23);
            this.btn_Next.TabIndex = 1;
            this.btn_Next.Text = "Activate";
            this.btn_Next.UseVisualStyleBackColor = true;
            this.btn_Next.Click += new System.EventHandler(this.btn_Next_Click);
            // 
            // btn_GenerateRequestFile
            // 
            this.btn_GenerateRequestFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_GenerateRequestFile.Location = new System.Drawing.Point(246, 8);
            this.btn_GenerateRequestFile.Name = "btn_GenerateRequestFile";
            this.btn_GenerateRequestFile.Size = new System.Drawing.Size(143, 23);
            this.btn_GenerateRequestFile.TabIndex = 0;
            this.btn_GenerateRequestFile.Text = "Generate Request File";
            this.btn_GenerateRequestFile.UseVisualStyleBackColor = true;
            this.btn_GenerateRequestFile.Visible = false;
            this.btn_GenerateRequestFile.Click += new System.EventHandler(this.btn_GenerateRequestFile_Click);
            // 
            // centerPnl
            // 
            this.centerPnl.Controls.Add(this.onlineActivationUc1);
            this.centerPnl.Dock = System.Windows.Forms.DockStyle.Top;
            this.centerPnl.Location = new System.Drawing.Point(0, 49);
            this.centerPnl.Name = "centerPnl";
            this.centerPnl.Size = new System.Drawing.Size(559, 133);
            this.centerPnl.TabIndex = 3;
            // 
            // onlineActivationUc1
            // 
            this.onlineActivationUc1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.onlineActivationUc1.Location = new System.Drawing.Point(0, 0);
            this.onlineActivationUc1.Name = "onlineActivationUc1";
            this.onlineActivationUc1.Size = new System.Drawing.Size(559, 133);
            this.onlineActivationUc1.TabIndex = 0;
            // 
            // lblOfflineActivationDesc
            // 
            this.lblOfflineActivationDesc.AutoSize = true;
            this.lblOfflineActivationDesc.Location = new System.Drawing.Point(9, 185);
            this.lblOfflineActivationDesc.Name = "lblOfflineActivationDesc";
            this.lblOfflineActivationDesc.Size = new System.Drawing.Size(0, 13);
            this.lblOfflineActivationDesc.TabIndex = 4;
            // 
            // stepsPnl
            // 
            this.stepsPnl.BackColor = System.Drawing.SystemColors.Control;
            this.stepsPnl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.stepsPnl.Location = new System.Drawing.Point(0, -90);
            this.stepsPnl.MinimumSize = new System.Drawing.Size(526, 313);
            this.stepsPnl.Name = "stepsPnl";
            this.stepsPnl.Size = new System.Drawing.Size(559, 313);
            this.stepsPnl.TabIndex = 5;
            // 
            // ActivationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(559, 223);
            this.Controls.Add(this.bottomPnl);
            this.Controls.Add(this.centerPnl);
            this.Controls.Add(this.topPnl);
            this.Controls.Add(this.lblOfflineActivationDesc);
            this.Controls.Add(this.stepsPnl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "ActivationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ActivationForm";
            this.topPnl.ResumeLayout(false);
            this.topPnl.PerformLayout();
            this.bottomPnl.ResumeLayout(false);
            this.bottomPnl.PerformLayout();
            this.centerPnl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel topPnl;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Label topLabel;
        private System.Windows.Forms.Panel bottomPnl;
        private System.Windows.Forms.Panel centerPnl;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_Next;
        private System.Windows.Forms.Button btn_GenerateRequestFile;
        private UC.OnlineActivationUc onlineActivationUc1;
        private System.Windows.Forms.CheckBox chkbxActivateOffline;
        private System.Windows.Forms.Label lblOfflineActivationDesc;
        private System.Windows.Forms.Panel stepsPnl;
    }
}

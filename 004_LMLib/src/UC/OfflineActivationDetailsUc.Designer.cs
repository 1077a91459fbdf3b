namespace LMLib.UC
{
    partial class OfflineActivationDetailsUc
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
            this.grpGenerateOfflineFile = new System.Windows.Forms.GroupBox();
            this.btnGenerateRequestFile = new System.Windows.Forms.Button();
            this.lblActivationId = new System.Windows.Forms.Label();
            this.lblUserId = new System.Windows.Forms.Label();
            this.txtActivationId = new System.Windows.Forms.TextBox();
            this.txtUserId = new System.Windows.Forms.TextBox();
            this.grpApplyOfflineFile = new System.Windows.Forms.GroupBox();
            this.btnLocation = new System.Windows.Forms.Button();
            this.btnApplyLicense = new System.Windows.Forms.Button();
            this.lblOfflineFile = new System.Windows.Forms.Label();
            this.txtOfflineFileLocation = new System.Windows.Forms.TextBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.grpGenerateOfflineFile.SuspendLayout();
            this.grpApplyOfflineFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpGenerateOfflineFile
            // 
            this.grpGenerateOfflineFile.Controls.Add(this.btnGenerateRequestFile);
            this.grpGenerateOfflineFile.Controls.Add(this.lblActivationId);
            this.grpGenerateOfflineFile.Controls.Add(this.lblUserId);
            this.grpGenerateOfflineFile.Controls.Add(this.txtActivationId);
            this.grpGenerateOfflineFile.Controls.Add(this.txtUserId);
            this.grpGenerateOfflineFile.Location = new System.Drawing.Point(21, 142);
            this.grpGenerateOfflineFile.Name = "grpGenerateOfflineFile";
            this.grpGenerateOfflineFile.Size = new System.Drawing.Size(478, 146);
            this.grpGenerateOfflineFile.TabIndex = 0;
            this.grpGenerateOfflineFile.TabStop = false;
            this.grpGenerateOfflineFile.Text = "General Offline Request File";
            this.grpGenerateOfflineFile.Visible = false;
            // 
            // btnGenerateRequestFile
            // 
            this.btnGenerateRequestFile.Location = new System.Drawing.Point(269, 110);
            this.btnGenerateRequestFile.Name = "btnGenerateRequestFile";
            this.btnGenerateRequestFile.Size = new System.Drawing.Size(159, 23);
            this.btnGenerateRequestFile.TabIndex = 4;
            this.btnGenerateRequestFile.Text = "Generate Request File";
            this.btnGenerateRequestFile.UseVisualStyleBackColor = true;
            this.btnGenerateRequestFile.Click += new System.EventHandler(this.btnGenerateRequestFile_Click);
            // 
            // lblActivationId
            // 
            this.lblActivationId.AutoSize = true;
            this.lblActivationId.Location = new System.Drawing.Point(14, 78);
            this.lblActivationId.Name = "lblActivationId";
            this.lblActivationId.Size = new System.Drawing.Size(68, 13);
            this.lblActivationId.TabIndex = 3;
            this.lblActivationId.Text = "Activation ID";
            // 
            // lblUserId
            // 
            this.lblUserId.AutoSize = true;
            this.lblUserId.Location = new System.Drawing.Point(14, 39);
            this.lblUserId.Name = "lblUserId";
            this.lblUserId.Size = new System.Drawing.Size(46, 13);
            this.lblUserId.TabIndex = 2;
            this.lblUserId.Text = "(UserID)";
            // 
            // txtActivationId
            // 
            this.txtActivationId.Location = new System.Drawing.Point(89, 75);
            this.txtActivationId.Name = "txtActivationId";
            this.txtActivationId.Size = new System.Drawing.Size(339, 20);
            this.txtActivationId.TabIndex = 1;
            // 
            // txtUserId
            // 
            this.txtUserId.Location = new System.Drawing.Point(89, 36);
            this.txtUserId.Name = "txtUserId";
            this.txtUserId.ReadOnly = true;
            this.txtUserId.Size = new System.Drawing.Size(339, 20);
            this.txtUserId.TabIndex = 0;
            // 
            // grpApplyOfflineFile
            // 
            this.grpApplyOfflineFile.Controls.Add(this.btnLocation);
            this.grpApplyOfflineFile.Controls.Add(this.btnApplyLicense);
            this.grpApplyOfflineFile.Controls.Add(this.lblOfflineFile);
            this.grpApplyOfflineFile.Controls.Add(this.txtOfflineFileLocation);
            this.grpApplyOfflineFile.Location = new System.Drawing.Point(21, 48);
            this.grpApplyOfflineFile.Name = "grpApplyOfflineFile";
            this.grpApplyOfflineFile.Size = new System.Drawing.Size(519, 112);
            this.grpApplyOfflineFile.TabIndex = 1;
            this.grpApplyOfflineFile.TabStop = false;
            this.grpApplyOfflineFile.Text = "3. Apply Offline File";
            // 
            // btnLocation
            // 
            this.btnLocation.Location = new System.Drawing.Point(469, 36);
            this.btnLocation.Name = "btnLocation";
            this.btnLocation.Size = new System.Drawing.Size(34, 23);
            this.btnLocation.TabIndex = 6;
            this.btnLocation.Text = "....";
            this.btnLocation.UseVisualStyleBackColor = true;
            this.btnLocation.Click += new System.EventHandler(this.btnLocation_Click);
            // 
            // btnApplyLicense
            // 
            this.btnApplyLicense.Location = new System.Drawing.Point(344, 74);
            this.btnApplyLicense.Name = "btnApplyLicense";
            this.btnApplyLicense.Size = new System.Drawing.Size(119, 23);
            this.btnApplyLicense.TabIndex = 5;
            this.btnApplyLicense.Text = "Apply License";
            this.btnApplyLicense.UseVisualStyleBackColor = true;
            this.btnApplyLicense.Click += new System.EventHandler(this.btnApplyLicense_Click);
            // 
            // lblOfflineFile
            // 
            this.lblOfflineFile.AutoSize = true;
            this.lblOfflineFile.Location = new System.Drawing.Point(14, 41);
            this.lblOfflineFile.Name = "lblOfflineFile";
            this.lblOfflineFile.Size = new System.Drawing.Size(56, 13);
            this.lblOfflineFile.TabIndex = 2;
            this.lblOfflineFile.Text = "Offline File";
            // 
            // txtOfflineFileLocation
            // 
            this.txtOfflineFileLocation.Location = new System.Drawing.Point(89, 38);
            this.txtOfflineFileLocation.Name = "txtOfflineFileLocation";
            this.txtOfflineFileLocation.ReadOnly = true;
            this.txtOfflineFileLocation.Size = new System.Drawing.Size(374, 20);
            this.txtOfflineFileLocation.TabIndex = 0;
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Location = new System.Drawing.Point(29, 18);
            this.richTextBox1.Multiline = false;
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(519, 24);
            this.richTextBox1.TabIndex = 2;
            this.richTextBox1.Text = "N/A";
            this.richTextBox1.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBox1_LinkClicked);
            // 
            // OfflineActivationDetailsUc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.grpApplyOfflineFile);
            this.Controls.Add(this.grpGenerateOfflineFile);
            this.Name = "OfflineActivationDetailsUc";
            this.Size = new System.Drawing.Size(555, 178);
            this.grpGenerateOfflineFile.ResumeLayout(false);
            this.grpGenerateOfflineFile.PerformLayout();
            this.grpApplyOfflineFile.ResumeLayout(false);
            this.grpApplyOfflineFile.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox grpGenerateOfflineFile;
        private System.Windows.Forms.Label lblActivationId;
        private System.Windows.Forms.Label lblUserId;
        private System.Windows.Forms.TextBox txtActivationId;
        private System.Windows.Forms.TextBox txtUserId;
        private System.Windows.Forms.GroupBox grpApplyOfflineFile;
        private System.Windows.Forms.Label lblOfflineFile;
        private System.Windows.Forms.TextBox txtOfflineFileLocation;
        private System.Windows.Forms.Button btnGenerateRequestFile;
        private System.Windows.Forms.Button btnLocation;
        private System.Windows.Forms.Button btnApplyLicense;
        private System.Windows.Forms.RichTextBox richTextBox1;
    }
}

namespace LMLib.UC
{
    partial class OnlineActivationUc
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
            this.txtActivationKey = new System.Windows.Forms.TextBox();
            this.lblActivationKey = new System.Windows.Forms.Label();
            this.lblUsername = new System.Windows.Forms.Label();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.lblUsernameMsg = new System.Windows.Forms.Label();
            this.txtServerUrl = new System.Windows.Forms.TextBox();
            this.lblServerUrl = new System.Windows.Forms.Label();
            this.rdBtnFloatingLicense = new System.Windows.Forms.RadioButton();
            this.rdBtnOfflineLicense = new System.Windows.Forms.RadioButton();
            this.rdbtnOnlineLicense = new System.Windows.Forms.RadioButton();
            this.txtBoxUser = new System.Windows.Forms.TextBox();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtActivationKey
            // 
            this.txtActivationKey.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtActivationKey.Location = new System.Drawing.Point(89, 81);
            this.txtActivationKey.MaxLength = 75;
            this.txtActivationKey.Name = "txtActivationKey";
            this.txtActivationKey.Size = new System.Drawing.Size(327, 20);
            this.txtActivationKey.TabIndex = 0;
            this.txtActivationKey.TextChanged += new System.EventHandler(this.txtActivationKey_TextChanged);
            // 
            // lblActivationKey
            // 
            this.lblActivationKey.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblActivationKey.AutoSize = true;
            this.lblActivationKey.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblActivationKey.Location = new System.Drawing.Point(6, 84);
            this.lblActivationKey.Name = "lblActivationKey";
            this.lblActivationKey.Size = new System.Drawing.Size(78, 13);
            this.lblActivationKey.TabIndex = 1;
            this.lblActivationKey.Text = "Activation Key:";
            this.lblActivationKey.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblUsername
            // 
            this.lblUsername.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblUsername.AutoSize = true;
            this.lblUsername.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsername.Location = new System.Drawing.Point(6, 41);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(63, 13);
            this.lblUsername.TabIndex = 2;
            this.lblUsername.Text = "User Name:";
            this.lblUsername.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblUsername.Visible = false;
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.lblUsernameMsg);
            this.pnlMain.Controls.Add(this.txtServerUrl);
            this.pnlMain.Controls.Add(this.lblServerUrl);
            this.pnlMain.Controls.Add(this.rdBtnFloatingLicense);
            this.pnlMain.Controls.Add(this.rdBtnOfflineLicense);
            this.pnlMain.Controls.Add(this.rdbtnOnlineLicense);
            this.pnlMain.Controls.Add(this.txtBoxUser);
            this.pnlMain.Controls.Add(this.txtActivationKey);
            this.pnlMain.Controls.Add(this.lblUsername);
            this.pnlMain.Controls.Add(this.lblActivationKey);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(463, 140);
            this.pnlMain.TabIndex = 4;
            // 
            // lblUsernameMsg
            // 
            this.lblUsernameMsg.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblUsernameMsg.AutoSize = true;
            this.lblUsernameMsg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsernameMsg.ForeColor = System.Drawing.Color.Red;
            this.lblUsernameMsg.Location = new System.Drawing.Point(91, 62);
            this.lblUsernameMsg.Name = "lblUsernameMsg";
            this.lblUsernameMsg.Size = new System.Drawing.Size(269, 13);
            this.lblUsernameMsg.TabIndex = 9;
            this.lblUsernameMsg.Text = "(Your license will be bound with the provided username)";
            this.lblUsernameMsg.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtServerUrl
            // 
            this.txtServerUrl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtServerUrl.Location = new System.Drawing.Point(89, 81);
            this.txtServerUrl.MaxLength = 256;
            this.txtServerUrl.Name = "txtServerUrl";
            this.txtServerUrl.Size = new System.Drawing.Size(327, 20);
            this.txtServerUrl.TabIndex = 7;
            this.txtServerUrl.Visible = false;
            this.txtServerUrl.TextChanged += new System.EventHandler(this.txtServerUrl_TextChanged);
            // 
            // lblServerUrl
            // 
            this.lblServerUrl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblServerUrl.AutoSize = true;
            this.lblServerUrl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblServerUrl.Location = new System.Drawing.Point(6, 84);
            this.lblServerUrl.Name = "lblServerUrl";
            this.lblServerUrl.Size = new System.Drawing.Size(57, 13);
            this.lblServerUrl.TabIndex = 8;
            this.lblServerUrl.Text = "Server Url:";
            this.lblServerUrl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblServerUrl.Visible = false;
            // 
            // rdBtnFloatingLicense
            // 
            this.rdBtnFloatingLicense.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rdBtnFloatingLicense.AutoSize = true;
            this.rdBtnFloatingLicense.Location = new System.Drawing.Point(139, 6);
            this.rdBtnFloatingLicense.Name = "rdBtnFloatingLicense";
            this.rdBtnFloatingLicense.Size = new System.Drawing.Size(102, 17);
            this.rdBtnFloatingLicense.TabIndex = 6;
            this.rdBtnFloatingLicense.Text = "Floating License";
            this.rdBtnFloatingLicense.UseVisualStyleBackColor = true;
            this.rdBtnFloatingLicense.CheckedChanged += new System.EventHandler(this.rdBtnFloatingLicense_CheckedChanged);
            // 
            // rdBtnOfflineLicense
            // 
            this.rdBtnOfflineLicense.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rdBtnOfflineLicense.AutoSize = true;
            this.rdBtnOfflineLicense.Location = new System.Drawing.Point(295, 6);
            this.rdBtnOfflineLicense.Name = "rdBtnOfflineLicense";
            this.rdBtnOfflineLicense.Size = new System.Drawing.Size(95, 17);
            this.rdBtnOfflineLicense.TabIndex = 5;
            this.rdBtnOfflineLicense.Text = "Offline License";
            this.rdBtnOfflineLicense.UseVisualStyleBackColor = true;
            this.rdBtnOfflineLicense.Visible = false;
            this.rdBtnOfflineLicense.CheckedChanged += new System.EventHandler(this.rdBtnOffliceLicense_CheckedChanged);
            // 
            // rdbtnOnlineLicense
            // 
            this.rdbtnOnlineLicense.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rdbtnOnlineLicense.AutoSize = true;
            this.rdbtnOnlineLicense.Checked = true;
            this.rdbtnOnlineLicense.Location = new System.Drawing.Point(9, 6);
            this.rdbtnOnlineLicense.Name = "rdbtnOnlineLicense";
            this.rdbtnOnlineLicense.Size = new System.Drawing.Size(119, 17);
            this.rdbtnOnlineLicense.TabIndex = 4;
            this.rdbtnOnlineLicense.TabStop = true;
            this.rdbtnOnlineLicense.Text = "User-based License";
            this.rdbtnOnlineLicense.UseVisualStyleBackColor = true;
            this.rdbtnOnlineLicense.CheckedChanged += new System.EventHandler(this.rdbtnOnlineLicense_CheckedChanged);
            // 
            // txtBoxUser
            // 
            this.txtBoxUser.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.txtBoxUser.Location = new System.Drawing.Point(89, 38);
            this.txtBoxUser.MaxLength = 75;
            this.txtBoxUser.Name = "txtBoxUser";
            this.txtBoxUser.ReadOnly = true;
            this.txtBoxUser.Size = new System.Drawing.Size(327, 20);
            this.txtBoxUser.TabIndex = 3;
            // 
            // OnlineActivationUc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "OnlineActivationUc";
            this.Size = new System.Drawing.Size(463, 140);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TextBox txtActivationKey;
        private System.Windows.Forms.Label lblActivationKey;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.TextBox txtBoxUser;
        private System.Windows.Forms.RadioButton rdBtnFloatingLicense;
        private System.Windows.Forms.RadioButton rdBtnOfflineLicense;
        private System.Windows.Forms.RadioButton rdbtnOnlineLicense;
        private System.Windows.Forms.TextBox txtServerUrl;
        private System.Windows.Forms.Label lblServerUrl;
        private System.Windows.Forms.Label lblUsernameMsg;
    }
}

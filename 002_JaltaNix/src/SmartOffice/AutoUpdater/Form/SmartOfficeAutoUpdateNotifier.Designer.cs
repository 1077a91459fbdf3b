namespace JaltaNix.AutoUpdater.Form
{
    partial class JaltaNixAutoUpdateNotifier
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
            this.components = new System.ComponentModel.Container();
            this.contextMenuAutoUpdateNotifier = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.updateIsReadyToInstallToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.closeSmartWordAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SmartOfficeNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuAutoUpdateNotifier.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuAutoUpdateNotifier
            // 
            this.contextMenuAutoUpdateNotifier.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.updateIsReadyToInstallToolStripMenuItem,
            this.toolStripSeparator1,
            this.closeSmartWordAToolStripMenuItem});
            this.contextMenuAutoUpdateNotifier.Name = "contextMenuAutoUpdateNotifier";
            this.contextMenuAutoUpdateNotifier.Size = new System.Drawing.Size(212, 76);
            // 
            // updateIsReadyToInstallToolStripMenuItem
            // 
            this.updateIsReadyToInstallToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.updateIsReadyToInstallToolStripMenuItem.Name = "updateIsReadyToInstallToolStripMenuItem";
            this.updateIsReadyToInstallToolStripMenuItem.Size = new System.Drawing.Size(211, 22);
            this.updateIsReadyToInstallToolStripMenuItem.Text = "Update is ready to Install";
            this.updateIsReadyToInstallToolStripMenuItem.Click += new System.EventHandler(this.updateIsReadyToInstallToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(208, 6);
            // 
            // closeSmartWordAToolStripMenuItem
            // 
            this.closeSmartWordAToolStripMenuItem.Name = "closeSmartWordAToolStripMenuItem";
            this.closeSmartWordAToolStripMenuItem.Size = new System.Drawing.Size(211, 22);
            this.closeSmartWordAToolStripMenuItem.Text = "Close Auto-updater";
            this.closeSmartWordAToolStripMenuItem.Click += new System.EventHandler(this.closeSmartWordAToolStripMenuItem_Click);
            // 
            // SmartOfficeNotifyIcon
            // 
            this.SmartOfficeNotifyIcon.Visible = true;
            // 
            // SmartOfficeAutoUpdateNotifier
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(405, 281);
            this.Name = "SmartOfficeAutoUpdateNotifier";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Auto-updater";
            this.contextMenuAutoUpdateNotifier.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip contextMenuAutoUpdateNotifier;
        private System.Windows.Forms.ToolStripMenuItem updateIsReadyToInstallToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem closeSmartWordAToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon SmartOfficeNotifyIcon;

    }
}

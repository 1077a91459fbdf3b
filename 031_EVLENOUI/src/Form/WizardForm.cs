/*
 * Hosts a WizardUC control in a dialog window and exposes that control's TemplateConfig and
 * WizardXDocument. The three-argument constructor builds the control from a schema, field comparer
 * and XML document, docks it to fill the form and wires up its events. The control's apply and
 * save results become the form's DialogResult, and its system-value requests are passed on to
 * FetchSysValues. The parameterless constructor creates no control, so both properties return
 * null.
 */
using System;
using System.Collections.Generic;
using EVLENO.XSD;
using System.Windows.Forms;
using EVLENO.UI.UC;
using System.Xml.Linq;

namespace EVLENO.UI.Form
{
    public class WizardForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Null when the form was built without a control, as with the parameterless constructor.
        /// </summary>
        public TemplateConfig TemplateConfig
        {
            get
            {
                if (wizardUC1 != null)
                {
                    return wizardUC1.TemplateConfig;
                }

                return null;
            }
        }

        public XDocument WizardXDocument
        {
            get
            {
                if (wizardUC1 != null)
                {
                    return wizardUC1.WizardXDocument;
                }

                return null;
            }
        }

        public FetchSystemValues FetchSysValues;
        /// <summary>
        /// Given an element, the element list and a dependent value, returns the list of system
        /// values the wizard offers.
        /// </summary>
        public delegate List<string> FetchSystemValues(Element element, List<Element> elements, string dependValue);

        public WizardForm()
        {

        }

        public WizardForm(Schema schema, IComparer<Element> fieldSort, XDocument xDoc)
        {
            InitializeComponent();

            // Created after InitializeComponent, so the form's size and title are already set when
            // this control is docked and added.
            wizardUC1 = new WizardUC(schema, fieldSort, xDoc);

            // 
            // wizardUC1
            // 
            this.SuspendLayout();
            this.wizardUC1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardUC1.Location = new System.Drawing.Point(0, 0);
            this.wizardUC1.Name = "wizardUC1";
            this.wizardUC1.Size = new System.Drawing.Size(1114, 604);
            this.wizardUC1.TabIndex = 0;
            this.Controls.Add(this.wizardUC1);
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

            wizardUC1.Wizard_ApplyClick += new WizardUC.ApplyClick(wizardUC1_Wizard_ApplyClick);
            wizardUC1.Wizard_SaveClick += new WizardUC.SaveClick(wizardUC1_Wizard_SaveClick);

            // FetchSysValues is read each time the control asks, not when the form is built, so a
            // delegate assigned after construction is the one called.
            wizardUC1.FetchSysValues += (element, elements, dependValue) => { return FetchSysValues.Invoke(element, elements, dependValue); };
        }

        /// <summary>
        /// When the form is shown with ShowDialog, setting a DialogResult other than None closes
        /// it.
        /// </summary>
        void wizardUC1_Wizard_SaveClick(DialogResult result)
        {
            this.DialogResult = result;
        }

        void wizardUC1_Wizard_ApplyClick(DialogResult result)
        {
            this.DialogResult = result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base call also disposes wizardUC1, because it sits in this form's Controls
            // collection.
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridViewTextBoxColumn placeholderDataGridViewTextBoxColumn;
        private WizardUC wizardUC1;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1084, 560);
            this.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.MinimumSize = new System.Drawing.Size(1100, 598);
            this.Name = "WizardForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Template Settings";
            this.ResumeLayout(false);

        }

        private void dgvSelectedFields_AutoGenerateColumnsChanged(object sender, EventArgs e)
        {
        }
    }
}

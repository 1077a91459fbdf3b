#region Using Directives

using System.Drawing;
using System.Windows.Forms;

#endregion

namespace SmartOffice.TFSLibrary2013
{
    partial class Linkto2013UC
    {
        #region Methods

        private void InitializeComponent()
        {
            SuspendLayout();

            // pnlFill
            pnlFill.Size = new Size(145, 147);

            //
            // Linkto2013UC
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "Linkto2013UC";
            Size = new Size(145, 147);
            Load += Linkto2013UC_Load;

            ResumeLayout(false);
        }

        #endregion
    }
}

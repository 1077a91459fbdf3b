using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using SmartWordInterface;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;

namespace EVLENO.BaseWordAddIn.UC
{
    /// <summary>
    /// The task pane panel of one document window: it holds the document's repository and schema
    /// and the state the add-in keeps while content controls are added. Derived panels fill the
    /// hooks.
    /// </summary>
    public class BasePanelUc : UserControl
    {
        private readonly List<ContentControl> _recentApplyControls = new List<ContentControl>();

        public IWordApplication WordSmartApplication { get; set; }

        public Document Document { get; set; }

        public Window Window { get; set; }

        public Schema Schema { get; set; }

        public virtual ContentControlRepository Repository { get; set; }

        public virtual string PanelTitleName
        {
            get { return string.Empty; }
        }

        public virtual bool DataImportStarted
        {
            get { return false; }
        }

        public string TemplatesXmlFilePath { get; set; }

        /// <summary>
        /// Controls added since the last reset of recently added controls.
        /// </summary>
        public List<ContentControl> RecentApplyControls
        {
            get { return _recentApplyControls; }
        }

        /// <summary>
        /// The control last pasted and handled, so its repeated add event is skipped.
        /// </summary>
        public ContentControl LastPastedControl { get; set; }

        public bool IsBookmarkControl { get; set; }

        public ContentControl BookmarkControl { get; set; }

        public bool ContentUpdated { get; set; }

        public bool NormalTemplateBaseDocumentBeforeSave { get; set; }

        public virtual void UpdateUi(Schema schema)
        {
        }

        public virtual void UpdateCurrentConnectionSchema(Schema newSchema)
        {
        }

        public virtual void UpdateUnMappedData(ContentControl contentControl, bool deleted)
        {
        }

        public virtual void UpdateContentValue(bool contentUpdated)
        {
        }

        public virtual void DataChanged()
        {
        }
    }
}

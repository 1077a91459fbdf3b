using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using NTemplate;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.Forms;
using TalleFen.UC;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;

namespace TalleFen
{
    /// <summary>
    /// What a query or refresh run hands to its worker thread and gets back: the query or the selection, the
    /// document's repository, schema and templates, the connection and the progress window.
    /// </summary>
    public class DataImportContext
    {
        public QueryInfo QueryInfo { get; set; }

        public bool IsRefreshProcess { get; set; }

        public bool IsSelectedRefresh { get; set; }

        public Range SelectedRange { get; set; }

        public bool IsQueryResultShow { get; set; }

        public bool IsQueryEmpty { get; set; }

        public bool IsReportingProcess { get; set; }

        public bool FilterTeamDefaultValues { get; set; }

        public bool PreferPosition { get; set; }

        public int TotalWiCount { get; set; }

        public ContentControlRepository Repository { get; set; }

        public Schema Schema { get; set; }

        public ConnectionInfo CurrentConnection { get; set; }

        public List<DynamicTemplate> DynamicTemplates { get; set; }

        public IEnumerable<ITemplate<DataContextTag, string>> AllTemplates { get; set; }

        public SmartPanelUc SmartPanelUc { get; set; }

        public ProgressStatusForm ProgressStatusForm { get; set; }
    }
}

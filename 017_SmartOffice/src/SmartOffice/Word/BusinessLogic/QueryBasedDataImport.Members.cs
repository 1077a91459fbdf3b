#region

using System.Xml.Linq;
using SmartOffice.TFSLibrary;
using SmartWordInterface;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;

#endregion

namespace SmartOffice.Word.BusinessLogic
{
    public partial class QueryBasedDataImport
    {
        private readonly QueryInfo _queryInfo;

        /// <summary>
        /// The query block the work items are imported into.
        /// </summary>
        protected QueryBlockControl _queryBlockControl;

        /// <summary>
        /// The items go into the document's block of this query; the block is made at the end of
        /// the document when there is none yet.
        /// </summary>
        public override bool ApplyAllGroupTemplates(XDocument xDocument, ConnectionInfo connectionInfo, Schema schema, DataSource dataSource, ContentControlRepository controlRepository,
            Microsoft.Office.Interop.Word.Document document, bool isExternalDataSource, IWordApplication wordApplication, out bool applydefaultTemplates, bool applyAsFormTemplate = false, bool enableWorkFlow = false)
        {
            _queryBlockControl = controlRepository.QueryBlockControls.Find(FindQueryBlock) ?? CreateQueryBlockControl(controlRepository, _queryInfo);
            return base.ApplyAllGroupTemplates(xDocument, connectionInfo, schema, dataSource, controlRepository, document, isExternalDataSource, wordApplication, out applydefaultTemplates, applyAsFormTemplate, enableWorkFlow);
        }
    }
}

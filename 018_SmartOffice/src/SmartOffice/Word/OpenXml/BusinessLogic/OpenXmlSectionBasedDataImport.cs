using System.Collections.Generic;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using EVLENO.BaseWordAddIn;

namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    /// <summary>
    /// Section-based import of a flat list into a file: the work items are laid out one after the
    /// other with the table filter, as the query import does.
    /// </summary>
    public class OpenXmlSectionBasedDataImport : QueryImportBusinessLogic
    {
        public OpenXmlSectionBasedDataImport(List<DynamicTemplate> dynamicTemplates, DataSource dataSource, GenericControlRepository repository, IDocumentGeneratorCallBack callBack)
            : base(dynamicTemplates, dataSource, repository, callBack)
        {
        }
    }
}

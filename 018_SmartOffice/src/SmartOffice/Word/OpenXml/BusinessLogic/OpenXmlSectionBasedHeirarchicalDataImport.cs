using System.Collections.Generic;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using EVLENO.BaseWordAddIn;

namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    /// <summary>
    /// Section-based import of a hierarchy into a file: children follow their parents with the
    /// form filter, as the hierarchical query import does.
    /// </summary>
    public class OpenXmlSectionBasedHeirarchicalDataImport : HierarchicalQueryBasedDataImport
    {
        public OpenXmlSectionBasedHeirarchicalDataImport(List<DynamicTemplate> allDynamicTemplates, DataSource dataSource, GenericControlRepository repository, IDocumentGeneratorCallBack callBack)
            : base(allDynamicTemplates, dataSource, repository, callBack)
        {
        }
    }
}

/*
 * Variant of DataSource that registers containers and leaves exactly as the base build does but
 * never reads the content control repository, which its constructor lets default to null. This
 * override never sets IsMapped and always returns false, though GroupId is still set to the parent
 * path. Each call logs its start and end, and the class also carries a settable HyperlinkUri.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;

namespace EVLENO.BaseWordAddIn
{
    /// <summary>
    /// TFS Datasource
    /// </summary>
    public class TfsDataSource : DataSource
    {
        public TfsDataSource(XDocument document, Schema schema,
            ContentControlRepository contentControlRepository = null, string uri = null)
            : base(document, schema, contentControlRepository, uri)
        {
        }

        /// <summary>
        /// Creates a data to template mapping
        /// </summary>
        protected override bool CreateDataToTemplateMapping(XElement xElement)
        {
            // Logged per call, so a recursive build writes one start/end pair for every element it
            // visits.
            long startTime = LoggingHelper.LogOperationStart(GetType(), "CreateDataToTemplateMapping");
            XElement parentXelement = xElement.Parent;
            string parentXpath = parentXelement == null ?
                string.Empty : parentXelement.GetAbsoluteXPath();
            string absoluteXpath = xElement.GetAbsoluteXPath();
            string xsdTag = Schema.GetXsdTagByXpath(absoluteXpath);
            Element element = Schema.GetElementByXsdTag(xsdTag);

            string parentXsdTag = Schema.GetXsdTagByXpath(parentXpath);
            Element parentElement = Schema.GetElementByXsdTag(parentXsdTag);

            DataToTemplateMapping dataToTemplateMappingDetails;
            // Same leaf handling as the base: the parent container is created on demand and the
            // leaf is added under its absolute XPath unless already present.
            if (!xElement.HasElements)
            {
                dataToTemplateMappingDetails =
                    new DataToTemplateMapping(element, xElement);

                if (!DataToTempalateMappings.ContainsKey(parentXpath))
                {
                    var containerDataToTemplateMapping =
                        new DataToTemplateMapping(parentElement, parentXelement);
                    DataToTempalateMappings.Add(parentXpath,
                        new ContainerDataToTempalateMapping(containerDataToTemplateMapping));
                }
                Dictionary<string, DataToTemplateMapping> childDataToTemplateMappings =
                    DataToTempalateMappings[parentXpath].ChildrenDataToTemplateMappings;
                // ReSharper disable once AssignNullToNotNullAttribute
                if (!childDataToTemplateMappings.ContainsKey(absoluteXpath))
                {
                    childDataToTemplateMappings.Add(absoluteXpath, dataToTemplateMappingDetails);
                }
            }
            else
            {
                // Registered under its own path if new, then each child is processed recursively;
                // the children's return values are ignored.
                dataToTemplateMappingDetails = new DataToTemplateMapping(element, xElement, true);
                if (!DataToTempalateMappings.ContainsKey(absoluteXpath))
                {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    DataToTempalateMappings.Add(absoluteXpath, new ContainerDataToTempalateMapping(dataToTemplateMappingDetails));
                }
                foreach (XElement innerXelement in xElement.Elements())
                {
                    CreateDataToTemplateMapping(innerXelement);
                }
            }
            dataToTemplateMappingDetails.GroupId = parentXpath;
            LoggingHelper.LogOperationEnd(GetType(), startTime, "CreateDataToTemplateMapping");
            // Always false, and IsMapped is left unset, so GetMappedElement finds no mapped leaf
            // among mappings built here unless IsMapped is set elsewhere.
            return false;
        }

        public string HyperlinkUri { get; set; }
    }
}

/*
 * Groups one container element's mapping with the mappings of its leaf children. DataSource keys
 * each of those children by its absolute XPath.
 */
using System.Collections.Generic;

namespace EVLENO.BaseWordAddIn
{
    /// <summary>
    /// Stores a container mapping along with the mappings associated with it
    /// </summary>
    public class ContainerDataToTempalateMapping
    {
        private readonly DataToTemplateMapping _containerDataToTemplateMapping;
        /// <summary>
        /// Keyed by each child's absolute XPath. The getter exposes this dictionary itself, so
        /// DataSource adds entries straight into it.
        /// </summary>
        private readonly Dictionary<string, DataToTemplateMapping> _childDataToTemplateMappings = new Dictionary<string, DataToTemplateMapping>();

        public ContainerDataToTempalateMapping(DataToTemplateMapping containerDataToTemplateMapping)
        {
            _containerDataToTemplateMapping = containerDataToTemplateMapping;
        }

        public DataToTemplateMapping ContianerDataToTemplateMapping
        {
            get { return _containerDataToTemplateMapping; }
        }

        public Dictionary<string, DataToTemplateMapping> ChildrenDataToTemplateMappings
        {
            get { return _childDataToTemplateMappings; }
        }
    }
}

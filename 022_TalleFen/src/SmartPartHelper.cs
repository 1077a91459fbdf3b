using System.Collections.Generic;
using System.Linq;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;
using JaltaNix.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;

namespace TalleFen
{
    /// <summary>
    /// What the document's smart parts use of the schema: their elements, the fields per work item type and the
    /// smart part template of a group.
    /// </summary>
    public class SmartPartHelper
    {
        /// <summary>
        /// Adds the element of each smart part of the repository to the list, once.
        /// </summary>
        public static void GetSmartPartControlsUniqueElements(ContentControlRepository repository, List<Element> allElements)
        {
            if (repository == null || allElements == null)
                return;
            foreach (var control in repository.BaseContentControls)
            {
                var element = control.Element;
                if (element != null && !allElements.Any(existing => existing.Xpath == element.Xpath))
                    allElements.Add(element);
            }
        }

        /// <summary>
        /// The fields the document's smart parts and smart part templates use, per work item type (complex type
        /// name), so only those are read from the server.
        /// </summary>
        public void ServerFieldsFiltration(OpenXmlDocumentProvider documentProvider, Schema schema, ContentControlRepository repository,
            List<DynamicTemplate> dynamicTemplates, ref Dictionary<string, List<string>> filteredFields, string processTemplateLanguage)
        {
            var fields = new Dictionary<string, List<string>>();
            if (repository != null)
            {
                foreach (var element in repository.BaseContentControls.Select(control => control.Element).Where(element => element?.ComplexType != null))
                    AddField(fields, element.ComplexType.Name, element.FieldName);
            }
            foreach (var template in AllTemplates(dynamicTemplates))
            {
                var complexType = template.ComplexType;
                if (complexType == null)
                    continue;
                foreach (var element in complexType.Elements)
                    AddField(fields, complexType.Name, element.FieldName);
            }
            filteredFields = fields;
        }

        /// <summary>
        /// The smart part template of the group tag, searched through the child templates when asked.
        /// </summary>
        public DynamicTemplate FindDynamicTemplateByXsdTag(List<DynamicTemplate> dynamicTemplates, string groupTag, bool searchChildren)
        {
            var templates = searchChildren ? AllTemplates(dynamicTemplates) : dynamicTemplates ?? Enumerable.Empty<DynamicTemplate>();
            return templates.FirstOrDefault(template => template.GoupXsdTag == groupTag);
        }

        private static IEnumerable<DynamicTemplate> AllTemplates(IEnumerable<DynamicTemplate> templates)
        {
            if (templates == null)
                yield break;
            foreach (var template in templates)
            {
                yield return template;
                foreach (var child in AllTemplates(template.Templates))
                    yield return child;
            }
        }

        private static void AddField(Dictionary<string, List<string>> fields, string complexType, string field)
        {
            if (string.IsNullOrEmpty(complexType) || string.IsNullOrEmpty(field))
                return;
            List<string> list;
            if (!fields.TryGetValue(complexType, out list))
                fields[complexType] = list = new List<string>();
            if (!list.Contains(field))
                list.Add(field);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    public partial class ProcessTemplate2012
    {
        /// <summary>
        /// Adds the definition of one work item type. The code review types (named in
        /// <paramref name="changedByWorkItemTypes"/>) get the Changed By values as an allowed-values
        /// list; those values are read from the first such type and handed back for the next ones.
        /// </summary>
        private List<object> ProcessWorkItemDefinition(WorkItemType workItemType, List<object> names, List<string> changedByWorkItemTypes, ref AllowedValuesCollection values)
        {
            var definition = workItemType.Export(true);
            if (changedByWorkItemTypes != null && changedByWorkItemTypes.Contains(workItemType.Name)
                && workItemType.FieldDefinitions.Contains(CoreFieldReferenceNames.ChangedBy))
            {
                if (values == null)
                {
                    values = workItemType.FieldDefinitions[CoreFieldReferenceNames.ChangedBy].AllowedValues;
                    names = values.Cast<object>().ToList();
                }

                var field = definition.SelectSingleNode("//WORKITEMTYPE/FIELDS/FIELD[@refname='" + CoreFieldReferenceNames.ChangedBy + "']") as XmlElement;
                if (field != null && field.SelectSingleNode("ALLOWEDVALUES") == null && names != null && names.Count > 0)
                {
                    var allowedValues = definition.CreateElement("ALLOWEDVALUES");
                    foreach (var name in names)
                    {
                        var item = definition.CreateElement("LISTITEM");
                        item.SetAttribute("value", name.ToString());
                        allowedValues.AppendChild(item);
                    }
                    field.AppendChild(allowedValues);
                }
            }

            this._workItemDefinitions.Add(new WorkItemDefinition { DefinationXml = definition });
            return names;
        }
    }
}

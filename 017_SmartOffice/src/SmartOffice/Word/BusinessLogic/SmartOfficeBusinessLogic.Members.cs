using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SmartOffice.TFSLibrary;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using DataReference = SmartOffice.TFSLibrary.DataReference;

namespace SmartOffice.Word.BusinessLogic
{
    public partial class SmartOfficeBusinessLogic
    {
        private const string None = "None";

        private const string XmlNs = "xmlns:";

        private const string DocumentNotFound = "No active document found.";

        /// <summary>
        /// Time format of documents saved before times were written with milliseconds.
        /// </summary>
        private const string dateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

        private static List<string> _changedDateMultilingual;

        private readonly List<AfterSaveArguments> _listCacheWorkitemFields;

        private readonly object _lockVariable;

        private readonly string _propertyXmlNamespace;

        private WorkFlowBusinessLogic _workFlowBusinessLogic;

        public bool IsBatchPublish { get; set; }

        /// <summary>
        /// The fields to fetch for each work item type: the reference names of the fields the
        /// repository's controls show for the referenced work items.
        /// </summary>
        private static Dictionary<string, List<string>> GetFieldFilterForDataReferences(List<DataReference> listDataReferences, ContentControlRepository repository)
        {
            var ids = listDataReferences == null ? null : listDataReferences.Where(reference => reference != null).Select(reference => reference.Id).ToList();
            var fieldFilter = new Dictionary<string, List<string>>();
            foreach (var control in repository.BaseContentControls.FindAll(cc => !cc.Deleted && cc.Element != null && cc.Element.ParentElement != null))
            {
                if (ids != null && (control.MetaInfo == null || !control.MetaInfo.SysRef.Exists(sysRef => ids.Contains(sysRef.Id))))
                    continue;
                var typeName = control.Element.ParentElement.ComplexType != null ? control.Element.ParentElement.ComplexType.AppInfo : null;
                var fieldName = control.Element.RefNameAppInfo;
                if (string.IsNullOrEmpty(typeName) || string.IsNullOrEmpty(fieldName))
                    continue;
                List<string> fields;
                if (!fieldFilter.TryGetValue(typeName, out fields))
                    fieldFilter[typeName] = fields = new List<string>();
                if (!fields.Contains(fieldName))
                    fields.Add(fieldName);
            }
            return fieldFilter.Count > 0 ? fieldFilter : null;
        }

        /// <summary>
        /// A bound control shows the value of its node in the data xml, so the new value is set
        /// through the control and its reference takes over the server's change date.
        /// </summary>
        private void PerformGetNewValueOndataReference(ConnectionInfo connection, ContentControlRepository repository, List<DataReference> listDataReferences, bool enableWorkFlow,
            BaseContentControl baseContentControl, ConnectionInfo connectionInfo, KeyValuePair<BaseContentControl, string> valuePair, TeamProject project, XDocument xDocument)
        {
            try
            {
                if (enableWorkFlow && (baseContentControl is DropdownContentControl || baseContentControl is ComboBoxContentControl))
                {
                    WorkFlowBusinessLogic.FillControlWithAllowedValues(connectionInfo, baseContentControl);
                }
                baseContentControl.SetValue(valuePair.Value ?? string.Empty);
                UpdateSysRef(xDocument, baseContentControl, connectionInfo, listDataReferences);
                baseContentControl.Dirty = false;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Turns the id shown in the control into a link to the work item.
        /// </summary>
        private static void MakeHyperlinkControl(BaseContentControl baseContentControl, string value, TeamProject teamProject)
        {
            int workItemId;
            if (teamProject == null || !int.TryParse(value, out workItemId))
                return;
            var uri = teamProject.CreateWorkitemUri(workItemId);
            if (uri == null)
                return;
            object address = uri.ToString();
            var range = baseContentControl.Control.Range;
            range.Document.Hyperlinks.Add(range, ref address);
        }
    }
}

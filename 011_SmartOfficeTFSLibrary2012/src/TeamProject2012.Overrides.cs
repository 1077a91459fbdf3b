using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.TestManagement.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;
using DataReference = SmartOffice.TFSLibrary.DataReference;

namespace SmartOffice.TFSLibrary2012
{
    public partial class TeamProject2012
    {
        public override TfsServerVersions TfsServerVersion => TfsServerVersions.Tfs2012;

        public override string NormalizedHtml(string html)
        {
            if (string.IsNullOrEmpty(html)) return string.Empty;
            return HtmlUtility.ModifiedTelerikControlHtmlForTfs(html);
        }

        /// <summary>
        /// A work item element of the document is already published when one of its field
        /// elements has a data reference (matched by the element's path) that carries an id.
        /// </summary>
        protected override bool IsExistingDataReferenceElement(XElement xElement, IList<DataReference> dataReferences, out DataReference dataReference)
        {
            dataReference = null;
            if (xElement == null || dataReferences == null || dataReferences.Count == 0)
                return false;

            foreach (var element in xElement.Elements())
            {
                var path = element.GetAbsoluteXPath();
                dataReference = dataReferences.FirstOrDefault(r => r != null && r.ObjectPath == path && !string.IsNullOrEmpty(r.Id));
                if (dataReference != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a reference to the shared steps work item with the given id to the test case's
        /// actions; false when the id is no shared steps item of this project.
        /// </summary>
        protected override bool SetSharedStepReference(object testCase, int id)
        {
            var test = testCase as ITestBase;
            var connection = ConnectionInfo as ITfsConnection2012;
            var testProject = connection?.SelectedTestProject as TestManagementProject2012;
            if (test == null || testProject == null)
                return false;

            var sharedStep = testProject.GetCompatibleSharedSteps(Project.Store.GetWorkItem(id));
            if (sharedStep == null)
                return false;

            var reference = test.CreateSharedStepReference();
            reference.SharedStepId = sharedStep.Id;
            test.Actions.Add(reference);
            return true;
        }
    }
}

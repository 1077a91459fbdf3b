/*
 * Base class for test management lookups over a stored connection, with subclasses returning a
 * test case's latest result and a work item's test points.
 */
using System.Collections.Generic;

namespace SmartOffice.TFSLibrary
{
    public abstract class TestManagementProject
    {
        private readonly ConnectionInfo _connectionInfo;
        public abstract object GetTestCaseLatestResultById(int testCaseWorkItemId);
        public abstract List<TestPoint> GetTestPoint(WorkItemWrapper workItem);

        protected TestManagementProject(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }
    }
}

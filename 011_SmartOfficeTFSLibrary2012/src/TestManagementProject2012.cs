/*
 * Wraps the test management project for the connection's selected team project, resolved once in
 * the constructor. It answers latest-result and test-point queries for a test case. It also
 * creates or finds the test-case or shared-step object that matches a work item, which
 * ValidateWorkItem uses to write test-specific fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary2012
{
    public class TestManagementProject2012 : TestManagementProject
    {
        private readonly ITestManagementTeamProject _testManagementProject;

        public TestManagementProject2012(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
            // The cast requires the connection to implement ITfsConnection2012; any other
            // ConnectionInfo throws InvalidCastException here.
            var testManagementService = ((ITfsConnection2012)connectionInfo).TfsTeamProjectCollection.GetService<ITestManagementService>();
            _testManagementProject = testManagementService.GetTeamProject(connectionInfo.SelectedTeamProject.Name);
        }

        public override object GetTestCaseLatestResultById(int testCaseWorkItemId)
        {
            // Returns the outcome of the most recently updated result, or null when the test case
            // has no results.
            var values = _testManagementProject.TestResults.ByTestId(testCaseWorkItemId);
            if (values != null && values.Count > 0)
            {
                var testResult = values.OrderByDescending(res => res.LastUpdated).First();
                return testResult.Outcome;
            }
            return null;
        }

        public override List<TestPoint> GetTestPoint(WorkItemWrapper workItemWrapper)
        {
            try
            {
                // Only 2012 wrappers are handled; other wrappers and any query exception give null
                // rather than an empty list.
                if (workItemWrapper is WorkItemWrapper2012)
                {
                    ITestPlanCollection testplans = _testManagementProject.TestPlans.Query("SELECT * FROM TestPlan");
                    var dictionTestPoint = new Dictionary<int, ITestPoint>();
                    var list = new List<TestPoint>();
                    // Test points are queried plan by plan using the test case id; the dictionary
                    // keeps each point id once, so a point returned more than once appears once in
                    // the list.
                    foreach (var testplan in testplans)
                    {
                        var sql = string.Format("SELECT * FROM TestPoint where TestCaseId={0}", workItemWrapper.Id);
                        ITestPointCollection testPointCollection = testplan.QueryTestPoints(sql);
                        if (testPointCollection != null)
                            foreach (ITestPoint testPoint in testPointCollection)
                            {
                                if (!dictionTestPoint.ContainsKey(testPoint.Id))
                                {
                                    dictionTestPoint.Add(testPoint.Id, testPoint);
                                    list.Add(new TestPoint2012(testPoint));
                                }
                            }
                    }
                    return list;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            return null;
        }

        private ITestCaseHelper TestCaseHelper
        {
            get { return _testManagementProject.TestCases; }
        }

        private ISharedStepHelper SharedStepHelper
        {
            get { return _testManagementProject.SharedSteps; }
        }

        /// <summary>
        /// Test case wins over shared step when both checks could apply; null means neither. The
        /// new object is built from the work item's type only, not from the item itself.
        /// </summary>
        public ITestBase CreateCompatibleSteps(WorkItem workItem)
        {
            ITestBase compatibleSteps = null;
            if (TestCaseHelper.IsWorkItemCompatible(workItem))
                compatibleSteps = TestCaseHelper.Create(workItem.Type);
            else if (SharedStepHelper.IsWorkItemCompatible(workItem))
                compatibleSteps = SharedStepHelper.Create();

            return compatibleSteps;
        }

        /// <summary>
        /// Same precedence as CreateCompatibleSteps, but looks up the stored object by the work
        /// item's id.
        /// </summary>
        public ITestBase GetCompatibleStepsWiByWiId(WorkItem workItem)
        {
            ITestBase compatibleSteps = null;
            if (TestCaseHelper.IsWorkItemCompatible(workItem))
                compatibleSteps = TestCaseHelper.Find(workItem.Id);
            else if (SharedStepHelper.IsWorkItemCompatible(workItem))
                compatibleSteps = SharedStepHelper.Find(workItem.Id);

            return compatibleSteps;
        }

        /// <summary>
        /// Shared steps only; null for any other work item.
        /// </summary>
        public ISharedStep GetCompatibleSharedSteps(WorkItem workItem)
        {
            ISharedStep compatibleSteps = null;
            if (SharedStepHelper.IsWorkItemCompatible(workItem))
                compatibleSteps = SharedStepHelper.Find(workItem.Id);

            return compatibleSteps;
        }
    }
}

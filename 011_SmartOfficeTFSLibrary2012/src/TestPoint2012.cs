/*
 * Presents a test point's configuration, latest outcome, build, plan and suite as display strings,
 * with empty strings when the point or its plan is missing. Suite name and id are found by
 * matching the point's suite id against the plan's root suite, then against the root suite's
 * direct entries only. A point in a more deeply nested suite therefore gets an empty string.
 * Exceptions in the suite lookups are logged and also give an empty string.
 */
using System;
using System.Linq;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.TestManagement.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary2012
{
    public class TestPoint2012 : TestPoint
    {
        private ITestPoint _testPoint;

        public TestPoint2012(ITestPoint testPoint)
        {
            _testPoint = testPoint;
        }

        public override string Configuration
        {
            get { return _testPoint != null ? _testPoint.ConfigurationName : string.Empty; }
        }

        public override string Outcome
        {
            get
            {
                if (_testPoint != null)
                {
                    // The enum name is used as text; only NotApplicable is rewritten into the
                    // spaced form, and e.g. Passed stays Passed.
                    var outcome = _testPoint.MostRecentResultOutcome.ToString();
                    if (outcome.ToLower() == "notapplicable")
                    {
                        return "Not Applicable";
                    }
                    return outcome;
                }
                return string.Empty;
            }
        }

        public override string Build
        {
            get
            {
                // A plan is required even when the latest result has a build number; without a
                // plan the result is empty.
                if (_testPoint != null && _testPoint.Plan != null)
                {
                    // Prefers the most recent result's build and falls back to the plan's build
                    // number when there is no result or its build number is blank.
                    if (_testPoint.MostRecentResult != null && !string.IsNullOrEmpty(_testPoint.MostRecentResult.BuildNumber))
                    {
                        return _testPoint.MostRecentResult.BuildNumber;
                    }
                    else
                    {
                        return _testPoint.Plan.BuildNumber;
                    }
                }
                return string.Empty;
            }
        }

        public override string Plan
        {
            get
            {
                if (_testPoint != null && _testPoint.Plan != null)
                {
                    return _testPoint.Plan.Name;
                }
                return string.Empty;
            }
        }

        public override string PlanNameWithId
        {
            get
            {
                if (_testPoint != null && _testPoint.Plan != null)
                {
                    // Name and id joined by a colon, e.g. plan Release with id 12 gives
                    // Release:12.
                    return string.Format("{0}:{1}", _testPoint.Plan.Name, _testPoint.Plan.Id);
                }
                return string.Empty;
            }
        }

        public override string Suite
        {
            get
            {
                try
                {
                    if (_testPoint != null && _testPoint.Plan != null && _testPoint.Plan.RootSuite != null && _testPoint.Plan.RootSuite.Entries != null)
                    {
                        // A point that sits directly in the root suite reports the root suite's
                        // title.
                        if (_testPoint.Plan.RootSuite.Id == _testPoint.SuiteId)
                            return _testPoint.Plan.RootSuite.Title;
                        var testPlanRootSuite = _testPoint.Plan.RootSuite.Entries.ToList().Find(ts => ts != null && ts.Id == _testPoint.SuiteId);
                        if (testPlanRootSuite != null)
                        {
                            // Requirement-based suites use the suite object's title; other entries
                            // use the entry title, falling back to the suite object's title and
                            // then the plan name when the entry title is blank.
                            if (testPlanRootSuite.TestSuite != null && testPlanRootSuite.TestSuite.TestSuiteType == TestSuiteType.RequirementTestSuite && !string.IsNullOrEmpty(testPlanRootSuite.TestSuite.Title))
                            {
                                return testPlanRootSuite.TestSuite.Title;
                            }
                            if (string.IsNullOrEmpty(testPlanRootSuite.Title))
                            {
                                if (testPlanRootSuite.TestSuite != null && !string.IsNullOrEmpty(testPlanRootSuite.TestSuite.Title))
                                    return testPlanRootSuite.TestSuite.Title;
                                else
                                    return _testPoint.Plan.Name;
                            }
                            return testPlanRootSuite.Title;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
                return string.Empty;
            }
        }

        public override string PlanId
        {
            get
            {
                if (_testPoint != null && _testPoint.Plan != null)
                {
                    return _testPoint.Plan.Id.ToString();
                }
                return string.Empty;
            }
        }

        public override string SuiteId
        {
            get
            {
                try
                {
                    if (_testPoint != null && _testPoint.Plan != null && _testPoint.Plan.RootSuite != null && _testPoint.Plan.RootSuite.Entries != null)
                    {
                        // Follows the same search as Suite but returns ids; requirement suites get
                        // no special case, and a blank entry title with no suite title returns the
                        // plan id.
                        if (_testPoint.Plan.RootSuite.Id == _testPoint.SuiteId)
                            return _testPoint.Plan.RootSuite.Id.ToString();
                        var testPlanRootSuite = _testPoint.Plan.RootSuite.Entries.ToList().Find(ts => ts != null && ts.Id == _testPoint.SuiteId);
                        if (testPlanRootSuite != null)
                        {
                            if (string.IsNullOrEmpty(testPlanRootSuite.Title))
                            {
                                if (testPlanRootSuite.TestSuite != null && !string.IsNullOrEmpty(testPlanRootSuite.TestSuite.Title))
                                    return testPlanRootSuite.TestSuite.Id.ToString();
                                else
                                    return _testPoint.Plan.Id.ToString();
                            }
                            return testPlanRootSuite.Id.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
                return string.Empty;
            }
        }
    }
}

/*
 * Holds a fixed pair of source and target ITestBase objects, set once at construction and exposed
 * through read-only properties.
 */
using Microsoft.TeamFoundation.TestManagement.Client;

namespace SmartOffice.TFSLibrary2012
{
    public class TestCaseSteps
    {
        private readonly ITestBase _sourceTestCase;
        private readonly ITestBase _targetTestCase;

        public TestCaseSteps(ITestBase sourceTestCase, ITestBase targetTestCase)
        {
            _sourceTestCase = sourceTestCase;
            _targetTestCase = targetTestCase;
        }

        public ITestBase TargetTestCase
        {
            get { return _targetTestCase; }
        }

        public ITestBase SourceTestCase
        {
            get { return _sourceTestCase; }
        }
    }
}

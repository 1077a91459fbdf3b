// Stands in for Microsoft.TeamFoundation.TestManagement.Client: test cases and shared steps (their steps
// kept in the work item's Microsoft.VSTS.TCM.Steps field), test plans, suites, points and results read
// from the project's testPlans section of the local store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.TestManagement.Client
{
    public enum TestOutcome
    {
        Unspecified,
        None,
        Passed,
        Failed,
        Inconclusive,
        Timeout,
        Aborted,
        Blocked,
        NotExecuted,
        Warning,
        Error,
        NotApplicable,
        Paused,
        InProgress
    }

    public enum TestSuiteType
    {
        None,
        DynamicTestSuite,
        StaticTestSuite,
        RequirementTestSuite
    }

    public enum TestStepType
    {
        ActionStep,
        ValidateStep
    }

    public interface ITestManagementService
    {
        ITestManagementTeamProject GetTeamProject(string projectName);

        ITestManagementTeamProject GetTeamProject(Project project);
    }

    internal class TestManagementService : ITestManagementService
    {
        private readonly TfsTeamProjectCollection _collection;

        public TestManagementService(TfsTeamProjectCollection collection)
        {
            _collection = collection;
        }

        public ITestManagementTeamProject GetTeamProject(string projectName)
        {
            return new TestManagementTeamProject(_collection.GetService<WorkItemStore>().Projects[projectName]);
        }

        public ITestManagementTeamProject GetTeamProject(Project project)
        {
            return new TestManagementTeamProject(project);
        }
    }

    public interface ITestManagementTeamProject
    {
        string TeamProjectName { get; }

        Project WitProject { get; }

        ITestCaseHelper TestCases { get; }

        ISharedStepHelper SharedSteps { get; }

        ITestPlanHelper TestPlans { get; }

        ITestCaseResultHelper TestResults { get; }
    }

    public class ParameterizedString
    {
        private readonly string _text;

        public ParameterizedString(string text)
        {
            _text = text ?? string.Empty;
        }

        public static implicit operator ParameterizedString(string text) => new ParameterizedString(text);

        /// <summary>
        /// The library returns the text without its formatting markup. This stub returns the stored
        /// text unchanged.
        /// </summary>
        public string ToPlainText() => _text;

        public override string ToString() => _text;
    }

    public interface ITestActionOwner
    {
        int Id { get; }
    }

    public interface ITestAction
    {
        int Id { get; }

        ITestActionOwner Owner { get; }

        ITestAction CopyToNewOwner(ITestBase newOwner);
    }

    public interface ITestStep : ITestAction
    {
        ParameterizedString Title { get; set; }

        ParameterizedString ExpectedResult { get; set; }

        ParameterizedString Description { get; set; }

        TestStepType TestStepType { get; set; }
    }

    public interface ISharedStepReference : ITestAction
    {
        int SharedStepId { get; set; }

        ISharedStep FindSharedStep();
    }

    public class TestActionCollection : IEnumerable<ITestAction>, IEnumerable
    {
        private readonly List<ITestAction> _items = new List<ITestAction>();

        public int Count => _items.Count;

        public ITestAction this[int index] => _items[index];

        public void Add(ITestAction action) => _items.Add(action);

        public bool Remove(ITestAction action) => _items.Remove(action);

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public void Clear() => _items.Clear();

        public void Insert(int index, ITestAction action) => _items.Insert(index, action);

        public IEnumerator<ITestAction> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface ITestBase : ITestActionOwner
    {
        string Title { get; set; }

        WorkItem WorkItem { get; }

        TestActionCollection Actions { get; }

        ITestStep CreateTestStep();

        ISharedStepReference CreateSharedStepReference();

        void Save();
    }

    public interface ITestCase : ITestBase
    {
    }

    public interface ISharedStep : ITestBase
    {
    }

    /// <summary>
    /// A test case or shared steps work item with its steps read from and written to the steps field.
    /// </summary>
    internal class TestBase : ITestCase, ISharedStep
    {
        private const string StepsField = "Microsoft.VSTS.TCM.Steps";
        private int _lastId;

        public TestBase(WorkItem workItem)
        {
            WorkItem = workItem;
            Actions = new TestActionCollection();
            if (workItem.Fields.Contains(StepsField) && !string.IsNullOrEmpty(workItem[StepsField] as string))
            {
                var steps = XElement.Parse((string)workItem[StepsField]);
                foreach (var element in steps.Elements())
                {
                    var id = (int)element.Attribute("id");
                    _lastId = Math.Max(_lastId, id);
                    if (element.Name == "compref")
                    {
                        Actions.Add(new SharedStepReference(this, id) { SharedStepId = (int)element.Attribute("ref") });
                    }
                    else
                    {
                        var texts = element.Elements("parameterizedString").Select(p => p.Value).ToList();
                        Actions.Add(new TestStep(this, id)
                        {
                            Title = texts.ElementAtOrDefault(0),
                            ExpectedResult = texts.ElementAtOrDefault(1),
                            Description = (string)element.Element("description"),
                            TestStepType = (string)element.Attribute("type") == "ValidateStep" ? TestStepType.ValidateStep : TestStepType.ActionStep
                        });
                    }
                }
            }
        }

        public int Id => WorkItem.Id;

        public string Title
        {
            get { return WorkItem.Title; }
            set { WorkItem.Title = value; }
        }

        public WorkItem WorkItem { get; private set; }

        public TestActionCollection Actions { get; private set; }

        public ITestStep CreateTestStep() => new TestStep(this, ++_lastId);

        public ISharedStepReference CreateSharedStepReference() => new SharedStepReference(this, ++_lastId);

        public void Save()
        {
            if (WorkItem.Fields.Contains(StepsField))
            {
                var steps = new XElement("steps", new XAttribute("id", 0), new XAttribute("last", _lastId));
                foreach (var action in Actions)
                {
                    var step = action as TestStep;
                    var reference = action as SharedStepReference;
                    if (step != null)
                    {
                        steps.Add(new XElement("step", new XAttribute("id", step.Id), new XAttribute("type", step.TestStepType),
                            new XElement("parameterizedString", step.Title?.ToPlainText() ?? string.Empty),
                            new XElement("parameterizedString", step.ExpectedResult?.ToPlainText() ?? string.Empty),
                            new XElement("description", step.Description?.ToPlainText() ?? string.Empty)));
                    }
                    else if (reference != null)
                    {
                        steps.Add(new XElement("compref", new XAttribute("id", reference.Id), new XAttribute("ref", reference.SharedStepId)));
                    }
                }

                WorkItem[StepsField] = steps.ToString(SaveOptions.DisableFormatting);
            }

            WorkItem.Save();
        }
    }

    internal class TestStep : ITestStep
    {
        public TestStep(ITestActionOwner owner, int id)
        {
            Owner = owner;
            Id = id;
        }

        public int Id { get; private set; }

        public ITestActionOwner Owner { get; private set; }

        public ParameterizedString Title { get; set; }

        public ParameterizedString ExpectedResult { get; set; }

        public ParameterizedString Description { get; set; }

        public TestStepType TestStepType { get; set; }

        public ITestAction CopyToNewOwner(ITestBase newOwner)
        {
            var copy = (TestStep)newOwner.CreateTestStep();
            copy.Title = Title;
            copy.ExpectedResult = ExpectedResult;
            copy.Description = Description;
            copy.TestStepType = TestStepType;
            return copy;
        }
    }

    internal class SharedStepReference : ISharedStepReference
    {
        public SharedStepReference(ITestActionOwner owner, int id)
        {
            Owner = owner;
            Id = id;
        }

        public int Id { get; private set; }

        public ITestActionOwner Owner { get; private set; }

        public int SharedStepId { get; set; }

        public ISharedStep FindSharedStep()
        {
            var owner = Owner as TestBase;
            return owner == null ? null : new TestBase(owner.WorkItem.Store.GetWorkItem(SharedStepId));
        }

        public ITestAction CopyToNewOwner(ITestBase newOwner)
        {
            var copy = newOwner.CreateSharedStepReference();
            copy.SharedStepId = SharedStepId;
            return copy;
        }
    }

    public interface ITestCaseHelper
    {
        bool IsWorkItemCompatible(WorkItem workItem);

        ITestCase Create(WorkItemType type);

        ITestCase Create();

        ITestCase Find(int id);
    }

    public interface ISharedStepHelper
    {
        bool IsWorkItemCompatible(WorkItem workItem);

        ISharedStep Create();

        ISharedStep Find(int id);
    }

    internal class TestHelper : ITestCaseHelper, ISharedStepHelper
    {
        private readonly Project _project;
        private readonly string _category;

        public TestHelper(Project project, string category)
        {
            _project = project;
            _category = category;
        }

        private Category Category => _project.Categories[_category];

        public bool IsWorkItemCompatible(WorkItem workItem)
        {
            return Category != null && Category.WorkItemTypes.Contains(workItem.Type.Name);
        }

        public ITestCase Create(WorkItemType type) => new TestBase(new WorkItem(type));

        ITestCase ITestCaseHelper.Create() => new TestBase(new WorkItem(Category.DefaultWorkItemType));

        ISharedStep ISharedStepHelper.Create() => new TestBase(new WorkItem(Category.DefaultWorkItemType));

        ITestCase ITestCaseHelper.Find(int id) => new TestBase(_project.Store.GetWorkItem(id));

        ISharedStep ISharedStepHelper.Find(int id) => new TestBase(_project.Store.GetWorkItem(id));
    }

    public interface ITestPlanHelper
    {
        ITestPlanCollection Query(string query);
    }

    public interface ITestPlanCollection : IEnumerable<ITestPlan>
    {
        int Count { get; }
    }

    public interface ITestPlan
    {
        int Id { get; }

        string Name { get; }

        string BuildNumber { get; }

        IStaticTestSuite RootSuite { get; }

        ITestPointCollection QueryTestPoints(string query);
    }

    public interface ITestSuiteBase
    {
        int Id { get; }

        string Title { get; }

        TestSuiteType TestSuiteType { get; }
    }

    public interface IStaticTestSuite : ITestSuiteBase
    {
        ITestSuiteEntryCollection Entries { get; }
    }

    public interface ITestSuiteEntry
    {
        int Id { get; }

        string Title { get; }

        ITestSuiteBase TestSuite { get; }
    }

    public interface ITestSuiteEntryCollection : IEnumerable<ITestSuiteEntry>
    {
        int Count { get; }
    }

    public interface ITestPoint
    {
        int Id { get; }

        int SuiteId { get; }

        int TestCaseId { get; }

        string ConfigurationName { get; }

        ITestPlan Plan { get; }

        TestOutcome MostRecentResultOutcome { get; }

        ITestCaseResult MostRecentResult { get; }
    }

    public interface ITestPointCollection : IEnumerable<ITestPoint>
    {
        int Count { get; }
    }

    public interface ITestCaseResult
    {
        int TestCaseId { get; }

        TestOutcome Outcome { get; }

        string BuildNumber { get; }

        DateTime LastUpdated { get; }
    }

    public interface ITestCaseResultHelper
    {
        IList<ITestCaseResult> ByTestId(int testCaseId);
    }

    internal class PlanCollection : List<ITestPlan>, ITestPlanCollection
    {
        public PlanCollection(IEnumerable<ITestPlan> items) : base(items)
        {
        }
    }

    internal class PointCollection : List<ITestPoint>, ITestPointCollection
    {
        public PointCollection(IEnumerable<ITestPoint> items) : base(items)
        {
        }
    }

    internal class EntryCollection : List<ITestSuiteEntry>, ITestSuiteEntryCollection
    {
        public EntryCollection(IEnumerable<ITestSuiteEntry> items) : base(items)
        {
        }
    }

    internal class TestManagementTeamProject : ITestManagementTeamProject, ITestPlanHelper, ITestCaseResultHelper
    {
        public TestManagementTeamProject(Project project)
        {
            WitProject = project;
        }

        public string TeamProjectName => WitProject.Name;

        public Project WitProject { get; private set; }

        public ITestCaseHelper TestCases => new TestHelper(WitProject, "Microsoft.TestCaseCategory");

        public ISharedStepHelper SharedSteps => new TestHelper(WitProject, "Microsoft.SharedStepCategory");

        public ITestPlanHelper TestPlans => this;

        public ITestCaseResultHelper TestResults => this;

        private IEnumerable<XElement> PlanElements => WitProject.Element.Elements("testPlans").Elements("plan");

        /// <summary>
        /// Every plan of the project (the plan query text is not filtered further).
        /// </summary>
        public ITestPlanCollection Query(string query)
        {
            // The library runs the query and returns only the plans that match its conditions.
            // This stub ignores the text and returns every plan of the project.
            return new PlanCollection(PlanElements.Select(p => new TestPlan(p)));
        }

        public IList<ITestCaseResult> ByTestId(int testCaseId)
        {
            // The library returns every result recorded for the test case across its runs. This
            // stub returns at most one result per test point, the latest outcome kept on that
            // point.
            return PlanElements.Select(p => new TestPlan(p)).SelectMany(p => p.Points).Where(p => p.TestCaseId == testCaseId && p.MostRecentResult != null)
                .Select(p => p.MostRecentResult).ToList();
        }
    }

    internal class TestPlan : ITestPlan
    {
        private readonly XElement _element;

        public TestPlan(XElement element)
        {
            _element = element;
        }

        public int Id => (int)_element.Attribute("id");

        public string Name => (string)_element.Attribute("name");

        public string BuildNumber => (string)_element.Attribute("build") ?? string.Empty;

        public IStaticTestSuite RootSuite => new SuiteItem(_element.Element("suite"));

        internal IEnumerable<TestPointItem> Points => _element.Descendants("point").Select(p => new TestPointItem(this, p));

        /// <summary>
        /// Points of the plan; a "TestCaseId = n" condition in the query selects one test case.
        /// </summary>
        public ITestPointCollection QueryTestPoints(string query)
        {
            // Only a TestCaseId equality is recognised here. Any other condition in the query is
            // dropped, whereas the library evaluates the whole query.
            var match = System.Text.RegularExpressions.Regex.Match(query ?? string.Empty, @"TestCaseId\s*=\s*(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var points = Points;
            if (match.Success)
            {
                var id = int.Parse(match.Groups[1].Value);
                points = points.Where(p => p.TestCaseId == id);
            }

            return new PointCollection(points);
        }
    }

    internal class SuiteItem : IStaticTestSuite, ITestSuiteEntry
    {
        private readonly XElement _element;

        public SuiteItem(XElement element)
        {
            _element = element;
        }

        public int Id => (int)_element.Attribute("id");

        public string Title => (string)_element.Attribute("title");

        public TestSuiteType TestSuiteType => (TestSuiteType)Enum.Parse(typeof(TestSuiteType), (string)_element.Attribute("type") ?? "StaticTestSuite");

        public ITestSuiteBase TestSuite => this;

        public ITestSuiteEntryCollection Entries => new EntryCollection(_element.Elements("suite").Select(s => new SuiteItem(s)));
    }

    internal class TestPointItem : ITestPoint, ITestCaseResult
    {
        private readonly XElement _element;

        public TestPointItem(TestPlan plan, XElement element)
        {
            Plan = plan;
            _element = element;
        }

        public int Id => (int)_element.Attribute("id");

        public int SuiteId => (int)_element.Parent.Attribute("id");

        public int TestCaseId => (int)_element.Attribute("testCase");

        public string ConfigurationName => (string)_element.Attribute("configuration") ?? string.Empty;

        public ITestPlan Plan { get; private set; }

        public TestOutcome MostRecentResultOutcome => (TestOutcome)Enum.Parse(typeof(TestOutcome), (string)_element.Attribute("outcome") ?? "None");

        public ITestCaseResult MostRecentResult => _element.Attribute("outcome") == null ? null : this;

        public TestOutcome Outcome => MostRecentResultOutcome;

        public string BuildNumber => (string)_element.Attribute("resultBuild") ?? string.Empty;

        public DateTime LastUpdated => (DateTime?)_element.Attribute("updated") ?? DateTime.MinValue;
    }
}

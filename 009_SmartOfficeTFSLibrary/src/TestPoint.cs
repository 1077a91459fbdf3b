/*
 * A read-only test point whose configuration, outcome, build, plan and suite details, ids
 * included, are all supplied as strings by subclasses.
 */
namespace SmartOffice.TFSLibrary
{
    public abstract class TestPoint
    {
        public abstract string Configuration { get; }
        public abstract string Outcome { get; }
        public abstract string Build { get; }
        public abstract string Plan { get; }
        public abstract string PlanNameWithId { get; }
        public abstract string Suite { get; }
        public abstract string PlanId { get; }
        public abstract string SuiteId { get; }
    }
}

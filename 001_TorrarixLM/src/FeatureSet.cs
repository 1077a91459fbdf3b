namespace Torrarix.LM
{
    /// <summary>
    /// Implicit values 0 to 4 in declared order; default(FeatureSet) is Set_0.
    /// </summary>
    public enum FeatureSet
    {
        Set_0,
        Set_1,
        Set_2,
        Set_3,
        CollaborationStandout
    }
}

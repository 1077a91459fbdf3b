namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Link kinds the add-in asks the server for by name; the version libraries spell the same four
    /// kinds differently, so each kind carries those spellings as equal values.
    /// </summary>
    public enum LinkType
    {
        Parent,
        Child,
        Related,
        TestedBy,

        ParentLinkType = Parent,
        LinkType_Parent = Parent,
        ChildLinkType = Child,
        LinkType_Child = Child,
        Created = Child,
        RelatedLinkType = Related,
        LinkType_Associated = Related,
        Affects = Related,
        TestsLinkType = TestedBy,
        LinkType_TestedBy = TestedBy,
        TestBy = TestedBy,
        Tested = TestedBy,
        AffectedBy = TestedBy
    }
}

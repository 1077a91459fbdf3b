namespace TalleFen.UC
{
    /// <summary>
    /// A panel whose tree the search box searches.
    /// </summary>
    public interface ISearchable
    {
        /// <summary>
        /// Marks the nodes matching the text; true when there is a match.
        /// </summary>
        bool Search(string nodeText);

        /// <summary>
        /// Clears the marks of the last search.
        /// </summary>
        void RefreshControl();
    }
}

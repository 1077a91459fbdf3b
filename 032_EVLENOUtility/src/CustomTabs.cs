using Microsoft.Office.Interop.Word;

namespace EVLENO.Utility
{
    /// <summary>
    /// Provides a container to retrive actual paragraph TabStops informations.
    /// </summary>
    public class CustomTabs
    {
        /// <summary>
        /// The TabStops collection is kept by reference, not copied, so it can change after
        /// construction.
        /// </summary>
        private readonly TabStops _tabStops;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTabs"/> class.
        /// </summary>
        /// <param name="tabStops">Tab Stops content.</param>
        public CustomTabs(TabStops tabStops)
        {
            // No null check is made on the incoming collection.
            this._tabStops = tabStops;
        }

        /// <summary>
        /// Gets the tab stops.
        /// </summary>
        /// <value>The tab stops.</value>
        /// <returns>returns current tab stop content.</returns>
        public TabStops TabStops
        {
            get
            {
                return this._tabStops;
            }
        }
    }
}

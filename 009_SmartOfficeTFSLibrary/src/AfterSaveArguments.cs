using System.Collections.Generic;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Both properties start unset, so FieldWithValue stays null until a caller assigns it.
    /// </summary>
    public class AfterSaveArguments
    {
        /// <summary>
        /// The WorkItem Id for which data has been saved
        /// </summary>
        public int WorkitemId { get; set; }

        /// <summary>
        /// The list of Field and their newly saved values are available this this dictionary
        /// </summary>
        public Dictionary<string, string> FieldWithValue { get; set; }
    }
}

using System.Collections.Generic;
using System.Linq;
using EVLENO.Utility;

namespace EVLENO.DataGenerator.Builder
{
    public class Filter
    {
        /// <summary>
        /// For each level of the XSD element (row) there should be it's own 
        /// </summary>
        /// <param name="cclist">ContentControl List</param>
        /// <param name="tagValue">value defined by tag position</param>
        /// <param name="index">index</param>
        /// <returns>reduced ContentControl list, only where position coresponds to passed postion</returns>
        internal static List<ContentControlEx> FilterContentControls(IEnumerable<ContentControlEx> cclist, int tagValue, int index)
        {
            var stamp = LoggingHelper.LogOperationStart(typeof(Filter), "FilterContentControls");
            // A null list gives null, not an empty list; callers then read Count on it.
            if (cclist == null)
            {
                return null;
            }

            var list = new List<ContentControlEx>();

            foreach (ContentControlEx cc in cclist)
            {
                // Tags are dash-separated positions, one segment per nesting level. Example: tag
                // "2-0-3" with index 0 matches tagValue 2, with index 2 matches 3.
                string[] splitTag = cc.Tag.Split('-');
                int number;
                // Tags too short or with non-numeric segments at this level never match.
                if (index < splitTag.Count() && int.TryParse(splitTag[index], out number) &&
                    tagValue == number)
                {
                    list.Add(cc);
                }
            }
            LoggingHelper.LogOperationEnd(typeof(Filter), stamp, "FilterContentControls");
            return list;
        }
    }
}

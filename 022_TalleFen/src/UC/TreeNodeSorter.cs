/*
 * Orders TreeView nodes by the XsdElement in each node's XsdTag, passing the actual comparison to
 * a TfsFieldSort instance held for the sorter's lifetime.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using SmartOffice.Word.BusinessLogic;
using EVLENO.Utility;
using EVLENO.XSD;
using JaltaNix.Word.BusinessLogic;

namespace TalleFen.UC
{
    public class TreeNodeSorter : IComparer
    {
        readonly TfsFieldSort comparer = new TfsFieldSort();

        public int Compare(object x, object y)
        {
            try
            {
                var tag1 = ((TreeNode) x).Tag as XsdTag;
                var tag2 = ((TreeNode) y).Tag as XsdTag;
                return comparer.Compare(tag1.XsdElement, tag2.XsdElement);
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
                return -1;
            }
        }
    }
}

/*
 * Orders TreeNodeEx items by a text key built from each node's contact display string followed by
 * its presence, with Descending reversing the sign. Sort and SortByStatus in the node collection
 * pass an instance of it to ArrayList.Sort.
 */
using System.Collections;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Mobile.Controls.TreeViewEx
{
    class TreeViewItemComparer : IComparer
    {
        /// <summary>
        /// Defaults to Ascending when built without an argument.
        /// </summary>
        SortOrder order;

        // Initialize bahavior
        public TreeViewItemComparer()
        {
            this.order = SortOrder.Ascending;
        }

        public TreeViewItemComparer(SortOrder order)
        {
            this.order = order;
        }



        // New Compare method
        public int Compare(object x, object y)
        {

            int result = -1;

            // A null Contact sorts as an empty text; a null presence counts as empty.
            Contact ci = ((TreeNodeEx)x).Contact;
            Contact cj = ((TreeNodeEx)y).Contact;
            // Example: "Amy" with presence "1" gives the key "Amy1", which sorts before "Bob".
            string ci1 = ci == null ? "" : ToolsUtility.getDisplay(ci) + (ci._presence == null ? "" : ci._presence);
            string ci2 = cj == null ? "" : ToolsUtility.getDisplay(cj) + (cj._presence == null ? "" : cj._presence);
            // string.Compare here is culture-sensitive. Any item that is not a TreeNodeEx throws
            // at the casts above.
            result = string.Compare(ci1, ci2);

            // Negating turns "less than" into "greater than", so Descending reverses the order.
            if (order == SortOrder.Descending)
                result *= -1;
            return result;
        }
    }
}

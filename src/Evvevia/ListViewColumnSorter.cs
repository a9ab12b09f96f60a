using System;
using System.Collections;
using System.Windows.Forms;

namespace Evvevia
{
    /// <summary>
    /// Orders ListView items by the text of one column, ignoring case. With Order None, items keep
    /// the order they were added in.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        public int SortColumn { get; set; }

        public SortOrder Order { get; set; } = SortOrder.None;

        public int Compare(object x, object y)
        {
            if (Order == SortOrder.None) return 0;
            int result = String.Compare(ColumnText((ListViewItem)x), ColumnText((ListViewItem)y), StringComparison.CurrentCultureIgnoreCase);
            return Order == SortOrder.Ascending ? result : -result;
        }

        private string ColumnText(ListViewItem item)
        {
            return SortColumn < item.SubItems.Count ? item.SubItems[SortColumn].Text : "";
        }
    }
}

/*
 * Supplies a case-insensitive column comparer for list views and an extension that marks the
 * sorted column's header with an arrow suffix.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace RCallConfig
{
    /// <summary>
    /// Sorts list view rows by the text of one column, ignoring case.
    /// </summary>
    public class LVSorter : IComparer
    {
        public int SortColumn;
        public SortOrder Order;

        public LVSorter(int iColumn, SortOrder order)
        {
            SortColumn = iColumn;
            Order = order;
        }

        public int Compare(object x, object y)
        {
            // SortColumn must be a valid sub-item index for both rows, or the indexer throws.
            // "alice" against "Bob" gives a negative result because case is ignored.
            int iRes = string.Compare(((ListViewItem)x).SubItems[SortColumn].Text, ((ListViewItem)y).SubItems[SortColumn].Text, true);

            // Descending flips the sign, so "Bob" then sorts before "alice"; SortOrder.None makes
            // all rows compare equal.
            return (Order == SortOrder.Descending) ? -iRes : (Order == SortOrder.Ascending ? iRes : 0);
        }
    }

    public static class ListViewExtensions
    {
        private const string SORT_UP = " \u25B2";
        private const string SORT_DOWN = " \u25BC";

        /// <summary>
        /// Marks the sorted column's header with an arrow and clears the others.
        /// </summary>
        public static void SetSortIcon(this ListView listView, int iColumn, SortOrder order)
        {
            for (int i = 0; i < listView.Columns.Count; i++)
            {
                ColumnHeader col = listView.Columns[i];
                string sText = col.Text;
                if (sText.EndsWith(SORT_UP) || sText.EndsWith(SORT_DOWN))
                    sText = sText.Substring(0, sText.Length - SORT_UP.Length);
                if (i == iColumn && order != SortOrder.None)
                    sText += (order == SortOrder.Ascending) ? SORT_UP : SORT_DOWN;
                col.Text = sText;
            }
        }
    }
}

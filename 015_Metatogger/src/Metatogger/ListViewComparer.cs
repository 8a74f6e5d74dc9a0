/*
 * Orders ListView items by the text of one subitem column, as a ListView item sorter. The
 * constructor fixes the column and a modifier that Compare multiplies into every result.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace MetatOGGer
{
	/// <summary>
	/// Provides an <see cref="ListView.ListViewItemSorter" /> for implementing a
	/// <see cref="ListView" /> column sorting.
	/// </summary>
	internal class ListViewComparer : IComparer
	{
		private int column;
		/// <summary>
		/// Multiplier on each comparison result, e.g. 1 keeps ascending order and -1 reverses it.
		/// </summary>
		private int modifier;
		
		public ListViewComparer(int column, int modifier)
		{
			this.column = column;
			this.modifier = modifier;
		}
		
		public int Compare(Object X, Object Y)
		{
			ListViewItem item1 = (ListViewItem)X;
            ListViewItem item2 = (ListViewItem)Y;
            
            string col1 = null;
            string col2 = null;
            // Items with too few subitems leave the text null, so a short row yields no index
            // error.
            if(item1.SubItems.Count > column) {
				col1 = item1.SubItems[column].Text;
			}
            if(item2.SubItems.Count > column) {
				col2 = item2.SubItems[column].Text;
			}
			
			int returnVal = -1;
            if ((col1 == null) && (col2 == null))
            {
	            returnVal = 0;
            }
            else if ((col1 == null) && (col2 != null))
            {
	            // A missing cell sorts after any present one, before the modifier is applied.
	            returnVal = 1;
            }
            else if ((col1 != null) && (col2 == null))
            {
                returnVal = -1;
            }
            else
            {
	            // Text comparison, not numeric, so "10" sorts before "9".
	            returnVal = col1.CompareTo(col2);
            }
			
			return (returnVal * modifier);
		}}
}

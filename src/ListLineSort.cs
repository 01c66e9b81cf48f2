/*
 * Orders ListView rows by the text of one subitem column using string CompareTo, so "10" sorts
 * before "9". sortFlag true gives ascending order and false reverses it.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Galdenix.LIB
{
	public class ListLineSort:System.Collections.IComparer
	{
		private int col;
		private bool sortFlag;

		public ListLineSort(int p_col, bool p_flag)
		{
			col=p_col;
			sortFlag=p_flag;
		}

		public int Compare(object x, object y)
		{
			int result;
			ListViewItem item1=(ListViewItem)x;
			ListViewItem item2=(ListViewItem)y;

			result=item1.SubItems[col].Text.CompareTo(item2.SubItems[col].Text);
			if(sortFlag)
				return result;
			else
				return result*-1;
		}
	}
}

/*
 * Keeps the list of files to process as a BindingList for bound views, adding a file only when a
 * plugin type is registered for its lower-cased extension and the same name and folder is not
 * already listed. Rows can be moved one at a time, or sorted by one property or by several in
 * turn. Both sorts reorder the backing List in place with reflection-based comparers, then raise a
 * Reset event so bound views reload every row.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace MetatOGGer
{
	public class FileProcessList : BindingList<FileProcess>
	{
		/// <summary>
		/// Reported by IsSortedCore; ApplySortCore and RemoveSortCore set it, MultiSort leaves it
		/// untouched.
		/// </summary>
		bool isSorted;

		public void AddNewFile(SortedList<string, Type> plugins, string path)
		{
			string filename = Path.GetFileName(path);
			string dir      = Path.GetDirectoryName(path);
			string ext      = Path.GetExtension(path).ToLowerInvariant();

			// Files whose lower-cased extension has no plugin entry are ignored without notice.
			if (plugins.ContainsKey(ext))
			{
				// File name and directory are compared separately; a match returns with the list
				// unchanged.
				foreach (FileProcess fileProcess in this)
					if (fileProcess.InputFilename == filename && fileProcess.InputPath == dir)
						return;

				FileProcess fp = new FileProcess(plugins[ext], path);

				Add(fp);
			}
		}

		public bool MoveRowFromTo(int fromRow, int toRow)
		{
			// toRow indexes the list after removal, so rows A,B,C with MoveRowFromTo(2,0) become
			// C,A,B and return true; equal rows return false.
			if (fromRow > toRow && fromRow > 0 ||
			    fromRow < toRow && fromRow < Count - 1)
			{
				FileProcess fp = this[fromRow];
				RemoveAt(fromRow);
				InsertItem(toRow, fp);

				return true;
			}

			return false;
		}

		#region Sorting
		protected override bool SupportsSortingCore
		{
			get { return true; }
		}

		protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
		{
			// If the backing store is not a List, nothing is sorted and the flag is cleared, yet
			// Reset is still raised.
			List<FileProcess> itemsList = Items as List<FileProcess>;

			if (itemsList != null)
			{
				itemsList.Sort(new PropertyComparer<FileProcess>(property, direction));

				isSorted = true;
			}
			else
				isSorted = false;

			this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		protected override bool IsSortedCore
		{
			get { return isSorted; }
		}

		/// <summary>
		/// Only the flag changes; the current order stays as it is.
		/// </summary>
		protected override void RemoveSortCore()
		{
			isSorted = false;
		}

		public void MultiSort(PropertyDescriptor[] property, ListSortDirection[] direction)
		{
			List<FileProcess> itemsList = Items as List<FileProcess>;

			if (itemsList != null)
				itemsList.Sort(new MultiSortComparer<FileProcess>(property, direction));

			this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		#endregion
	}

	internal class MultiSortComparer<T> : IComparer<T>
	{
		PropertyDescriptor[] property;
		ListSortDirection[] direction;

		public MultiSortComparer(PropertyDescriptor[] property, ListSortDirection[] direction)
		{
			this.property = property;
			this.direction = direction;
		}

		public int Compare(T X, T Y)
		{
			int result = 0;

			int c = 0;
			do
			{
				// Keys are compared in order until one differs, so rows equal on the first key
				// fall through to the second.
				object valueX = X.GetType().GetProperty(property[c].Name).GetValue(X, null);
				object valueY = Y.GetType().GetProperty(property[c].Name).GetValue(Y, null);

				if      (valueX == null && valueY == null) result = 0;
				else if (valueX == null && valueY != null) result = -1;
				else if (valueX != null && valueY == null) result = 1;
				else if (valueX is IComparable)			   result = ((IComparable)valueX).CompareTo(valueY);
				else                                   	   result = valueX.ToString().CompareTo(valueY.ToString());

				c++;
			} while (result == 0 && c < property.Length);

			// The sign follows the direction of the key that decided the result, or of the last
			// key when all tie.
			if (direction[c - 1] == ListSortDirection.Ascending)
				return result;
			else
				return -result;
		}
	}

	internal class PropertyComparer<T> : IComparer<T>
	{
		PropertyDescriptor property;
		ListSortDirection  direction;

		public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
		{
			this.property = property;
			this.direction = direction;
		}

		public int Compare(T X, T Y)
		{
			int result;

			object valueX = X.GetType().GetProperty(property.Name).GetValue(X, null);
			object valueY = Y.GetType().GetProperty(property.Name).GetValue(Y, null);

			// In ascending order null sorts before any value; values without IComparable are
			// compared by their ToString text.
			if      (valueX == null && valueY == null) result = 0;
			else if (valueX == null && valueY != null) result = -1;
			else if (valueX != null && valueY == null) result = 1;
			else if (valueX is IComparable)            result = ((IComparable)valueX).CompareTo(valueY);
			else                                       result = valueX.ToString().CompareTo(valueY.ToString());

			if (direction == ListSortDirection.Ascending)
				return result;
			else
				return -result;
		}
	}
}

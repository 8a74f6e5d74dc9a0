using DevExpress.Data;
using DevExpress.Xpf.Grid;

namespace Metatogger.Data
{
	/// <summary>
	/// Layout of one grid column, as saved in workspaces and sessions.
	/// </summary>
	public sealed class ColumnSettings
	{
		/// <summary>
		/// For the XML serializer.
		/// </summary>
		public ColumnSettings()
		{
		}

		public ColumnSettings(string fieldName, int sortIndex, ColumnSortOrder sortOrder, bool visible, int visibleIndex, int groupIndex, double width, FixedStyle @fixed)
		{
			FieldName = fieldName;
			SortIndex = sortIndex;
			SortOrder = sortOrder;
			Visible = visible;
			VisibleIndex = visibleIndex;
			GroupIndex = groupIndex;
			Width = width;
			Fixed = @fixed;
		}

		public string FieldName { get; set; }
		public int SortIndex { get; set; }
		public ColumnSortOrder SortOrder { get; set; }
		public bool Visible { get; set; }
		public int VisibleIndex { get; set; }
		public int GroupIndex { get; set; }
		public double Width { get; set; }
		public FixedStyle Fixed { get; set; }
	}
}

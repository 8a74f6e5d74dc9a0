// Stand-in for the shared enums and options of DevExpress.Utils / DevExpress.Data / DevExpress.XtraGrid /
// DevExpress.XtraPrinting and the grid's FixedStyle (kept here, free of WPF, so settings classes can use them).
// Only the members the projects call.
namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Custom }
}

namespace DevExpress.XtraPrinting
{
    public class XlsxExportOptions
    {
        public string SheetName { get; set; } = "Sheet";
    }
}

namespace DevExpress.Xpf.Grid
{
    public enum FixedStyle { None, Left }
}

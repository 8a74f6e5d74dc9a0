/*
 * Bit flags that choose which grid and layout settings a workspace saves or restores.
 */
using System;

namespace Metatogger;

[Flags]
public enum UserSettings
{
    None = 0,
    ColumnWidths = 1 << 0,           // 1
    ColumnPositions = 1 << 1,        // 2
    ColumnVisibilities = 1 << 2,     // 4
    FixedColumns = 1 << 3,           // 8
    Sorting = 1 << 4,                // 16
    Grouping = 1 << 5,               // 32
    ToolsLayout = 1 << 6,
    Default = ColumnWidths | ColumnPositions | ColumnVisibilities | FixedColumns | Sorting | Grouping | ToolsLayout,
    /// <summary>
    /// All also includes None, which is zero, so All has the same value as Default: 127, the seven
    /// bits from 1 to 64.
    /// </summary>
    All = ColumnWidths | ColumnPositions | ColumnVisibilities | FixedColumns | Sorting | Grouping | ToolsLayout | None
}

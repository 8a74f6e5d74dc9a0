using System;

namespace Metatogger.Data
{
    /// <summary>
    ///     Represents an internal list of settings to share with the Metatogger -> DataGrid communication.
    /// </summary>
    [Flags]
    public enum UserSettings
    {
        /// <summary>
        ///     Nothing is updated.
        /// </summary>
        None = 0,

        /// <summary>
        ///     The column widths will be updated. You can only edit the column widths that are currently created, so this choice
        ///     is considered a distinct, single segment.
        /// </summary>
        ColumnWidths = 1,

        /// <summary>
        ///     The column display order is changed when matching a settings profile, or upon saving the current settings profile.
        /// </summary>
        ColumnPositions = 2,

        /// <summary>
        ///     Determines which columns are visible upon settings reload.
        /// </summary>
        ColumnVisibilities = 4,

        /// <summary>
        ///     Determines whether 'fix left column' is set upon reload.
        /// </summary>
        FixedColumns = 8,

        /// <summary>
        ///     Sorting order of the encapsulating data grid.
        /// </summary>
        Sorting = 16,

        /// <summary>
        ///     Grouping settings of the encapsulating data grid.
        /// </summary>
        Grouping = 32,

        /// <summary>
        ///     All settings except the column widths.
        /// </summary>
        Default = ColumnPositions | ColumnVisibilities | FixedColumns | Sorting | Grouping,

        /// <summary>
        ///     Enables all masks.
        /// </summary>
        All = ColumnWidths | ColumnPositions | ColumnVisibilities | FixedColumns | Sorting | Grouping
    }
}

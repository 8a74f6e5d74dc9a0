namespace Metatogger.Backstage;

/// <summary>
/// Provides messages that are displayed by <see cref="IDatabaseMaintenanceView"/>, for user
/// information. Also used to check the database version.
/// </summary>
public enum DatabaseMaintenanceMessage
{
    /// <summary>
    /// None is the zero value, so an unassigned or default message field holds it.
    /// </summary>
    None,

    /// <summary>
    /// The message displayed if the database is up-to-date. If an update is available, display
    /// the Update button.
    /// </summary>
    UpToDate,

    /// <summary>
    /// The message displayed during extraction of the database archive.
    /// </summary>
    Extracting,

    /// <summary>
    /// The message displayed during creation of indexes and other database optimizations.
    /// </summary>
    Optimizing,

    /// <summary>
    /// The message displayed during the download of the database archive.
    /// </summary>
    Downloading,

    /// <summary>
    /// The message displayed if the database build is up-to-date, but a optimization is needed.
    /// </summary>
    OptimizeRequired,
}

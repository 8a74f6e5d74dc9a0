/*
 * Compile-time constants for the application's name, version, description, web addresses, default
 * culture and session file extension, shared across the program.
 */
namespace Metatogger;

public static class AppConstant
{
    #region Public Fields

    /// <summary>
    /// These are const fields, so their values are copied into every assembly that reads them when
    /// it compiles, and changing one needs those assemblies rebuilt. SoftwareHelpUrl ends with an
    /// empty lang parameter, so the help address is complete only after a value is appended.
    /// </summary>
    public const string SoftwareName = "Metatogger",
                        SoftwareVersion = "7.7.4.0",
                        SoftwareDescription = "A tagging and renaming utility for audio files.",
                        EditorName = "John Doe",

                        SoftwareHelpUrl = "https://api.software-vendor.example/help.php?software=metatogger&lang=",
                        ZenlavanUrl = "https://www.software-vendor.example",
                        MusicBrainzDatabaseDownloadUrl = "https://api.software-vendor.example/download.php?software=metatogger&installer=database",
                        SoftwareDownloadUrl = "https://api.software-vendor.example/download.php?software=metatogger&installer=exe",

                        ScriptsRepositoryUrl = "https://github.com/software-vendor/scripts",
                        BugReportUrl = "https://api.software-vendor.example/post_events.php?software=metatogger",

                        DefaultCulture = "en",
                        MetatoggerSessionExtension = ".jms",
                        Copyright = "© 2005-2026 John Doe";

    #endregion
}

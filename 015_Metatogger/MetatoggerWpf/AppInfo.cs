using System.IO;

namespace Metatogger;

/// <summary>
/// Where the program keeps its files: a Metatogger folder under the local application data folder.
/// </summary>
public static class AppInfo
{
	public static string AppDataFolder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppConstant.SoftwareName);

	public static string SystemSettingsFilePath => Path.Combine(AppDataFolder, "SystemSettings.json");

	/// <summary>
	/// Session written on each save-state notice and reopened at the next start; "recovery" keeps it off the jump list.
	/// </summary>
	public static string RecoveryFilePath => Path.Combine(AppDataFolder, "recovery.xms");

	public static string FingerprintCacheFolder => Path.Combine(AppDataFolder, "FingerprintCache");

	public static string DatabaseCoverFilePath => Path.Combine(AppDataFolder, "Covers.db");

	/// <summary>
	/// Cache of the fingerprints looked up on AcoustID.
	/// </summary>
	public static string ChromaprintDatabaseFilePath => Path.Combine(AppDataFolder, "Chromaprint.db");
}

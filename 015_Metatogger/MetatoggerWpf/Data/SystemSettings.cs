using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using DevExpress.Mvvm;

namespace Metatogger.Data
{
	/// <summary>
	/// Settings kept in AppInfo.SystemSettingsFilePath (JSON). Read at first use; written on each save-settings notice.
	/// </summary>
	public sealed class SystemSettings
	{
		private static readonly JsonSerializerOptions options = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

		public static SystemSettings Instance { get; } = CreateInstance();

		private static SystemSettings CreateInstance()
		{
			SystemSettings settings = Load(AppInfo.SystemSettingsFilePath);
			Messenger.Default.Register<NotifySaveSettings>(settings, _ => settings.Save(AppInfo.SystemSettingsFilePath));
			return settings;
		}

		/// <summary>
		/// UI language (a neutral culture name); null until CultureManager.SetupLanguages picks one.
		/// </summary>
		public string Language { get; set; }

		public string DefaultCoverArtFilename { get; set; } = "folder.jpg";

		public Side CoverSideToConstrain { get; set; } = Side.Width;

		public int MaxCoverSize { get; set; } = 500;

		/// <summary>
		/// Reads the settings at path; a missing file gives the defaults, and so does a damaged one.
		/// </summary>
		public static SystemSettings Load(string path)
		{
			if (!File.Exists(path))
				return new SystemSettings();

			try
			{
				return JsonSerializer.Deserialize<SystemSettings>(File.ReadAllText(path), options) ?? new SystemSettings();
			}
			catch (JsonException)
			{
				return new SystemSettings();
			}
		}

		public void Save(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonSerializer.Serialize(this, options));
		}
	}
}

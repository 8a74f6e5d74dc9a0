using System;
using System.Configuration;

namespace MetatOGGer.Properties
{
	/// <summary>
	/// User settings of MetatOGGer, kept by the .NET settings provider between runs.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default { get { return defaultInstance; } }

		/// <summary>
		/// Mono writes a setting that still holds its default (or was never read) as empty, and reads
		/// that back at the next start; giving each its own value first has it written as it is.
		/// </summary>
		protected override void OnSettingsSaving(object sender, System.ComponentModel.CancelEventArgs e)
		{
			foreach (SettingsPropertyValue value in PropertyValues)
				value.PropertyValue = value.PropertyValue;
			base.OnSettingsSaving(sender, e);
		}

		/// <summary>Look for a new version when the window opens.</summary>
		[UserScopedSetting, DefaultSettingValue("True")]
		public bool CheckNewVersion {
			get { return (bool)this["CheckNewVersion"]; }
			set { this["CheckNewVersion"] = value; }
		}

		/// <summary>The pattern grids, as the XML of <see cref="Patterns"/>.</summary>
		[UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><Patterns xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TagFromFilename><string>|ARTIST| - |TITLE|</string><string>|TRACK| - |ARTIST| - |TITLE|</string></TagFromFilename><RenameFromTags><string>&lt;|TRACK| - &gt;|ARTIST| - |TITLE|</string></RenameFromTags><TagFromPath><string>|ARTIST|\\|ALBUM|</string></TagFromPath><OrganizeFromTags /></Patterns>")]
		public string Expressions {
			get { return (string)this["Expressions"]; }
			set { this["Expressions"] = value; }
		}

		/// <summary>The album database last opened; empty when none.</summary>
		[UserScopedSetting, DefaultSettingValue("")]
		public string DatabasePath {
			get { return (string)this["DatabasePath"]; }
			set { this["DatabasePath"] = value; }
		}

		/// <summary>User interface language: empty for English, "fr" for French.</summary>
		[UserScopedSetting, DefaultSettingValue("")]
		public string Language {
			get { return (string)this["Language"]; }
			set { this["Language"] = value; }
		}

		/// <summary>Day of the last successful version check.</summary>
		[UserScopedSetting, DefaultSettingValue("2000-01-01")]
		public DateTime LastUpdate {
			get { return (DateTime)this["LastUpdate"]; }
			set { this["LastUpdate"] = value; }
		}

		/// <summary>True until the settings of an earlier version have been carried over.</summary>
		[UserScopedSetting, DefaultSettingValue("True")]
		public bool SettingsUpgradeNeeded {
			get { return (bool)this["SettingsUpgradeNeeded"]; }
			set { this["SettingsUpgradeNeeded"] = value; }
		}

		/// <summary>Version check address; {0} is this program's version. The answer "1" means a newer one exists.</summary>
		[UserScopedSetting, DefaultSettingValue("http://www.metatogger.example/update.php?version={0}")]
		public string UrlUpdate {
			get { return (string)this["UrlUpdate"]; }
			set { this["UrlUpdate"] = value; }
		}
	}
}

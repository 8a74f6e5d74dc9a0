using System.Collections.Specialized;
using System.Configuration;
using System.Windows;

namespace Metatogger.Properties
{
	/// <summary>
	/// User settings of the main window and the grid, kept by the .NET settings provider (user.config); saved when the application exits.
	/// </summary>
	public sealed class Settings : ApplicationSettingsBase
	{
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());

		[UserScopedSetting]
		[DefaultSettingValue("folder.jpg")]
		public string DefaultCoverArtFilename
		{
			get => (string)this[nameof(DefaultCoverArtFilename)];
			set => this[nameof(DefaultCoverArtFilename)] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("Default Workspace")]
		public string DefaultWorkspace
		{
			get => (string)this[nameof(DefaultWorkspace)];
			set => this[nameof(DefaultWorkspace)] = value;
		}

		/// <summary>
		/// The user's workspaces, as XML of a List&lt;WorkspaceSettings&gt;; empty when there are none.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string GridWorkspaces
		{
			get => (string)this[nameof(GridWorkspaces)];
			set => this[nameof(GridWorkspaces)] = value;
		}

		/// <summary>
		/// Tags whose cells are underlined by the visual chip when it is on.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"></ArrayOfString>")]
		public StringCollection ShowVisualChipForTags
		{
			get => (StringCollection)this[nameof(ShowVisualChipForTags)];
			set => this[nameof(ShowVisualChipForTags)] = value;
		}

		/// <summary>
		/// Percentage of similarity from which two fingerprints count as duplicates.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("80")]
		public int SimilarityLevel
		{
			get => (int)this[nameof(SimilarityLevel)];
			set => this[nameof(SimilarityLevel)] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("0,0,0,0")]
		public Rect WindowPosition
		{
			get => (Rect)this[nameof(WindowPosition)];
			set => this[nameof(WindowPosition)] = value;
		}
	}
}

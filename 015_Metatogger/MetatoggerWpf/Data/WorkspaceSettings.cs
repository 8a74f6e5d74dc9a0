using System;
using System.Xml.Serialization;

namespace Metatogger.Data
{
	/// <summary>
	/// A named grid layout: saved column settings, or for a fixed workspace an action that arranges the grid.
	/// UserSettings tells which parts of the layout it applies.
	/// </summary>
	public sealed class WorkspaceSettings
	{
		/// <summary>
		/// For the XML serializer.
		/// </summary>
		public WorkspaceSettings()
		{
		}

		public WorkspaceSettings(string name, ColumnSettings[] columns, UserSettings userSettings)
		{
			Name = name;
			Columns = columns;
			UserSettings = userSettings;
		}

		public WorkspaceSettings(string name, Action changeWorkspace, UserSettings userSettings)
		{
			Name = name;
			ChangeWorkspace = changeWorkspace;
			UserSettings = userSettings;
			Columns = [];
		}

		public string Name { get; set; }

		public string Description => Name;

		public ColumnSettings[] Columns { get; set; } = [];

		public UserSettings UserSettings { get; set; }

		[XmlIgnore]
		public Action ChangeWorkspace { get; set; }

		public override string ToString() => Name;
	}
}

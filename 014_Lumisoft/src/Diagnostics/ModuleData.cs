/*
 * Describes one loaded assembly by name, file location and version, either from a live Assembly or
 * restored from JSON.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json.Serialization;

namespace Lumisoft.Diagnostics;

public class ModuleData
{
	public string Name { get; }
	public string Location { get; }
	public string Version { get; }

	[UnconditionalSuppressMessage("AssemblyLoadTrimming", "IL3000", Justification = "It's ok if Assembly.Location returns an empty string when the assembly is embedded in a single-file app.")]
	public ModuleData(Assembly assembly)
	{
		// This is an empty string when the assembly is embedded in a single-file app, and ToString
		// then leaves out the location.
		Location = assembly.Location;
		Name = assembly.GetName().Name;
		Version = assembly.GetName().Version?.ToString() ?? "0.0.0.0";
	}

	[JsonConstructor]
	public ModuleData(string name, string location, string version)
	{
		Name = name;
		Location = location;
		Version = version;
	}

	public override string ToString()
	{
		return Location.Length != 0
			? $"{Name} v{Version} at \"{Location}\""
			: $"{Name} v{Version}";
	}
}

using System.Runtime.CompilerServices;

namespace Metatogger.Tests;

internal static class TestData
{
	/// <summary>
	/// The program keeps its files under the local application data folder (AppInfo): the tests get their own.
	/// </summary>
	[ModuleInitializer]
	internal static void UseOwnApplicationDataFolder()
	{
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("metatogger-appdata").FullName);
	}
}

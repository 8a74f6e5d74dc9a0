namespace Lumisoft.OS;

public static class Shell
{
	/// <summary>
	/// True when the process runs elevated (administrator on Windows, root elsewhere).
	/// </summary>
	public static bool IsAdmin() => Environment.IsPrivilegedProcess;
}

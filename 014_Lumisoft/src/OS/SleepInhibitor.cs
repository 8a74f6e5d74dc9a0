using System.Runtime.InteropServices;

namespace Lumisoft.OS;

/// <summary>
/// Counted requests to keep the system awake: each KeepAwake is undone by one AllowSleep. On Windows the system is
/// kept from sleeping while at least one request is held; elsewhere only the count is kept.
/// </summary>
public sealed class SleepInhibitor : ISleepInhibitor
{
	public static SleepInhibitor Instance { get; } = new();

	private readonly Lock gate = new();
	private int count;

	private SleepInhibitor()
	{
	}

	public bool IsInhibited
	{
		get
		{
			lock (gate)
				return count > 0;
		}
	}

	public bool KeepAwake()
	{
		lock (gate)
		{
			if (++count == 1)
				return SetState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
			return true;
		}
	}

	/// <summary>
	/// False when no request was held.
	/// </summary>
	public bool AllowSleep()
	{
		lock (gate)
		{
			if (count == 0)
				return false;
			if (--count == 0)
				return SetState(ES_CONTINUOUS);
			return true;
		}
	}

	private static bool SetState(uint state) => !OperatingSystem.IsWindows() || SetThreadExecutionState(state) != 0;

	private const uint ES_CONTINUOUS = 0x80000000, ES_SYSTEM_REQUIRED = 0x00000001;

	[DllImport("kernel32.dll")]
	private static extern uint SetThreadExecutionState(uint esFlags);
}

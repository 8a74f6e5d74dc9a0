namespace Metatogger.Data
{
	// Notices sent through the messenger, carrying nothing.

	public sealed class NotifySaveApplicationState;

	public sealed class NotifySaveSettings;

	public sealed class NotifyShuttingDown;

	public sealed class NotifyAudioFileEditionStarted;

	public sealed class NotifyAudioFileEditionStopped;
}

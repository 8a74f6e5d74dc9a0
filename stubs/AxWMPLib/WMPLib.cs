// Stand-in for the WMPLib interop types of the Windows Media Player ActiveX control: only the interfaces and
// enums the editor uses. AxWMPLib.AxWindowsMediaPlayer (AxWindowsMediaPlayer.cs) implements them.
namespace WMPLib
{
	public enum WMPPlayState
	{
		wmppsUndefined = 0,
		wmppsStopped = 1,
		wmppsPaused = 2,
		wmppsPlaying = 3
	}

	public enum WMPOpenState
	{
		wmposUndefined = 0,
		wmposMediaChanging = 1,
		wmposMediaOpen = 2
	}

	public interface IWMPControls
	{
		double currentPosition { get; set; }
		void play();
		void pause();
		void stop();
	}

	public interface IWMPSettings
	{
		int volume { get; set; }
		bool mute { get; set; }
		double rate { get; set; }
	}

	public interface IWMPMedia
	{
		double duration { get; }
		string getItemInfo(string bstrItemName);
	}

	public interface IWMPErrorItem
	{
		int errorCode { get; }
		string errorDescription { get; }
	}

	public interface IWMPMedia2 : IWMPMedia
	{
		IWMPErrorItem Error { get; }
		string sourceURL { get; }
	}
}

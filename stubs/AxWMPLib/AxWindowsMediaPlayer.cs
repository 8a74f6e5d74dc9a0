// Stand-in for AxWMPLib.AxWindowsMediaPlayer, the Windows Media Player ActiveX control. It shows no video: it is a
// plain dark panel. Setting URL reads the clip's duration and frame rate with ffprobe (Debian package ffmpeg),
// raises OpenStateChange (media open) and starts playing; a file ffprobe cannot read raises MediaError instead.
// play/pause/stop change playState and raise PlayStateChange; while playing, the position advances with the clock
// (times settings.rate) from a posted call, as the control starts playing after the caller returns, and the player
// stops at either end of the clip. Keys reach the form, not KeyUpEvent.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using WMPLib;

namespace AxWMPLib
{
	public class _WMPOCXEvents_OpenStateChangeEvent
	{
		public int newState;
		public _WMPOCXEvents_OpenStateChangeEvent(int newState) { this.newState = newState; }
	}

	public class _WMPOCXEvents_PlayStateChangeEvent
	{
		public int newState;
		public _WMPOCXEvents_PlayStateChangeEvent(int newState) { this.newState = newState; }
	}

	public class _WMPOCXEvents_KeyUpEvent
	{
		public short nKeyCode;
		public short nShiftState;
		public _WMPOCXEvents_KeyUpEvent(short nKeyCode, short nShiftState)
		{
			this.nKeyCode = nKeyCode;
			this.nShiftState = nShiftState;
		}
	}

	public class _WMPOCXEvents_MediaErrorEvent
	{
		public object pMediaObject;
		public _WMPOCXEvents_MediaErrorEvent(object pMediaObject) { this.pMediaObject = pMediaObject; }
	}

	public delegate void _WMPOCXEvents_OpenStateChangeEventHandler(object sender, _WMPOCXEvents_OpenStateChangeEvent e);
	public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);
	public delegate void _WMPOCXEvents_KeyUpEventHandler(object sender, _WMPOCXEvents_KeyUpEvent e);
	public delegate void _WMPOCXEvents_MediaErrorEventHandler(object sender, _WMPOCXEvents_MediaErrorEvent e);

	public class AxWindowsMediaPlayer : Control, ISupportInitialize, IWMPControls, IWMPSettings
	{
		public event _WMPOCXEvents_OpenStateChangeEventHandler OpenStateChange;
		public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
		public event _WMPOCXEvents_KeyUpEventHandler KeyUpEvent;
		public event _WMPOCXEvents_MediaErrorEventHandler MediaError;

		private string mURL = "";
		private Media mMedia = new Media("", 0, "", 0, "");
		private WMPPlayState mPlayState = WMPPlayState.wmppsUndefined;
		private WMPOpenState mOpenState = WMPOpenState.wmposUndefined;
		private double mPosition;
		private readonly Stopwatch mClock = new Stopwatch();
		private readonly Timer mEndWatch = new Timer();
		private int mVolume = 50;
		private bool mMute;
		private double mRate = 1;

		public AxWindowsMediaPlayer()
		{
			SetStyle(ControlStyles.Selectable, true);
			BackColor = Color.FromArgb(24, 24, 24);
			mEndWatch.Interval = 100;
			mEndWatch.Tick += (s, e) => Position();
		}

		public ContainerControl ContainingControl { get; set; }
		public AxHost.State OcxState { get; set; }
		public void BeginInit() { }
		public void EndInit() { }

		public IWMPControls Ctlcontrols { get { return this; } }
		public IWMPSettings settings { get { return this; } }
		public IWMPMedia currentMedia { get { return mMedia; } }
		public WMPPlayState playState { get { return mPlayState; } }
		public WMPOpenState openState { get { return mOpenState; } }

		public string URL
		{
			get { return mURL; }
			set
			{
				Halt();
				mURL = value ?? "";
				mPosition = 0;
				mPlayState = WMPPlayState.wmppsUndefined;
				mOpenState = WMPOpenState.wmposUndefined;
				mMedia = new Media("", 0, "", 0, "");
				if (mURL.Length == 0)
				{
					RaiseOpenState();
					return;
				}
				mMedia = Probe(mURL);
				if (mMedia.Error != null)
				{
					Post(() => { if (MediaError != null) MediaError(this, new _WMPOCXEvents_MediaErrorEvent(mMedia)); });
					return;
				}
				mOpenState = WMPOpenState.wmposMediaOpen;
				RaiseOpenState();
				Post(play);
			}
		}

		// IWMPControls
		public double currentPosition
		{
			get { return Position(); }
			set
			{
				mPosition = Math.Max(0, Math.Min(value, mMedia.duration));
				if (mPlayState == WMPPlayState.wmppsPlaying)
				{
					mClock.Restart();
				}
			}
		}

		private double Position()
		{
			if (mPlayState != WMPPlayState.wmppsPlaying)
			{
				return mPosition;
			}
			double p = mPosition + mClock.Elapsed.TotalSeconds * mRate;
			if (p >= mMedia.duration || (mRate < 0 && p <= 0))
			{
				// Reached an end of the clip: it stops there.
				mPosition = Math.Max(0, Math.Min(p, mMedia.duration));
				SetPlayState(WMPPlayState.wmppsStopped);
				return mPosition;
			}
			return p;
		}

		public void play()
		{
			if (mOpenState != WMPOpenState.wmposMediaOpen || mPlayState == WMPPlayState.wmppsPlaying)
			{
				return;
			}
			if (mPosition >= mMedia.duration && mRate > 0)
			{
				mPosition = 0;
			}
			mClock.Reset();
			SetPlayState(WMPPlayState.wmppsPlaying);
			// Like the ActiveX control, playback starts once the message loop runs, so a pause in the same handler
			// leaves the position where it was.
			Post(() => { if (mPlayState == WMPPlayState.wmppsPlaying) { mClock.Restart(); mEndWatch.Start(); } });
		}

		public void pause()
		{
			if (mOpenState != WMPOpenState.wmposMediaOpen || mPlayState == WMPPlayState.wmppsPaused)
			{
				return;
			}
			mPosition = currentPosition;
			Halt();
			SetPlayState(WMPPlayState.wmppsPaused);
		}

		public void stop()
		{
			if (mOpenState != WMPOpenState.wmposMediaOpen)
			{
				return;
			}
			Halt();
			mPosition = 0;
			SetPlayState(WMPPlayState.wmppsStopped);
		}

		// IWMPSettings
		public int volume
		{
			get { return mVolume; }
			set { mVolume = Math.Max(0, Math.Min(100, value)); }
		}

		public bool mute
		{
			get { return mMute; }
			// The flag is only stored and nothing in this stub plays sound, whereas in the Windows
			// Media Player control setting mute silences the audio.
			set { mMute = value; }
		}

		public double rate
		{
			get { return mRate; }
			set
			{
				mPosition = currentPosition;
				mClock.Restart();
				mRate = value;
			}
		}

		private void Halt()
		{
			mClock.Reset();
			mEndWatch.Stop();
		}

		private void SetPlayState(WMPPlayState State)
		{
			if (State != WMPPlayState.wmppsPlaying)
			{
				Halt();
			}
			mPlayState = State;
			if (PlayStateChange != null)
			{
				PlayStateChange(this, new _WMPOCXEvents_PlayStateChangeEvent((int)State));
			}
		}

		private void RaiseOpenState()
		{
			WMPOpenState state = mOpenState;
			Post(() => { if (OpenStateChange != null) OpenStateChange(this, new _WMPOCXEvents_OpenStateChangeEvent((int)state)); });
		}

		// Like the ActiveX control, events of opening arrive after the setter returns, once the form's message
		// loop runs; a control without a window raises them at once.
		private void Post(Action Work)
		{
			if (IsHandleCreated)
			{
				BeginInvoke(Work);
			}
			else
			{
				Work();
			}
		}

		private static Media Probe(string Path)
		{
			try
			{
				ProcessStartInfo info = new ProcessStartInfo("ffprobe",
					"-v error -show_entries format=duration:stream=codec_type,avg_frame_rate -of compact=p=0:nk=1 \"" + Path + "\"");
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				info.RedirectStandardError = true;
				info.CreateNoWindow = true;
				using (Process p = Process.Start(info))
				{
					string output = p.StandardOutput.ReadToEnd();
					string error = p.StandardError.ReadToEnd();
					p.WaitForExit();
					double duration = 0;
					string frameRate = "";
					foreach (string line in output.Split('\n'))
					{
						string[] f = line.Trim().Split('|');
						if (f.Length == 2 && f[0] == "video" && frameRate.Length == 0)
						{
							string[] q = f[1].Split('/');
							double n, d;
							if (q.Length == 2 && double.TryParse(q[0], NumberStyles.Float, CultureInfo.InvariantCulture, out n)
								&& double.TryParse(q[1], NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d > 0 && n > 0)
							{
								frameRate = Math.Round(n * 100 / d).ToString(CultureInfo.InvariantCulture);
							}
						}
						else if (f.Length == 1 && f[0].Length > 0)
						{
							double.TryParse(f[0], NumberStyles.Float, CultureInfo.InvariantCulture, out duration);
						}
					}
					if (p.ExitCode != 0 || duration <= 0)
					{
						return new Media(Path, 0, "", unchecked((int)0xC00D1197), error.Trim().Length > 0 ? error.Trim() : "Cannot play the file.");
					}
					return new Media(Path, duration, frameRate, 0, null);
				}
			}
			catch (Exception ex)
			{
				return new Media(Path, 0, "", unchecked((int)0xC00D1197), ex.Message);
			}
		}

		private class Media : IWMPMedia2, IWMPErrorItem
		{
			private readonly string mSource;
			private readonly double mDuration;
			private readonly string mFrameRate;
			private readonly int mCode;
			private readonly string mDescription;

			public Media(string Source, double Duration, string FrameRate, int Code, string Description)
			{
				mSource = Source;
				mDuration = Duration;
				mFrameRate = FrameRate;
				mCode = Code;
				mDescription = Description;
			}

			public double duration { get { return mDuration; } }
			/// <summary>
			/// Only "FrameRate" gives a value here: the rounded frame rate times 100, so an average
			/// rate of 30000/1001 gives "2997". Any other attribute name gives an empty string,
			/// unlike Windows Media Player, which also answers names such as "Title".
			/// </summary>
			public string getItemInfo(string bstrItemName) { return bstrItemName == "FrameRate" ? mFrameRate : ""; }
			public IWMPErrorItem Error { get { return mDescription == null ? null : this; } }
			public string sourceURL { get { return mSource; } }
			public int errorCode { get { return mCode; } }
			public string errorDescription { get { return mDescription; } }
		}
	}
}

/*
 * Keeps a position slider, a toolbar and a volume slider in step with an embedded media player and
 * turns the user's input into three events. A 250 ms timer runs only while Player is set and
 * copies the player's position into the position slider, unless the user is dragging it. The
 * slider's own moves set that dragging flag, and its mouse-up clears it. Toolbar clicks are
 * reported by each button's Tag, and volume moves are rounded to whole numbers.
 */
using System;
using System.Windows.Forms;
using AxWMPLib;

namespace Editor
{
	/// <summary>
	/// The player's transport bar: a position slider above a toolbar (begin, fast reverse, play/pause, stop,
	/// fast forward, end, selection start/end, mute) and a volume slider. It follows the Player's position and
	/// reports the user's moves: ButtonPress with the button's name, SliderMoved with the new position in
	/// seconds, VolumeChanged with the new volume (0-100).
	/// </summary>
	public class ucMPcontrols : UserControl
	{
		public delegate void SliderMovedEventHandler(double Start);
		public delegate void VolumeChangedEventHandler(int Value);
		public delegate void ButtonPressEventHandler(string Name);

		public event SliderMovedEventHandler SliderMoved;
		public event VolumeChangedEventHandler VolumeChanged;
		public event ButtonPressEventHandler ButtonPress;

		internal ToolBar tbControls;
		internal ToolBarButton cBegin, cFRev, cPlay, cStop, cFFwd, cEnd, cSelStrt, cSelEnd, cMute;
		private ucSlider sldPosition;
		private ucSlider sldVolume;
		private Timer tmrPosition;
		private AxWindowsMediaPlayer mPlayer;
		/// <summary>
		/// True from the first position-slider move until the mouse is released; while it is set,
		/// the timer leaves the slider where the user holds it.
		/// </summary>
		private bool mDragging;

		public ucMPcontrols()
		{
			InitializeComponent();
			// Starts with every button and the position slider disabled until a clip is opened.
			SetToolbarMode(false);
		}

		private void InitializeComponent()
		{
			tbControls = new ToolBar();
			sldPosition = new ucSlider();
			sldVolume = new ucSlider();
			tmrPosition = new Timer();
			cBegin = NewButton("cBegin", "|<", "Go to the beginning (Home of the clip)", ToolBarButtonStyle.PushButton);
			cFRev = NewButton("cFRev", "<<", "Fast reverse (Ctrl+Down)", ToolBarButtonStyle.ToggleButton);
			cPlay = NewButton("cPlay", "Play", "Play / Pause (Space)", ToolBarButtonStyle.PushButton);
			cStop = NewButton("cStop", "Stop", "Stop", ToolBarButtonStyle.PushButton);
			cFFwd = NewButton("cFFwd", ">>", "Fast forward (Ctrl+Up)", ToolBarButtonStyle.ToggleButton);
			cEnd = NewButton("cEnd", ">|", "Go to the end", ToolBarButtonStyle.PushButton);
			cSelStrt = NewButton("cSelStrt", "[", "Start a segment here (Home)", ToolBarButtonStyle.PushButton);
			cSelEnd = NewButton("cSelEnd", "]", "End the segment here (End)", ToolBarButtonStyle.PushButton);
			cMute = NewButton("cMute", "Mute", "Mute", ToolBarButtonStyle.ToggleButton);
			SuspendLayout();

			sldPosition.Dock = DockStyle.Top;
			sldPosition.Height = 16;
			sldPosition.Maximum = 1;
			sldPosition.SliderMoved += new Editor.SliderMovedEventHandler(sldPosition_SliderMoved);
			sldPosition.MouseUp += new ucSlider.MouseUpEventHandler(sldPosition_MouseUp);

			sldVolume.Dock = DockStyle.Right;
			sldVolume.Width = 80;
			sldVolume.SliderMoved += new Editor.SliderMovedEventHandler(sldVolume_SliderMoved);

			tbControls.Appearance = ToolBarAppearance.Flat;
			tbControls.Divider = false;
			tbControls.Dock = DockStyle.Fill;
			tbControls.ShowToolTips = true;
			tbControls.TextAlign = ToolBarTextAlign.Right;
			tbControls.Buttons.AddRange(new ToolBarButton[] { cBegin, cFRev, cPlay, cStop, cFFwd, cEnd, cSelStrt, cSelEnd, cMute });
			tbControls.ButtonClick += new ToolBarButtonClickEventHandler(tbControls_ButtonClick);

			tmrPosition.Interval = 250;
			tmrPosition.Tick += new EventHandler(tmrPosition_Tick);

			Controls.Add(tbControls);
			Controls.Add(sldVolume);
			Controls.Add(sldPosition);
			Name = "ucMPcontrols";
			Size = new System.Drawing.Size(537, 56);
			ResumeLayout(false);
		}

		private static ToolBarButton NewButton(string Name, string Text, string ToolTip, ToolBarButtonStyle Style)
		{
			ToolBarButton b = new ToolBarButton(Text);
			b.Name = Name;
			// ButtonClick reports this Tag, so the name given here is the string ButtonPress
			// listeners receive.
			b.Tag = Name;
			b.ToolTipText = ToolTip;
			b.Style = Style;
			return b;
		}

		/// <summary>The player whose position the bar follows.</summary>
		public AxWindowsMediaPlayer Player
		{
			get { return mPlayer; }
			set
			{
				mPlayer = value;
				tmrPosition.Enabled = mPlayer != null;
			}
		}

		public int Volume
		{
			get { return (int)Math.Round(sldVolume.Value); }
			// Clamps to 0-100, so 150 becomes 100 and -5 becomes 0.
			set { sldVolume.Value = Math.Max(0, Math.Min(100, value)); }
		}

		/// <summary>Enables the buttons and the position slider while a clip is open.</summary>
		public void SetToolbarMode(bool Enable)
		{
			foreach (ToolBarButton b in tbControls.Buttons)
			{
				b.Enabled = Enable;
			}
			sldPosition.Enabled = Enable;
		}

		private void tbControls_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (ButtonPress != null)
			{
				ButtonPress((string)e.Button.Tag);
			}
		}

		private void sldPosition_SliderMoved(object sender, float Value)
		{
			mDragging = true;
			if (SliderMoved != null)
			{
				SliderMoved(Value);
			}
		}

		private void sldPosition_MouseUp(object sender, MouseEventArgs e)
		{
			mDragging = false;
		}

		private void sldVolume_SliderMoved(object sender, float Value)
		{
			if (VolumeChanged != null)
			{
				VolumeChanged((int)Math.Round(Value));
			}
		}

		private void tmrPosition_Tick(object sender, EventArgs e)
		{
			if (mPlayer == null || mDragging)
			{
				return;
			}
			double duration = mPlayer.currentMedia.duration;
			// A duration of zero or less keeps a maximum of 1, so the slider still has a non-empty
			// range.
			sldPosition.Maximum = duration > 0 ? (float)duration : 1;
			sldPosition.Value = (float)Math.Min(mPlayer.Ctlcontrols.currentPosition, sldPosition.Maximum);
		}
	}
}

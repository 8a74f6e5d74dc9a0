/*
 * A horizontal slider control: the user drags a small picture-box thumb along a group-box track,
 * and its position maps linearly onto a float between Minimum and Maximum. Each drag step
 * recomputes Value, shows it in a tooltip with a unit suffix and raises SliderMoved. Setting
 * Value, resizing or calling Refresh runs the inverse mapping to reposition the thumb. A mouse
 * release on the thumb is forwarded as this control's MouseUp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;





namespace Editor
{
	public enum SelectedSlider
	{
		Left,
		Right
	}

	public delegate void StdErrReceivedHandler(string Text);
	public delegate void StdOutReceivedHandler(string Text);
	public delegate void SliderChangedEventHandler(object sender, DoubleSliderEventArgs e);
	[DefaultEvent("SliderMoved")]
	public class ucSlider : UserControl
	{
		[AccessedThroughProperty("ToolTip")]
		private System.Windows.Forms.ToolTip _ToolTip;
		[AccessedThroughProperty("picSlider")]
		private System.Windows.Forms.PictureBox _picSlider;
		/// <summary>
		/// Backing delegates for the custom events; they stay null until something subscribes.
		/// </summary>
		private MouseUpEventHandler MouseUpEvent;
		private SliderMovedEventHandler SliderMovedEvent;

		protected new void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Moves the mouse handlers to the new picture box, so only the current thumb drives
		/// dragging and release forwarding.
		/// </summary>
		internal virtual System.Windows.Forms.PictureBox picSlider
		{
			get
			{
				return _picSlider;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (_picSlider != null)
				{
					_picSlider.MouseUp -= pic_MouseUp;
					_picSlider.MouseMove -= picSlider_MouseMove;
				}
				_picSlider = value;
				if (_picSlider != null)
				{
					_picSlider.MouseUp += pic_MouseUp;
					_picSlider.MouseMove += picSlider_MouseMove;
				}
			}
		}

		internal virtual System.Windows.Forms.ToolTip ToolTip
		{
			get
			{
				return _ToolTip;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (_ToolTip != null)
				{
				}
				_ToolTip = value;
				if (_ToolTip != null)
				{
				}
			}
		}

		public delegate void MouseUpEventHandler(object sender, System.Windows.Forms.MouseEventArgs e);
		public event MouseUpEventHandler MouseUp
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				MouseUpEvent = (MouseUpEventHandler)System.Delegate.Combine(MouseUpEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				MouseUpEvent = (MouseUpEventHandler)System.Delegate.Remove(MouseUpEvent, value);
			}
		}
		public event SliderMovedEventHandler SliderMoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				SliderMovedEvent = (SliderMovedEventHandler)System.Delegate.Combine(SliderMovedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				SliderMovedEvent = (SliderMovedEventHandler)System.Delegate.Remove(SliderMovedEvent, value);
			}
		}

		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ucSlider));
			this.picSlider = new System.Windows.Forms.PictureBox();
			this.grpBar = new System.Windows.Forms.GroupBox();
			this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			//
			//picSlider
			//
			this.picSlider.Image = (System.Drawing.Image)(resources.GetObject("picSlider.Image"));
			this.picSlider.Location = new System.Drawing.Point(0, 2);
			this.picSlider.Name = "picSlider";
			this.picSlider.Size = new System.Drawing.Size(6, 6);
			this.picSlider.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.picSlider.TabIndex = 0;
			this.picSlider.TabStop = false;
			//
			//grpBar
			//
			this.grpBar.Location = new System.Drawing.Point(3, 5);
			this.grpBar.Name = "grpBar";
			this.grpBar.Size = new System.Drawing.Size(131, 8);
			this.grpBar.TabIndex = 2;
			this.grpBar.TabStop = false;
			//
			//ToolTip
			//
			this.ToolTip.AutoPopDelay = 5000;
			this.ToolTip.InitialDelay = 500;
			this.ToolTip.ReshowDelay = 100;
			//
			//ucSlider
			//
			this.Controls.Add(this.picSlider);
			this.Controls.Add(this.grpBar);
			((ScrollableControl)this).DockPadding.All = 2;
			this.Name = "ucSlider";
			this.Size = new System.Drawing.Size(144, 16);
			this.ResumeLayout(false);
		}
		#region " Properties "
		/// <summary>
		/// Setting Value moves the thumb but raises no SliderMoved. The Minimum and Maximum setters
		/// do not reposition it, so set Value or call Refresh after changing the range.
		/// </summary>
		public float Value
		{
			get
			{
				return mValue;
			}
			set
			{
				mValue = value;
				PositionSliders();
			}
		}
		public float Minimum
		{
			get
			{
				return mMin;
			}
			set
			{
				mMin = value;
			}
		}

		public float Maximum
		{
			get
			{
				return mMax;
			}
			set
			{
				mMax = value;
			}
		}
		#endregion

		#region " Methods "

		public ucSlider()
		{
			this.Resize += this.DoubleSlider_Resize;
			mMin = 0.0f;
			mMax = 100.0f;
			mUnit = " sec";
			InitializeComponent();
		}

		public override void Refresh()
		{
			base.Refresh();
			PositionSliders();
		}

		private float mValue;
		private System.Windows.Forms.GroupBox grpBar;
		private float mMin;
		private float mMax;
		private string mUnit;

		private void picSlider_MouseMove(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				// e.X is relative to the thumb, so adding its Left gives a control coordinate.
				// That is then clamped to between 0 and Width minus the thumb width.
				int x = picSlider.Left + e.X;
				if (x > 0)
				{
					if (x > Width - picSlider.Width)
						x = Width - picSlider.Width;
					picSlider.Left = x;
				}
				else
				{
					picSlider.Left = 0;
				}
				CalculateValues();
				ToolTip.SetToolTip(picSlider, Microsoft.VisualBasic.CompilerServices.Conversions.ToString(mValue) + mUnit);
				if (SliderMovedEvent != null)
				{
					SliderMovedEvent(this, mValue);
				}
			}
		}

		/// <summary>
		/// Uses the thumb's centre relative to the track. For a 138-pixel track at Left 3 and a
		/// 6-pixel thumb at Left 69: pos = 69+3-3 = 69, and 69/138*100 = 50.
		/// </summary>
		private void CalculateValues()
		{
			double pos = picSlider.Left + picSlider.Width / 2.0 - grpBar.Left;
			mValue = (float)(pos / grpBar.Width * (mMax - mMin) + mMin);
			// Pins the left edge to Minimum and caps at Maximum; no other clamping is applied.
			if (picSlider.Left == 0)
				mValue = mMin;
			if (mValue > mMax)
				mValue = mMax;
		}

		private void PositionSliders()
		{
			// Keeps the track three pixels in from each side.
			grpBar.Width = Width - 6;
			// Requires Maximum to differ from Minimum. For example, Value 50 over 0–100 on 138
			// pixels gives a step of 1.38, and Left = round(69+3-3) = 69.
			double stepSize = grpBar.Width / (mMax - mMin);
			picSlider.Left = (int)Math.Round((mValue - mMin) * stepSize + grpBar.Left - picSlider.Width / 2.0);
		}

		private void DoubleSlider_Resize(object sender, System.EventArgs e)
		{
			PositionSliders();
		}

		/// <summary>
		/// Re-raises the thumb's release with this control as sender.
		/// </summary>
		private void pic_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (MouseUpEvent != null)
			{
				MouseUpEvent(this, e);
			}
		}
		#endregion
	}

	public delegate void SliderMovedEventHandler(object sender, float Value);
}

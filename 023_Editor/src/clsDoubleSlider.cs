/*
 * Provides a two-thumb range slider: two small picture boxes ride over a group-box bar, and their
 * centres map to a left and a right value on a scale from zero to Maximum. Dragging a thumb with
 * the left button moves it, keeps it inside the bar and off the other thumb, recomputes both
 * values and raises SliderChanged with both values and the thumb that moved. The mapping runs the
 * other way on resize or Refresh, so values set in code only show after one of those. Releasing
 * either thumb raises the slider's MouseUp.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Editor
{
	/// <summary>
	/// Filled just after CalculateValues runs, so Left and Right hold both current values,
	/// whichever thumb moved.
	/// </summary>
	public class DoubleSliderEventArgs:System.EventArgs
	{
		public int Left;
		public int Right;
		public SelectedSlider Slider;
	}


	/// <summary>
	/// Makes SliderChanged the event the Windows Forms designer offers by default for this control.
	/// </summary>
	[DefaultEvent("SliderChanged")]
	public class DoubleSlider:System.Windows.Forms.UserControl
	{

        /// <summary>
        /// MouseUp passes on the MouseEventArgs of whichever thumb was released, with the slider as
        /// sender.
        /// </summary>
        public delegate void MouseUpEventHandler(object sender, MouseEventArgs e);

		[AccessedThroughProperty("picLeft")]
		private PictureBox _picLeft;
		
		[AccessedThroughProperty("picRight")]
		private PictureBox _picRight;

        private GroupBox grpBar;


        //Container for child components
        private System.ComponentModel.Container components = null;// Required by the Component Designer

        /// <summary>
        /// mLeftValue and mRightValue are written by CalculateValues from thumb positions and read
        /// by PositionSliders to place the thumbs.
        /// </summary>
        int mRightValue;
        int mLeftValue;
        int mMin;
        /// <summary>
        /// Scale factor in both directions: CalculateValues multiplies by it and PositionSliders
        /// divides by it.
        /// </summary>
        int mMax;

        bool mLeftSelected;

        private MouseUpEventHandler MouseUpEvent;

        private SliderChangedEventHandler SliderChangedEvent;

        /// <summary>
        /// Synchronized accessors lock the instance, so concurrent adds and removes cannot
        /// overwrite each other's combined delegate.
        /// </summary>
        public event MouseUpEventHandler MouseUp
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                MouseUpEvent = (MouseUpEventHandler)Delegate.Combine(MouseUpEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                MouseUpEvent = (MouseUpEventHandler)Delegate.Remove(MouseUpEvent, value);
            }
        }

	    public event SliderChangedEventHandler SliderChanged
	    {
		    [MethodImpl(MethodImplOptions.Synchronized)]
		    add{
			    SliderChangedEvent = (SliderChangedEventHandler) Delegate.Combine(SliderChangedEvent, value);
		    }
		    [MethodImpl(MethodImplOptions.Synchronized)]
		    remove{
			    SliderChangedEvent = (SliderChangedEventHandler) Delegate.Remove(SliderChangedEvent, value);
		    }
	    }

        /// <summary>
        /// Resize is hooked so the thumbs are re-placed from the stored values whenever the control
        /// changes size.
        /// </summary>
        public DoubleSlider()
        {
            Resize += new EventHandler(DoubleSlider_Resize);

        components = null;
        mMin = 0;
        mMax = 100;

        //This call is required by the Windows.Forms Designer.
        InitializeComponent();
    }

		/// <summary>
		/// Assigning a new box moves the MouseUp and MouseMove handlers from the old box to it; the
		/// assignment in InitializeComponent is what wires the drag handling.
		/// </summary>
		internal virtual PictureBox picLeft
		{
			get
			{
				return this._picLeft;
			}
            [MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (this._picLeft != null)
				{
					this._picLeft.MouseUp -= new MouseEventHandler(this.pic_MouseUp);
					this._picLeft.MouseMove -= new MouseEventHandler(this.picLeft_MouseMove);
				}
				this._picLeft = value;
				if (this._picLeft != null)
				{
					this._picLeft.MouseUp += new MouseEventHandler(this.pic_MouseUp);
					this._picLeft.MouseMove += new MouseEventHandler(this.picLeft_MouseMove);
				}
			}
		}
		
		/// <summary>
		/// Same rewiring as picLeft, with the right-thumb drag handler.
		/// </summary>
		internal virtual PictureBox picRight
		{
			get
			{
				return this._picRight;
			}
            [MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (this._picRight != null)
				{
					this._picRight.MouseUp -= new MouseEventHandler(this.pic_MouseUp);
					this._picRight.MouseMove -= new MouseEventHandler(this.picRight_MouseMove);
				}
				this._picRight = value;
				if (this._picRight != null)
				{
					this._picRight.MouseUp += new MouseEventHandler(this.pic_MouseUp);
					this._picRight.MouseMove += new MouseEventHandler(this.picRight_MouseMove);
				}
			}
		}

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DoubleSlider));
            this.picLeft = new System.Windows.Forms.PictureBox();
            this.picRight = new System.Windows.Forms.PictureBox();
            this.grpBar = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            //
            //picLeft
            //
            this.picLeft.Image = ((System.Drawing.Image)(resources.GetObject("picLeft.Image")));
            this.picLeft.Location = new System.Drawing.Point(0, 2);
            this.picLeft.Name = "picLeft";
            this.picLeft.Size = new System.Drawing.Size(6, 6);
            this.picLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picLeft.TabIndex = 0;
            this.picLeft.TabStop = false;
            //
            //picRight
            //
            this.picRight.Image = ((System.Drawing.Image)(resources.GetObject("picRight.Image")));
            this.picRight.Location = new System.Drawing.Point(136, 2);
            this.picRight.Name = "picRight";
            this.picRight.Size = new System.Drawing.Size(6, 6);
            this.picRight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picRight.TabIndex = 1;
            this.picRight.TabStop = false;
            //
            //grpBar
            //
            this.grpBar.Location = new System.Drawing.Point(3, 5);
            this.grpBar.Name = "grpBar";
            this.grpBar.Size = new System.Drawing.Size(131, 8);
            this.grpBar.TabIndex = 2;
            this.grpBar.TabStop = false;
            //
            //DoubleSlider
            //
            this.Controls.Add(this.picRight);
            this.Controls.Add(this.picLeft);
            this.Controls.Add(this.grpBar);
            this.DockPadding.All = 2;
            this.Name = "DoubleSlider";
            this.Size = new System.Drawing.Size(144, 16);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// components stays null in this class, so only the base disposal runs here.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        protected void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Setting a value only stores it; the thumb moves on the next Refresh or resize.
        /// </summary>
        public int LeftValue
        {
            get
            {
                return this.mLeftValue;
            }
            set
            {
                this.mLeftValue = value;
            }
        }
        public int RightValue
        {
            get
            {
                return this.mRightValue;
            }
            set
            {
                this.mRightValue = value;
            }
        }

        public int Minimum
        {
            get
            {
                return this.mMin;
            }
            set
            {
                this.mMin = value;
            }
        }
        /// <summary>
        /// A zero Maximum makes the checked int conversion in PositionSliders throw
        /// OverflowException.
        /// </summary>
        public int Maximum
        {
            get
            {
                return this.mMax;
            }
            set
            {
                this.mMax = value;
            }
        }
        /// <summary>
        /// Repositioning after the base refresh is how values set through the properties reach the
        /// screen.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            this.PositionSliders();
        }

        /// <summary>
        /// e.X is relative to the thumb, so picLeft.Left + e.X is the pointer's x in the control
        /// and the thumb's left edge jumps there.
        /// </summary>
        private void picLeft_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {

                // The lower bound is grpBar.Left minus half a thumb; with the designer sizes that
                // is 3 - 3 = 0, and anything left of it snaps the thumb to 0.
                if ((double)this.grpBar.Left - (double)this.picLeft.Width / (double)2 < checked(e.X + this.picLeft.Left))
                {
                    // Moving left (e.X < 0) is always allowed; moving right stops with the thumb
                    // flush against the right thumb.
                    if (checked(this.picLeft.Left + e.X) < checked(this.picRight.Left - this.picRight.Width) || e.X < 0)
                    {
                        this.picLeft.Left = checked(this.picLeft.Left + e.X);
                    }
                    else
                    {
                        this.picLeft.Left = checked(this.picRight.Left - this.picLeft.Width);
                    }
                }
                else
                {
                    this.picLeft.Left = 0;
                }
                this.CalculateValues();
                DoubleSliderEventArgs e2 = new DoubleSliderEventArgs();
                e2.Left = this.mLeftValue;
                e2.Right = this.mRightValue;
                e2.Slider = SelectedSlider.Left;
                if (SliderChangedEvent != null)
                {
                    this.SliderChangedEvent(this, e2);
                }
            }
        }

        /// <summary>
        /// Mirror of the left drag: the pointer offset is added to Left, a thumb whose right edge
        /// would pass the bar's end snaps to the control's right edge, and moving right (e.X &gt;
        /// 0) is always allowed.
        /// </summary>
        private void picRight_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {

                if (checked(this.grpBar.Left + this.grpBar.Width) > checked(e.X + (this.picRight.Left + this.picRight.Width)))
                {
                    if (checked(e.X + this.picRight.Left) > checked(this.picLeft.Left + this.picLeft.Width) || e.X > 0)
                    {
                        this.picRight.Left = checked(e.X + this.picRight.Left);
                    }
                    else
                    {
                        // Puts the thumb one thumb-width right of the left thumb's left edge,
                        // which is its right edge when both thumbs have the same width.
                        this.picRight.Left = checked(this.picLeft.Left + this.picRight.Width);
                    }
                }
                else
                {
                    this.picRight.Left = checked(this.Width - this.picRight.Width);
                }
                this.CalculateValues();
                DoubleSliderEventArgs e2 = new DoubleSliderEventArgs();
                e2.Left = this.mLeftValue;
                e2.Right = this.mRightValue;
                e2.Slider = SelectedSlider.Right;
                if (SliderChangedEvent != null)
                {
                    this.SliderChangedEvent(this, e2);
                }
            }
        }
        /// <summary>
        /// Values come from thumb centres relative to the bar; with the designer sizes a right
        /// thumb at 136 gives 136 + 3 - 3 = 136, 136 / 131 * 100 ≈ 104, clamped to 100, and a left
        /// thumb at 0 gives 0.
        /// </summary>
        private void CalculateValues()
        {
            double num = this.picLeft.Left + (double)this.picLeft.Width / 2 - (double)this.grpBar.Left;
            double num2 = this.picRight.Left + (double)this.picRight.Width / 2 - (double)this.grpBar.Left;
            this.mLeftValue = checked((int)Math.Round((double)num / (double)this.grpBar.Width * (double)this.mMax));
            this.mRightValue = checked((int)Math.Round((double)num2 / (double)this.grpBar.Width * (double)this.mMax));
            if (this.picLeft.Left == 0)
            {
                this.mLeftValue = 0;
            }
            if (this.mRightValue > this.mMax)
            {
                this.mRightValue = this.mMax;
            }
        }
        /// <summary>
        /// Inverse of CalculateValues: with Width 144 the bar is 138 wide, the scale is 1.38 pixels
        /// per unit, and a value of 50 puts a thumb at 50 * 1.38 + 3 - 3 = 69.
        /// </summary>
        private void PositionSliders()
        {
            this.grpBar.Width = checked(this.Width - 6);
            double num = (double)this.grpBar.Width / (double)this.mMax;
            this.picLeft.Left = checked((int)Math.Round((double)((double)this.mLeftValue * num + (double)this.grpBar.Left - (double)this.picLeft.Width / (double)2)));
            this.picRight.Left = checked((int)Math.Round((double)((double)this.mRightValue * num + (double)this.grpBar.Left - (double)this.picLeft.Width / (double)2)));
        }
        private void DoubleSlider_Resize(object sender, System.EventArgs e)
        {
            this.PositionSliders();
        }

        /// <summary>
        /// Re-raises a thumb's mouse-up as the slider's own MouseUp, so callers can react once a
        /// drag ends.
        /// </summary>
        private void pic_MouseUp(object sender, MouseEventArgs e)
        {
            if (MouseUpEvent != null)
            {
                MouseUpEvent(this, e);
            }
        }
    }
}

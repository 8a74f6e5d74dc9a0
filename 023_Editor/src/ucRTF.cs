using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;





namespace Editor
{
	/// <summary>
	/// Hosts a single RichTextBox that is docked to fill the whole control, so it resizes along
	/// with it.
	/// </summary>
	public class ucRTF : UserControl
	{
		[AccessedThroughProperty("rtf")]
		private RichTextBox _rtf;

		public ucRTF()
		{
			InitializeComponent();
		}

		//UserControl overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed here; the null check covers a control built
			// without one.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		internal virtual RichTextBox rtf
		{
			get
			{
				return _rtf;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (_rtf != null)
				{
				}
				_rtf = value;
				if (_rtf != null)
				{
				}
			}
		}

		//Required by the Windows Form Designer
		private IContainer components;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.rtf = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			//
			//rtf
			//
			this.rtf.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtf.Location = new System.Drawing.Point(0, 0);
			this.rtf.Name = "rtf";
			this.rtf.Size = new System.Drawing.Size(320, 208);
			this.rtf.TabIndex = 0;
			this.rtf.Text = "";
			//
			//ucRTF
			//
			this.Controls.Add(this.rtf);
			this.Name = "ucRTF";
			this.Size = new System.Drawing.Size(320, 208);
			this.ResumeLayout(false);

		}

		#region " Methods "
		public bool Write(string Text, string Color = "Black", bool bold = false)
		{
			bool Write = default(bool);
			return Write;
		}
		#endregion
	}
}

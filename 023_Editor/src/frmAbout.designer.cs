using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Editor
{
    public partial class frmAbout : Form
    {
        private const int EM_LINESCROLL = 182;

        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SendMessageA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        public frmAbout()
        {
            Click += frmAbout_Click;
            Load += frmAbout_Load;
            InitializeComponent();
        }
        // Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if ((components != null))
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private LinkLabel _LinkLabel1;

        internal virtual LinkLabel LinkLabel1
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return _LinkLabel1; }
            [System.Diagnostics.DebuggerStepThrough()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_LinkLabel1 != null)
                {
                    _LinkLabel1.Click -= Label_Click;
                    _LinkLabel1.LinkClicked -= LinkLabel1_LinkClicked;
                }
                _LinkLabel1 = value;
                if (_LinkLabel1 != null)
                {
                    _LinkLabel1.Click += Label_Click;
                    _LinkLabel1.LinkClicked += LinkLabel1_LinkClicked;
                }
            }
        }

        private Label _Label1;

        internal virtual Label Label1
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return _Label1; }
            [System.Diagnostics.DebuggerStepThrough()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label1 != null)
                {
                    _Label1.Click -= Label_Click;
                }

                _Label1 = value;
                if (_Label1 != null)
                {
                    _Label1.Click += Label_Click;
                }
            }
        }

        private Label _Label2;

        internal virtual Label Label2
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return _Label2; }
            [System.Diagnostics.DebuggerStepThrough()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label2 != null)
                {
                    _Label2.Click -= Label_Click;
                }

                _Label2 = value;
                if (_Label2 != null)
                {
                    _Label2.Click += Label_Click;
                }
            }
        }

        private Label _Label3;

        internal virtual Label Label3
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return _Label3; }
            [System.Diagnostics.DebuggerStepThrough()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label3 != null)
                {
                    _Label3.Click -= Label_Click;
                }

                _Label3 = value;
                if (_Label3 != null)
                {
                    _Label3.Click += Label_Click;
                }
            }
        }

        private TextBox _tAck;

        internal virtual TextBox tAck
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return _tAck; }
            [System.Diagnostics.DebuggerStepThrough()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _tAck = value;
            }
        }

        private CheckBox _chkRemind;

        internal virtual CheckBox chkRemind
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return _chkRemind; }
            [System.Diagnostics.DebuggerStepThrough()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _chkRemind = value;
            }
        }

        private Label _Label4;

        internal virtual Label Label4
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return _Label4; }
            [System.Diagnostics.DebuggerStepThrough()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label4 != null)
                {
                    _Label4.Click -= Label_Click;
                }

                _Label4 = value;
                if (_Label4 != null)
                {
                    _Label4.Click += Label_Click;
                }
            }
        }

        // Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;
        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            LinkLabel1 = new LinkLabel();
            Label1 = new Label();
            Label2 = new Label();
            Label3 = new Label();
            tAck = new TextBox();
            chkRemind = new CheckBox();
            Label4 = new Label();
            SuspendLayout();
            // 
            // LinkLabel1
            // 
            LinkLabel1.Location = new System.Drawing.Point(32, 216);
            LinkLabel1.Name = "LinkLabel1";
            LinkLabel1.Size = new System.Drawing.Size(288, 24);
            LinkLabel1.TabIndex = 0;
            LinkLabel1.TabStop = true;
            LinkLabel1.Text = "Movica Homepage - Suggestions and Help";
            LinkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Label1
            // 
            Label1.Font = new System.Drawing.Font("Verdana", 30, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            Label1.Location = new System.Drawing.Point(104, 0);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(168, 56);
            Label1.TabIndex = 1;
            Label1.Text = "Movica";
            // 
            // Label2
            // 
            Label2.Location = new System.Drawing.Point(44, 72);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(272, 40);
            Label2.TabIndex = 2;
            Label2.Text = "A simple utility to edit .wmv and .mpeg files using AsfBin and MpgTx";
            Label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Label3
            // 
            Label3.ForeColor = System.Drawing.Color.Gray;
            Label3.Location = new System.Drawing.Point(128, 48);
            Label3.Name = "Label3";
            Label3.Size = new System.Drawing.Size(100, 16);
            Label3.TabIndex = 3;
            Label3.Text = "Label3";
            Label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tAck
            // 
            tAck.BorderStyle = BorderStyle.None;
            tAck.ForeColor = System.Drawing.SystemColors.GrayText;
            tAck.Location = new System.Drawing.Point(40, 112);
            tAck.Multiline = true;
            tAck.Name = "tAck";
            tAck.ScrollBars = ScrollBars.Vertical;
            tAck.Size = new System.Drawing.Size(296, 88);
            tAck.TabIndex = 4;
            tAck.Text = "Acknowledgements";
            tAck.TextAlign = HorizontalAlignment.Center;
            // 
            // chkRemind
            // 
            chkRemind.Location = new System.Drawing.Point(88, 128);
            chkRemind.Name = "chkRemind";
            chkRemind.Size = new System.Drawing.Size(200, 16);
            chkRemind.TabIndex = 5;
            chkRemind.Text = "Don't remind me about this version";
            chkRemind.Visible = false;
            // 
            // Label4
            // 
            Label4.BorderStyle = BorderStyle.FixedSingle;
            Label4.Location = new System.Drawing.Point(336, 8);
            Label4.Name = "Label4";
            Label4.Size = new System.Drawing.Size(16, 16);
            Label4.TabIndex = 6;
            Label4.Text = "X";
            Label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmAbout
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(360, 242);
            ControlBox = false;
            Controls.Add(Label4);
            Controls.Add(chkRemind);
            Controls.Add(tAck);
            Controls.Add(Label3);
            Controls.Add(Label2);
            Controls.Add(Label1);
            Controls.Add(LinkLabel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Name = "frmAbout";
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }

        public void TextBoxScroll(TextBox tb, int HorizScroll, int VertScroll)
        {
            SendMessage(tb.Handle, EM_LINESCROLL, HorizScroll, VertScroll);
        }
    }
}

/*
 * Defines the main window of a media editing program that uses an embedded Windows Media Player
 * control. Main starts the message loop with this form. The constructor attaches form-level
 * handlers, opens an append-mode trace file next to the executable, creates helper objects, and
 * then builds the controls. The control properties wrap backing fields. For controls that raise
 * events here, the setter moves the handlers from the old instance to the new one, so assigning a
 * control during InitializeComponent also wires its events. The private fields hold the editing
 * state the handlers share, such as the loaded file, the selection bounds and the play-selection
 * position.
 */
namespace Editor
{
	using Microsoft.VisualBasic;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	
	public partial class frmMain : Form
	{
		// Methods
		[STAThread]
		public static void Main()
		{
			// Application.Run shows the form and pumps messages until the form closes. The
			// STAThread attribute is required because Windows Forms and the ActiveX player need a
			// single-threaded apartment.
			Application.Run(new frmMain());
		}
		
		public frmMain()
		{
			// The form's own events are attached in code rather than through property setters.
			// Load and Closing fire only after construction, so attaching them here is early
			// enough.
			this.Load += new EventHandler(this.frmMain_Load);
			this.Closing += new CancelEventHandler(this.frmMain_Closing);
			this.DragEnter += new DragEventHandler(this.frmMain_DragEnter);
			this.DragDrop += new DragEventHandler(this.frmMain_DragDrop);
			this.KeyUp += new KeyEventHandler(this.frmMain_KeyUp);
			// BaseDirectory is the folder of the executable. No separator is added before the file
			// name on the next line, so the code depends on this path already ending with one.
			this.mPath = AppDomain.CurrentDomain.BaseDirectory;
			// The true argument appends to an existing Edit.Trace or creates a new one. If the
			// file cannot be opened, for example because the folder is read-only or the file is
			// locked, the exception leaves the constructor and the form is never shown.
			this.mTrace = new System.IO.StreamWriter((this.mPath + "Edit.Trace"), true);
			this.mTypes = new MediaTypes();
			this.mAllowListIndexChange = true;
			// Play-selection mode starts off, with its position at the first entry.
			mPlaySelected = false;
			mPlaySelIndex = 0;
			mOpenFileExtender = new cOpenFileDialogExt();
			mPADLoc = "http://updates.example/Movica_pad.xml";
			// Both builders are created empty here, so later code can append to them without null
			// checks.
			StrStd = new System.Text.StringBuilder();
			StrErr = new System.Text.StringBuilder();		
			// InitializeComponent runs after every field above is set. The property setters it
			// calls attach their handlers, and any handler raised during initialisation already
			// sees initialised state.
			this.InitializeComponent();
		}
		
		protected override void Dispose(bool disposing)
		{
			// components holds the designer-created components. They are released only on an
			// explicit Dispose (disposing true), because managed objects must not be touched from
			// a finalizer.
			if ((disposing && (components != null)))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Binds to the ANSI entry point by its exact name, so no A/W suffix lookup happens.
		/// SetLastError lets Marshal.GetLastWin32Error report the failure cause. The struct is
		/// passed by reference because the shell writes results back into it.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint="SHFileOperationA", CharSet=CharSet.Ansi, SetLastError=true, ExactSpelling=true)]
		private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);
		
		// Properties
		internal virtual MainMenu MainMenu1
		{
			// Plain properties like this one only read and write the backing field, because no
			// handlers here depend on which instance is assigned.
			get
			{
				return this._MainMenu1;
			}
			set
			{
				this._MainMenu1 = value;
			}
		}
		
		internal virtual MenuItem MenuItem1
		{
			get
			{
				return this._MenuItem1;
			}
			set
			{
				this._MenuItem1 = value;
			}
		}
		
		internal virtual MenuItem mnuOpen
		{
			get
			{
				return this._mnuOpen;
			}
			set
			{
				// The old item's Click handler is removed before replacement, so only the current
				// item stays subscribed. Null is skipped on both sides, so assigning null just
				// unhooks the old item.
				if (!(this._mnuOpen == null))
				{
					this._mnuOpen.Click -= new EventHandler(this.mnuOpen_Click);
				}
				this._mnuOpen = value;
				if (!(this._mnuOpen == null))
				{
					this._mnuOpen.Click += new EventHandler(this.mnuOpen_Click);
				}
			}
		}
		
		internal virtual MenuItem mnuExit
		{
			get
			{
				return this._mnuExit;
			}
			set
			{
				if (!(this._mnuExit == null))
				{
					this._mnuExit.Click -= new EventHandler(this.mnuExit_Click);
				}
				this._mnuExit = value;
				if (!(this._mnuExit == null))
				{
					this._mnuExit.Click += new EventHandler(this.mnuExit_Click);
				}
			}
		}
		
		internal virtual StatusBar statBar
		{
			get
			{
				return this._statBar;
			}
			set
			{
				this._statBar = value;
			}
		}
		
		internal virtual StatusBarPanel statMain
		{
			get
			{
				return this._statMain;
			}
			set
			{
				this._statMain = value;
			}
		}
		
		internal virtual StatusBarPanel statPos
		{
			get
			{
				return this._statPos;
			}
			set
			{
				this._statPos = value;
			}
		}
		
		internal virtual MenuItem mnuSave
		{
			get
			{
				return this._mnuSave;
			}
			set
			{
				if (!(this._mnuSave == null))
				{
					this._mnuSave.Click -= new EventHandler(this.mnuSave_Click);
				}
				this._mnuSave = value;
				if (!(this._mnuSave == null))
				{
					this._mnuSave.Click += new EventHandler(this.mnuSave_Click);
				}
			}
		}
		
		internal virtual OpenFileDialog dlgOpenFile
		{
			get
			{
				return this._dlgOpenFile;
			}
			set
			{
				this._dlgOpenFile = value;
			}
		}
		
		internal virtual SaveFileDialog dlgSaveFile
		{
			get
			{
				return this._dlgSaveFile;
			}
			set
			{
				this._dlgSaveFile = value;
			}
		}
		
		internal virtual TabControl mainTabs
		{
			get
			{
				return this._mainTabs;
			}
			set
			{
				// Moving the handler with the control makes tab switches reach
				// mainTabs_SelectedIndexChanged for whichever TabControl is current.
				if (!(this._mainTabs == null))
				{
					this._mainTabs.SelectedIndexChanged -= new EventHandler(this.mainTabs_SelectedIndexChanged);
				}
				this._mainTabs = value;
				if (!(this._mainTabs == null))
				{
					this._mainTabs.SelectedIndexChanged += new EventHandler(this.mainTabs_SelectedIndexChanged);
				}
			}
		}
		
		internal virtual TabPage tabPlayer
		{
			get
			{
				return this._tabPlayer;
			}
			set
			{
				this._tabPlayer = value;
			}
		}
		
		internal virtual TabPage tabTrace
		{
			get
			{
				return this._tabTrace;
			}
			set
			{
				this._tabTrace = value;
			}
		}
		
		internal virtual AxWMPLib.AxWindowsMediaPlayer mPlayer
		{
			get
			{
				return this._mPlayer;
			}
			set
			{
				// All four player events are detached together and reattached together, so
				// replacing the player never leaves one instance half-wired.
				if (!(this._mPlayer == null))
				{
					this._mPlayer.MediaError -= new AxWMPLib._WMPOCXEvents_MediaErrorEventHandler(this.Player_MediaError);
					this._mPlayer.PlayStateChange -= new AxWMPLib._WMPOCXEvents_PlayStateChangeEventHandler(this.mPlayer_PlayStateChange);
					this._mPlayer.KeyUpEvent -= new AxWMPLib._WMPOCXEvents_KeyUpEventHandler(this.mPlayer_KeyUpEvent);
					this._mPlayer.OpenStateChange -= new AxWMPLib._WMPOCXEvents_OpenStateChangeEventHandler(this.mPlayer_OpenStateChange);
				}
				this._mPlayer = value;
				if (!(this._mPlayer == null))
				{
					this._mPlayer.MediaError += new AxWMPLib._WMPOCXEvents_MediaErrorEventHandler(this.Player_MediaError);
					this._mPlayer.PlayStateChange += new AxWMPLib._WMPOCXEvents_PlayStateChangeEventHandler(this.mPlayer_PlayStateChange);
					this._mPlayer.KeyUpEvent += new AxWMPLib._WMPOCXEvents_KeyUpEventHandler(this.mPlayer_KeyUpEvent);
					this._mPlayer.OpenStateChange += new AxWMPLib._WMPOCXEvents_OpenStateChangeEventHandler(this.mPlayer_OpenStateChange);
				}
			}
		}
		
		internal virtual RichTextBox rtfTrace
		{
			get
			{
				return this._rtfTrace;
			}
			set
			{
				this._rtfTrace = value;
			}
		}
		
		internal virtual Panel panSegments
		{
			get
			{
				return this._panSegments;
			}
			set
			{
				this._panSegments = value;
			}
		}
		
		internal virtual ListView lvPositions
		{
			get
			{
				return this._lvPositions;
			}
			set
			{
				// The three list handlers move as a group. Each one is removed with a new delegate
				// of the same target and method, which matches the delegate that was added.
				if (!(this._lvPositions == null))
				{
					this._lvPositions.GotFocus -= new EventHandler(this.lvPositions_GotFocus);
					this._lvPositions.SelectedIndexChanged -= new EventHandler(this.lvPositions_SelectedIndexChanged);
					this._lvPositions.KeyDown -= new KeyEventHandler(this.lvPositions_KeyUp);
				}
				this._lvPositions = value;
				if (!(this._lvPositions == null))
				{
					this._lvPositions.GotFocus += new EventHandler(this.lvPositions_GotFocus);
					this._lvPositions.SelectedIndexChanged += new EventHandler(this.lvPositions_SelectedIndexChanged);
					this._lvPositions.KeyDown += new KeyEventHandler(this.lvPositions_KeyUp);
				}
			}
		}
		
		internal virtual ColumnHeader colStart
		{
			get
			{
				return this._colStart;
			}
			set
			{
				this._colStart = value;
			}
		}
		
		internal virtual ColumnHeader colEnd
		{
			get
			{
				return this._colEnd;
			}
			set
			{
				this._colEnd = value;
			}
		}
		
		internal virtual StatusBarPanel statStrt
		{
			get
			{
				return this._statStrt;
			}
			set
			{
				this._statStrt = value;
			}
		}
		
		internal virtual StatusBarPanel statEnd
		{
			get
			{
				return this._statEnd;
			}
			set
			{
				this._statEnd = value;
			}
		}
		
		internal virtual MenuItem MenuItem2
		{
			get
			{
				return this._MenuItem2;
			}
			set
			{
				this._MenuItem2 = value;
			}
		}
		
		internal virtual MenuItem mnuLoadTrace
		{
			get
			{
				return this._mnuLoadTrace;
			}
			set
			{
				if (!(this._mnuLoadTrace == null))
				{
					this._mnuLoadTrace.Click -= new EventHandler(this.mnuLoadTrace_Click);
				}
				this._mnuLoadTrace = value;
				if (!(this._mnuLoadTrace == null))
				{
					this._mnuLoadTrace.Click += new EventHandler(this.mnuLoadTrace_Click);
				}
			}
		}
		
		internal virtual MenuItem MenuItem3
		{
			get
			{
				return this._MenuItem3;
			}
			set
			{
				this._MenuItem3 = value;
			}
		}
		
		internal virtual StatusBarPanel statDur
		{
			get
			{
				return this._statDur;
			}
			set
			{
				this._statDur = value;
			}
		}
		
		internal virtual TabPage tabJoin
		{
			get
			{
				return this._tabJoin;
			}
			set
			{
				this._tabJoin = value;
			}
		}
		
		// Fields
		private DoubleSlider _FineTuner;
		
		/// <summary>
		/// The fields below back the designer controls. Several of them have no wrapping property
		/// in this class and are used directly.
		/// </summary>
		private Panel _PanelFine;
		
		private ToolBar _tbJoin;
		
		private ToolBarButton _cDn, _cUp;
		
		private Label _Label7;
		
		private Button _cSplitBrw;
		
		private TextBox _tSplitName;
		
		private Label _Label6;
		
		private TextBox _tFile2Split;
		
		private ComboBox _cbSize;
		
		private Label _Label5;
		
		private Button _cStrtFrRev;
		
		private NumericUpDown _numPcs;
		
		private NumericUpDown _numHr;
		
		private CheckBox _CheckBox1;
		
		private NumericUpDown _numMin;
		
		private NumericUpDown _numSec;
		
		private ToolBarButton _cInfo;
		
		private Button _cSplit;
		
		private RadioButton _radSize;
		
		private RadioButton _radPieces;
		
		private RadioButton _radTime;
		
		private GroupBox _GroupBox1;
		
		private TabPage _tabSplit;
		
		private MenuItem _mnuCheckUpdate;
		
		private Button _cStrtFrFwd;
		
		private CheckBox _chkDel;
		
		private ucMPcontrols _MPcontrols;
		
		private ToolBar _tbTrace;
		
		private StatusBarPanel _statDur;
		
		private HelpProvider _Helper;
		
		private Label _lSize;
		
		private MenuItem _MenuItem11;
		
		private MenuItem _MenuItem10;
		
		private MenuItem _MenuItem9;
		
		private ContextMenu _SegMenu;
		
		private MenuItem _mnuTestSeg;
		
		private MenuItem _MenuItem8;
		
		private MenuItem _mnuPlayUns;
		
		private Timer _Timer;
		
		private MenuItem _mnuPlaySel;
		
		private Button _cEndFrFwd;
		
		private MenuItem _MenuItem7;
		
		private ToolBarButton _tcClearTrace;
		
		private ucSlider _FineResolution;
		
		private Splitter _Splitter1;
		
		private MenuItem _mnuHelp;
		
		private MenuItem _MenuItem6;
		
		private StatusBarPanel _Debugs;
		
		private MenuItem _mnuSaveX;
		
		private ToolBarButton _tcSaveTrace;
		
		private Panel _panFineDesc;
		
		private Label _Label1;
		
		private Label _Label8;
		
		private Label _Label2;
		
		private Label _Label10;
		
		private Label _Label3;
		
		private ToolTip _ToolTips;
		
		private Panel _panStatus;
		
		private PictureBox _picStat;
		
		private Label _lMsgStat;
		
		private Label _Label4;
		
		private MenuItem _MenuItem3;
		
		private MainMenu _MainMenu1;
		
		private MenuItem _MenuItem1, _mnuSave;
		
		private MenuItem _MenuItem5;
		
		private MenuItem _MenuItem4;
		
		private ImageList _ImageList1;
		
		private ColumnHeader _ColumnHeader1;
		
		private MenuItem _mnuInfo;
		
		private ListView _lvFiles;
		
		private ToolBarButton _cOpen;
		
		private Button _cEndFrRev;
		
		private CheckBox _chkAuto;
		
		private ToolBarButton _cRemove, _cClear, _cJoin, _cSort;
		
		private MenuItem _mnuLoadTrace, _mnuOpen;
		
		private MenuItem _mnuExit;
		
		private StatusBar _statBar;
		
		private StatusBarPanel _statMain;
		
		private MenuItem _MenuItem12;
		
		private StatusBarPanel _statPos;
		
		private OpenFileDialog _dlgOpenFile;
		
		private SaveFileDialog _dlgSaveFile;
		
		private TabControl _mainTabs;
		
		private TabPage _tabPlayer, _tabTrace;
		
		private AxWMPLib.AxWindowsMediaPlayer _mPlayer;
		
		private RichTextBox _rtfTrace;
		
		private Panel _panSegments;
		
		private ListView _lvPositions;
		
		private ColumnHeader _colStart, _colEnd;
		
		private Label _Label9;
		
		private StatusBarPanel _statStrt, _statEnd;
		
		private MenuItem _MenuItem2;
		
		private TabPage _tabJoin;
		
		/// <summary>
		/// This container is filled by the designer code and released in Dispose.
		/// </summary>
		private IContainer components;
		
		// Constants
		private const short FO_DELETE = 3;
		/// <summary>
		/// These are Windows shell constants: FO_DELETE asks SHFileOperation to delete.
		/// FOF_ALLOWUNDO sends the deleted items to the Recycle Bin instead of removing them
		/// permanently.
		/// </summary>
		private const short FOF_ALLOWUNDO = 64;
		/// <summary>
		/// Combined with FOF_ALLOWUNDO (64 | 16 = 80), this makes the shell delete to the Recycle
		/// Bin without showing a confirmation prompt.
		/// </summary>
		private const short FOF_NOCONFIRMATION = 16;
		
		//fields
		private bool mFileLoaded;
		private bool mSliderMoving;
		/// <summary>
		/// Path of the media file currently open for editing.
		/// </summary>
		private string mInFile;
		/// <summary>
		/// Handler chosen for the current input file. It is declared as the abstract type, so the
		/// form works with any concrete media handler.
		/// </summary>
		private AbstractMediaHandler mHandler;
		private bool mFrameAdjPossible;
		/// <summary>
		/// Bounds of the current selection, stored as doubles so they can carry fractional
		/// positions.
		/// </summary>
		private double mSelStrt, mSelStop;
		private string mPath;
		private System.IO.StreamWriter mTrace;
		/// <summary>
		/// Starts as a one-element array whose only element is null, so reading mItems[0] before it
		/// is filled returns null rather than throwing.
		/// </summary>
		private System.Windows.Forms.ListViewItem[] mItems = new System.Windows.Forms.ListViewItem[1];
		/// <summary>
		/// Created once in the constructor and kept for the life of the form.
		/// </summary>
		private MediaTypes mTypes;
		private bool mFFwd;
		private bool mFRev;
		/// <summary>
		/// Set to true in the constructor before any control exists, so selection changes in the
		/// lists are allowed from the first event.
		/// </summary>
		private bool mAllowListIndexChange;
		private bool mPlaySelected;
		/// <summary>
		/// Paired with mPlaySelected and mPlaySegments, and starts at 0, the first segment.
		/// </summary>
		private int mPlaySelIndex;
		/// <summary>
		/// Stays null until code assigns segments to it, so readers must not index it before then.
		/// </summary>
		private Segment[] mPlaySegments;
		private const int mEditMargin = 20;
		private const double mReactTime = 0.150;
		/// <summary>
		/// Created in the constructor before InitializeComponent, so it exists before any control
		/// event can use it.
		/// </summary>
		private cOpenFileDialogExt mOpenFileExtender;
		private string mPADLoc;
		
		/// <summary>
		/// StrStd and StrErr start empty and are kept separate, so text appended to one never mixes
		/// with the other.
		/// </summary>
		private System.Text.StringBuilder StrStd;
		private System.Text.StringBuilder StrErr;
	}	
}

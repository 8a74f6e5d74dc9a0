using System;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;

namespace Editor
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Builds every control. Layout stays suspended until all are configured, then resumes
        /// once.
        /// </summary>
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
            this.MainMenu1 = new System.Windows.Forms.MainMenu();
            this.MenuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuOpen = new System.Windows.Forms.MenuItem();
            this.mnuSave = new System.Windows.Forms.MenuItem();
            this.mnuSaveX = new System.Windows.Forms.MenuItem();
            this.MenuItem4 = new System.Windows.Forms.MenuItem();
            this.mnuInfo = new System.Windows.Forms.MenuItem();
            this.MenuItem12 = new System.Windows.Forms.MenuItem();
            this.mnuExit = new System.Windows.Forms.MenuItem();
            this.MenuItem2 = new System.Windows.Forms.MenuItem();
            this.mnuLoadTrace = new System.Windows.Forms.MenuItem();
            this.MenuItem3 = new System.Windows.Forms.MenuItem();
            this.MenuItem7 = new System.Windows.Forms.MenuItem();
            this.mnuPlaySel = new System.Windows.Forms.MenuItem();
            this.mnuPlayUns = new System.Windows.Forms.MenuItem();
            this.MenuItem8 = new System.Windows.Forms.MenuItem();
            this.mnuTestSeg = new System.Windows.Forms.MenuItem();
            this.MenuItem5 = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.mnuCheckUpdate = new System.Windows.Forms.MenuItem();
            this.MenuItem6 = new System.Windows.Forms.MenuItem();
            this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.statBar = new System.Windows.Forms.StatusBar();
            this.statMain = new System.Windows.Forms.StatusBarPanel();
            this.statPos = new System.Windows.Forms.StatusBarPanel();
            this.statDur = new System.Windows.Forms.StatusBarPanel();
            this.statStrt = new System.Windows.Forms.StatusBarPanel();
            this.statEnd = new System.Windows.Forms.StatusBarPanel();
            this.Debugs = new System.Windows.Forms.StatusBarPanel();
            this.dlgSaveFile = new System.Windows.Forms.SaveFileDialog();
            this.mainTabs = new System.Windows.Forms.TabControl();
            this.tabPlayer = new System.Windows.Forms.TabPage();
            this.mPlayer = new AxWMPLib.AxWindowsMediaPlayer();
            this.MPcontrols = new ucMPcontrols();
            this.tabTrace = new System.Windows.Forms.TabPage();
            this.panStatus = new System.Windows.Forms.Panel();
            this.lMsgStat = new System.Windows.Forms.Label();
            this.picStat = new System.Windows.Forms.PictureBox();
            this.CheckBox1 = new System.Windows.Forms.CheckBox();
            this.rtfTrace = new System.Windows.Forms.RichTextBox();
            this.tbTrace = new System.Windows.Forms.ToolBar();
            this.tcClearTrace = new System.Windows.Forms.ToolBarButton();
            this.tcSaveTrace = new System.Windows.Forms.ToolBarButton();
            this.ImageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tabJoin = new System.Windows.Forms.TabPage();
            this.chkDel = new System.Windows.Forms.CheckBox();
            this.chkAuto = new System.Windows.Forms.CheckBox();
            this.lvFiles = new System.Windows.Forms.ListView();
            this.ColumnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.tbJoin = new System.Windows.Forms.ToolBar();
            this.cSort = new System.Windows.Forms.ToolBarButton();
            this.cRemove = new System.Windows.Forms.ToolBarButton();
            this.cClear = new System.Windows.Forms.ToolBarButton();
            this.cJoin = new System.Windows.Forms.ToolBarButton();
            this.cOpen = new System.Windows.Forms.ToolBarButton();
            this.cUp = new System.Windows.Forms.ToolBarButton();
            this.cDn = new System.Windows.Forms.ToolBarButton();
            this.cInfo = new System.Windows.Forms.ToolBarButton();
            this.tabSplit = new System.Windows.Forms.TabPage();
            this.lSize = new System.Windows.Forms.Label();
            this.Label6 = new System.Windows.Forms.Label();
            this.cSplitBrw = new System.Windows.Forms.Button();
            this.tSplitName = new System.Windows.Forms.TextBox();
            this.cSplit = new System.Windows.Forms.Button();
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.cbSize = new System.Windows.Forms.ComboBox();
            this.numSec = new System.Windows.Forms.NumericUpDown();
            this.Label2 = new System.Windows.Forms.Label();
            this.radTime = new System.Windows.Forms.RadioButton();
            this.radPieces = new System.Windows.Forms.RadioButton();
            this.radSize = new System.Windows.Forms.RadioButton();
            this.Label3 = new System.Windows.Forms.Label();
            this.Label4 = new System.Windows.Forms.Label();
            this.numMin = new System.Windows.Forms.NumericUpDown();
            this.numHr = new System.Windows.Forms.NumericUpDown();
            this.numPcs = new System.Windows.Forms.NumericUpDown();
            this.Label5 = new System.Windows.Forms.Label();
            this.tFile2Split = new System.Windows.Forms.TextBox();
            this.Label1 = new System.Windows.Forms.Label();
            this.Label7 = new System.Windows.Forms.Label();
            this.panSegments = new System.Windows.Forms.Panel();
            this.lvPositions = new System.Windows.Forms.ListView();
            this.colStart = new System.Windows.Forms.ColumnHeader();
            this.colEnd = new System.Windows.Forms.ColumnHeader();
            this.SegMenu = new System.Windows.Forms.ContextMenu();
            this.MenuItem10 = new System.Windows.Forms.MenuItem();
            this.MenuItem9 = new System.Windows.Forms.MenuItem();
            this.MenuItem11 = new System.Windows.Forms.MenuItem();
            this.Splitter1 = new System.Windows.Forms.Splitter();
            this.Timer = new System.Windows.Forms.Timer(this.components);
            this.Helper = new System.Windows.Forms.HelpProvider();
            this.PanelFine = new System.Windows.Forms.Panel();
            this.FineResolution = new Editor.ucSlider();
            this.Label9 = new System.Windows.Forms.Label();
            this.cEndFrRev = new System.Windows.Forms.Button();
            this.cEndFrFwd = new System.Windows.Forms.Button();
            this.cStrtFrFwd = new System.Windows.Forms.Button();
            this.cStrtFrRev = new System.Windows.Forms.Button();
            this.FineTuner = new Editor.DoubleSlider();
            this.panFineDesc = new System.Windows.Forms.Panel();
            this.Label10 = new System.Windows.Forms.Label();
            this.Label8 = new System.Windows.Forms.Label();
            this.ToolTips = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.statMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statPos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statDur)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statStrt)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statEnd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Debugs)).BeginInit();
            this.mainTabs.SuspendLayout();
            this.tabPlayer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mPlayer)).BeginInit();
            this.tabTrace.SuspendLayout();
            this.panStatus.SuspendLayout();
            this.tabJoin.SuspendLayout();
            this.tabSplit.SuspendLayout();
            this.GroupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSec)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHr)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPcs)).BeginInit();
            this.panSegments.SuspendLayout();
            this.PanelFine.SuspendLayout();
            this.panFineDesc.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainMenu1
            // 
            this.MainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MenuItem1,
            this.MenuItem2,
            this.MenuItem7,
            this.MenuItem5});
            // 
            // MenuItem1
            // 
            this.MenuItem1.Index = 0;
            this.MenuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuOpen,
            this.mnuSave,
            this.mnuSaveX,
            this.MenuItem4,
            this.mnuInfo,
            this.MenuItem12,
            this.mnuExit});
            this.MenuItem1.Text = "&File";
            // 
            // mnuOpen
            // 
            this.mnuOpen.Index = 0;
            this.mnuOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.mnuOpen.Text = "&Open";
            // 
            // mnuSave
            // 
            this.mnuSave.Index = 1;
            this.mnuSave.Shortcut = System.Windows.Forms.Shortcut.F7;
            this.mnuSave.Text = "&Save Selected";
            // 
            // mnuSaveX
            // 
            this.mnuSaveX.Index = 2;
            this.mnuSaveX.Shortcut = System.Windows.Forms.Shortcut.ShiftF7;
            this.mnuSaveX.Text = "&Delete Selected";
            // 
            // MenuItem4
            // 
            this.MenuItem4.Index = 3;
            this.MenuItem4.Text = "-";
            // 
            // mnuInfo
            // 
            this.mnuInfo.Index = 4;
            this.mnuInfo.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
            this.mnuInfo.Text = "Show &Information";
            // 
            // MenuItem12
            // 
            this.MenuItem12.Index = 5;
            this.MenuItem12.Text = "-";
            // 
            // mnuExit
            // 
            this.mnuExit.Index = 6;
            this.mnuExit.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            this.mnuExit.Text = "E&xit";
            // 
            // MenuItem2
            // 
            this.MenuItem2.Index = 1;
            this.MenuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuLoadTrace,
            this.MenuItem3});
            this.MenuItem2.Text = "&Tools";
            // 
            // mnuLoadTrace
            // 
            this.mnuLoadTrace.Index = 0;
            this.mnuLoadTrace.Text = "&Reload trace";
            // 
            // MenuItem3
            // 
            this.MenuItem3.Index = 1;
            this.MenuItem3.Shortcut = System.Windows.Forms.Shortcut.CtrlZ;
            this.MenuItem3.Text = "&Test";
            this.MenuItem3.Visible = false;
            // 
            // MenuItem7
            // 
            this.MenuItem7.Index = 2;
            this.MenuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuPlaySel,
            this.mnuPlayUns,
            this.MenuItem8,
            this.mnuTestSeg});
            this.MenuItem7.Text = "&Play";
            // 
            // mnuPlaySel
            // 
            this.mnuPlaySel.Index = 0;
            this.mnuPlaySel.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.mnuPlaySel.Text = "Play &Selected";
            // 
            // mnuPlayUns
            // 
            this.mnuPlayUns.Index = 1;
            this.mnuPlayUns.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftP;
            this.mnuPlayUns.Text = "Play &Not Selected";
            // 
            // MenuItem8
            // 
            this.MenuItem8.Index = 2;
            this.MenuItem8.Text = "-";
            // 
            // mnuTestSeg
            // 
            this.mnuTestSeg.Index = 3;
            this.mnuTestSeg.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
            this.mnuTestSeg.Text = "&Test selected segment(s)";
            // 
            // MenuItem5
            // 
            this.MenuItem5.Index = 3;
            this.MenuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuHelp,
            this.mnuCheckUpdate,
            this.MenuItem6});
            this.MenuItem5.Text = "&Help";
            // 
            // mnuHelp
            // 
            this.mnuHelp.Index = 0;
            this.mnuHelp.Shortcut = System.Windows.Forms.Shortcut.F1;
            this.mnuHelp.Text = "&Help";
            // 
            // mnuCheckUpdate
            // 
            this.mnuCheckUpdate.Index = 1;
            this.mnuCheckUpdate.Text = "&Check for updates";
            // 
            // MenuItem6
            // 
            this.MenuItem6.Index = 2;
            this.MenuItem6.Text = "&About Movica";
            // 
            // dlgOpenFile
            // 
            this.dlgOpenFile.Title = "Select video file";
            // 
            // statBar
            // 
            this.statBar.Location = new System.Drawing.Point(0, 451);
            this.statBar.Name = "statBar";
            this.statBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statMain,
            this.statPos,
            this.statDur,
            this.statStrt,
            this.statEnd,
            this.Debugs});
            this.statBar.ShowPanels = true;
            this.statBar.Size = new System.Drawing.Size(688, 22);
            this.statBar.TabIndex = 2;
            // 
            // statMain
            // 
            this.statMain.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statMain.Text = "Status displayed here";
            this.statMain.Width = 402;
            // 
            // statPos
            // 
            this.statPos.Text = "Position";
            this.statPos.Width = 80;
            // 
            // statDur
            // 
            this.statDur.Width = 80;
            // 
            // statStrt
            // 
            this.statStrt.Width = 50;
            // 
            // statEnd
            // 
            this.statEnd.Width = 50;
            // 
            // Debugs
            // 
            this.Debugs.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.Debugs.Width = 10;
            // 
            // dlgSaveFile
            // 
            this.dlgSaveFile.Title = "Select Output file";
            // 
            // mainTabs
            // 
            this.mainTabs.Controls.Add(this.tabPlayer);
            this.mainTabs.Controls.Add(this.tabTrace);
            this.mainTabs.Controls.Add(this.tabJoin);
            this.mainTabs.Controls.Add(this.tabSplit);
            this.mainTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTabs.Location = new System.Drawing.Point(0, 0);
            this.mainTabs.Name = "mainTabs";
            this.mainTabs.SelectedIndex = 0;
            this.mainTabs.Size = new System.Drawing.Size(545, 419);
            this.mainTabs.TabIndex = 5;
            // 
            // tabPlayer
            // 
            this.tabPlayer.Controls.Add(this.mPlayer);
            this.tabPlayer.Controls.Add(this.MPcontrols);
            this.tabPlayer.Location = new System.Drawing.Point(4, 22);
            this.tabPlayer.Name = "tabPlayer";
            this.tabPlayer.Size = new System.Drawing.Size(537, 393);
            this.tabPlayer.TabIndex = 0;
            this.tabPlayer.Text = "Player";
            // 
            // mPlayer
            // 
            this.mPlayer.ContainingControl = this;
            this.mPlayer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mPlayer.Enabled = true;
            this.mPlayer.Location = new System.Drawing.Point(0, 0);
            this.mPlayer.Name = "mPlayer";
            this.mPlayer.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("mPlayer.OcxState")));
            this.mPlayer.Size = new System.Drawing.Size(537, 337);
            this.mPlayer.TabIndex = 1;
            this.mPlayer.TabStop = false;
            // 
            // MPcontrols
            // 
            this.MPcontrols.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.MPcontrols.DockPadding.Left = 5;
            this.MPcontrols.DockPadding.Right = 5;
            this.MPcontrols.DockPadding.Top = 5;
            this.MPcontrols.Location = new System.Drawing.Point(0, 337);
            this.MPcontrols.Name = "MPcontrols";
            this.MPcontrols.Size = new System.Drawing.Size(537, 56);
            this.MPcontrols.TabIndex = 2;
            this.MPcontrols.Volume = 0;
            // 
            // tabTrace
            // 
            this.tabTrace.Controls.Add(this.panStatus);
            this.tabTrace.Controls.Add(this.CheckBox1);
            this.tabTrace.Controls.Add(this.rtfTrace);
            this.tabTrace.Controls.Add(this.tbTrace);
            this.tabTrace.Location = new System.Drawing.Point(4, 22);
            this.tabTrace.Name = "tabTrace";
            this.tabTrace.Size = new System.Drawing.Size(537, 393);
            this.tabTrace.TabIndex = 1;
            this.tabTrace.Text = "Trace";
            // 
            // panStatus
            // 
            this.panStatus.BackColor = System.Drawing.SystemColors.Info;
            this.panStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panStatus.Controls.Add(this.lMsgStat);
            this.panStatus.Controls.Add(this.picStat);
            this.panStatus.Location = new System.Drawing.Point(193, 5);
            this.panStatus.Name = "panStatus";
            this.Helper.SetShowHelp(this.panStatus, true);
            this.panStatus.Size = new System.Drawing.Size(151, mEditMargin);
            this.panStatus.TabIndex = 2;
            // 
            // lMsgStat
            // 
            this.lMsgStat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lMsgStat.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lMsgStat.Location = new System.Drawing.Point(16, 0);
            this.lMsgStat.Name = "lMsgStat";
            this.lMsgStat.Size = new System.Drawing.Size(131, 16);
            this.lMsgStat.TabIndex = 1;
            this.lMsgStat.Text = "Status of last operation";
            this.lMsgStat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // picStat
            // 
            this.picStat.Dock = System.Windows.Forms.DockStyle.Left;
            this.picStat.Location = new System.Drawing.Point(0, 0);
            this.picStat.Name = "picStat";
            this.picStat.Size = new System.Drawing.Size(16, 16);
            this.picStat.TabIndex = 0;
            this.picStat.TabStop = false;
            // 
            // CheckBox1
            // 
            this.CheckBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CheckBox1.Checked = true;
            this.CheckBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CheckBox1.Enabled = false;
            this.CheckBox1.Location = new System.Drawing.Point(376, 8);
            this.CheckBox1.Name = "CheckBox1";
            this.CheckBox1.Size = new System.Drawing.Size(160, 16);
            this.CheckBox1.TabIndex = 0;
            this.CheckBox1.Text = "Show detailed results";
            // 
            // rtfTrace
            // 
            this.rtfTrace.DetectUrls = false;
            this.rtfTrace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtfTrace.Location = new System.Drawing.Point(0, 28);
            this.rtfTrace.Name = "rtfTrace";
            this.rtfTrace.ReadOnly = true;
            this.rtfTrace.Size = new System.Drawing.Size(537, 365);
            this.rtfTrace.TabIndex = 0;
            this.rtfTrace.Text = "Output from converter shown here";
            // 
            // tbTrace
            // 
            this.tbTrace.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.tcClearTrace,
            this.tcSaveTrace});
            this.tbTrace.ButtonSize = new System.Drawing.Size(23, 22);
            this.tbTrace.DropDownArrows = true;
            this.tbTrace.ImageList = this.ImageList1;
            this.tbTrace.Location = new System.Drawing.Point(0, 0);
            this.tbTrace.Name = "tbTrace";
            this.tbTrace.ShowToolTips = true;
            this.tbTrace.Size = new System.Drawing.Size(537, 28);
            this.tbTrace.TabIndex = 1;
            // 
            // tcClearTrace
            // 
            this.tcClearTrace.ImageIndex = 0;
            this.tcClearTrace.Tag = "Clear";
            this.tcClearTrace.ToolTipText = "Clear list";
            // 
            // tcSaveTrace
            // 
            this.tcSaveTrace.ImageIndex = 11;
            this.tcSaveTrace.Tag = "Save";
            // 
            // ImageList1
            // 
            this.ImageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.ImageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageList1.ImageStream")));
            this.ImageList1.TransparentColor = System.Drawing.Color.White;
            // 
            // tabJoin
            // 
            this.tabJoin.Controls.Add(this.chkDel);
            this.tabJoin.Controls.Add(this.chkAuto);
            this.tabJoin.Controls.Add(this.lvFiles);
            this.tabJoin.Controls.Add(this.tbJoin);
            this.tabJoin.Location = new System.Drawing.Point(4, 22);
            this.tabJoin.Name = "tabJoin";
            this.tabJoin.Size = new System.Drawing.Size(537, 393);
            this.tabJoin.TabIndex = 2;
            this.tabJoin.Text = "Join";
            // 
            // chkDel
            // 
            this.chkDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkDel.Location = new System.Drawing.Point(312, 7);
            this.chkDel.Name = "chkDel";
            this.chkDel.Size = new System.Drawing.Size(120, 16);
            this.chkDel.TabIndex = 2;
            this.chkDel.Text = "Delete after joining";
            // 
            // chkAuto
            // 
            this.chkAuto.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkAuto.Checked = true;
            this.chkAuto.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAuto.Location = new System.Drawing.Point(432, 7);
            this.chkAuto.Name = "chkAuto";
            this.chkAuto.Size = new System.Drawing.Size(114, 16);
            this.chkAuto.TabIndex = 2;
            this.chkAuto.Text = "Auto detect parts";
            // 
            // lvFiles
            // 
            this.lvFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ColumnHeader1});
            this.lvFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvFiles.FullRowSelect = true;
            this.lvFiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
            this.lvFiles.Location = new System.Drawing.Point(0, 42);
            this.lvFiles.Name = "lvFiles";
            this.lvFiles.Size = new System.Drawing.Size(537, 351);
            this.lvFiles.TabIndex = 1;
            this.lvFiles.View = System.Windows.Forms.View.Details;
            // 
            // ColumnHeader1
            // 
            this.ColumnHeader1.Width = 495;
            // 
            // tbJoin
            // 
            this.tbJoin.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.cSort,
            this.cRemove,
            this.cClear,
            this.cJoin,
            this.cOpen,
            this.cUp,
            this.cDn,
            this.cInfo});
            this.tbJoin.DropDownArrows = true;
            this.tbJoin.ImageList = this.ImageList1;
            this.tbJoin.Location = new System.Drawing.Point(0, 0);
            this.tbJoin.Name = "tbJoin";
            this.tbJoin.ShowToolTips = true;
            this.tbJoin.Size = new System.Drawing.Size(537, 42);
            this.tbJoin.TabIndex = 0;
            // 
            // cSort
            // 
            this.cSort.ImageIndex = 1;
            this.cSort.Tag = "Sort";
            this.cSort.ToolTipText = "Sort the list";
            // 
            // cRemove
            // 
            this.cRemove.ImageIndex = 5;
            this.cRemove.Tag = "Remove";
            this.cRemove.ToolTipText = "Remove the items from the list";
            // 
            // cClear
            // 
            this.cClear.ImageIndex = 0;
            this.cClear.Tag = "Clear";
            this.cClear.ToolTipText = "Clear list";
            // 
            // cJoin
            // 
            this.cJoin.ImageIndex = 3;
            this.cJoin.Tag = "Join";
            this.cJoin.ToolTipText = "Join files in the list";
            // 
            // cOpen
            // 
            this.cOpen.ImageIndex = 4;
            this.cOpen.Tag = "Open";
            this.cOpen.ToolTipText = "Select file to join";
            // 
            // cUp
            // 
            this.cUp.ImageIndex = 6;
            this.cUp.Tag = "Up";
            this.cUp.ToolTipText = "Move highlighted files up";
            // 
            // cDn
            // 
            this.cDn.ImageIndex = 7;
            this.cDn.Tag = "Dn";
            this.cDn.ToolTipText = "Move highlighted files down";
            // 
            // cInfo
            // 
            this.cInfo.ImageIndex = 10;
            this.cInfo.Tag = "Info";
            this.cInfo.ToolTipText = "Show information on files";
            // 
            // tabSplit
            // 
            this.tabSplit.Controls.Add(this.lSize);
            this.tabSplit.Controls.Add(this.Label6);
            this.tabSplit.Controls.Add(this.cSplitBrw);
            this.tabSplit.Controls.Add(this.tSplitName);
            this.tabSplit.Controls.Add(this.cSplit);
            this.tabSplit.Controls.Add(this.GroupBox1);
            this.tabSplit.Controls.Add(this.tFile2Split);
            this.tabSplit.Controls.Add(this.Label1);
            this.tabSplit.Controls.Add(this.Label7);
            this.tabSplit.Location = new System.Drawing.Point(4, 22);
            this.tabSplit.Name = "tabSplit";
            this.tabSplit.Size = new System.Drawing.Size(537, 393);
            this.tabSplit.TabIndex = 3;
            this.tabSplit.Text = "Split";
            // 
            // lSize
            // 
            this.lSize.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lSize.Location = new System.Drawing.Point(32, 262);
            this.lSize.Name = "lSize";
            this.lSize.Size = new System.Drawing.Size(136, 24);
            this.lSize.TabIndex = 5;
            this.lSize.Text = "0 kb";
            this.lSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Label6
            // 
            this.Label6.Location = new System.Drawing.Point(mEditMargin, 208);
            this.Label6.Name = "Label6";
            this.Label6.Size = new System.Drawing.Size(52, 32);
            this.Label6.TabIndex = 5;
            this.Label6.Text = "Name for split files";
            // 
            // cSplitBrw
            // 
            this.cSplitBrw.Enabled = false;
            this.cSplitBrw.Location = new System.Drawing.Point(424, 208);
            this.cSplitBrw.Name = "cSplitBrw";
            this.cSplitBrw.Size = new System.Drawing.Size(56, 22);
            this.cSplitBrw.TabIndex = 4;
            this.cSplitBrw.Text = "Browse";
            // 
            // tSplitName
            // 
            this.tSplitName.Location = new System.Drawing.Point(80, 208);
            this.tSplitName.Name = "tSplitName";
            this.tSplitName.Size = new System.Drawing.Size(328, mEditMargin);
            this.tSplitName.TabIndex = 3;
            this.tSplitName.Text = "";
            // 
            // cSplit
            // 
            this.cSplit.Enabled = false;
            this.cSplit.Location = new System.Drawing.Point(16, 296);
            this.cSplit.Name = "cSplit";
            this.cSplit.Size = new System.Drawing.Size(464, 32);
            this.cSplit.TabIndex = 2;
            this.cSplit.Text = "&Split the file";
            // 
            // GroupBox1
            // 
            this.GroupBox1.Controls.Add(this.cbSize);
            this.GroupBox1.Controls.Add(this.numSec);
            this.GroupBox1.Controls.Add(this.Label2);
            this.GroupBox1.Controls.Add(this.radTime);
            this.GroupBox1.Controls.Add(this.radPieces);
            this.GroupBox1.Controls.Add(this.radSize);
            this.GroupBox1.Controls.Add(this.Label3);
            this.GroupBox1.Controls.Add(this.Label4);
            this.GroupBox1.Controls.Add(this.numMin);
            this.GroupBox1.Controls.Add(this.numHr);
            this.GroupBox1.Controls.Add(this.numPcs);
            this.GroupBox1.Controls.Add(this.Label5);
            this.GroupBox1.Location = new System.Drawing.Point(8, 48);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(472, 144);
            this.GroupBox1.TabIndex = 1;
            this.GroupBox1.TabStop = false;
            this.GroupBox1.Text = "Select splitting method";
            // 
            // cbSize
            // 
            this.cbSize.Location = new System.Drawing.Point(128, 96);
            this.cbSize.Name = "cbSize";
            this.cbSize.Size = new System.Drawing.Size(72, 21);
            this.cbSize.Sorted = true;
            this.cbSize.TabIndex = 7;
            // 
            // numSec
            // 
            this.numSec.Location = new System.Drawing.Point(264, 24);
            this.numSec.Maximum = new System.Decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numSec.Name = "numSec";
            this.numSec.Size = new System.Drawing.Size(40, mEditMargin);
            this.numSec.TabIndex = 5;
            // 
            // Label2
            // 
            this.Label2.Location = new System.Drawing.Point(162, 27);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(16, 23);
            this.Label2.TabIndex = 2;
            this.Label2.Text = "hr";
            // 
            // radTime
            // 
            this.radTime.Checked = true;
            this.radTime.Location = new System.Drawing.Point(16, 24);
            this.radTime.Name = "radTime";
            this.radTime.TabIndex = 0;
            this.radTime.TabStop = true;
            this.radTime.Text = "Play Duration";
            // 
            // radPieces
            // 
            this.radPieces.Location = new System.Drawing.Point(16, 56);
            this.radPieces.Name = "radPieces";
            this.radPieces.TabIndex = 0;
            this.radPieces.Text = "Pieces";
            // 
            // radSize
            // 
            this.radSize.Location = new System.Drawing.Point(16, 96);
            this.radSize.Name = "radSize";
            this.radSize.TabIndex = 0;
            this.radSize.Text = "Size";
            // 
            // Label3
            // 
            this.Label3.Location = new System.Drawing.Point(235, 26);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(24, 23);
            this.Label3.TabIndex = 2;
            this.Label3.Text = "min";
            // 
            // Label4
            // 
            this.Label4.Location = new System.Drawing.Point(309, 27);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(35, 23);
            this.Label4.TabIndex = 2;
            this.Label4.Text = "sec";
            // 
            // numMin
            // 
            this.numMin.Location = new System.Drawing.Point(192, 24);
            this.numMin.Maximum = new System.Decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numMin.Name = "numMin";
            this.numMin.Size = new System.Drawing.Size(40, mEditMargin);
            this.numMin.TabIndex = 4;
            // 
            // numHr
            // 
            this.numHr.Location = new System.Drawing.Point(128, 24);
            this.numHr.Maximum = new System.Decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numHr.Name = "numHr";
            this.numHr.Size = new System.Drawing.Size(32, mEditMargin);
            this.numHr.TabIndex = 3;
            // 
            // numPcs
            // 
            this.numPcs.Location = new System.Drawing.Point(128, 56);
            this.numPcs.Maximum = new System.Decimal(new int[] {
            50,
            0,
            0,
            0});
            this.numPcs.Minimum = new System.Decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numPcs.Name = "numPcs";
            this.numPcs.Size = new System.Drawing.Size(40, mEditMargin);
            this.numPcs.TabIndex = 6;
            this.numPcs.Value = new System.Decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // Label5
            // 
            this.Label5.Location = new System.Drawing.Point(204, 102);
            this.Label5.Name = "Label5";
            this.Label5.Size = new System.Drawing.Size(35, 23);
            this.Label5.TabIndex = 2;
            this.Label5.Text = "kb";
            // 
            // tFile2Split
            // 
            this.tFile2Split.Location = new System.Drawing.Point(8, 16);
            this.tFile2Split.Name = "tFile2Split";
            this.tFile2Split.ReadOnly = true;
            this.tFile2Split.Size = new System.Drawing.Size(472, mEditMargin);
            this.tFile2Split.TabIndex = 0;
            this.tFile2Split.Text = "";
            // 
            // Label1
            // 
            this.Label1.Location = new System.Drawing.Point(176, 240);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(304, 48);
            this.Label1.TabIndex = 2;
            this.Label1.Text = "Note: The durations and file sizes may differ. This is because the logical bounda" +
                "ries of the peices may not co-incide with those inferred from the settings above" +
                ".";
            this.Label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Label7
            // 
            this.Label7.Location = new System.Drawing.Point(16, 244);
            this.Label7.Name = "Label7";
            this.Label7.Size = new System.Drawing.Size(160, 16);
            this.Label7.TabIndex = 5;
            this.Label7.Text = "Estimated file size";
            this.Label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panSegments
            // 
            this.panSegments.Controls.Add(this.lvPositions);
            this.panSegments.Dock = System.Windows.Forms.DockStyle.Right;
            this.panSegments.Location = new System.Drawing.Point(548, 0);
            this.panSegments.Name = "panSegments";
            this.panSegments.Size = new System.Drawing.Size(140, 419);
            this.panSegments.TabIndex = 6;
            // 
            // lvPositions
            // 
            this.lvPositions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colStart,
            this.colEnd});
            this.lvPositions.ContextMenu = this.SegMenu;
            this.lvPositions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvPositions.FullRowSelect = true;
            this.lvPositions.HideSelection = false;
            this.lvPositions.Location = new System.Drawing.Point(0, 0);
            this.lvPositions.Name = "lvPositions";
            this.lvPositions.Size = new System.Drawing.Size(140, 419);
            this.lvPositions.TabIndex = 4;
            this.lvPositions.View = System.Windows.Forms.View.Details;
            // 
            // colStart
            // 
            this.colStart.Text = "Start";
            this.colStart.Width = 67;
            // 
            // colEnd
            // 
            this.colEnd.Text = "End";
            this.colEnd.Width = 68;
            // 
            // SegMenu
            // 
            this.SegMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MenuItem10,
            this.MenuItem9,
            this.MenuItem11});
            // 
            // MenuItem10
            // 
            this.MenuItem10.Index = 0;
            this.MenuItem10.Text = "&Delete";
            // 
            // MenuItem9
            // 
            this.MenuItem9.Index = 1;
            this.MenuItem9.Text = "&Copy";
            // 
            // MenuItem11
            // 
            this.MenuItem11.Index = 2;
            this.MenuItem11.Text = "&Paste";
            // 
            // Splitter1
            // 
            this.Splitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this.Splitter1.Location = new System.Drawing.Point(545, 0);
            this.Splitter1.Name = "Splitter1";
            this.Splitter1.Size = new System.Drawing.Size(3, 419);
            this.Splitter1.TabIndex = 8;
            this.Splitter1.TabStop = false;
            // 
            // PanelFine
            // 
            this.PanelFine.Controls.Add(this.FineResolution);
            this.PanelFine.Controls.Add(this.Label9);
            this.PanelFine.Controls.Add(this.cEndFrRev);
            this.PanelFine.Controls.Add(this.cEndFrFwd);
            this.PanelFine.Controls.Add(this.cStrtFrFwd);
            this.PanelFine.Controls.Add(this.cStrtFrRev);
            this.PanelFine.Controls.Add(this.FineTuner);
            this.PanelFine.Controls.Add(this.panFineDesc);
            this.PanelFine.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelFine.Location = new System.Drawing.Point(0, 419);
            this.PanelFine.Name = "PanelFine";
            this.PanelFine.Size = new System.Drawing.Size(688, 32);
            this.PanelFine.TabIndex = 3;
            // 
            // FineResolution
            // 
            this.FineResolution.BackColor = System.Drawing.SystemColors.ControlDark;
            this.FineResolution.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.FineResolution.DockPadding.All = 2;
            this.FineResolution.Location = new System.Drawing.Point(200, 16);
            this.FineResolution.Maximum = 1F;
            this.FineResolution.Minimum = 0.01F;
            this.FineResolution.Name = "FineResolution";
            this.FineResolution.Size = new System.Drawing.Size(440, 16);
            this.FineResolution.TabIndex = 15;
            this.ToolTips.SetToolTip(this.FineResolution, "Please use the slider to set the granularity of the fine tuning arrow buttons");
            this.FineResolution.Value = 0.15F;
            // 
            // Label9
            // 
            this.Label9.BackColor = System.Drawing.SystemColors.ControlDark;
            this.Label9.Dock = System.Windows.Forms.DockStyle.Left;
            this.Label9.Location = new System.Drawing.Point(128, 16);
            this.Label9.Name = "Label9";
            this.Label9.Size = new System.Drawing.Size(72, 16);
            this.Label9.TabIndex = 16;
            this.Label9.Text = "  Granularity";
            this.Label9.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ToolTips.SetToolTip(this.Label9, "Please use the slider to set the granularity of the fine tuning arrow buttons");
            // 
            // cEndFrRev
            // 
            this.cEndFrRev.BackColor = System.Drawing.SystemColors.ControlDark;
            this.cEndFrRev.Dock = System.Windows.Forms.DockStyle.Right;
            this.cEndFrRev.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cEndFrRev.ImageIndex = 9;
            this.cEndFrRev.ImageList = this.ImageList1;
            this.cEndFrRev.Location = new System.Drawing.Point(640, 16);
            this.cEndFrRev.Name = "cEndFrRev";
            this.cEndFrRev.Size = new System.Drawing.Size(24, 16);
            this.cEndFrRev.TabIndex = 14;
            this.ToolTips.SetToolTip(this.cEndFrRev, "Move end point earlier");
            // 
            // cEndFrFwd
            // 
            this.cEndFrFwd.BackColor = System.Drawing.SystemColors.ControlDark;
            this.cEndFrFwd.Dock = System.Windows.Forms.DockStyle.Right;
            this.cEndFrFwd.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cEndFrFwd.ImageIndex = 8;
            this.cEndFrFwd.ImageList = this.ImageList1;
            this.cEndFrFwd.Location = new System.Drawing.Point(664, 16);
            this.cEndFrFwd.Name = "cEndFrFwd";
            this.cEndFrFwd.Size = new System.Drawing.Size(24, 16);
            this.cEndFrFwd.TabIndex = 13;
            this.ToolTips.SetToolTip(this.cEndFrFwd, "Move end point later");
            // 
            // cStrtFrFwd
            // 
            this.cStrtFrFwd.BackColor = System.Drawing.SystemColors.ControlDark;
            this.cStrtFrFwd.Dock = System.Windows.Forms.DockStyle.Left;
            this.cStrtFrFwd.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cStrtFrFwd.ImageIndex = 8;
            this.cStrtFrFwd.ImageList = this.ImageList1;
            this.cStrtFrFwd.Location = new System.Drawing.Point(104, 16);
            this.cStrtFrFwd.Name = "cStrtFrFwd";
            this.cStrtFrFwd.Size = new System.Drawing.Size(24, 16);
            this.cStrtFrFwd.TabIndex = 12;
            this.ToolTips.SetToolTip(this.cStrtFrFwd, "Move starting point later");
            // 
            // cStrtFrRev
            // 
            this.cStrtFrRev.BackColor = System.Drawing.SystemColors.ControlDark;
            this.cStrtFrRev.Dock = System.Windows.Forms.DockStyle.Left;
            this.cStrtFrRev.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cStrtFrRev.ImageIndex = 9;
            this.cStrtFrRev.ImageList = this.ImageList1;
            this.cStrtFrRev.Location = new System.Drawing.Point(80, 16);
            this.cStrtFrRev.Name = "cStrtFrRev";
            this.cStrtFrRev.Size = new System.Drawing.Size(24, 16);
            this.cStrtFrRev.TabIndex = 11;
            this.ToolTips.SetToolTip(this.cStrtFrRev, "Move starting point earlier");
            // 
            // FineTuner
            // 
            this.FineTuner.BackColor = System.Drawing.SystemColors.Control;
            this.FineTuner.Dock = System.Windows.Forms.DockStyle.Top;
            this.FineTuner.DockPadding.All = 2;
            this.FineTuner.LeftValue = 0;
            this.FineTuner.Location = new System.Drawing.Point(80, 0);
            this.FineTuner.Maximum = 100;
            this.FineTuner.Minimum = 0;
            this.FineTuner.Name = "FineTuner";
            this.FineTuner.RightValue = 0;
            this.FineTuner.Size = new System.Drawing.Size(608, 16);
            this.FineTuner.TabIndex = 10;
            // 
            // panFineDesc
            // 
            this.panFineDesc.Controls.Add(this.Label10);
            this.panFineDesc.Controls.Add(this.Label8);
            this.panFineDesc.Dock = System.Windows.Forms.DockStyle.Left;
            this.panFineDesc.Location = new System.Drawing.Point(0, 0);
            this.panFineDesc.Name = "panFineDesc";
            this.panFineDesc.Size = new System.Drawing.Size(80, 32);
            this.panFineDesc.TabIndex = 17;
            // 
            // Label10
            // 
            this.Label10.BackColor = System.Drawing.SystemColors.ControlDark;
            this.Label10.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Label10.Location = new System.Drawing.Point(0, 16);
            this.Label10.Name = "Label10";
            this.Label10.Size = new System.Drawing.Size(80, 16);
            this.Label10.TabIndex = 1;
            this.Label10.Text = "Finer Still";
            this.Label10.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ToolTips.SetToolTip(this.Label10, "Finer adjustment; set granularity through the slider");
            // 
            // Label8
            // 
            this.Label8.BackColor = System.Drawing.SystemColors.Control;
            this.Label8.Dock = System.Windows.Forms.DockStyle.Top;
            this.Label8.Location = new System.Drawing.Point(0, 0);
            this.Label8.Name = "Label8";
            this.Label8.Size = new System.Drawing.Size(80, 16);
            this.Label8.TabIndex = 0;
            this.Label8.Text = "% Adjustment";
            this.Label8.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ToolTips.SetToolTip(this.Label8, "Fine adjustment as a %age of selection");
            // 
            // frmMain
            // 
            this.AllowDrop = true;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(688, 473);
            this.Controls.Add(this.mainTabs);
            this.Controls.Add(this.Splitter1);
            this.Controls.Add(this.panSegments);
            this.Controls.Add(this.PanelFine);
            this.Controls.Add(this.statBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Menu = this.MainMenu1;
            this.MinimumSize = new System.Drawing.Size(540, 435);
            this.Name = "frmMain";
            this.Text = "Movica";
            ((System.ComponentModel.ISupportInitialize)(this.statMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statPos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statDur)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statStrt)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statEnd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Debugs)).EndInit();
            this.mainTabs.ResumeLayout(false);
            this.tabPlayer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mPlayer)).EndInit();
            this.tabTrace.ResumeLayout(false);
            this.panStatus.ResumeLayout(false);
            this.tabJoin.ResumeLayout(false);
            this.tabSplit.ResumeLayout(false);
            this.GroupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numSec)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHr)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPcs)).EndInit();
            this.panSegments.ResumeLayout(false);
            this.PanelFine.ResumeLayout(false);
            this.panFineDesc.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        
    }
}

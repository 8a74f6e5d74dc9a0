/*
 * Holds the form's child controls and components behind properties that detach and attach event
 * handlers whenever a control reference is assigned. Each setter runs locked on the form instance:
 * it first removes this form's handlers from the control it currently holds, then stores the new
 * reference, then adds the same handlers to the new control. Repeated assignment through these
 * setters therefore leaves at most one subscription per handler. Several controls share one
 * handler, and that handler receives the raising control as sender. For controls with no handler
 * listed, the setter only stores the reference.
 */
using System;
using System.Windows.Forms;
namespace Editor
{
    public partial class frmMain : System.Windows.Forms.Form
    {

        #region "Controls"
        /// <summary>
        /// cSort is a toolbar button, and ToolBarButton raises no Click event of its own. Presses
        /// are reported through the owning ToolBar's ButtonClick event, so this setter has nothing
        /// to wire and only stores the reference.
        /// </summary>
        internal virtual System.Windows.Forms.ToolBarButton cSort
        {
            // The getter reads the backing field without the lock the setter takes. It returns
            // whatever reference the latest completed assignment stored, or null before the first
            // assignment.
            get { return _cSort; }
            // Synchronized on an instance member makes the runtime lock the form object itself for
            // the whole setter. Because every setter here locks the same object, two assignments
            // on one form cannot interleave their detach, store and attach steps.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // Both null checks enclose no statements, so for this button the setter comes down
                // to storing the value. They keep the same shape as the setters further down that
                // do detach and attach handlers.
                if (_cSort != null)
                {
                }
                // Assigning null is accepted and simply leaves the property null. No handlers were
                // subscribed, so there is nothing to clean up on the old button.
                _cSort = value;
                if (_cSort != null)
                {
                }
            }
        }

        /// <summary>
        /// cJoin follows the same toolbar-button pattern as cSort. Its presses arrive through the
        /// toolbar rather than the button, and this setter wires nothing.
        /// </summary>
        internal virtual System.Windows.Forms.ToolBarButton cJoin
        {
            get { return _cJoin; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cJoin != null)
                {
                }
                _cJoin = value;
                if (_cJoin != null)
                {
                }
            }
        }

        /// <summary>
        /// cClear is another toolbar button with no event wiring here. Replacing it only swaps the
        /// stored reference.
        /// </summary>
        internal virtual System.Windows.Forms.ToolBarButton cClear
        {
            get { return _cClear; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cClear != null)
                {
                }
                _cClear = value;
                if (_cClear != null)
                {
                }
            }
        }

        /// <summary>
        /// cRemove is handled like the other toolbar buttons: the setter stores the reference and
        /// subscribes to nothing.
        /// </summary>
        internal virtual System.Windows.Forms.ToolBarButton cRemove
        {
            get { return _cRemove; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cRemove != null)
                {
                }
                _cRemove = value;
                if (_cRemove != null)
                {
                }
            }
        }

        /// <summary>
        /// chkAuto is a check box whose setter hooks none of its events. Toggling it runs no
        /// handler through this property, so any use of its state has to read the control's Checked
        /// value.
        /// </summary>
        internal virtual System.Windows.Forms.CheckBox chkAuto
        {
            get { return _chkAuto; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_chkAuto != null)
                {
                }
                _chkAuto = value;
                if (_chkAuto != null)
                {
                }
            }
        }

        /// <summary>
        /// cOpen is a toolbar button with no event of its own to hook. The setter only keeps the
        /// reference.
        /// </summary>
        internal virtual System.Windows.Forms.ToolBarButton cOpen
        {
            get { return _cOpen; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cOpen != null)
                {
                }
                _cOpen = value;
                if (_cOpen != null)
                {
                }
            }
        }

        /// <summary>
        /// The file list view is wired to the handler pair lvPositions_GotFocus and
        /// lvPositions_KeyUp. That method pair therefore reacts to focus arriving on, and keys
        /// being released in, this list.
        /// </summary>
        internal virtual System.Windows.Forms.ListView lvFiles
        {
            get { return _lvFiles; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // The old list view is unhooked before the field is overwritten. Once the
                // reference is replaced, the old control could no longer be reached to remove the
                // handlers, and it would keep calling into this form.
                if (_lvFiles != null)
                {
                    // Removal with a freshly created delegate works because delegate equality
                    // compares target and method. This new EventHandler matches the one added
                    // earlier for the same form instance. If the old control never had the
                    // handler, the removal does nothing and raises no error.
                    _lvFiles.GotFocus -= new System.EventHandler(lvPositions_GotFocus);
                    _lvFiles.KeyUp -= new System.Windows.Forms.KeyEventHandler(lvPositions_KeyUp);
                }
                // Worked case: assigning the same ListView twice first removes both handlers, then
                // stores the same reference, then adds them back. The result is exactly one
                // GotFocus and one KeyUp subscription, not two.
                _lvFiles = value;
                if (_lvFiles != null)
                {
                    // GotFocus fires when the list receives keyboard focus. KeyUp fires after a
                    // key is released while the list holds focus.
                    _lvFiles.GotFocus += new System.EventHandler(lvPositions_GotFocus);
                    _lvFiles.KeyUp += new System.Windows.Forms.KeyEventHandler(lvPositions_KeyUp);
                }
            }
        }

        /// <summary>
        /// ColumnHeader1 is a list view column header, a component with no events wired here. The
        /// setter only stores it.
        /// </summary>
        internal virtual System.Windows.Forms.ColumnHeader ColumnHeader1
        {
            get { return _ColumnHeader1; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_ColumnHeader1 != null)
                {
                }
                _ColumnHeader1 = value;
                if (_ColumnHeader1 != null)
                {
                }
            }
        }

        /// <summary>
        /// ImageList1 is an image collection component. Nothing subscribes to it, so replacing it
        /// only changes the stored reference.
        /// </summary>
        internal virtual System.Windows.Forms.ImageList ImageList1
        {
            get { return _ImageList1; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_ImageList1 != null)
                {
                }
                _ImageList1 = value;
                if (_ImageList1 != null)
                {
                }
            }
        }

        /// <summary>
        /// MenuItem4 gets no Click handler from this setter. Selecting it runs nothing from this
        /// form through this property.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem MenuItem4
        {
            get { return _MenuItem4; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_MenuItem4 != null)
                {
                }
                _MenuItem4 = value;
                if (_MenuItem4 != null)
                {
                }
            }
        }

        /// <summary>
        /// MenuItem5, like MenuItem4, is stored without any event subscription.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem MenuItem5
        {
            get { return _MenuItem5; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_MenuItem5 != null)
                {
                }
                _MenuItem5 = value;
                if (_MenuItem5 != null)
                {
                }
            }
        }

        /// <summary>
        /// mnuSaveX routes its Click to mnuSaveX_Click. The handler is removed from the previous
        /// item before the new one is stored, so only the current item triggers it through this
        /// property.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem mnuSaveX
        {
            get { return _mnuSaveX; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_mnuSaveX != null)
                {
                    // The unsubscription uses the same method as the later subscription. If either
                    // side changes to another method, the old item keeps its handler.
                    _mnuSaveX.Click -= new System.EventHandler(mnuSaveX_Click);
                }
                _mnuSaveX = value;
                if (_mnuSaveX != null)
                {
                    _mnuSaveX.Click += new System.EventHandler(mnuSaveX_Click);
                }
            }
        }

        /// <summary>
        /// Debugs is a status bar panel. It has no handler wiring, so the setter just holds the
        /// reference.
        /// </summary>
        internal virtual System.Windows.Forms.StatusBarPanel Debugs
        {
            get { return _Debugs; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Debugs != null)
                {
                }
                _Debugs = value;
                if (_Debugs != null)
                {
                }
            }
        }

        /// <summary>
        /// MenuItem6 is the only control here wired to MenuItem6_Click. Replacing the item moves
        /// that subscription to the new instance.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem MenuItem6
        {
            get { return _MenuItem6; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_MenuItem6 != null)
                {
                    _MenuItem6.Click -= new System.EventHandler(MenuItem6_Click);
                }
                _MenuItem6 = value;
                if (_MenuItem6 != null)
                {
                    _MenuItem6.Click += new System.EventHandler(MenuItem6_Click);
                }
            }
        }

        /// <summary>
        /// mnuHelp raises mnuHelp_Click on Click. The old item is detached first so a replaced menu
        /// item stops triggering it.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem mnuHelp
        {
            get { return _mnuHelp; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_mnuHelp != null)
                {
                    _mnuHelp.Click -= new System.EventHandler(mnuHelp_Click);
                }
                _mnuHelp = value;
                if (_mnuHelp != null)
                {
                    _mnuHelp.Click += new System.EventHandler(mnuHelp_Click);
                }
            }
        }

        /// <summary>
        /// Splitter1 is stored without subscriptions. Any resizing it does needs no handler from
        /// this setter.
        /// </summary>
        internal virtual System.Windows.Forms.Splitter Splitter1
        {
            get { return _Splitter1; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Splitter1 != null)
                {
                }
                _Splitter1 = value;
                if (_Splitter1 != null)
                {
                }
            }
        }

        /// <summary>
        /// MenuItem7 has no Click handler attached here, so the setter only records the reference.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem MenuItem7
        {
            get { return _MenuItem7; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_MenuItem7 != null)
                {
                }
                _MenuItem7 = value;
                if (_MenuItem7 != null)
                {
                }
            }
        }

        /// <summary>
        /// mnuPlaySel is wired to mnuPlaySel_Click, and mnuPlayUns is wired to the same method.
        /// That handler can be entered from either item and receives the clicked item as sender.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem mnuPlaySel
        {
            get { return _mnuPlaySel; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_mnuPlaySel != null)
                {
                    _mnuPlaySel.Click -= new System.EventHandler(mnuPlaySel_Click);
                }
                _mnuPlaySel = value;
                if (_mnuPlaySel != null)
                {
                    _mnuPlaySel.Click += new System.EventHandler(mnuPlaySel_Click);
                }
            }
        }

        /// <summary>
        /// Timer is a Windows Forms timer, so Timer_Tick runs on the thread that owns the form,
        /// between other UI events. It only fires while the timer is enabled, at its Interval.
        /// </summary>
        internal virtual System.Windows.Forms.Timer Timer
        {
            get { return _Timer; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Timer != null)
                {
                    // Detaching before replacement matters here. A replaced timer that was still
                    // enabled would otherwise keep invoking Timer_Tick on this form.
                    _Timer.Tick -= new System.EventHandler(Timer_Tick);
                }
                _Timer = value;
                if (_Timer != null)
                {
                    _Timer.Tick += new System.EventHandler(Timer_Tick);
                }
            }
        }

        /// <summary>
        /// mnuPlayUns shares mnuPlaySel_Click with mnuPlaySel. Both items reach one method, which
        /// can tell them apart only through the sender argument.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem mnuPlayUns
        {
            get { return _mnuPlayUns; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_mnuPlayUns != null)
                {
                    // The removal names mnuPlaySel_Click to match the subscription below. It only
                    // detaches that handler from this item and leaves mnuPlaySel's own
                    // subscription in place.
                    _mnuPlayUns.Click -= new System.EventHandler(mnuPlaySel_Click);
                }
                _mnuPlayUns = value;
                if (_mnuPlayUns != null)
                {
                    _mnuPlayUns.Click += new System.EventHandler(mnuPlaySel_Click);
                }
            }
        }

        /// <summary>
        /// MenuItem8 is stored without a Click subscription.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem MenuItem8
        {
            get { return _MenuItem8; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_MenuItem8 != null)
                {
                }
                _MenuItem8 = value;
                if (_MenuItem8 != null)
                {
                }
            }
        }

        /// <summary>
        /// mnuTestSeg routes its Click to mnuTestSeg_Click. As with the other menu items, the old
        /// item is detached before the new one is hooked.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem mnuTestSeg
        {
            get { return _mnuTestSeg; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_mnuTestSeg != null)
                {
                    _mnuTestSeg.Click -= new System.EventHandler(mnuTestSeg_Click);
                }
                _mnuTestSeg = value;
                if (_mnuTestSeg != null)
                {
                    _mnuTestSeg.Click += new System.EventHandler(mnuTestSeg_Click);
                }
            }
        }

        /// <summary>
        /// SegMenu is a context menu whose Popup event fires just before the menu is shown. Because
        /// of that timing, SegMenu_Popup runs each time the menu opens and can adjust its items
        /// first.
        /// </summary>
        internal virtual System.Windows.Forms.ContextMenu SegMenu
        {
            get { return _SegMenu; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_SegMenu != null)
                {
                    // Removing Popup from the old menu keeps a discarded context menu from calling
                    // SegMenu_Popup if it is still shown somewhere.
                    _SegMenu.Popup -= new System.EventHandler(SegMenu_Popup);
                }
                _SegMenu = value;
                if (_SegMenu != null)
                {
                    _SegMenu.Popup += new System.EventHandler(SegMenu_Popup);
                }
            }
        }

        /// <summary>
        /// MenuItem9 has its own handler, MenuItem9_Click, shared with no other control here.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem MenuItem9
        {
            get { return _MenuItem9; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_MenuItem9 != null)
                {
                    _MenuItem9.Click -= new System.EventHandler(MenuItem9_Click);
                }
                _MenuItem9 = value;
                if (_MenuItem9 != null)
                {
                    _MenuItem9.Click += new System.EventHandler(MenuItem9_Click);
                }
            }
        }

        /// <summary>
        /// MenuItem10 is wired one-to-one to MenuItem10_Click.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem MenuItem10
        {
            get { return _MenuItem10; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_MenuItem10 != null)
                {
                    _MenuItem10.Click -= new System.EventHandler(MenuItem10_Click);
                }
                _MenuItem10 = value;
                if (_MenuItem10 != null)
                {
                    _MenuItem10.Click += new System.EventHandler(MenuItem10_Click);
                }
            }
        }

        /// <summary>
        /// MenuItem11 is wired one-to-one to MenuItem11_Click, using the same detach, store, attach
        /// order.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem MenuItem11
        {
            get { return _MenuItem11; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_MenuItem11 != null)
                {
                    _MenuItem11.Click -= new System.EventHandler(MenuItem11_Click);
                }
                _MenuItem11 = value;
                if (_MenuItem11 != null)
                {
                    _MenuItem11.Click += new System.EventHandler(MenuItem11_Click);
                }
            }
        }

        /// <summary>
        /// Helper is a HelpProvider component. It raises nothing this form handles, so its setter
        /// only stores the reference.
        /// </summary>
        internal virtual System.Windows.Forms.HelpProvider Helper
        {
            get { return _Helper; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Helper != null)
                {
                }
                _Helper = value;
                if (_Helper != null)
                {
                }
            }
        }

        /// <summary>
        /// MPcontrols is a ucMPcontrols user control exposing three custom events whose delegate
        /// types are nested in ucMPcontrols. The form handles the slider moving, the volume
        /// changing and a button press through one method each.
        /// </summary>
        internal virtual ucMPcontrols MPcontrols
        {
            get { return _MPcontrols; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_MPcontrols != null)
                {
                    // All three events are removed before the reference changes and added again
                    // afterwards. Any event added to this pairing needs a matching removal here,
                    // or a replaced control keeps calling the form.
                    _MPcontrols.SliderMoved -= new ucMPcontrols.SliderMovedEventHandler(Mpcontrols_SliderMoved);
                    _MPcontrols.VolumeChanged -= new ucMPcontrols.VolumeChangedEventHandler(Mpcontrols_VolumeChanged);
                    _MPcontrols.ButtonPress -= new ucMPcontrols.ButtonPressEventHandler(Mpcontrols_ButtonPress);
                }
                _MPcontrols = value;
                if (_MPcontrols != null)
                {
                    // The handlers are added in the same order they were removed. Each event gets
                    // exactly one subscription to this form after any number of assignments.
                    _MPcontrols.SliderMoved += new ucMPcontrols.SliderMovedEventHandler(Mpcontrols_SliderMoved);
                    _MPcontrols.VolumeChanged += new ucMPcontrols.VolumeChangedEventHandler(Mpcontrols_VolumeChanged);
                    _MPcontrols.ButtonPress += new ucMPcontrols.ButtonPressEventHandler(Mpcontrols_ButtonPress);
                }
            }
        }

        /// <summary>
        /// chkDel is a check box with no events hooked by this setter. Its checked state is only
        /// available by reading the control.
        /// </summary>
        internal virtual System.Windows.Forms.CheckBox chkDel
        {
            get { return _chkDel; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_chkDel != null)
                {
                }
                _chkDel = value;
                if (_chkDel != null)
                {
                }
            }
        }

        /// <summary>
        /// mnuCheckUpdate invokes mnuCheckUpdate_Click on Click. The old item is detached first so
        /// that only the current item is linked to it.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem mnuCheckUpdate
        {
            get { return _mnuCheckUpdate; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_mnuCheckUpdate != null)
                {
                    _mnuCheckUpdate.Click -= new System.EventHandler(mnuCheckUpdate_Click);
                }
                _mnuCheckUpdate = value;
                if (_mnuCheckUpdate != null)
                {
                    _mnuCheckUpdate.Click += new System.EventHandler(mnuCheckUpdate_Click);
                }
            }
        }

        /// <summary>
        /// tabSplit is a tab page stored without subscriptions. Switching to it triggers nothing
        /// through this property.
        /// </summary>
        internal virtual System.Windows.Forms.TabPage tabSplit
        {
            get { return _tabSplit; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_tabSplit != null)
                {
                }
                _tabSplit = value;
                if (_tabSplit != null)
                {
                }
            }
        }

        /// <summary>
        /// GroupBox1 is a container with no events hooked here.
        /// </summary>
        internal virtual System.Windows.Forms.GroupBox GroupBox1
        {
            get { return _GroupBox1; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_GroupBox1 != null)
                {
                }
                _GroupBox1 = value;
                if (_GroupBox1 != null)
                {
                }
            }
        }

        /// <summary>
        /// radTime, radPieces and radSize all report CheckedChanged to radTime_CheckedChanged. The
        /// handler can be entered from any of the three and receives the changed button as sender.
        /// </summary>
        internal virtual System.Windows.Forms.RadioButton radTime
        {
            get { return _radTime; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_radTime != null)
                {
                    // CheckedChanged fires when a button becomes checked and also when it becomes
                    // unchecked. If two of these buttons share a container with AutoCheck on, a
                    // single selection change runs the shared handler twice, once per button.
                    _radTime.CheckedChanged -= new System.EventHandler(radTime_CheckedChanged);
                }
                _radTime = value;
                if (_radTime != null)
                {
                    _radTime.CheckedChanged += new System.EventHandler(radTime_CheckedChanged);
                }
            }
        }

        /// <summary>
        /// radPieces is wired to the shared radTime_CheckedChanged handler rather than one of its
        /// own.
        /// </summary>
        internal virtual System.Windows.Forms.RadioButton radPieces
        {
            get { return _radPieces; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_radPieces != null)
                {
                    _radPieces.CheckedChanged -= new System.EventHandler(radTime_CheckedChanged);
                }
                _radPieces = value;
                if (_radPieces != null)
                {
                    _radPieces.CheckedChanged += new System.EventHandler(radTime_CheckedChanged);
                }
            }
        }

        /// <summary>
        /// radSize is the third button feeding radTime_CheckedChanged. Detaching and re-attaching
        /// only touches this button's subscription.
        /// </summary>
        internal virtual System.Windows.Forms.RadioButton radSize
        {
            get { return _radSize; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_radSize != null)
                {
                    _radSize.CheckedChanged -= new System.EventHandler(radTime_CheckedChanged);
                }
                _radSize = value;
                if (_radSize != null)
                {
                    _radSize.CheckedChanged += new System.EventHandler(radTime_CheckedChanged);
                }
            }
        }

        /// <summary>
        /// cSplit runs cSplit_Click when pressed. The handler moves with the reference if the
        /// button is replaced.
        /// </summary>
        internal virtual System.Windows.Forms.Button cSplit
        {
            get { return _cSplit; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cSplit != null)
                {
                    _cSplit.Click -= new System.EventHandler(cSplit_Click);
                }
                _cSplit = value;
                if (_cSplit != null)
                {
                    _cSplit.Click += new System.EventHandler(cSplit_Click);
                }
            }
        }

        /// <summary>
        /// Label1 is a static label with no subscriptions.
        /// </summary>
        internal virtual System.Windows.Forms.Label Label1
        {
            get { return _Label1; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label1 != null)
                {
                }
                _Label1 = value;
                if (_Label1 != null)
                {
                }
            }
        }

        /// <summary>
        /// Label2 is stored without event wiring.
        /// </summary>
        internal virtual System.Windows.Forms.Label Label2
        {
            get { return _Label2; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label2 != null)
                {
                }
                _Label2 = value;
                if (_Label2 != null)
                {
                }
            }
        }

        /// <summary>
        /// Label3 is stored without event wiring.
        /// </summary>
        internal virtual System.Windows.Forms.Label Label3
        {
            get { return _Label3; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label3 != null)
                {
                }
                _Label3 = value;
                if (_Label3 != null)
                {
                }
            }
        }

        /// <summary>
        /// Label4 is stored without event wiring.
        /// </summary>
        internal virtual System.Windows.Forms.Label Label4
        {
            get { return _Label4; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label4 != null)
                {
                }
                _Label4 = value;
                if (_Label4 != null)
                {
                }
            }
        }

        /// <summary>
        /// numSec, numMin, numHr and numPcs all share two handlers: numHr_ValueChanged for value
        /// changes and numPick_Enter for gaining focus. Which box raised an event is known only
        /// from the sender.
        /// </summary>
        internal virtual System.Windows.Forms.NumericUpDown numSec
        {
            get { return _numSec; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_numSec != null)
                {
                    // ValueChanged also fires when Value is set from code, not only from user
                    // input. Code inside numHr_ValueChanged that sets one of these four boxes will
                    // therefore re-enter the same handler.
                    _numSec.ValueChanged -= new System.EventHandler(numHr_ValueChanged);
                    _numSec.Enter -= new System.EventHandler(numPick_Enter);
                }
                _numSec = value;
                if (_numSec != null)
                {
                    // Enter fires when the box becomes the active control of the form, for example
                    // by tabbing or clicking into it, and reaches numPick_Enter.
                    _numSec.ValueChanged += new System.EventHandler(numHr_ValueChanged);
                    _numSec.Enter += new System.EventHandler(numPick_Enter);
                }
            }
        }

        /// <summary>
        /// numMin uses the same two shared handlers as numSec. Assigning it re-subscribes only this
        /// box.
        /// </summary>
        internal virtual System.Windows.Forms.NumericUpDown numMin
        {
            get { return _numMin; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_numMin != null)
                {
                    _numMin.ValueChanged -= new System.EventHandler(numHr_ValueChanged);
                    _numMin.Enter -= new System.EventHandler(numPick_Enter);
                }
                _numMin = value;
                if (_numMin != null)
                {
                    _numMin.ValueChanged += new System.EventHandler(numHr_ValueChanged);
                    _numMin.Enter += new System.EventHandler(numPick_Enter);
                }
            }
        }

        /// <summary>
        /// numHr is one of four boxes feeding numHr_ValueChanged, not the only one.
        /// </summary>
        internal virtual System.Windows.Forms.NumericUpDown numHr
        {
            get { return _numHr; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_numHr != null)
                {
                    _numHr.ValueChanged -= new System.EventHandler(numHr_ValueChanged);
                    _numHr.Enter -= new System.EventHandler(numPick_Enter);
                }
                _numHr = value;
                if (_numHr != null)
                {
                    _numHr.ValueChanged += new System.EventHandler(numHr_ValueChanged);
                    _numHr.Enter += new System.EventHandler(numPick_Enter);
                }
            }
        }

        /// <summary>
        /// numPcs also feeds numHr_ValueChanged and numPick_Enter. A change to its value runs the
        /// same method as a change to the time fields.
        /// </summary>
        internal virtual System.Windows.Forms.NumericUpDown numPcs
        {
            get { return _numPcs; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_numPcs != null)
                {
                    _numPcs.ValueChanged -= new System.EventHandler(numHr_ValueChanged);
                    _numPcs.Enter -= new System.EventHandler(numPick_Enter);
                }
                _numPcs = value;
                if (_numPcs != null)
                {
                    _numPcs.ValueChanged += new System.EventHandler(numHr_ValueChanged);
                    _numPcs.Enter += new System.EventHandler(numPick_Enter);
                }
            }
        }

        /// <summary>
        /// Label5 has no event subscriptions.
        /// </summary>
        internal virtual System.Windows.Forms.Label Label5
        {
            get { return _Label5; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label5 != null)
                {
                }
                _Label5 = value;
                if (_Label5 != null)
                {
                }
            }
        }

        /// <summary>
        /// cbSize forwards TextChanged to cbSize_TextChanged and Enter to cbSize_Enter. TextChanged
        /// fires on typing and on choosing a list item, and also when Text is set from code.
        /// </summary>
        internal virtual System.Windows.Forms.ComboBox cbSize
        {
            get { return _cbSize; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cbSize != null)
                {
                    // Both events are removed from the old combo box before the field changes.
                    // This keeps the removals in step with the two additions below.
                    _cbSize.TextChanged -= new System.EventHandler(cbSize_TextChanged);
                    _cbSize.Enter -= new System.EventHandler(cbSize_Enter);
                }
                _cbSize = value;
                if (_cbSize != null)
                {
                    _cbSize.TextChanged += new System.EventHandler(cbSize_TextChanged);
                    _cbSize.Enter += new System.EventHandler(cbSize_Enter);
                }
            }
        }

        /// <summary>
        /// tFile2Split is a text box with no handlers. Its text is only used when read by other
        /// code.
        /// </summary>
        internal virtual System.Windows.Forms.TextBox tFile2Split
        {
            get { return _tFile2Split; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_tFile2Split != null)
                {
                }
                _tFile2Split = value;
                if (_tFile2Split != null)
                {
                }
            }
        }

        /// <summary>
        /// Label6 has no event subscriptions.
        /// </summary>
        internal virtual System.Windows.Forms.Label Label6
        {
            get { return _Label6; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label6 != null)
                {
                }
                _Label6 = value;
                if (_Label6 != null)
                {
                }
            }
        }

        /// <summary>
        /// tSplitName is a text box stored without any event wiring.
        /// </summary>
        internal virtual System.Windows.Forms.TextBox tSplitName
        {
            get { return _tSplitName; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_tSplitName != null)
                {
                }
                _tSplitName = value;
                if (_tSplitName != null)
                {
                }
            }
        }

        /// <summary>
        /// cSplitBrw runs cSplitBrw_Click on Click. It is detached from a replaced button first.
        /// </summary>
        internal virtual System.Windows.Forms.Button cSplitBrw
        {
            get { return _cSplitBrw; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cSplitBrw != null)
                {
                    _cSplitBrw.Click -= new System.EventHandler(cSplitBrw_Click);
                }
                _cSplitBrw = value;
                if (_cSplitBrw != null)
                {
                    _cSplitBrw.Click += new System.EventHandler(cSplitBrw_Click);
                }
            }
        }

        /// <summary>
        /// Label7 has no event subscriptions.
        /// </summary>
        internal virtual System.Windows.Forms.Label Label7
        {
            get { return _Label7; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label7 != null)
                {
                }
                _Label7 = value;
                if (_Label7 != null)
                {
                }
            }
        }

        /// <summary>
        /// cUp is a toolbar button. Like the others, its presses come through the toolbar, so the
        /// setter only stores it.
        /// </summary>
        internal virtual System.Windows.Forms.ToolBarButton cUp
        {
            get { return _cUp; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cUp != null)
                {
                }
                _cUp = value;
                if (_cUp != null)
                {
                }
            }
        }

        /// <summary>
        /// cDn is stored the same way as cUp, with no event wiring.
        /// </summary>
        internal virtual System.Windows.Forms.ToolBarButton cDn
        {
            get { return _cDn; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cDn != null)
                {
                }
                _cDn = value;
                if (_cDn != null)
                {
                }
            }
        }

        /// <summary>
        /// PanelFine is a panel stored without subscriptions.
        /// </summary>
        internal virtual System.Windows.Forms.Panel PanelFine
        {
            get { return _PanelFine; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_PanelFine != null)
                {
                }
                _PanelFine = value;
                if (_PanelFine != null)
                {
                }
            }
        }

        /// <summary>
        /// FineTuner is an Editor.DoubleSlider. SliderChanged uses a delegate declared directly in
        /// the Editor namespace, while MouseUp uses a delegate nested in DoubleSlider. Because of
        /// that nested type, the MouseUp hooked here is DoubleSlider's own event, with its own
        /// signature, rather than the standard mouse handler type.
        /// </summary>
        internal virtual Editor.DoubleSlider FineTuner
        {
            get { return _FineTuner; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_FineTuner != null)
                {
                    // Both subscriptions are removed from the old slider before the reference
                    // changes. Otherwise a replaced slider would keep driving
                    // FineTuner_SliderChanged and FineTuner_MouseUp.
                    _FineTuner.SliderChanged -= new Editor.SliderChangedEventHandler(FineTuner_SliderChanged);
                    _FineTuner.MouseUp -= new Editor.DoubleSlider.MouseUpEventHandler(FineTuner_MouseUp);
                }
                _FineTuner = value;
                if (_FineTuner != null)
                {
                    // After this assignment each of the two handlers has one subscription on the
                    // current slider, even if the same slider is assigned again.
                    _FineTuner.SliderChanged += new Editor.SliderChangedEventHandler(FineTuner_SliderChanged);
                    _FineTuner.MouseUp += new Editor.DoubleSlider.MouseUpEventHandler(FineTuner_MouseUp);
                }
            }
        }

        /// <summary>
        /// cStrtFrRev, cStrtFrFwd, cEndFrFwd and cEndFrRev each have a distinct Click handler. None
        /// of the four shares a method with another.
        /// </summary>
        internal virtual System.Windows.Forms.Button cStrtFrRev
        {
            get { return _cStrtFrRev; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cStrtFrRev != null)
                {
                    _cStrtFrRev.Click -= new System.EventHandler(cStrtFrRev_Click);
                }
                _cStrtFrRev = value;
                if (_cStrtFrRev != null)
                {
                    _cStrtFrRev.Click += new System.EventHandler(cStrtFrRev_Click);
                }
            }
        }

        /// <summary>
        /// cStrtFrFwd is wired to cStrtFrFwd_Click only.
        /// </summary>
        internal virtual System.Windows.Forms.Button cStrtFrFwd
        {
            get { return _cStrtFrFwd; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cStrtFrFwd != null)
                {
                    _cStrtFrFwd.Click -= new System.EventHandler(cStrtFrFwd_Click);
                }
                _cStrtFrFwd = value;
                if (_cStrtFrFwd != null)
                {
                    _cStrtFrFwd.Click += new System.EventHandler(cStrtFrFwd_Click);
                }
            }
        }

        /// <summary>
        /// cEndFrFwd is wired to cEndFrFwd_Click only, using the same detach-before-store order.
        /// </summary>
        internal virtual System.Windows.Forms.Button cEndFrFwd
        {
            get { return _cEndFrFwd; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cEndFrFwd != null)
                {
                    _cEndFrFwd.Click -= new System.EventHandler(cEndFrFwd_Click);
                }
                _cEndFrFwd = value;
                if (_cEndFrFwd != null)
                {
                    _cEndFrFwd.Click += new System.EventHandler(cEndFrFwd_Click);
                }
            }
        }

        /// <summary>
        /// cEndFrRev is wired to cEndFrRev_Click only.
        /// </summary>
        internal virtual System.Windows.Forms.Button cEndFrRev
        {
            get { return _cEndFrRev; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_cEndFrRev != null)
                {
                    _cEndFrRev.Click -= new System.EventHandler(cEndFrRev_Click);
                }
                _cEndFrRev = value;
                if (_cEndFrRev != null)
                {
                    _cEndFrRev.Click += new System.EventHandler(cEndFrRev_Click);
                }
            }
        }

        /// <summary>
        /// Label9 has no event subscriptions.
        /// </summary>
        internal virtual System.Windows.Forms.Label Label9
        {
            get { return _Label9; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_Label9 != null)
                {
                }
                _Label9 = value;
                if (_Label9 != null)
                {
                }
            }
        }

        /// <summary>
        /// MenuItem12 is stored without a Click handler, so selecting it runs nothing from this
        /// form through this property.
        /// </summary>
        internal virtual System.Windows.Forms.MenuItem MenuItem12
        {
            get { return _MenuItem12; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                if (_MenuItem12 != null)
                {
                }
                _MenuItem12 = value;
                if (_MenuItem12 != null)
                {
                }
            }
        }
        #endregion

    }
}

/*
 * Exposes the form's tooltip, status panel, join and trace toolbars, fine-resolution slider and
 * related labels as properties. Each setter is marked Synchronized, so it locks the form instance
 * while it runs. Most setters only store the control. The setters for mnuInfo, tbJoin and tbTrace
 * also move an event handler: they unhook it from the control being replaced and hook it onto the
 * new one, so the handler always follows whichever control the property holds.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Media;
using AsyncOps;
using Microsoft.VisualBasic;

namespace Editor
{
	public partial class frmMain : System.Windows.Forms.Form
	{

		#region Windows Form Designer generated code 

		internal virtual System.Windows.Forms.ToolTip ToolTips
		{
			get
			{
				return _ToolTips;
			}
			// Synchronized locks the form instance for the whole setter, but the getter takes no
			// lock, so a read is not ordered against a concurrent assignment.
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ToolTips = value;
			}
		}

		internal virtual System.Windows.Forms.Panel panStatus
		{
			get
			{
				return _panStatus;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_panStatus = value;
			}
		}

		internal virtual System.Windows.Forms.PictureBox picStat
		{
			get
			{
				return _picStat;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_picStat = value;
			}
		}

		internal virtual System.Windows.Forms.Label lMsgStat
		{
			get
			{
				return _lMsgStat;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_lMsgStat = value;
			}
		}

		internal virtual System.Windows.Forms.MenuItem mnuInfo
		{
			get
			{
				return _mnuInfo;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Unhooking the old item first means a replaced item stops raising mnuInfo_Click.
				// Assigning the same item again ends with one subscription, not two.
				if (_mnuInfo != null) {
					_mnuInfo.Click -= mnuInfo_Click;
				}
				_mnuInfo = value;
				// Assigning null skips the hook, leaving no menu item wired to the handler.
				if (_mnuInfo != null) {
					_mnuInfo.Click += mnuInfo_Click;
				}
			}
		}

		internal virtual System.Windows.Forms.Label Label8
		{
			get
			{
				return _Label8;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_Label8 = value;
			}
		}

		internal virtual System.Windows.Forms.Label Label10
		{
			get
			{
				return _Label10;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_Label10 = value;
			}
		}

		internal virtual ucSlider FineResolution
		{
			get
			{
				return _FineResolution;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_FineResolution = value;
			}
		}

		internal virtual System.Windows.Forms.Panel panFineDesc
		{
			get
			{
				return _panFineDesc;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_panFineDesc = value;
			}
		}
		
		internal virtual System.Windows.Forms.ToolBar tbJoin
		{
			get
			{
				return _tbJoin;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (_tbJoin != null) {
					// The join toolbar's clicks are routed to ToolBar1_ButtonClick. The previous
					// toolbar is unhooked before the swap so it no longer reaches that handler.
					_tbJoin.ButtonClick -= ToolBar1_ButtonClick;
				}
				_tbJoin = value;
				if (_tbJoin != null) {
					_tbJoin.ButtonClick += ToolBar1_ButtonClick;
				}
			}
		}
		
		internal virtual System.Windows.Forms.ToolBarButton cInfo
		{
			get
			{
				return _cInfo;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_cInfo = value;
			}
		}
		
		internal virtual System.Windows.Forms.CheckBox CheckBox1
		{
			get
			{
				return _CheckBox1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_CheckBox1 = value;
			}
		}
		
		internal virtual System.Windows.Forms.ToolBar tbTrace
		{
			get
			{
				return _tbTrace;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Same swap pattern as tbJoin: detach tbTrace_ButtonClick from the outgoing
				// toolbar, then attach it to the new one if it is non-null.
				if (_tbTrace != null) {
					_tbTrace.ButtonClick -= tbTrace_ButtonClick;
				}
				_tbTrace = value;
				if (_tbTrace != null) {
					_tbTrace.ButtonClick += tbTrace_ButtonClick;
				}
			}
		}
		
		internal virtual System.Windows.Forms.Label lSize
		{
			get
			{
				return _lSize;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_lSize = value;
			}
		}

		internal virtual System.Windows.Forms.ToolBarButton tcClearTrace
		{
			get
			{
				return _tcClearTrace;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_tcClearTrace = value;
			}
		}

		internal virtual System.Windows.Forms.ToolBarButton tcSaveTrace
		{
			get
			{
				return _tcSaveTrace;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_tcSaveTrace = value;
			}
		}
		#endregion
	}
}

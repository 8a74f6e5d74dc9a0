/*
 * Extends the list view into a details-mode, full-row grid whose second column can be edited in
 * place and whose rows can be reordered by dragging. Mouse-down records the row under the pointer
 * in lvi and index. Mouse-move then shifts that row step by step, and mouse-up raises ItemMoved
 * once if any step happened. Double-click lays a hidden text box over the recorded row's second
 * cell. Enter, focus loss, a column resize or turning editing off write its text back, while
 * Escape discards it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace MetatOGGer
{
	/// <summary>
	/// The designer removes View and FullRowSelect from the property grid, as the constructor fixes
	/// both.
	/// </summary>
	[Designer(typeof(MyListViewDesigner))]
	public class MyListView : ListView
	{

		#region Fields

		private TextBox editBox = new TextBox();

		protected bool editAllowed = true;
		protected bool reorderAllowed = true;

		private EventHandler	itemMoved;

		/// <summary>
		/// Row under the last mouse-down; edits always target its SubItems[1], so rows need at
		/// least two columns.
		/// </summary>
		private ListViewItem lvi;
		private bool editing = false;

		private bool drag = false;
		/// <summary>
		/// Current position of the dragged row, set on mouse-down and updated after each move step.
		/// </summary>
		private int index;

		#endregion

		#region Constructors

		public MyListView() : base()
		{
			View = View.Details;
			FullRowSelect = true;

			// The edit box lives as a hidden, zero-sized child of the list until a double-click
			// sizes it over a cell.
			editBox.Size = new System.Drawing.Size (0,0);
			editBox.Location = new Point(0, 0);
			Controls.Add(editBox);
			editBox.Hide();
			editBox.KeyPress += new KeyPressEventHandler(EnterOrEscapePressed);
			editBox.LostFocus += new EventHandler(FocusLosted);
		}

		#endregion

		#region Eventos

		[Category("Behavior")]
		[Description("Allow direct edition?")]
		[DefaultValue(typeof(bool), "True")]
		public bool AllowDirectEdition
		{
			get	{return editAllowed;}
		
			set
			{
				editAllowed=value;

				// Turning editing off during an open edit commits the pending text rather than
				// discarding it.
				if (!editAllowed && (editing))
				{
					lvi.SubItems[1].Text = editBox.Text;
					this.editBox.Hide();
					editing = false;
				}	
			}	
		}

		[Category("Behavior")]
		[Description("Allow reorder by drag & drop?")]
		[DefaultValue(typeof(bool), "True")]
		public bool AllowReorder
		{
			get	{return reorderAllowed;}
		
			set	{reorderAllowed = value;}	
		}

		public event EventHandler ItemMoved
		{
			// Synchronized locks on the instance while a handler is combined into or removed from
			// the delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add		{itemMoved += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove	{itemMoved -= value;}
		}
		#endregion

		#region Métodos

		/// <summary>
		/// The dragged row moves to the row under the pointer at each step, and index follows it so the
		/// next step compares against its new position.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (reorderAllowed && (e.Button == MouseButtons.Left))
			{
				ListViewItem l = GetItemAt(e.X, e.Y);

				if ((l!=null) && l.Index != index)
				{
					Cursor = Cursors.NoMoveVert;

					drag=true;		

					// Example: dragging row 3 over row 1 inserts the clone at 1, pushing the
					// original to 4, which RemoveAt(index+1) deletes; index becomes 1. Dragging
					// row 1 over row 3 inserts at 4 and removes 1, so the clone settles at 3.
					if (l.Index < index)
					{
						int target = l.Index;
						Items.Insert(target, (ListViewItem) (Items[index].Clone()));
						Items.RemoveAt (index+1);	
						index = target;	
					}
					else
					{
						int target = l.Index;
						Items.Insert(target+1, (ListViewItem) (Items[index].Clone()));
						Items.RemoveAt (index);	
						index = target;
					}
				}
			}

			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// drag is only set by a move step, so a plain click raises no ItemMoved.
			if (drag == true)
			{
				drag=false;
				Cursor = Cursors.Default;
				OnItemMoved();
			}

			base.OnMouseUp(e);
		}

		protected virtual void OnItemMoved()
		{
			if (itemMoved != null)
			{
				itemMoved(this, new EventArgs());
			}
		}

		protected override void OnMouseDown (MouseEventArgs e)
		{
			lvi = GetItemAt(e.X,e.Y);	
		
			if (lvi != null) 
				index = lvi.Index;

			base.OnMouseDown (e);
		}

		private void EnterOrEscapePressed (Object sender, KeyPressEventArgs e)
		{
			// Enter ('\r') commits the text; Escape (char 27) hides the box and leaves the cell
			// unchanged.
			if (e.KeyChar=='\r')
			{
				lvi.SubItems[1].Text = editBox.Text;
				editBox.Hide();
				editing = false;
			}
			else
				if (e.KeyChar == ((char) 27))
				{
					editing = false;
					editBox.Hide();
				}
		}

		private void FocusLosted (Object sender, EventArgs e)
		{
			// Returns when no edit is open, so a focus loss after Enter or Escape writes nothing
			// back.
			if (!editing)
				return;
			lvi.SubItems[1].Text = editBox.Text;
			editBox.Hide();
			editing = false;
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Delete removes the selected rows, but only while no edit is open.
			if ( (!editing) && (e.KeyCode == Keys.Delete) )
			{
				foreach (ListViewItem l in this.SelectedItems)
				{
					Items.Remove (l);
				}
			}

			base.OnKeyUp (e);
		}

		protected override void OnColumnWidthChanging(ColumnWidthChangingEventArgs e)
		{
			// The box is sized to the old cell bounds, so a column resize commits and closes the
			// edit first.
			if (editing)
			{
				lvi.SubItems[1].Text = editBox.Text;
				editBox.Hide();
				editing = false;
			}

			base.OnColumnWidthChanging(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			// Uses the row from the preceding mouse-down; the box covers its second cell, selects
			// all its text and takes focus.
			if (editAllowed && lvi != null)
			{
				editBox.Size = new Size (lvi.SubItems[1].Bounds.Width, lvi.SubItems[1].Bounds.Height);
				editBox.Location = new Point (lvi.SubItems[1].Bounds.X, lvi.SubItems[1].Bounds.Y);
				editBox.Show();
				editBox.Text = lvi.SubItems[1].Text;
				editBox.SelectAll();
				editBox.Focus();
				editing = true;
			}

			base.OnMouseDoubleClick(e);
		}

		#endregion
	}

	public class MyListViewDesigner : ControlDesigner
	{
		protected override void PostFilterProperties(System.Collections.IDictionary properties)
		{
			properties.Remove("View");  
			properties.Remove("FullRowSelect"); 
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace MetatOGGer
{
    /// <summary>
    /// A Form that lets you choose sorting criteria
    /// </summary>
    public partial class SortForm : Form
    {
        // Each element of indices[] will hold the i-th level selected index
        int[] indices = new int[25];

        /// <summary>
        /// Init the form
        /// Add column items, first line, clear internal indices
        /// </summary>
        public SortForm()
        {
            // The criterion items must be added after InitializeComponent, because colCombo is
            // created there.
            InitializeComponent();
            // Mono makes the form's BindingContext when a combo cell first asks for it, and the grid's
            // rebinding then ends that first edit, so no criterion could be chosen: make it now.
            BindingContext = new BindingContext();
            // Add items of the column
            colCombo.Items.AddRange(ResourceStrings.sItemsColumns.Split(';'));
            // Add a new empty first level
            dgvSort.Rows.Add(new object[] { 1 });
            // Every level starts as -1, meaning no criterion. btnOK_Click stops at the first -1,
            // so a level left unset hides every level below it.
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = -1;
            }
        }

        /// <summary>
        /// OK Button Click
        /// Apply sorting criteria and close form.
        /// Implementation : use of PropertyDescriptor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // if the list is not empty
            if (Singleton.FileProcessList.Count > 0)
            {
                // init the lists of PropertyDescriptors and of ListSortDirections
                // PropertyDescriptors contains all the properties we want to sort the list by
                List<PropertyDescriptor> pdList = new List<PropertyDescriptor>();
                // ListSortDirections to sort ascending or descending.
                List<ListSortDirection> sdList = new List<ListSortDirection>();

                // for each element in indices container
                for (int i = 0; i < indices.Length; i++)
                {
                    // if there is not further entry
                    if (indices[i] == -1)
                        // break the loop
                        break;

                    // else perform sort on the x_level
                    switch (indices[i])
                    {
                        case 0:
                            // These case numbers are positions in the criterion combo, whose items
                            // come from sItemsColumns split on ';'. Reordering that string changes
                            // which property each level sorts by. Properties are looked up on the
                            // first file, and the Count check above guarantees there is one. Find
                            // matches the name case-sensitively and returns null when the type has
                            // no such property.
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("X", false));
                            break;

                        case 1:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("InputFilename", false));
                            break;

                        case 2:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("InputPath", false));
                            break;

                        case 3:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Codec", false));
                            break;

                        case 4:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("NominalBitrate", false));
                            break;

                        case 5:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Duration", false));
                            break;

                        case 6:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("ChannelMode", false));
                            break;

                        case 7:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("SampleRate", false));
                            break;

                        case 8:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("BitsPerSample", false));
                            break;

                        case 9:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Artist", false));
                            break;

                        case 10:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Title", false));
                            break;

                        case 11:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Album", false));
                            break;

                        case 12:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Track", false));
                            break;

                        case 13:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Date", false));
                            break;

                        case 14:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Genre", false));
                            break;

                        case 15:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Comment", false));
                            break;

                        case 16:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Contact", false));
                            break;

                        case 17:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Copyright", false));
                            break;

                        case 18:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Description", false));
                            break;

                        case 19:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("ISRC", false));
                            break;

                        case 20:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("License", false));
                            break;

                        case 21:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Location", false));
                            break;

                        case 22:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Organization", false));
                            break;

                        case 23:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Performer", false));
                            break;

                        case 24:
                            pdList.Add(TypeDescriptor.GetProperties(Singleton.FileProcessList[0]).Find("Version", false));
                            break;
                    }
                    // Choose ascending or descending sort
                    DataGridViewComboBoxCell c = (DataGridViewComboBoxCell)dgvSort[2, i];
                    // The first item of the order cell always maps to Ascending and any other item
                    // to Descending, whatever its label says. So the order in which the combo
                    // handler adds the two items decides the direction.
                    int iIndex = c.Items.IndexOf(c.Value.ToString());
                    if (iIndex == 0)
                        sdList.Add(ListSortDirection.Ascending);
                    else
                        sdList.Add(ListSortDirection.Descending);

                }
                // if there was at least one entry, nevermind if it has failed or not :)
                if (pdList.Count > 0)
                {
                    // perform multisort
                    Singleton.FileProcessList.MultiSort(pdList.ToArray(), sdList.ToArray());
                }

            }
            // Close form
            Close();
        }
        /// <summary>
        /// Adds a new line to the table
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddLevel_Click(object sender, EventArgs e)
        {
            // no more levels than criteria
            if (dgvSort.Rows.Count < indices.Length)
                dgvSort.Rows.Add(new object[] { dgvSort.Rows.Count + 1 });
        }

        /// <summary>
        /// Removes a level from the table
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemoveLevel_Click(object sender, EventArgs e)
        {
            // check if somethings is selected
            if (dgvSort.CurrentCell != null)
            {
                // Keep the row index before removing, since the removal changes CurrentCell.
                int index = dgvSort.CurrentCell.RowIndex;
                // remove the corresponding qrow
                dgvSort.Rows.RemoveAt(index);
                // drop the criterion of the removed level
                MoveCriterion(index, indices.Length - 1);
                // MoveCriterion(index, last) shifts the later criteria up one place and puts the
                // removed one in the last slot. That slot is then cleared. Example: {3,5,9,-1,…}
                // with row 1 removed becomes {3,9,-1,…,-1}.
                indices[indices.Length - 1] = -1;
                // renumber the rows
                Numeroter();
            }
        }

        /// <summary>
        /// Moves the line above
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUp_Click(object sender, EventArgs e)
        {
            // CurrentCell is null when every level has been removed.
            if (dgvSort.CurrentCell == null)
                return;
            // Get the current row index
            int index = dgvSort.CurrentCell.RowIndex;
            // Check if it's not the first row
            if (index > 0)
            {
                // Get the corresponding row
                DataGridViewRow row = dgvSort.Rows[index];
                // Compute the target index
                int newIndex = index - 1;
                // Remove row
                dgvSort.Rows.RemoveAt(index);
                // Insert at specific position
                dgvSort.Rows.Insert(newIndex, row);
                // The rows were just swapped, so the criteria must be swapped too. Otherwise a
                // level would sort by its neighbour's property.
                MoveCriterion(index, newIndex);
                // Set the focus on the cell
                dgvSort.CurrentCell = dgvSort[dgvSort.CurrentCell.ColumnIndex, newIndex];
                // Renumber the rows
                Numeroter();
            }
        }

        /// <summary>
        /// Moves the line below
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDown_Click(object sender, EventArgs e)
        {
            // CurrentCell is null when every level has been removed.
            if (dgvSort.CurrentCell == null)
                return;
            // Get the current row index
            int index = dgvSort.CurrentCell.RowIndex;
            // Check if it's not the last row
            if (index < dgvSort.Rows.Count - 1)
            {
                // Get the corresponding row
                DataGridViewRow row = dgvSort.Rows[index];
                // Compute the target index
                int newIndex = index + 1;
                // Remove row
                dgvSort.Rows.RemoveAt(index);
                // Insert at specific position
                dgvSort.Rows.Insert(newIndex, row);
                // Same alignment as in btnUp_Click. Example: moving row 1 down turns {a,b,c} into
                // {a,c,b}.
                MoveCriterion(index, newIndex);
                // Set the focus on the cell
                dgvSort.CurrentCell = dgvSort[dgvSort.CurrentCell.ColumnIndex, newIndex];
                // Renumber the rows
                Numeroter();
            }
        }

        /// <summary>
        /// Moves the selected criterion of a level along with its row
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        private void MoveCriterion(int from, int to)
        {
            // Rotates the entries between from and to by one place, so that indices stays aligned
            // with the grid rows after a row moves. Array.Copy handles the overlapping source and
            // target correctly. Both arguments must be within 0..24. Example: with {a,b,c,d},
            // moving from 0 to 2 gives {b,c,a,d}, and moving from 2 to 0 gives {c,a,b,d}.
            int criterion = indices[from];
            if (to > from)
                Array.Copy(indices, from + 1, indices, from, to - from);
            else
                Array.Copy(indices, to, indices, to + 1, from - to);
            indices[to] = criterion;
        }

        /// <summary>
        /// Rectangle.Empty means no drag is armed. Otherwise the rectangle covers the full width of
        /// the pressed row, and a drag starts only once the pointer leaves that row's band.
        /// </summary>
        Rectangle dragBoxFromMouseDown = new Rectangle();
        int rowIndexFromMouseDown;
        /// <summary>
        /// Do the drag and drop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvSort_MouseMove(object sender, MouseEventArgs e)
        {
            // Just check the left button has been pressed and the mouse has moved
            if (e.Button == MouseButtons.Left &&
                dragBoxFromMouseDown != Rectangle.Empty &&
                !dragBoxFromMouseDown.Contains(e.X, e.Y))
            {

                // Proceed to the drag
                dgvSort.DoDragDrop(dgvSort.Rows[rowIndexFromMouseDown], DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Get mouse button down info
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvSort_MouseDown(object sender, MouseEventArgs e)
        {
            // Get the info about the cell
            DataGridView.HitTestInfo hitTest = dgvSort.HitTest(e.X, e.Y);
            // Get the row index
            rowIndexFromMouseDown = hitTest.RowIndex;
            // Check if the user did not click on the scrollbar
            if (rowIndexFromMouseDown != -1)
            {
                // RowY is the top of the clicked row, so the box spans exactly that row.
                dragBoxFromMouseDown =
                    new Rectangle(new Point(0, hitTest.RowY),
                                  new Size(dgvSort.Width, dgvSort.Rows[rowIndexFromMouseDown].Height));
            }
            else
                dragBoxFromMouseDown = Rectangle.Empty;
        }

        /// <summary>
        /// Do the drop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvSort_DragDrop(object sender, DragEventArgs e)
        {
            // Get the information about the drag and drop
            Point clientPoint = dgvSort.PointToClient(new Point(e.X, e.Y));
            // Get the row index of highlighted row
            int rowIndexOfItemUnderMouseToDrop = dgvSort.HitTest(clientPoint.X, clientPoint.Y).RowIndex;
            // if it's a drag
            if (e.Effect == DragDropEffects.Move)
            {
                // Get the object being dragged
                DataGridViewRow rowToMove = e.Data.GetData(
                    typeof(DataGridViewRow)) as DataGridViewRow;
                // Remove it from the old position
                dgvSort.Rows.RemoveAt(rowIndexFromMouseDown);
                // Insert it at a new position
                dgvSort.Rows.Insert(rowIndexOfItemUnderMouseToDrop, rowToMove);
                // The criteria follow the same remove-then-insert as the rows. DragOver sets the
                // effect to None off a row, so a Move drop lands on a row index. Example: dragging
                // row 3 onto row 0 turns {a,b,c,d} into {d,a,b,c}.
                MoveCriterion(rowIndexFromMouseDown, rowIndexOfItemUnderMouseToDrop);
                // Set focus on the new row
                dgvSort.CurrentCell = dgvSort[dgvSort.CurrentCell.ColumnIndex, rowIndexOfItemUnderMouseToDrop];
                // Renumber the rows
                Numeroter();
            }
        }

        /// <summary>
        /// Renumber all the rows
        /// </summary>
        private void Numeroter()
        {
            // Level numbers are stored values, not computed, so they must be rewritten after every
            // removal or move. The pre-increment makes the first row 1.
            int j = 0;
            // for each row
            foreach (DataGridViewRow dgvr in dgvSort.Rows)
            {
                // Incr j
                // and set cell value
                dgvr.Cells[0].Value = ++j;
            }
        }

        /// <summary>
        /// Enable drag & drop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvSort_DragOver(object sender, DragEventArgs e)
        {
            // Get infos about the drag
            Point clientPoint = dgvSort.PointToClient(new Point(e.X, e.Y));
            // Get the index of the row highlighted
            int rowIndex = dgvSort.HitTest(clientPoint.X, clientPoint.Y).RowIndex;
            // Check if the user did not click on the scrollbar
            e.Effect = rowIndex == -1 ? DragDropEffects.None : DragDropEffects.Move;
        }

        /// <summary>
        /// Called when an editing control is showing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvSort_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Check we're on the combobox
            if (dgvSort.CurrentCell.ColumnIndex == 1)
            {
                // Runs for every new selection in the criterion column. It stores the choice for
                // the current row and rebuilds that row's order cell.
                ComboBox cbx = (ComboBox)e.Control;
                // Set a new event
                cbx.SelectedIndexChanged += (sender2, e2) =>
                {
                    // Check if it's the combobox and if the index has changed
                    if ((dgvSort.CurrentCell.ColumnIndex == 1) &&
                        (indices[dgvSort.CurrentCell.RowIndex] != cbx.SelectedIndex))
                    {

                        // get the new combobox selection
                        indices[dgvSort.CurrentCell.RowIndex] = cbx.SelectedIndex;
                        // get the cell which contains 
                        DataGridViewComboBoxCell c = (DataGridViewComboBoxCell)dgvSort[2, dgvSort.CurrentCell.RowIndex];
                        // reset the value
                        c.Value = null;
                        // clear it
                        c.Items.Clear();
                        // insert conditional content
                        switch (cbx.SelectedIndex)
                        {
                            // X
                            case 0:
                                // Every branch adds exactly two items. The first one becomes the
                                // default and is read as Ascending in btnOK_Click, so keep the
                                // ascending meaning first.
                                c.Items.Add(ResourceStrings.sCheckedAsc);
                                c.Items.Add(ResourceStrings.sCheckedDesc);
                                break;
                            // InputFilename
                            // InputPath
                            // Codec
                            // ChannelMode
                            // Artist
                            // Title
                            // Album
                            // Genre
                            // Comment
                            // Contact
                            // Copyright
                            // Description
                            // ISRC
                            // License
                            // Location
                            // Organization
                            // Performer
                            // Version
                            case 1:
                            // Text properties share one pair of labels. These case numbers must
                            // match the ones used in btnOK_Click and the order of sItemsColumns.
                            case 2:
                            case 3:
                            case 6:
                            case 9:
                            case 10:
                            case 11:
                            case 14:
                            case 15:
                            case 16:
                            case 17:
                            case 18:
                            case 19:
                            case 20:
                            case 21:
                            case 22:
                            case 23:
                            case 24:
                                c.Items.Add(ResourceStrings.sStringAsc);
                                c.Items.Add(ResourceStrings.sStringDesc);
                                break;
                            // NominalBitrate
                            // SampleRate
                            // BitsPerSample
                            case 4:
                            // These numeric quality properties share one pair of labels.
                            case 7:
                            case 8:
                                c.Items.Add(ResourceStrings.sQualityAsc);
                                c.Items.Add(ResourceStrings.sQualityDesc);
                                break;
                            // Duration
                            case 5:
                                c.Items.Add(ResourceStrings.sDurationAsc);
                                c.Items.Add(ResourceStrings.sDurationDesc);
                                break;
                            // Track
                            case 12:
                                c.Items.Add(ResourceStrings.sTrackAsc);
                                c.Items.Add(ResourceStrings.sTrackDesc);
                                break;
                            // Date
                            case 13:
                                c.Items.Add(ResourceStrings.sDateAsc);
                                c.Items.Add(ResourceStrings.sDateDesc);
                                break;
                        }
                        // Set the default selection
                        if (c.Items.Count > 0)
                            c.Value = c.Items[0];
                    }
                };
            }
        }
    }
}

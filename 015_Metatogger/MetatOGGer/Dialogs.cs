/*
 * Three small dialogs built in code. The about box and the statistics box only show values read
 * when the dialog is constructed. The new-tag dialog writes its result straight into a list view
 * owned by its caller.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace MetatOGGer
{
	/// <summary>
	/// Name, version and purpose of the program.
	/// </summary>
	public class AboutForm : Form
	{
		public AboutForm()
		{
			Text = "About MetatOGGer";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			// The chained assignment sets all three properties to false.
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			ClientSize = new Size(360, 130);
			Label info = new Label();
			info.Name = "lblInfo";
			info.Location = new Point(12, 12);
			info.Size = new Size(336, 70);
			// The version comes from the running assembly, with a blank line between it and the
			// description.
			info.Text = string.Format("MetatOGGer {0}\r\n\r\n{1}", Assembly.GetExecutingAssembly().GetName().Version, ResourceStrings.sDescription);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(273, 95);
			Controls.Add(info);
			Controls.Add(ok);
			// The same button is both accept and cancel, so Enter and Esc both close the dialog
			// with OK.
			AcceptButton = CancelButton = ok;
		}
	}

	/// <summary>
	/// Statistics of the open album database.
	/// </summary>
	public class StatForm : Form
	{
		public StatForm()
		{
			// Statistics are read once here and are not refreshed while the dialog stays open.
			Database db = Singleton.DataAccess;
			Text = "Database statistics";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			ClientSize = new Size(320, 190);
			ListView list = new ListView();
			list.Name = "listStat";
			list.View = View.Details;
			list.HeaderStyle = ColumnHeaderStyle.None;
			list.Location = new Point(12, 12);
			list.Size = new Size(296, 130);
			// The headers are hidden, so the columns have no titles; 140 + 150 = 290 fits the
			// 296-pixel list.
			list.Columns.Add(string.Empty, 140);
			list.Columns.Add(string.Empty, 150);
			// "N0" groups thousands and shows no decimals, so 12345 shows as "12,345" in an
			// English culture.
			NumberFormatInfo f = CultureInfo.CurrentCulture.NumberFormat;
			list.Items.Add(new ListViewItem(new[] { "Artists", db.TotalArtists.ToString("N0", f) }));
			list.Items.Add(new ListViewItem(new[] { "Albums", db.TotalAlbums.ToString("N0", f) }));
			list.Items.Add(new ListViewItem(new[] { "Tracks", db.TotalTracks.ToString("N0", f) }));
			list.Items.Add(new ListViewItem(new[] { "Date", db.Date.ToShortDateString() }));
			list.Items.Add(new ListViewItem(new[] { "SQLite", db.ServerVersion }));
			list.Items.Add(new ListViewItem(new[] { "Provider", db.ProviderVersion }));
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(233, 155);
			Controls.Add(list);
			Controls.Add(ok);
			AcceptButton = CancelButton = ok;
		}
	}

	/// <summary>
	/// Adds a row (tag name, value pattern) to the extra tags of the manual tab.
	/// </summary>
	public class NewOtherTagForm : Form
	{
		/// <summary>
		/// This is the caller's list, which btnOK_Click edits in place.
		/// </summary>
		readonly ListView list;
		readonly TextBox txtName = new TextBox();
		readonly TextBox txtValue = new TextBox();

		public NewOtherTagForm(ListView list)
		{
			this.list = list;
			Text = "New tag";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			ClientSize = new Size(320, 110);
			Label lblName = new Label();
			lblName.Text = "Tag";
			lblName.Location = new Point(12, 15);
			lblName.AutoSize = true;
			Label lblValue = new Label();
			lblValue.Text = "Value";
			lblValue.Location = new Point(12, 43);
			lblValue.AutoSize = true;
			txtName.Name = "txtName";
			txtName.Location = new Point(70, 12);
			txtName.Size = new Size(238, 22);
			txtValue.Name = "txtValue";
			txtValue.Location = new Point(70, 40);
			txtValue.Size = new Size(238, 22);
			Button ok = new Button();
			ok.Text = "OK";
			ok.Location = new Point(152, 75);
			// OK has no DialogResult, so the dialog stays open until btnOK_Click sets one; an
			// empty name leaves it open.
			ok.Click += btnOK_Click;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(233, 75);
			Controls.AddRange(new Control[] { lblName, txtName, lblValue, txtValue, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// The name is kept in upper case, as tags are; a row of the same name takes the new value.
		/// </summary>
		void btnOK_Click(object sender, EventArgs e)
		{
			string name = txtName.Text.Trim().ToUpperInvariant();
			if (name.Length == 0) return;
			// FindItemWithText can return a row whose text only begins with the name, so the exact
			// comparison below decides whether a new row is added.
			ListViewItem item = list.FindItemWithText(name);
			if (item == null || item.Text != name) {
				item = new ListViewItem(name);
				// The empty sub-item makes SubItems[1] exist before the value is written below.
				item.SubItems.Add(string.Empty);
				list.Items.Add(item);
			}
			item.SubItems[1].Text = txtValue.Text.Trim();
			// Setting DialogResult closes the modal dialog with OK.
			DialogResult = DialogResult.OK;
		}
	}
}

/*
 * Handles part of the main form's user actions: the Clear tab's "clear all" toggle, saving
 * settings on close, two menu commands, and two batch tagging operations. ApplyManualTagging and
 * ApplyTagFromFilename both walk Singleton.FileProcessList and change only entries whose fp.X is
 * true. ApplyManualTagging writes values typed on the edit tab, then applies track padding, text
 * replacement and capitalization. ApplyTagFromFilename takes a pattern from the enabled grid and
 * sends the extracted keys to standard fields or to OtherTags. Both call bf.SuspendBinding before
 * the file loop and bf.ResumeBinding after it, so every file change happens between the two calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DirectShowLib;
using MetatOGGer.Properties;
using System.Diagnostics;
using System.Data.SQLite;

namespace MetatOGGer
{
	public partial class MainForm : Form
	{
		#region User Event Handlers
		#region Clear Tab Event Handlers

		/// <summary>
		/// Checking "clear all" forces every per-field clear box on and locks it, disables the
		/// other-tag radio buttons and text boxes, and selects rbClearAll. Unchecking it clears
		/// every field box, re-enables all of those controls and selects rbClearNone, so any
		/// individual choices made before checking "clear all" are not restored.
		/// </summary>
		void chkClearAll_CheckedChanged(object sender, EventArgs e)
		{
			// SuspendLayout and ResumeLayout bracket the many Checked and Enabled changes, so the
			// form lays out once at the end instead of after each change.
			this.SuspendLayout();
			if (chkClearAll.Checked)
			{
				chkClearArtist.Checked = true;
				chkClearArtist.Enabled = false;
				chkClearTitle.Checked = true;
				chkClearTitle.Enabled = false;
				chkClearAlbum.Checked = true;
				chkClearAlbum.Enabled = false;
				chkClearTrack.Checked = true;
				chkClearTrack.Enabled = false;
				chkClearGenre.Checked = true;
				chkClearGenre.Enabled = false;
				chkClearDate.Checked = true;
				chkClearDate.Enabled = false;
				chkClearComment.Checked = true;
				chkClearComment.Enabled = false;
				chkClearContact.Checked = true;
				chkClearContact.Enabled = false;
				chkClearCopyright.Checked = true;
				chkClearCopyright.Enabled = false;
				chkClearDescription.Checked = true;
				chkClearDescription.Enabled = false;
				chkClearISRC.Checked = true;
				chkClearISRC.Enabled = false;
				chkClearLicense.Checked = true;
				chkClearLicense.Enabled = false;
				chkClearLocation.Checked = true;
				chkClearLocation.Enabled = false;
				chkClearOrganization.Checked = true;
				chkClearOrganization.Enabled = false;
				chkClearPerformer.Checked = true;
				chkClearPerformer.Enabled = false;
				chkClearVersion.Checked = true;
				chkClearVersion.Enabled = false;

				rbClearAll.Enabled = false;
				rbClearExcept.Enabled = false;
				rbClearThis.Enabled = false;
				txtClearExcept.Enabled = false;
				txtClearThis.Enabled = false;
				rbClearNone.Enabled = false;
				// rbClearAll is selected even though it has just been disabled, so the locked
				// radio group still shows "all" to match the locked field boxes.
				rbClearAll.Checked = true;
			}
			else
			{
				chkClearArtist.Checked = false;
				chkClearArtist.Enabled = true;
				chkClearTitle.Checked = false;
				chkClearTitle.Enabled = true;
				chkClearAlbum.Checked = false;
				chkClearAlbum.Enabled = true;
				chkClearTrack.Checked = false;
				chkClearTrack.Enabled = true;
				chkClearGenre.Checked = false;
				chkClearGenre.Enabled = true;
				chkClearDate.Checked = false;
				chkClearDate.Enabled = true;
				chkClearComment.Checked = false;
				chkClearComment.Enabled = true;
				chkClearContact.Checked = false;
				chkClearContact.Enabled = true;
				chkClearCopyright.Checked = false;
				chkClearCopyright.Enabled = true;
				chkClearDescription.Checked = false;
				chkClearDescription.Enabled = true;
				chkClearISRC.Checked = false;
				chkClearISRC.Enabled = true;
				chkClearLicense.Checked = false;
				chkClearLicense.Enabled = true;
				chkClearLocation.Checked = false;
				chkClearLocation.Enabled = true;
				chkClearOrganization.Checked = false;
				chkClearOrganization.Enabled = true;
				chkClearPerformer.Checked = false;
				chkClearPerformer.Enabled = true;
				chkClearVersion.Checked = false;
				chkClearVersion.Enabled = true;

				rbClearAll.Enabled = true;
				rbClearExcept.Enabled = true;
				rbClearThis.Enabled = true;
				txtClearExcept.Enabled = true;
				txtClearThis.Enabled = true;
				rbClearNone.Enabled = true;
				// Leaving "clear all" always resets the other-tag choice to rbClearNone, not to
				// the option that was selected before.
				rbClearNone.Checked = true;
			}
			this.ResumeLayout();
		}
		#endregion

		/// <summary>
		/// On close, the new-version menu state and the string from SerializePatterns are copied
		/// into application settings. Save writes them out; without that call they would last only
		/// for the current session.
		/// </summary>
		void MainForm_Closed(object sender, EventArgs e)
		{
			Settings.Default.CheckNewVersion = menuCheckNewVersion.Checked;
			Settings.Default.Expressions = SerializePatterns();
			Settings.Default.Save();
		}

		/// <summary>
		/// Opens the project's web page through the shell. Any exception from Process.Start, such
		/// as a missing default browser, is caught and shown in a message box titled with the
		/// form's caption.
		/// </summary>
		void menuWeb_Click(object sender, EventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("http://www.metatogger.example/");
			}
			catch
			{
				MessageBox.Show(ResourceStrings.sErrorBrowser, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		void menuAbout_Click(object sender, EventArgs e)
		{
			// https://msdn.microsoft.com/fr-fr/library/system.windows.forms.form.showdialog(v=vs.110).aspx
			using (AboutForm af = new AboutForm())
			{
				// ShowDialog(this) makes the main form the owner and blocks until the dialog
				// closes. The using block disposes the dialog, because a form shown modally is
				// only hidden, not disposed, when it closes.
				af.ShowDialog(this);
			}
		}

		/// <summary>
		/// Applies the edit tab to every file whose fp.X is true. The order matters: the input
		/// fields are trimmed first; fields that end up empty are unticked; grid columns are shown
		/// for the fields still ticked; then each file gets its formatted values and merged other
		/// tags. Padding, replacement and capitalization run after that, so they also act on the
		/// values just written.
		/// </summary>
		void ApplyManualTagging()
		{
			// The trimmed text is written back to each control. The user then sees the exact value
			// that is applied, and the empty checks below also catch input made only of
			// whitespace.
			txtEditArtist.Text		= txtEditArtist.Text.Trim();
			txtEditTitle.Text		= txtEditTitle.Text.Trim();
			txtEditAlbum.Text		= txtEditAlbum.Text.Trim();
			txtEditTrack.Text		= txtEditTrack.Text.Trim();
			txtEditDate.Text		= txtEditDate.Text.Trim();
			txtEditComment.Text		= txtEditComment.Text.Trim();
			txtEditContact.Text		= txtEditContact.Text.Trim();
			txtEditCopyright.Text	= txtEditCopyright.Text.Trim();
			txtEditDescription.Text	= txtEditDescription.Text.Trim();
			txtEditISRC.Text		= txtEditISRC.Text.Trim();
			txtEditLicense.Text		= txtEditLicense.Text.Trim();
			txtEditOrganization.Text= txtEditOrganization.Text.Trim();
			txtEditLocation.Text	= txtEditLocation.Text.Trim();
			txtEditPerformer.Text	= txtEditPerformer.Text.Trim();
			txtEditVersion.Text		= txtEditVersion.Text.Trim();
			cbxEditGenre.Text		= cbxEditGenre.Text.Trim();

			// A field left empty has its tick removed and its box disabled. For example, "   "
			// typed into Artist trims to "", so chkEditArtist is unticked and no file's Artist is
			// changed.
			if (txtEditArtist.Text.Length == 0)
			{
				chkEditArtist.Checked = txtEditArtist.Enabled = false;
			}
			if (txtEditTitle.Text.Length == 0)
			{
				chkEditTitle.Checked = txtEditTitle.Enabled = false;
			}
			if (txtEditAlbum.Text.Length == 0)
			{
				chkEditAlbum.Checked = txtEditAlbum.Enabled = false;
			}
			if (txtEditTrack.Text.Length == 0)
			{
				chkEditTrack.Checked = txtEditTrack.Enabled = false;
			}
			if (txtEditDate.Text.Length == 0)
			{
				chkEditDate.Checked = txtEditDate.Enabled = false;
			}
			if (txtEditComment.Text.Length == 0)
			{
				chkEditComment.Checked = txtEditComment.Enabled = false;
			}
			if (txtEditContact.Text.Length == 0)
			{
				chkEditContact.Checked = txtEditContact.Enabled = false;
			}
			if (txtEditCopyright.Text.Length == 0)
			{
				chkEditCopyright.Checked = txtEditCopyright.Enabled = false;
			}
			if (txtEditDescription.Text.Length == 0)
			{
				chkEditDescription.Checked = txtEditDescription.Enabled = false;
			}
			if (txtEditISRC.Text.Length == 0)
			{
				chkEditISRC.Checked = txtEditISRC.Enabled = false;
			}
			if (txtEditLicense.Text.Length == 0)
			{
				chkEditLicense.Checked = txtEditLicense.Enabled = false;
			}
			if (txtEditOrganization.Text.Length == 0)
			{
				chkEditOrganization.Checked = txtEditOrganization.Enabled = false;
			}
			if (txtEditLocation.Text.Length == 0)
			{
				chkEditLocation.Checked = txtEditLocation.Enabled = false;
			}
			if (txtEditPerformer.Text.Length == 0)
			{
				chkEditPerformer.Checked = txtEditPerformer.Enabled = false;
			}
			if (txtEditVersion.Text.Length == 0)
			{
				chkEditVersion.Checked = txtEditVersion.Enabled = false;
			}
			if (cbxEditGenre.Text.Length == 0)
			{
				chkEditGenre.Checked = cbxEditGenre.Enabled = false;
			}
			// With no rows in listTag, other-tag editing is switched off together with its add
			// link, its overwrite option and the list itself.
			if (listTag.Items.Count == 0)
			{
				chkEditOtherTag.Checked = lnkAddTag.Enabled = chkManualOverwrite.Enabled = listTag.Enabled = false;
			}

			// Columns are revealed for each ticked field before any file is changed. This step
			// only shows columns and never hides them.
			if (chkEditArtist.Checked)
			{
				bf.ShowTagColumn(TagColumn.Artist);
			}
			if (chkEditTitle.Checked)
			{
				bf.ShowTagColumn(TagColumn.Title);
			}
			if (chkEditAlbum.Checked)
			{
				bf.ShowTagColumn(TagColumn.Album);
			}
			if (chkEditTrack.Checked)
			{
				bf.ShowTagColumn(TagColumn.Track);
			}
			if (chkEditDate.Checked)
			{
				bf.ShowTagColumn(TagColumn.Date);
			}
			if (chkEditGenre.Checked)
			{
				// The typed genre goes to bf.AddGenre once per apply, not once per file, and
				// before the Genre column is shown.
				bf.AddGenre(cbxEditGenre.Text);
				bf.ShowTagColumn(TagColumn.Genre);
			}
			if (chkEditComment.Checked)
			{
				bf.ShowTagColumn(TagColumn.Comment);
			}
			if (chkEditContact.Checked)
			{
				bf.ShowTagColumn(TagColumn.Contact);
			}
			if (chkEditCopyright.Checked)
			{
				bf.ShowTagColumn(TagColumn.Copyright);
			}
			if (chkEditDescription.Checked)
			{
				bf.ShowTagColumn(TagColumn.Description);
			}
			if (chkEditISRC.Checked)
			{
				bf.ShowTagColumn(TagColumn.ISRC);
			}
			if (chkEditLicense.Checked)
			{
				bf.ShowTagColumn(TagColumn.License);
			}
			if (chkEditOrganization.Checked)
			{
				bf.ShowTagColumn(TagColumn.Organization);
			}
			if (chkEditLocation.Checked)
			{
				bf.ShowTagColumn(TagColumn.Location);
			}
			if (chkEditPerformer.Checked)
			{
				bf.ShowTagColumn(TagColumn.Performer);
			}
			if (chkEditVersion.Checked)
			{
				bf.ShowTagColumn(TagColumn.Version);
			}
			if (chkEditOtherTag.Checked)
			{
				bf.ShowTagColumn(TagColumn.OtherTags);
			}

			// bf.SuspendBinding is paired with bf.ResumeBinding at the end of the method, and
			// every change to the files happens between the two calls.
			bf.SuspendBinding();
			foreach (FileProcess fp in Singleton.FileProcessList)
			{
				// Files whose fp.X is false are skipped completely, including the padding,
				// replacement and capitalization steps.
				if (fp.X)
				{
					if (chkEditArtist.Checked)
					{
						// Each value passes through Helper.FormatTags with the current file, so
						// one template can give a different result for each file. The returned
						// string is stored as it is.
						fp.Artist = Helper.FormatTags(txtEditArtist.Text, fp);
					}
					if (chkEditTitle.Checked)
					{
						fp.Title = Helper.FormatTags(txtEditTitle.Text, fp);
					}
					if (chkEditAlbum.Checked)
					{
						fp.Album = Helper.FormatTags(txtEditAlbum.Text, fp);
					}
					if (chkEditTrack.Checked)
					{
						fp.Track = Helper.FormatTags(txtEditTrack.Text, fp);
					}
					if (chkEditDate.Checked)
					{
						fp.Date = Helper.FormatTags(txtEditDate.Text, fp);
					}
					if (chkEditGenre.Checked)
					{
						fp.Genre = Helper.FormatTags(cbxEditGenre.Text, fp);
					}
					if (chkEditComment.Checked)
					{
						fp.Comment = Helper.FormatTags(txtEditComment.Text, fp);
					}
					if (chkEditContact.Checked)
					{
						fp.Contact = Helper.FormatTags(txtEditContact.Text, fp);
					}
					if (chkEditCopyright.Checked)
					{
						fp.Copyright = Helper.FormatTags(txtEditCopyright.Text, fp);
					}
					if (chkEditDescription.Checked)
					{
						fp.Description = Helper.FormatTags(txtEditDescription.Text, fp);
					}
					if (chkEditISRC.Checked)
					{
						fp.ISRC = Helper.FormatTags(txtEditISRC.Text, fp);
					}
					if (chkEditLicense.Checked)
					{
						fp.License = Helper.FormatTags(txtEditLicense.Text, fp);
					}
					if (chkEditOrganization.Checked)
					{
						fp.Organization = Helper.FormatTags(txtEditOrganization.Text, fp);
					}
					if (chkEditLocation.Checked)
					{
						fp.Location = Helper.FormatTags(txtEditLocation.Text, fp);
					}
					if (chkEditPerformer.Checked)
					{
						fp.Performer = Helper.FormatTags(txtEditPerformer.Text, fp);
					}
					if (chkEditVersion.Checked)
					{
						fp.Version = Helper.FormatTags(txtEditVersion.Text, fp);
					}
					if (chkEditOtherTag.Checked)
					{
						// update OtherTags
						var otherTags = fp.OtherTags;
						// Each listTag row gives a tag name in its first column and a template in
						// SubItems[1]. A null result from FormatTags means "no value" in every
						// branch below.
						for (int i = 0; i < listTag.Items.Count; ++i)
						{
							string otherTagName = listTag.Items[i].Text;
							string otherTagValue = Helper.FormatTags(listTag.Items[i].SubItems[1].Text, fp);
							// For a tag the file does not have yet, a non-null value creates a
							// one-item list. A null value adds nothing.
							if (!otherTags.ContainsKey(otherTagName)) // new tag
							{
								if (otherTagValue != null)
								{
									otherTags.Add(otherTagName, new List<string> { otherTagValue });
								}
							}
							else // existing tag
							{
								// With overwrite ticked, the existing list is replaced by the
								// single new value, or the tag is removed when the value is null.
								// For example, [a, b] with a new value c becomes [c].
								if (chkManualOverwrite.Checked)
								{
									if (otherTagValue != null)
									{
										otherTags[otherTagName] = new List<string> { otherTagValue };
									}
									else // delete tag
									{
										otherTags.Remove(otherTagName);
									}
								}
								else // add new tag type
								{
									// Without overwrite, a value is appended only if it is not
									// already present, so applying the same template twice adds
									// nothing. [a] plus a stays [a]; [a] plus b becomes [a, b].
									if (otherTagValue != null && !otherTags[otherTagName].Contains(otherTagValue))
									{
										otherTags[otherTagName].Add(otherTagValue);
									}
								}
							}
						}
						fp.OtherTags = otherTags;
					}

					#region Special Tag Modification

					// Only a one-character track is padded: "7" becomes "07", while "12" and
					// "7/12" are left unchanged. This runs after the track template was applied,
					// so a value written just above is padded too.
					if (chkUseTwoDigits.Checked)
					{
						if (fp.Track != null && fp.Track.Length == 1)
						{
							fp.Track = string.Format("0{0}", fp.Track);
						}
					}
					#region Replace
					// Both replace boxes need at least two characters, because Substring(1, Length
					// - 2) drops the first and last character. With "[ab]" and "[x]", every "ab"
					// becomes "x".
					if (chkEditReplace.Checked && txtEditReplaceWith.Text.Length >= 2 && txtEditReplace.Text.Length >= 2)
					{
						string stringToReplace = txtEditReplace.Text.Substring(1, txtEditReplace.Text.Length - 2);
						string stringToReplaceWith = txtEditReplaceWith.Text.Substring(1, txtEditReplaceWith.Text.Length - 2);

						// Replacement covers the fifteen text fields checked below but not Genre
						// or OtherTags. Fields that are null are skipped.
						if (fp.Artist != null)                          //replace [, ]
						{
							fp.Artist = fp.Artist.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Title != null)
						{
							fp.Title = fp.Title.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Album != null)
						{
							fp.Album = fp.Album.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Track != null)
						{
							fp.Track = fp.Track.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Date != null)
						{
							fp.Date = fp.Date.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Comment != null)
						{
							fp.Comment = fp.Comment.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Contact != null)
						{
							fp.Contact = fp.Contact.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Copyright != null)
						{
							fp.Copyright = fp.Copyright.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Description != null)
						{
							fp.Description = fp.Description.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.ISRC != null)
						{
							fp.ISRC = fp.ISRC.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.License != null)
						{
							fp.License = fp.License.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Organization != null)
						{
							fp.Organization = fp.Organization.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Location != null)
						{
							fp.Location = fp.Location.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Performer != null)
						{
							fp.Performer = fp.Performer.Replace(stringToReplace, stringToReplaceWith);
						}
						if (fp.Version != null)
						{
							fp.Version = fp.Version.Replace(stringToReplace, stringToReplaceWith);
						}
					}
					#endregion
					#region Capitalize
					// The letter option takes precedence. If both boxes are ticked, only
					// CapitalizeFirstLetter(..., true) runs. It covers the same fifteen fields as
					// the replacement step, again leaving out Genre and OtherTags.
					if (chkCapitalizeLetter.Checked)
					{
						if (fp.Artist != null)
						{
							fp.Artist = Helper.CapitalizeFirstLetter(fp.Artist, true);
						}
						if (fp.Title != null)
						{
							fp.Title = Helper.CapitalizeFirstLetter(fp.Title, true);
						}
						if (fp.Album != null)
						{
							fp.Album = Helper.CapitalizeFirstLetter(fp.Album, true);
						}
						if (fp.Track != null)
						{
							fp.Track = Helper.CapitalizeFirstLetter(fp.Track, true);
						}
						if (fp.Date != null)
						{
							fp.Date = Helper.CapitalizeFirstLetter(fp.Date, true);
						}
						if (fp.Comment != null)
						{
							fp.Comment = Helper.CapitalizeFirstLetter(fp.Comment, true);
						}
						if (fp.Contact != null)
						{
							fp.Contact = Helper.CapitalizeFirstLetter(fp.Contact, true);
						}
						if (fp.Copyright != null)
						{
							fp.Copyright = Helper.CapitalizeFirstLetter(fp.Copyright, true);
						}
						if (fp.Description != null)
						{
							fp.Description = Helper.CapitalizeFirstLetter(fp.Description, true);
						}
						if (fp.ISRC != null)
						{
							fp.ISRC = Helper.CapitalizeFirstLetter(fp.ISRC, true);
						}
						if (fp.License != null)
						{
							fp.License = Helper.CapitalizeFirstLetter(fp.License, true);
						}
						if (fp.Organization != null)
						{
							fp.Organization = Helper.CapitalizeFirstLetter(fp.Organization, true);
						}
						if (fp.Location != null)
						{
							fp.Location = Helper.CapitalizeFirstLetter(fp.Location, true);
						}
						if (fp.Performer != null)
						{
							fp.Performer = Helper.CapitalizeFirstLetter(fp.Performer, true);
						}
						if (fp.Version != null)
						{
							fp.Version = Helper.CapitalizeFirstLetter(fp.Version, true);
						}
					}
					else if (chkCapitalizeTag.Checked)
					{
						if (fp.Artist != null)
						{
							fp.Artist = Helper.CapitalizeFirstLetter(fp.Artist, false);
						}
						if (fp.Title != null)
						{
							fp.Title = Helper.CapitalizeFirstLetter(fp.Title, false);
						}
						if (fp.Album != null)
						{
							fp.Album = Helper.CapitalizeFirstLetter(fp.Album, false);
						}
						if (fp.Track != null)
						{
							fp.Track = Helper.CapitalizeFirstLetter(fp.Track, false);
						}
						if (fp.Date != null)
						{
							fp.Date = Helper.CapitalizeFirstLetter(fp.Date, false);
						}
						if (fp.Comment != null)
						{
							fp.Comment = Helper.CapitalizeFirstLetter(fp.Comment, false);
						}
						if (fp.Contact != null)
						{
							fp.Contact = Helper.CapitalizeFirstLetter(fp.Contact, false);
						}
						if (fp.Copyright != null)
						{
							fp.Copyright = Helper.CapitalizeFirstLetter(fp.Copyright, false);
						}
						if (fp.Description != null)
						{
							fp.Description = Helper.CapitalizeFirstLetter(fp.Description, false);
						}
						if (fp.ISRC != null)
						{
							fp.ISRC = Helper.CapitalizeFirstLetter(fp.ISRC, false);
						}
						if (fp.License != null)
						{
							fp.License = Helper.CapitalizeFirstLetter(fp.License, false);
						}
						if (fp.Organization != null)
						{
							fp.Organization = Helper.CapitalizeFirstLetter(fp.Organization, false);
						}
						if (fp.Location != null)
						{
							fp.Location = Helper.CapitalizeFirstLetter(fp.Location, false);
						}
						if (fp.Performer != null)
						{
							fp.Performer = Helper.CapitalizeFirstLetter(fp.Performer, false);
						}
						if (fp.Version != null)
						{
							fp.Version = Helper.CapitalizeFirstLetter(fp.Version, false);
						}
					}
					#endregion
					#endregion
				}
			}
			// Paired with the bf.SuspendBinding call made before the loop.
			bf.ResumeBinding();
		}

		/// <summary>
		/// Fills tags from each marked file's name or path, using the pattern in the current row of
		/// whichever grid is enabled. The method returns without changing anything when no cell is
		/// current, when the current cell is empty, or when the row's pattern cell has error text.
		/// </summary>
		void ApplyTagFromFilename()
		{
			// The filename grid is used when it is enabled; otherwise the path grid is used. The
			// same choice later selects Helper.TagFromFilename or Helper.TagFromPath.
			DataGridView dataGridTag = (dataGridTagFromFilename.Enabled)? dataGridTagFromFilename: dataGridTagFromPath;
			if (dataGridTag.CurrentCell == null) { return; }
			if (dataGridTag.CurrentCell.Value == null) { return; }
			// The pattern always comes from column 0 of the current row, whichever column the user
			// selected. The emptiness test above, though, checks the selected cell.
			DataGridViewCell cell = dataGridTag[0, dataGridTag.CurrentCell.RowIndex];
			if (cell.ErrorText.Length != 0) { return; }
			string pattern = cell.Value.ToString();
			// tag is replaced for each file by the helper call, so no values carry over from one
			// file to the next.
			SortedList<string, List<string>> tag = null;

			bf.SuspendBinding();
			foreach (FileProcess fp in Singleton.FileProcessList)
			{
				if (fp.X)
				{
					if (dataGridTag == dataGridTagFromFilename)
					{
						tag = Helper.TagFromFilename(pattern, fp);
					}
					else // dataGridTagFromPath
					{
						tag = Helper.TagFromPath(pattern, fp);
					}

					#region inserting
					// Each key the helper returns is matched by name to a standard field. Any
					// other key falls to the default case and goes into OtherTags.
					foreach (KeyValuePair<string, List<string>> kvp in tag)
					{
						switch (kvp.Key)
						{
							case "ARTIST":
								// With preserve ticked, a field that already has a value keeps it
								// and the extracted value is ignored. The break also skips
								// ShowTagColumn for that field.
								if (chkFilePreserveTag.Checked && fp.Artist != null) { break; }
								// Index 0 is assigned and then removed, so the list shifts down
								// while valueCount rises. For [a, b, c]: Artist becomes a and the
								// list becomes [b, c]. At valueCount 1 control jumps to default,
								// which stores [b, c] under "ARTIST" in OtherTags.
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Artist = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								// The column is shown even when the list was empty and nothing was
								// assigned. When control left the loop through goto default, only
								// the OtherTags column is shown.
								bf.ShowTagColumn(TagColumn.Artist);
								break;
							// Every case from here to VERSION repeats the ARTIST steps for its own
							// field: the preserve check, the first-value loop, the jump to default
							// and revealing the column.
							case "TITLE":
								if (chkFilePreserveTag.Checked && fp.Title != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Title = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Title);
								break;
							case "ALBUM":
								if (chkFilePreserveTag.Checked && fp.Album != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Album = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Album);
								break;
							case "GENRE":
								if (chkFilePreserveTag.Checked && fp.Genre != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Genre = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Genre);
								break;
							case "DATE":
								if (chkFilePreserveTag.Checked && fp.Date != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Date = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Date);
								break;
							case "TRACK":
								if (chkFilePreserveTag.Checked && fp.Track != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Track = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Track);
								break;
							case "COMMENT":
								if (chkFilePreserveTag.Checked && fp.Comment != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Comment = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Comment);
								break;
							case "CONTACT":
								if (chkFilePreserveTag.Checked && fp.Contact != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Contact = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Contact);
								break;
							case "COPYRIGHT":
								if (chkFilePreserveTag.Checked && fp.Copyright != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Copyright = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Copyright);
								break;
							case "DESCRIPTION":
								if (chkFilePreserveTag.Checked && fp.Description != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Description = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Description);
								break;
							case "ISRC":
								if (chkFilePreserveTag.Checked && fp.ISRC != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.ISRC = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.ISRC);
								break;
							case "LICENSE":
								if (chkFilePreserveTag.Checked && fp.License != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.License = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.License);
								break;
							case "LOCATION":
								if (chkFilePreserveTag.Checked && fp.Location != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Location = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Location);
								break;
							case "ORGANIZATION":
								if (chkFilePreserveTag.Checked && fp.Organization != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Organization = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Organization);
								break;
							case "PERFORMER":
								if (chkFilePreserveTag.Checked && fp.Performer != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Performer = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Performer);
								break;
							case "VERSION":
								if (chkFilePreserveTag.Checked && fp.Version != null) { break; }
								for (int valueCount = 0; valueCount < kvp.Value.Count; valueCount++)
								{
									if (valueCount > 0) { goto default; }
									fp.Version = kvp.Value[valueCount];
									kvp.Value.RemoveAt(valueCount);
								}
								bf.ShowTagColumn(TagColumn.Version);
								break;
							// Unmatched keys reach this case, and so do leftover values from a
							// field case through goto default. The helper's list is stored under
							// its key.
							default:
								// "OtherTags":
								SortedList<string, List<string>> fpOtherTag = fp.OtherTags;
								// A new key is always added. An existing key is replaced only when
								// preserve is unticked, so preserve keeps the file's current
								// values for that key.
								if (!fpOtherTag.ContainsKey(kvp.Key))
								{
									fpOtherTag.Add(kvp.Key, kvp.Value);
								}
								else
								{
									if (!chkFilePreserveTag.Checked)
									{
										fpOtherTag[kvp.Key] = kvp.Value;
									}
								}
								// The changed list is assigned back through the OtherTags property
								// once for each key handled here.
								fp.OtherTags = fpOtherTag;
								bf.ShowTagColumn(TagColumn.OtherTags);
								break;
						}
					}
					#endregion
				}
			}

			// Paired with the bf.SuspendBinding call made before the file loop.
			bf.ResumeBinding();
		}

		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Net;
using System.Net.NetworkInformation;

namespace MetatOGGer
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Auto-tagging

        /// <summary>
        /// Apply the tags of the checked album and tracks to the checked files
        /// </summary>
        private void ApplyTagFromDatabase()
        {
            int count = 0;
            foreach (ListViewItem li in this.listTrack.Items)
                if (li.Checked) count++;

            if (bf.CheckedItems != count)
            {
                MessageBox.Show(ResourceStrings.sDiffTracks, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            bf.ShowTagColumn(TagColumn.Date);
            bf.ShowTagColumn(TagColumn.Album);
            bf.ShowTagColumn(TagColumn.Title);
            bf.ShowTagColumn(TagColumn.Artist);
            bf.ShowTagColumn(TagColumn.Track);

            string album_year = null;

            string album_name = null;
            foreach (ListViewItem li in this.listAlbum.Items)
                if (li.Checked)
                {
                    if (li.SubItems.Count > 2)
                        album_year = li.SubItems[2].Text;
                    album_name = li.Text;
                    break;
                }

            bf.SuspendBinding();
            count = 0;

            switch (this.cbxTagMethod.SelectedIndex)
            {
                case 0:

                    // Add tags from track checked in datagridview
                    SortedList<int, DateTime> tracks = new SortedList<int, DateTime>(this.listTrack.Items.Count);
                    for (int i = 0; i < this.listTrack.Items.Count; i++)
                        if (this.listTrack.Items[i].Checked)
                            tracks.Add(i, (DateTime)this.listTrack.Items[i].Tag);                 

                    // Try to find track at +- X seconds (max = 5)
                    for (int x = 0; x < 5; x++)
                    {
                        if (tracks.Count == 0)
                            break;

                        foreach (FileProcess fp in Singleton.FileProcessList)
                        {
                            if (fp.X)
                            {
                                foreach (KeyValuePair<int, DateTime> kp in tracks)
                                {
                                    DateTime newTime = kp.Value.AddSeconds(x);
                                    DateTime oldTime = kp.Value.Subtract(new TimeSpan(0, 0, x));

                                    if (oldTime <= fp.Time && fp.Time < newTime)
                                    {
                                        // If preserve tags from file : the condition
                                        if (chkDatabasePreserveTag.Checked == false || fp.Title == null)
                                            fp.Title = this.listTrack.Items[kp.Key].Text;
                                        if (chkDatabasePreserveTag.Checked == false || fp.Artist == null)
                                            fp.Artist = this.listTrack.Items[kp.Key].SubItems[1].Text;
                                        if (chkDatabasePreserveTag.Checked == false || fp.Track == null)
                                            fp.Track = this.listTrack.Items[kp.Key].SubItems[2].Text;                                        

                                        if (chkDatabasePreserveTag.Checked == false || fp.Album == null)
                                            fp.Album = album_name;
                                        if (chkDatabasePreserveTag.Checked == false || fp.Date == null)
                                            if (String.IsNullOrEmpty(album_year) == false)
                                                fp.Date = album_year;

                                        // Track found, remove it from the list
                                        tracks.Remove(kp.Key);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;

                case 1:
                    // Fill list with index and filename
                    SortedList<int, string> sTrackFiles = new SortedList<int, string>(listTrack.Items.Count);
                    for(int i = 0; i < listTrack.Items.Count; i++)
                        sTrackFiles.Add(i, listTrack.Items[i].SubItems[0].Text.ToUpperInvariant());

                    // Check with output's file
                    foreach (FileProcess fp in Singleton.FileProcessList)
                    {
                        if (fp.X)
                        {                            
                            foreach (KeyValuePair<int, string> kp in sTrackFiles)
                                if (fp.InputFilename.ToUpperInvariant().Contains(kp.Value))
                                {
                                    // If preserve tags from file : the condition
                                    if (chkDatabasePreserveTag.Checked == false || fp.Title == null)
                                        fp.Title = this.listTrack.Items[kp.Key].Text;
                                    if (chkDatabasePreserveTag.Checked == false || fp.Artist == null)
                                        fp.Artist = this.listTrack.Items[kp.Key].SubItems[1].Text;
                                    if (chkDatabasePreserveTag.Checked == false || fp.Track == null)
                                        fp.Track = this.listTrack.Items[kp.Key].SubItems[2].Text;

                                    if (chkDatabasePreserveTag.Checked == false || fp.Album == null)
                                        fp.Album = album_name;
                                    if (chkDatabasePreserveTag.Checked == false || fp.Date == null)
                                        fp.Date = album_year;

                                    // Remove from list
                                    sTrackFiles.Remove(kp.Key);
                                    break;
                                }
                        }
                    }            

                    break;

                case 2:               
                    foreach (FileProcess fp in Singleton.FileProcessList)
                    {
                        if (fp.X)
                        {
                            // Skip unchecked tracks
                            while (this.listTrack.Items[count].Checked == false)
                                count++;

                            // If preserve tags from file : the condition
                            if (chkDatabasePreserveTag.Checked == false || fp.Title == null)
                                fp.Title = this.listTrack.Items[count].Text;
                            if (chkDatabasePreserveTag.Checked == false || fp.Artist == null)
                                fp.Artist = this.listTrack.Items[count].SubItems[1].Text;
                            if (chkDatabasePreserveTag.Checked == false || fp.Track == null)
                                fp.Track = this.listTrack.Items[count].SubItems[2].Text;

                            if (chkDatabasePreserveTag.Checked == false || fp.Album == null)
                                fp.Album = album_name;
                            if (chkDatabasePreserveTag.Checked == false || fp.Date == null)
                                fp.Date = album_year;

                            count++;
                        }
                    }
                    break;
            }

            bf.ResumeBinding();
        }
        #endregion

        #region Clear tags

        /// <summary>
        /// Delete/hide tags
        /// </summary>
        private void ApplyClearTags()
        {
            bf.SuspendBinding();

            foreach (FileProcess fp in Singleton.FileProcessList)
            {
                if (fp.X)
                {
                    // Basic tags
                    if (chkClearArtist.Checked)
                        fp.Artist = null;
                    if (chkClearTitle.Checked)
                        fp.Title = null;
                    if (chkClearAlbum.Checked)
                        fp.Album = null;
                    if (chkClearTrack.Checked)
                        fp.Track = null;
                    if (chkClearDate.Checked)
                        fp.Date = null;
                    if (chkClearGenre.Checked)
                        fp.Genre = null;
                    if (chkClearComment.Checked)
                        fp.Comment = null;
                    if (chkClearContact.Checked)
                        fp.Contact = null;
                    if (chkClearCopyright.Checked)
                        fp.Copyright = null;
                    if (chkClearDescription.Checked)
                        fp.Description = null;
                    if (chkClearISRC.Checked)
                        fp.ISRC = null;
                    if (chkClearLicense.Checked)
                        fp.License = null;
                    if (chkClearOrganization.Checked)
                        fp.Organization = null;
                    if (chkClearLocation.Checked)
                        fp.Location = null;
                    if (chkClearPerformer.Checked)
                        fp.Performer = null;
                    if (chkClearVersion.Checked)
                        fp.Version = null;

                    // Advanced tags
                    if (rbClearAll.Checked)
                    {
                        // Clear all tags
                        fp.OtherTags = new SortedList<string, List<string>>(0);
                    }
                    else if (rbClearThis.Checked)
                    {
                        // Create list of other tags to delete
                        List<string> doomed = new List<string>(this.txtClearThis.Lines.Length);
                        for (int i = 0; i < this.txtClearThis.Lines.Length; i++)
                            doomed.Add(this.txtClearThis.Lines[i].ToUpperInvariant());

                        // Check each tag with the list of tags to delete
                        SortedList<string, List<string>> sotherTags = fp.OtherTags;
                        for (int i = 0; i < sotherTags.Count; i++)
                            if (doomed.Contains(sotherTags.Keys[i]))
                            {
                                sotherTags.RemoveAt(i);                                
                                i--;
                            }

                        fp.OtherTags = sotherTags;
                    }
                    else if (rbClearExcept.Checked)
                    {
                        // Create list of other tags to keep
                        List<string> keep = new List<string>(this.txtClearExcept.Lines.Length);   
                        for (int i = 0; i < this.txtClearExcept.Lines.Length; i++)
                            keep.Add(this.txtClearExcept.Lines[i].ToUpperInvariant());
                        
                        // Check each tag with the list of tags to keep
                        SortedList<string, List<string>> sotherTags = fp.OtherTags;
                        for (int i = 0; i < sotherTags.Count; i++)
                            if (keep.Contains(sotherTags.Keys[i]) == false)
                            {
                                sotherTags.RemoveAt(i);
                                i--;
                            }

                        fp.OtherTags = sotherTags;                       
                    }
                }
            }

            bf.ResumeBinding();
        }
        #endregion

        #region File renaming

        /// <summary>
        /// Rename filenames with tags
        /// </summary>
        private void ApplyRenameFilesFromTags()
        {
            DataGridView dgv = this.dataGridRename.Enabled ? this.dataGridRename : this.dataGridOrganize;
            if (dgv.CurrentCell == null || dgv.CurrentCell.Value == null)
                return;

            string root = null;
            string pattern = null;
            bool copy = false;
            
            if (dgv == this.dataGridOrganize)
            {
                if (this.dataGridOrganize[1, this.dataGridOrganize.CurrentCell.RowIndex].ErrorText.Length != 0)
                    return;

                root = this.dataGridOrganize[0, this.dataGridOrganize.CurrentCell.RowIndex].Value.ToString(); // Root
                pattern = this.dataGridOrganize[1, this.dataGridOrganize.CurrentCell.RowIndex].Value.ToString(); // Pattern
                copy = (bool)this.dataGridOrganize[2, this.dataGridOrganize.CurrentCell.RowIndex].Value; // Copy

                bf.ShowTagColumn(TagColumn.OutputPath);
            }
            else
            {
                if (this.dataGridRename[0, this.dataGridRename.CurrentCell.RowIndex].ErrorText.Length != 0)
                    return;

                pattern = this.dataGridRename[0, this.dataGridRename.CurrentCell.RowIndex].Value.ToString();

                bf.ShowTagColumn(TagColumn.OutputFilename);
            }

            bf.SuspendBinding();
            
            string filename;
            string path;

            foreach (FileProcess fp in Singleton.FileProcessList)
            {
                if (fp.X)
                {
                    if (dgv == this.dataGridOrganize)
                    {
                        path = Helper.PathFromTags(root, pattern, copy, fp);

                        if (path != null)
                            fp.OutputPath = path;
                    }
                    else
                    {
                        filename = Helper.RenameFromTags(pattern, fp);
                        if (filename != null)
                            fp.OutputFilename = filename;
                    }
                }
            }

            bf.ResumeBinding();
        }
        #endregion

        private void btnStat_Click(object sender, EventArgs e)
        {
            try
            {
                // Open default database
                if (Properties.Settings.Default.DatabasePath.Length != 0 && File.Exists(Properties.Settings.Default.DatabasePath))
                {
                    Singleton.DataAccess.OpenDatabase(Properties.Settings.Default.DatabasePath);

                    using (StatForm f = new StatForm())
                    {
                        f.ShowDialog(this);
                    }
                }
                else
                {
                    if (this.openDatabase.ShowDialog() == DialogResult.OK)
                    {
                        Singleton.DataAccess.OpenDatabase(this.openDatabase.FileName);

                        using (StatForm f = new StatForm())
                        {
                            f.ShowDialog(this);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ResourceStrings.sErrorDatabase, MessageBoxButtons.OK, MessageBoxIcon.Error);                
            }
        }

        private void listAlbum_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            this.listAlbum.ItemChecked -= new System.Windows.Forms.ItemCheckedEventHandler(this.listAlbum_ItemChecked);
            foreach (ListViewItem li in this.listAlbum.Items)
                li.Checked = false;
            e.Item.Checked = true;
            this.listAlbum.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listAlbum_ItemChecked);

            this.listTrack.BeginUpdate();
            this.listTrack.Items.Clear();

            Album a = this.albums[(int)e.Item.Tag];
            ListViewItem li2;
            
            foreach (MetatOGGer.Track t in a.Tracks)
            {
                li2 = new ListViewItem(t.Title);
                li2.SubItems.Add(a.Artist);
                li2.SubItems.Add(t.TrackNumber.ToString());
                li2.SubItems.Add(t.Duration.ToString("mm:ss"));
                li2.Tag = t.Duration;
                li2.Checked = true;
                
                this.listTrack.Items.Add(li2);                
            }

            this.listTrack.EndUpdate();
        }

        #region ListTrack.ContextMenu

        private void checkallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach(ListViewItem li in this.listTrack.Items)
                li.Checked = true;
        }

        private void unchekallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach(ListViewItem li in this.listTrack.Items)
                li.Checked = false;
        }

        private void invertselectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem li in this.listTrack.Items)
                li.Checked = !li.Checked;
        }
        #endregion

        #region Background Search Database

        /// <summary>
        /// Search albums in the database
        /// </summary>
        private void wkrDB_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] tags = (string[])e.Argument;
            e.Result = Singleton.DataAccess.Search(tags[0], tags[1], tags[2], this.chkExactWord.Checked);
        }

        /// <summary>
        /// Finish background work -> fill of data in the album list
        /// </summary>
        private void wkrDB_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.listAlbum.Items.Clear();
            this.listTrack.Items.Clear();

            AlbumCollection ac = (AlbumCollection)e.Result;
            if (ac != null)
            {
                this.listAlbum.ItemChecked -= new System.Windows.Forms.ItemCheckedEventHandler(this.listAlbum_ItemChecked);

                this.listAlbum.BeginUpdate();
                ListViewItem li;
                
                foreach (Album album in ac.Albums)
                {
                    li = new ListViewItem(album.Name);
                    li.Tag = album.Id;
                    li.SubItems.Add(album.Artist);
                    li.SubItems.Add(album.Year.ToString());

                    this.listAlbum.Items.Add(li);                    
                }

                this.albums = ac;

                this.listAlbum.EndUpdate();
                this.listAlbum.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listAlbum_ItemChecked);

                this.listTrack.Items.Clear();
            }
            else
            {
                MessageBox.Show(ResourceStrings.sNoResult, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // Restore interface
            this.staReady.Text = ResourceStrings.sReady;
            this.staPerf.Text = String.Format(ResourceStrings.sSearchTime, Singleton.DataAccess.FoundedAlbums, (Singleton.DataAccess.FoundedAlbums > 1 ? "s" : String.Empty));
            this.btnSearch.Enabled = this.menuOpenDatabase.Enabled = true;
        }
        #endregion

        #region List Album Sorter

        /// <summary>
        /// Sort on column
        /// </summary>
        private void listAlbum_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Change ascending or descending
            if (this.listAlbum.Columns[e.Column].Tag == null || (int)this.listAlbum.Columns[e.Column].Tag == -1)
                this.listAlbum.Columns[e.Column].Tag = 1;
            else
                this.listAlbum.Columns[e.Column].Tag = -1;

            // Sort the column
            ListViewComparer sorter = new ListViewComparer(e.Column, (int)this.listAlbum.Columns[e.Column].Tag);
            this.listAlbum.ListViewItemSorter = sorter;
        }
        #endregion

        /// <summary>
        /// Disable the tooltip when the checkbox "exactword" is checked
        /// </summary>
        private void chkExactWord_CheckedChanged(object sender, EventArgs e)
        {
            this.toolTip1.Active = !chkExactWord.Checked;
        }

        /// <summary>
        /// If we leave the software and we have not records, moves to a dialogue box
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (wkrDB.IsBusy)
            {
                MessageBox.Show(ResourceStrings.sNoQuitWhenSearching, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true; // Cancel exit
                return;
            }

            foreach (FileProcess fp in Singleton.FileProcessList)
            {
                if (fp.HasChanges)
                {
                    if (MessageBox.Show(ResourceStrings.sQuitWithoutSaving, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        e.Cancel = true; // Cancel exit

                    break;
                }
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            #if (!DEBUG)
                // Upgrade settings
                if (Properties.Settings.Default.SettingsUpgradeNeeded)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.SettingsUpgradeNeeded = false;
                }
            
                switch (Properties.Settings.Default.Language)
                {
                    case "":
                        this.menuEN.Checked = true;
                        break;
                    case "fr":
                        this.menuFR.Checked = true;
                        break;
                }

                this.menuCheckNewVersion.Checked = Properties.Settings.Default.CheckNewVersion;

                // Deserialize tagging properties
                DeserializePatterns(Properties.Settings.Default.Expressions);

                // Check new version
                if (Properties.Settings.Default.CheckNewVersion)
                    CheckUpdate(false);
            #endif

            this.dataGridTagFromPath.ClearSelection();
            this.dataGridOrganize.ClearSelection();
        }

        /// <summary>
        /// Check if there is new version on the website
        /// </summary>
        private void CheckUpdate(bool manual)
        {
            if (Properties.Settings.Default.LastUpdate < DateTime.Today || manual)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    try
                    {
                        // Prepare URI
                        Uri uri = new Uri(String.Format(Properties.Settings.Default.UrlUpdate, Assembly.GetExecutingAssembly().GetName().Version.ToString()));

                        // Make request
                        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);                        

                        // Pass the state context through state object
                        RequestStateVersion reqVer = new RequestStateVersion(request, manual);

                        // Asynchronous request
                        request.BeginGetResponse(new AsyncCallback(ResponseCallback), reqVer);
                    }
                    catch(WebException) { }
                }
            }
        }

        /// <summary>
        /// Callback body
        /// </summary>
        private void ResponseCallback(IAsyncResult ar)
        {
            try
            {
                RequestStateVersion reqVer = (RequestStateVersion) ar.AsyncState;
                HttpWebRequest request = reqVer.request;

                // End the Asynchronous response
                HttpWebResponse response = (HttpWebResponse) request.EndGetResponse(ar);                

                // Open a StreamReader using the response stream
                System.IO.StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);

                // Read the response
                string data = sr.ReadToEnd();

                // Close the stream object
                sr.Close();

                this.Invoke((MethodInvoker)delegate
                {
                    if (data == "1")
                    {
                        if(MessageBox.Show(ResourceStrings.sNewVersion, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            this.menuWeb_Click(this, EventArgs.Empty);
                        }
                    }
                    else if (reqVer.manual)
                    {
                        MessageBox.Show(ResourceStrings.sNoNewVersion, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    Properties.Settings.Default.LastUpdate = DateTime.Today;
                });
            }
            catch(Exception) { }
        }

        private void menuLanguages_Click(object sender, EventArgs e)
        {
            this.menuEN.Checked = this.menuFR.Checked = false;

            switch (((ToolStripMenuItem)sender).Text)
            {
                case "English":
                    Properties.Settings.Default.Language = String.Empty;
                    this.menuEN.Checked = true;
                    MessageBox.Show("You must restart MetatOGGer to activate the change of language.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case "Français":
                    Properties.Settings.Default.Language = "fr";
                    this.menuFR.Checked = true;
                    MessageBox.Show("Vous devez redémarrer MetatOGGer pour activer le changement de langage.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
            }
        }

        #region XML tagging properties

        /// <summary>
        /// Deserialize patterns settings and fill datagridview : tags and files renaming
        /// </summary>
        private void DeserializePatterns(string xml)
        {
            List<string> otherTagPattern = new List<string>();
            foreach (DataGridViewRow dgvr in this.dataGridTagFromFilename.Rows)
            {
                if (dgvr.Cells[0].Value != null)
                    otherTagPattern.Add(dgvr.Cells[0].Value.ToString());
            }

            List<string> renamePattern = new List<string>();
            foreach (DataGridViewRow dgvr in this.dataGridRename.Rows)
            {
                if (dgvr.Cells[0].Value != null)
                    renamePattern.Add(dgvr.Cells[0].Value.ToString());
            }

            List<string> tagFromPathPattern = new List<string>();
            foreach (DataGridViewRow dgvr in this.dataGridTagFromPath.Rows)
            {
                if (dgvr.Cells[0].Value != null)
                    tagFromPathPattern.Add(dgvr.Cells[0].Value.ToString());
            }

            List<OrganizePattern> organizePattern = new List<OrganizePattern>();
            foreach (DataGridViewRow dgvr in this.dataGridOrganize.Rows)
            {
                if (dgvr.Cells[0].Value != null && dgvr.Cells[1].Value != null)
                    organizePattern.Add(new OrganizePattern(dgvr.Cells[0].Value.ToString(), dgvr.Cells[1].Value.ToString(), (bool)dgvr.Cells[2].Value));
            }

            // Deserialize settings
            XmlSerializer serializer = new XmlSerializer(typeof(Patterns));

            Patterns settings = null;
            
            try
            {
                settings = (Patterns)serializer.Deserialize(new StringReader(xml));
            }
            catch (InvalidOperationException e)
            {
                MessageBox.Show(e.InnerException.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            foreach (string s in settings.RenameFromTags)
                if (renamePattern.Contains(s) == false)
                {
                    this.dataGridRename.Rows.Add(new object[] { s });
                    renamePattern.Add(s);
                }

            foreach (string s in settings.TagFromFilename)
                if (otherTagPattern.Contains(s) == false)
                {
                    this.dataGridTagFromFilename.Rows.Add(new object[] { s });
                    otherTagPattern.Add(s);
                }

            foreach (string s in settings.TagFromPath)
                if (tagFromPathPattern.Contains(s) == false)
                {
                    this.dataGridTagFromPath.Rows.Add(new object[] { s });
                    tagFromPathPattern.Add(s);
                }

            foreach (OrganizePattern s in settings.OrganizeFromTags)
                if (organizePattern.Contains(s) == false)
                {
                    this.dataGridOrganize.Rows.Add(new object[] { s.Root, s.Pattern, s.Copy });
                    organizePattern.Add(s);
                }
        }

        /// <summary>
        /// Serialize tagging patterns
        /// </summary>
        private string SerializePatterns()
        {
            Patterns settings = new Patterns();

            // Tag Filename Patterns
            foreach (DataGridViewRow dgvr in this.dataGridTagFromFilename.Rows)
            {                
                if (dgvr.Cells[0].Value != null && dgvr.Cells[0].Value.ToString().Trim().Length != 0 && dgvr.Cells[0].ErrorText.Length == 0)
                    settings.TagFromFilename.Add(dgvr.Cells[0].Value.ToString());
            }

            // Rename From Tags
            foreach (DataGridViewRow dgvr in this.dataGridRename.Rows)
            {                
                if (dgvr.Cells[0].Value != null && dgvr.Cells[0].Value.ToString().Trim().Length != 0 && dgvr.Cells[0].ErrorText.Length == 0)
                    settings.RenameFromTags.Add(dgvr.Cells[0].Value.ToString());
            }

            // Tag From Path
            foreach (DataGridViewRow dgvr in this.dataGridTagFromPath.Rows)
            {
                if (dgvr.Cells[0].Value != null && dgvr.Cells[0].Value.ToString().Trim().Length != 0 && dgvr.Cells[0].ErrorText.Length == 0)
                    settings.TagFromPath.Add(dgvr.Cells[0].Value.ToString());
            }

            // Organize From Tags
            foreach (DataGridViewRow dgvr in this.dataGridOrganize.Rows)
            {                
                if (dgvr.Cells[0].Value != null && dgvr.Cells[1].Value != null && dgvr.Cells[1].ErrorText.Length == 0)
                    settings.OrganizeFromTags.Add(new OrganizePattern(dgvr.Cells[0].Value.ToString(), dgvr.Cells[1].Value.ToString(), (bool)dgvr.Cells[2].Value));
            }

            XmlSerializer serializer = new XmlSerializer(typeof(Patterns));
            StringWriter sw = new StringWriter();
            serializer.Serialize(sw, settings);
            
            return sw.ToString();
        }
        #endregion

        /// <summary>
        /// Open database in the menu
        /// </summary>
        private void menuOpenDatabase_Click(object sender, EventArgs e)
        {
            if (this.openDatabase.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Singleton.DataAccess.OpenDatabase(this.openDatabase.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, ResourceStrings.sErrorDatabase, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
        }

        /// <summary>
        /// Check to update
        /// </summary>
        private void checkNewVersionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CheckUpdate(true);
        }

        private void dataGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dgv = (DataGridView)sender;

            // Preview with new pattern
            if (dgv == this.dataGridTagFromFilename)
                PreviewTagFromFilename();
            else if (dgv == this.dataGridRename)
                PreviewRenameFilesFromTags();
            else if (dgv == this.dataGridTagFromPath)
                PreviewTagFromPath();
            else if (dgv == this.dataGridOrganize)
                PreviewOrganizeFilesFromTags();

            // If content and focus on grouptoken, return in edit mode
            if (this.grpTokens1.ContainsFocus || this.grpTokens2.ContainsFocus)
                dgv.BeginEdit(false);
        }       

        private void dataGrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            DataGridView dgv = (DataGridView)sender;

            if (e.FormattedValue == null || (e.ColumnIndex != 0 && dgv != this.dataGridOrganize) || (dgv == this.dataGridOrganize && e.ColumnIndex != 1))
                return;

            string itemValue = e.FormattedValue.ToString();
            if (itemValue.Trim().Length == 0)
                return;

            #region Check syntax string

            int barLeftQueue = 0;
            int barLeft = 0;
            int barRight = 0;

            for (int i = 0; i < itemValue.Length; i++)
            {
                if (itemValue[i] == '|')
                    barLeftQueue++;
                else if (itemValue[i] == '<')
                    barLeft++;
                else if (itemValue[i] == '>')
                    barRight++;
            }

            // if "|" is odd or if barLeft != barRight
            if (barLeftQueue < 2 || barLeftQueue % 2 != 0 || (barLeft != barRight && (dgv == this.dataGridRename || dgv == this.dataGridOrganize)))
            {
                dgv[e.ColumnIndex, e.RowIndex].ErrorText = ResourceStrings.sSyntaxError;
                dgv[1, e.RowIndex].Value = null;
                return;
            }
            #endregion

            dgv[e.ColumnIndex, e.RowIndex].ErrorText = string.Empty;
        }

        /// <summary>
        /// Delete invalid chars
        /// </summary>
        private void dataGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.Value == null || e.DesiredType != typeof(string))
                return;

            DataGridView dgv = (DataGridView)sender;
            
            StringBuilder sb = new StringBuilder(e.Value.ToString());

            if ((dgv != this.dataGridOrganize && e.ColumnIndex == 0) || (dgv == this.dataGridOrganize && e.ColumnIndex == 1))
            {
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    if (c != '|')
                    {
                        if ((c != '\\' || (dgv != dataGridTagFromPath && dgv != dataGridOrganize)) && c != '<' && (c != '>' || (dgv != dataGridRename && dgv != dataGridOrganize)))
                            sb.Replace(c.ToString(), String.Empty);
                    }
                }
            }

            e.Value = sb.ToString();

            // Change color of text
            if (dgv == dataGridOrganize)
            {
                if (e.ColumnIndex > 2)
                    e.CellStyle.ForeColor = Color.DarkSlateBlue;
            }
            else
            {
                if (e.ColumnIndex > 0)
                    e.CellStyle.ForeColor = Color.DarkSlateBlue;                
            }
            
            e.FormattingApplied = true;
        }

        /// <summary>
        /// Opening a new window for adding a new tag
        /// </summary>
        private void lnkAddTag_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (NewOtherTagForm f = new NewOtherTagForm(this.listTag))
                f.ShowDialog(this);
        }

        /// <summary>
        /// Change tab page from clickable buttons
        /// </summary>
        private void tsbChangeTab_Click(object sender, EventArgs e)
        {
            ToolStripButton tsb = (ToolStripButton)sender;
            int tag = Convert.ToInt32(tsb.Tag);

            tsbManualTagging.Checked = tsbRenameFileFromTags.Checked = tsbTagFromDatabase.Checked = tsbClearTags.Checked = tsbTagFromFilename.Checked = false;

            switch (tag)
            {
                case 0:
                    tabControl1.SelectTab(tabManual);
                    break;
                case 1:
                    tabControl1.SelectTab(tabAuto);
                    PreviewTagFromFilename();
                    PreviewTagFromPath();
                    break;
                case 2: 
                    tabControl1.SelectTab(tabData);
                    break;
                case 3:
                    tabControl1.SelectTab(tabClear);
                    break;
                case 4:
                    tabControl1.SelectTab(tabRename);
                    PreviewRenameFilesFromTags();
                    PreviewOrganizeFilesFromTags();
                    break;
            }

            tsb.Checked = true;
        }
    }
}

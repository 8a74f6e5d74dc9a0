/*
 * Shows an About dialog that also serves as an update notice. Load fills in the running version
 * and the acknowledgements, and a click on the form or its labels closes it. UpdateAvailable sets
 * the message. When a version is given, it switches the layout to an update prompt, then shows the
 * dialog modally and stores the checkbox choice afterwards.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Editor
{
    public partial class frmAbout
    {
        private void frmAbout_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void LinkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("http://project-homepage.example");
            Close();
        }

        private void Label_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void frmAbout_Load(object sender, EventArgs e)
        {
            Label3.Text = Application.ProductVersion;
            tAck.Text = "Acknowledgements" + Environment.NewLine + "---------------------------------------------" + Environment.NewLine + "Alex Rowan : AsfBin" + Environment.NewLine + "Jordan Pike & Sam Hollis : MpgTx" + Environment.NewLine + "Chris Vale : Windows version of MpgTx" + Environment.NewLine + "Pat Lindgren & Robin Marsh : AsyncOperations" + Environment.NewLine + Environment.NewLine;
        }

        public void UpdateAvailable(string UpdateMsg, string VersionAvailable = "")
        {
            Label2.Text = UpdateMsg;
            if (Strings.Len(VersionAvailable) > 0)
            {
                LinkLabel1.Text = "Please click here to get version " + VersionAvailable;
                // Hiding the acknowledgements box leaves a gap, so the link moves up from 216 to
                // 176.
                LinkLabel1.Top -= 40;
                Label2.Font = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Bold);
                Label2.ForeColor = Color.Green;
                chkRemind.Visible = true;
                // The binary comparison pre-checks the box only when the stored ignored version
                // matches exactly, including case.
                if (Operators.CompareString(Interaction.GetSetting("Movica", "Preferences", "VersionIgnored", ""), VersionAvailable, false) == 0)
                {
                    chkRemind.Checked = true;
                }

                tAck.Visible = false;
            }

            // ShowDialog blocks, so the setting below is saved only after the dialog closes.
            ShowDialog();

            if (chkRemind.Checked)
            {
                Interaction.SaveSetting("Movica", "Preferences", "VersionIgnored", VersionAvailable);
            }
            else
            {
                // With no version given, the box stays hidden and unchecked, so any stored ignored
                // version is cleared.
                Interaction.SaveSetting("Movica", "Preferences", "VersionIgnored", "");
            }
        }
    }
}

/*
 * Shows the archive switch and folder from the shared record CH.CfgProps and writes them back on
 * SaveToWdb. Edits mark the page modified and notify listeners through CH.DoModified. Saving
 * writes only after a load and at least one edit.
 */
using System;
using System.Windows.Forms;
using RCall;

namespace RCallConfig
{
    /// <summary>
    /// Archiving page: archive recalled e-mails on/off and the archive folder.
    /// </summary>
    public partial class ArchiveProps : UserControl
    {
        private bool m_bModified;
        private bool m_bLoaded;

        public ArchiveProps()
        {
            InitializeComponent();

            // CH.InitializeDB and CH.CfgDBCheck must have run first. If CH.IsInit is false, the
            // page stays unloaded, so edits are never marked and nothing is saved.
            LoadFromWdb();
        }

        private void LoadFromWdb()
        {
            if (!CH.IsInit || m_bLoaded) return;

            chkArchive.Checked = (bool)CH.CfgProps.get_PropDat(RCallIDs.Arch_Enable);
            txtArchDir.Text = (string)CH.CfgProps.get_PropDat(RCallIDs.Arch_Dir);

            m_bLoaded = true;
        }

        public void SaveToWdb()
        {
            if (CH.IsInit && m_bLoaded && m_bModified)
            {
                CH.CfgProps.set_PropDat(RCallIDs.Arch_Enable, chkArchive.Checked);
                // The folder is saved trimmed, so " D:\Arch " is stored as "D:\Arch"; no Commit
                // happens here.
                CH.CfgProps.set_PropDat(RCallIDs.Arch_Dir, txtArchDir.Text.Trim());
                m_bModified = false;
            }
        }

        public bool DoValidate()
        {
            return true;
        }

        private void simple_Changed(object sender, EventArgs e)
        {
            SetModified();
        }

        private void SetModified()
        {
            // Loading sets the controls and raises their change events; that is not a change.
            if (!m_bLoaded) return;
            m_bModified = true;
            CH.DoModified();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = SR.FOLDERPICK_ARCHIVE;
                dlg.SelectedPath = txtArchDir.Text;
                // Setting the text raises TextChanged and so marks the page modified; a cancelled
                // dialog leaves the path as it was.
                if (dlg.ShowDialog() == DialogResult.OK)
                    txtArchDir.Text = dlg.SelectedPath;
            }
        }
    }
}

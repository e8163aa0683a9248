/*
 * Shows the recall log switch and folder from CH.CfgProps, checks the folder before a save, and
 * writes both back when changed. Edits raise CH.DoModified only after the constructor's load.
 */
using System;
using System.Windows.Forms;
using RCall;

namespace RCallConfig
{
    /// <summary>
    /// Logging page: recall log on/off and the log folder, which must be local.
    /// </summary>
    public partial class LogProps : UserControl
    {
        private bool m_bModified;
        private bool m_bLoaded;

        public LogProps()
        {
            InitializeComponent();

            // If CH.IsInit is false, the page stays unloaded: edits are not tracked, validation
            // passes, and SaveToWdb writes nothing.
            LoadFromWdb();
        }

        private void LoadFromWdb()
        {
            if (!CH.IsInit || m_bLoaded) return;

            chkLog.Checked = (bool)CH.CfgProps.get_PropDat(RCallIDs.Log_Enable);
            txtLogDir.Text = (string)CH.CfgProps.get_PropDat(RCallIDs.Log_Dir);

            m_bLoaded = true;
        }

        public void SaveToWdb()
        {
            if (CH.IsInit && m_bLoaded && m_bModified)
            {
                CH.CfgProps.set_PropDat(RCallIDs.Log_Enable, chkLog.Checked);
                // The folder is trimmed on save, matching the trimmed value that DoValidate
                // checks.
                CH.CfgProps.set_PropDat(RCallIDs.Log_Dir, txtLogDir.Text.Trim());
                m_bModified = false;
            }
        }

        public bool DoValidate()
        {
            string sDir = txtLogDir.Text.Trim();
            // Only an edited page is checked, so a stored UNC path passes until the page is
            // changed. \\server\logs or //server/logs fails, while C:\Logs and an empty folder
            // pass.
            if (m_bLoaded && m_bModified && (sDir.StartsWith(@"\\") || sDir.StartsWith("//")))
            {
                MessageBox.Show(SR.FAILED_NOUNC, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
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
                dlg.Description = "";
                dlg.SelectedPath = txtLogDir.Text;
                // Setting a different path raises TextChanged, which marks the page modified;
                // cancelling changes nothing.
                if (dlg.ShowDialog() == DialogResult.OK)
                    txtLogDir.Text = dlg.SelectedPath;
            }
        }
    }
}

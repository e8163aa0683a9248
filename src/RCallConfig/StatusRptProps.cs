using System;
using System.Windows.Forms;
using RCall;

namespace RCallConfig
{
    /// <summary>
    /// Status Reporting page: reports to the administrator on/off and the address.
    /// </summary>
    public partial class StatusRptProps : UserControl
    {
        private bool m_bModified;
        private bool m_bLoaded;

        public StatusRptProps()
        {
            InitializeComponent();

            LoadFromWdb();
        }

        private void LoadFromWdb()
        {
            // Loads only once. Until it has run, SaveToWdb writes nothing.
            if (!CH.IsInit || m_bLoaded) return;

            chkEmailAdmin.Checked = (bool)CH.CfgProps.get_PropDat(RCallIDs.Email_Admin);
            txtAdminAddr.Text = (string)CH.CfgProps.get_PropDat(RCallIDs.Email_Admin_Address);

            m_bLoaded = true;
        }

        public void SaveToWdb()
        {
            if (CH.IsInit && m_bLoaded && m_bModified)
            {
                CH.CfgProps.set_PropDat(RCallIDs.Email_Admin, chkEmailAdmin.Checked);
                CH.CfgProps.set_PropDat(RCallIDs.Email_Admin_Address, txtAdminAddr.Text.Trim());
                m_bModified = false;
            }
        }

        public bool DoValidate()
        {
            // Reports need a plain address: no wildcards, no spaces, text on both sides of one '@'.
            string sAddr = txtAdminAddr.Text.Trim();
            int iAt = sAddr.IndexOf('@');
            if (m_bLoaded && m_bModified && chkEmailAdmin.Checked &&
                (iAt < 1 || iAt != sAddr.LastIndexOf('@') || iAt == sAddr.Length - 1 || sAddr.IndexOfAny(new char[] { ' ', '*' }) != -1))
            {
                MessageBox.Show(SR.FAILED_ADDRESS_INVALID, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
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
    }
}

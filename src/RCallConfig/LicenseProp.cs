/*
 * Shows the license key from CH.CfgProps and the license module's message for it, and saves a
 * changed key back to that record.
 */
using System;
using System.Windows.Forms;
using RCall;
using System.Text;

namespace RCallConfig
{
    /// <summary>
    /// Licensing page: the license key, and what the license check says of it.
    /// </summary>
    public partial class LicenseProp : UserControl
    {
        private bool m_bModified;
        private bool m_bLoaded;

        public LicenseProp()
        {
            InitializeComponent();

            LoadFromWdb();
        }

        private void LoadFromWdb()
        {
            if (!CH.IsInit || m_bLoaded) return;

            txtKey.Text = (string)CH.CfgProps.get_PropDat(RCallIDs.License_Key);
            // LicenseChecks reads the key from CH.CfgProps, not from the text box, so this shows
            // the status of the stored key.
            ShowLicense();

            m_bLoaded = true;
        }

        public void SaveToWdb()
        {
            if (CH.IsInit && m_bLoaded && m_bModified)
            {
                CH.CfgProps.set_PropDat(RCallIDs.License_Key, txtKey.Text.Trim());
                // Runs after set_PropDat so the status reflects the key just saved; called before
                // it, the label would describe the old key.
                ShowLicense();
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

        private void ShowLicense()
        {
            StringBuilder buf = new StringBuilder(512);
            // The return code is ignored and only the text placed in buf is shown; LicenseChecks
            // does not use its wdb argument.
            CH.LicenseChecks(CH.WDB, buf, buf.Capacity + 1);
            labelStatus.Text = buf.ToString();
        }
    }
}

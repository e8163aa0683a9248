/*
 * Shows the recall agent's diagnostic logging switch from CH.CfgProps and writes it back on
 * SaveToWdb once the user has changed it.
 */
using System;
using System.Windows.Forms;
using RCall;

namespace RCallConfig
{
    /// <summary>
    /// Miscellaneous page: diagnostic logging of the recall agent.
    /// </summary>
    public partial class MiscProps : UserControl
    {
        private bool m_bModified;
        private bool m_bLoaded;

        public MiscProps()
        {
            InitializeComponent();

            LoadFromWdb();
        }

        private void LoadFromWdb()
        {
            if (!CH.IsInit || m_bLoaded) return;

            // Requires CH.CfgDBCheck to have filled CH.CfgProps; only CH.IsInit is tested above.
            chkDiagLog.Checked = (bool)CH.CfgProps.get_PropDat(RCallIDs.Diag_Log);

            m_bLoaded = true;
        }

        public void SaveToWdb()
        {
            if (CH.IsInit && m_bLoaded && m_bModified)
            {
                CH.CfgProps.set_PropDat(RCallIDs.Diag_Log, chkDiagLog.Checked);
                m_bModified = false;
            }
        }

        public bool DoValidate()
        {
            // A single switch has nothing to check, so this page never blocks a save.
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
            // Runs on every toggle, not just the first, so CfgChange listeners hear each change.
            CH.DoModified();
        }
    }
}

/*
 * Shows and edits whether all users or only the listed addresses are chosen, kept in the
 * configuration properties under RCallIDs.Users_These and RCallIDs.Users_List. The constructor
 * loads both into the radio buttons and the list once, and only when CH.IsInit holds. m_bLoaded
 * then gates SaveToWdb, DoValidate and SetModified, so if nothing was loaded all three do nothing.
 * Edits made through the buttons and radio buttons set m_bModified, and SaveToWdb writes back only
 * after such an edit, replacing the stored list with the one shown.
 */
using System;
using System.Windows.Forms;
using RCall;

namespace RCallConfig
{
    /// <summary>
    /// Users page: process the e-mails of all users, or of the users in the list only.
    /// </summary>
    public partial class UserEnablement : UserControl
    {
        /// <summary>
        /// Set only by edits made after loading and cleared by SaveToWdb; while it is false,
        /// SaveToWdb writes nothing.
        /// </summary>
        private bool m_bModified;
        private bool m_bLoaded;

        public UserEnablement()
        {
            InitializeComponent();

            LoadFromWdb();
        }

        private void LoadFromWdb()
        {
            if (!CH.IsInit || m_bLoaded) return;

            radioTheseUsers.Checked = (bool)CH.CfgProps.get_PropDat(RCallIDs.Users_These);
            radioAllUsers.Checked = !radioTheseUsers.Checked;
            foreach (string sAddr in (rcallwdbnet.IWDBCollection)CH.CfgProps.get_PropDat(RCallIDs.Users_List))
                listUsers.Items.Add(sAddr);
            SetButtonStatus();

            m_bLoaded = true;
        }

        public void SaveToWdb()
        {
            if (CH.IsInit && m_bLoaded && m_bModified)
            {
                CH.CfgProps.set_PropDat(RCallIDs.Users_These, radioTheseUsers.Checked);
                rcallwdbnet.IWDBCollection lpAddrList = (rcallwdbnet.IWDBCollection)CH.CfgProps.get_PropDat(RCallIDs.Users_List);
                // Empties the stored list from the last index down, so each index given to Remove
                // is still in range; with 3 entries it removes 2, then 1, then 0, before the shown
                // items are added in their order.
                for (int i = lpAddrList.Count; i > 0; i--) lpAddrList.Remove(i - 1);
                foreach (ListViewItem lvi in listUsers.Items)
                    lpAddrList.Add(lvi.Text);
                m_bModified = false;
            }
        }

        public bool DoValidate()
        {
            // Only these-users mode needs entries; in all-users mode, or before loading,
            // validation passes.
            if (m_bLoaded && radioTheseUsers.Checked && listUsers.Items.Count == 0)
            {
                MessageBox.Show(SR.FAILED_EMPTY_USERLIST, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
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

        private void btnAdd_Click(object sender, EventArgs e)
        {
            using (AddListForm frmAdd = new AddListForm(SR.ADD_ADDRESSES_TITLE, SR.ADD_ADDRESSES_DESC, AddOverrideForm.ValidateAdd))
            {
                if (frmAdd.ShowDialog() != DialogResult.OK) return;

                // Clearing first leaves only the newly added addresses selected, since AddAddress
                // selects each one it adds.
                listUsers.SelectedItems.Clear();
                foreach (string sAddr in frmAdd.NewAddresses)
                {
                    if (AddAddress(sAddr)) SetModified();
                }
            }
        }

        /// <summary>
        /// Adds and selects the address; one already present, ignoring case, is refused.
        /// </summary>
        public bool AddAddress(string sAddr)
        {
            foreach (ListViewItem lvi in listUsers.Items)
            {
                // The third argument true makes the comparison ignore case, so addresses that
                // differ only in letter case count as the same.
                if (string.Compare(lvi.Text, sAddr, true) == 0)
                {
                    MessageBox.Show(SR.FAILED_EMAIL_DOUBLE + ": " + sAddr, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            listUsers.Items.Add(sAddr).Selected = true;
            return true;
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (listUsers.SelectedItems.Count > 0 &&
                MessageBox.Show(SR.CONFIRM_ADDR_DELETE, SR.APP_CAPTION, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                foreach (ListViewItem lvi in listUsers.SelectedItems)
                    listUsers.Items.Remove(lvi);
                SetModified();
            }
        }

        private void radio_CheckedChanged(object sender, EventArgs e)
        {
            SetButtonStatus();
            SetModified();
        }

        private void listUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetButtonStatus();
        }

        private void SetButtonStatus()
        {
            listUsers.Enabled = btnAdd.Enabled = radioTheseUsers.Checked;
            // Remove also needs at least one selected row; in all-users mode the list and both
            // buttons are disabled.
            btnRemove.Enabled = radioTheseUsers.Checked && listUsers.SelectedItems.Count > 0;
        }
    }
}

/*
 * Edits one override record, a COM-style property bag reached through get_PropDat/set_PropDat, in
 * a dialog. The constructor copies the record's values into the controls through LoadFromWdb. The
 * user edits a name, an optional retention delay, an optional fallback choice, a match type and a
 * sorted list of addresses or domains. Every edit handler sets a single modified flag, which the
 * closing handler uses to ask before discarding changes. btnSave_Click runs DoValidate, writes
 * every field back into the same record, replaces the record's address collection with the list
 * contents, and closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RCallConfig
{
    public partial class AddOverrideForm : Form
    {
        /// <summary>
        /// Set by every edit handler and cleared only at the end of the constructor; exposed
        /// through Modified.
        /// </summary>
        private bool m_bModified;
        /// <summary>
        /// Cleared only by a successful Save, so closing after saving does not ask for
        /// confirmation.
        /// </summary>
        private bool m_bCheckClose = true;
        private bool m_bLoaded;
        /// <summary>
        /// Single shared comparer instance; listUsers_ColumnClick mutates its column and order and
        /// then re-sorts.
        /// </summary>
        private LVSorter m_Sorter;
        /// <summary>
        /// The record passed to the constructor; btnSave_Click writes the edited values back into
        /// it.
        /// </summary>
        private rcallwdbnet.IWDBRec m_lpProps;
		/// <summary>
		/// Optional list whose item texts are existing override names; DoValidate rejects the
		/// entered name if it matches any of them, ignoring case.
		/// </summary>
		ListView m_namesList;  

        public AddOverrideForm(ref rcallwdbnet.IWDBRec lpProps)
        {
            InitializeComponent();

            // Runs the resize layout once by hand so the list and buttons fit the initial client
            // size before the form is shown.
            AddOverrideForm_SizeChanged(null, null);

            listUsers.SetSortIcon(0, SortOrder.Ascending);

            m_Sorter = new LVSorter(0, SortOrder.Ascending);
            listUsers.ListViewItemSorter = m_Sorter;

            // Loading sets Checked on checkboxes and radio buttons, which fires their
            // CheckedChanged handlers and calls SetModified.
            LoadFromWdb(lpProps);
            SetButtonStatus();
			m_namesList = null; 
            // Must stay after LoadFromWdb, or the flags raised while loading would make an
            // untouched dialog prompt on close.
            m_bModified = false;
        }
		/// <summary>
		/// The chained constructor runs first and sets m_namesList to null, so this assignment is
		/// the one that sticks.
		/// </summary>
		public AddOverrideForm(ref rcallwdbnet.IWDBRec lpProps, ref ListView listNames) : this(ref lpProps)
		{
			m_namesList = listNames;
		}
        void LoadFromWdb(rcallwdbnet.IWDBRec lpProps)
        {
            textName.Text = (String)lpProps.get_PropDat(rcallwdbnet.WDBID.OVERRIDE_NAME);
            // A record that already has a name keeps it read-only, so only a new record's name can
            // be typed.
            textName.ReadOnly = textName.Text.Length > 0;

            checkOverDelay.Checked = (bool)lpProps.get_PropDat(rcallwdbnet.WDBID.OVERRIDE_ENABLEDELAY);
            txtDelayTime.Enabled = checkOverDelay.Checked;
            txtDelayTime.Text = ((int)lpProps.get_PropDat(rcallwdbnet.WDBID.OVERRIDE_DELAYSECS)).ToString();
                       
            checkOverFallback.Checked = (bool)lpProps.get_PropDat(rcallwdbnet.WDBID.OVERRIDE_ENABLEFALLBACK);
            radioDeliverRecall.Checked = (bool)lpProps.get_PropDat(rcallwdbnet.WDBID.OVERRIDE_DELIVER_ON_FALLBACK);
            // Keeps exactly one of the two fallback radios checked, whatever the stored flag is.
            radioDelRecall.Checked = !radioDeliverRecall.Checked;
            panelFallback.Enabled = checkOverFallback.Checked;

            // If the stored type matches none of the three values, no radio is checked;
            // btnSave_Click then stores WOV_BYSENDER.
            rcallwdbnet.WdbOverTypes overType = (rcallwdbnet.WdbOverTypes)lpProps.get_PropDat(rcallwdbnet.WDBID.OVERRIDE_OVTYPE);
            radioOverSender.Checked = (overType == rcallwdbnet.WdbOverTypes.WOV_BYSENDER);
            radioOverAllRecip.Checked = (overType == rcallwdbnet.WdbOverTypes.WOV_ALLRECIPMATCH);
            radioOverRecip.Checked = (overType == rcallwdbnet.WdbOverTypes.WOV_BYRECIPIENT);

            rcallwdbnet.IWDBCollection lpAddrList = (rcallwdbnet.IWDBCollection)lpProps.get_PropDat(rcallwdbnet.WDBID.OVERRIDE_USER_LIST);
            foreach (String sTemp in lpAddrList)
            {
                listUsers.Items.Add(new ListViewItem(sTemp));
            }

            m_lpProps = lpProps; 
            m_bLoaded = true;
        }
        private void btnSave_Click(object sender, EventArgs e)
        {
            // DoValidate also trims the name and clamps the delay text, so the values written
            // below are the normalised ones.
            if (!DoValidate()) return;

            m_lpProps.set_PropDat(rcallwdbnet.WDBID.OVERRIDE_NAME, textName.Text);
            m_lpProps.set_PropDat(rcallwdbnet.WDBID.OVERRIDE_ENABLEDELAY, checkOverDelay.Checked);
            m_lpProps.set_PropDat(rcallwdbnet.WDBID.OVERRIDE_ENABLEFALLBACK, checkOverFallback.Checked);
            m_lpProps.set_PropDat(rcallwdbnet.WDBID.OVERRIDE_DELIVER_ON_FALLBACK, radioDeliverRecall.Checked);      
                                    
            int iDelay;
            // The delay is written only when the text parses as an int; DoValidate replaces
            // unparsable text with 60 before this point.
            if (int.TryParse(txtDelayTime.Text, out iDelay)) m_lpProps.set_PropDat(rcallwdbnet.WDBID.OVERRIDE_DELAYSECS, iDelay);

            if (radioOverSender.Checked) m_lpProps.set_PropDat(rcallwdbnet.WDBID.OVERRIDE_OVTYPE, rcallwdbnet.WdbOverTypes.WOV_BYSENDER);
            else if (radioOverAllRecip.Checked) m_lpProps.set_PropDat(rcallwdbnet.WDBID.OVERRIDE_OVTYPE, rcallwdbnet.WdbOverTypes.WOV_ALLRECIPMATCH);
            else if (radioOverRecip.Checked) m_lpProps.set_PropDat(rcallwdbnet.WDBID.OVERRIDE_OVTYPE, rcallwdbnet.WdbOverTypes.WOV_BYRECIPIENT);
            else m_lpProps.set_PropDat(rcallwdbnet.WDBID.OVERRIDE_OVTYPE, rcallwdbnet.WdbOverTypes.WOV_BYSENDER);

            rcallwdbnet.IWDBCollection lpAddrList = (rcallwdbnet.IWDBCollection)m_lpProps.get_PropDat(rcallwdbnet.WDBID.OVERRIDE_USER_LIST);
            // Empties the record's collection by removing from the last index down to 0, so
            // earlier indexes do not shift during the loop; the list is then refilled in its
            // displayed sort order.
            for (int i = lpAddrList.Count; i > 0; i--) lpAddrList.Remove(i - 1);
            foreach (ListViewItem lvi in listUsers.Items)
            {
                lpAddrList.Add(lvi.Text);
            }
            
            // Clear the flag before Close so AddOverrideForm_FormClosing skips the unsaved-changes
            // prompt.
            m_bCheckClose = false;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        #region layout
        private void AddOverrideForm_SizeChanged(object sender, EventArgs e)
        {
            // The list panel keeps equal left and right margins and leaves 45 pixels below it for
            // the buttons. At the 442x476 design size the panel is 442-30=412 wide and
            // 476-293-45=138 high.
            panelUsers.Width = ClientSize.Width - panelUsers.Left * 2;
            panelUsers.Height = ClientSize.Height - panelUsers.Top - 45;

            // The buttons sit 4 pixels under the panel, right-aligned to it. At the design size
            // Cancel is at top 435, left 427-75=352, and Save is at left 352-4-75=273.
            btnCancel.Top = panelUsers.Top + panelUsers.Height + 4;
            btnCancel.Left = panelUsers.Right - btnCancel.Width;

            btnSave.Top = panelUsers.Top + panelUsers.Height + 4;
            btnSave.Left = btnCancel.Left - 4 - btnSave.Width;
        }
        #endregion layout
        private void AddOverrideForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Applies to Cancel, the close box and Escape alike; answering No sets e.Cancel and
            // keeps the dialog open.
            if (this.Modified && m_bCheckClose)
            {
                DialogResult res = MessageBox.Show(SR.CONFIRM_OVER_CLOSE, SR.APP_CAPTION, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                e.Cancel = (res == DialogResult.No);
            }
        }
        private void txtDelayTime_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Swallows printable characters (code 32 and above) that are not digits, while control
            // keys such as Backspace pass through. Any key that passes marks the form modified.
            e.Handled = (e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar >= 32;
            if (!e.Handled) SetModified();
        }
        /// <summary>
        /// Pasted text skips the KeyPress filter, so it is normalised here. Text that does not
        /// parse, including empty text, becomes 60, negatives become 0 and anything above 300
        /// becomes 300. For example, "450" becomes "300".
        /// </summary>
        private void txtDelayTime_Validating(object sender, CancelEventArgs e)
        {
            int iVal = 0;
            if (!int.TryParse(txtDelayTime.Text, out iVal))
            {
                txtDelayTime.Text = 60.ToString();
            }
            else if (iVal < 0)
            {
                txtDelayTime.Text = 0.ToString();
            }
            else if (iVal > 300)
            {
                txtDelayTime.Text = 300.ToString();
            }
        }

        #region checks
        private void checkOverDelay_CheckedChanged(object sender, EventArgs e)
        {
            txtDelayTime.Enabled = checkOverDelay.Checked;
            SetModified();
        }

        private void checkOverFallback_CheckedChanged(object sender, EventArgs e)
        {
            panelFallback.Enabled = checkOverFallback.Checked;
            SetModified();
        }

        private void simple_CheckedChanged(object sender, EventArgs e)
        {
            SetModified();
        }
        #endregion checks

        #region recipients
        private void toolBtnAdd_Click(object sender, EventArgs e)
        {
            // ValidateAdd is passed as the per-address check, so it uses ValidateEmail with empty
            // input allowed.
            using (AddListForm frmAdd = new AddListForm(SR.ADD_ADDRESSES_TITLE, SR.ADD_ADDRESSES_DESC, ValidateAdd))
            {
                if (frmAdd.ShowDialog() == DialogResult.OK)
                {
                    SetModified();

                    // Selection is cleared first, so afterwards exactly the entered addresses are
                    // selected, both the newly added ones and the ones already in the list.
                    listUsers.SelectedItems.Clear();
                    int iFound;
                    foreach (String sTemp in frmAdd.NewAddresses)
                    {
                        // The lookup ignores case; a match is selected rather than added a second
                        // time.
                        iFound = FindInList(sTemp, -1);
                        if (iFound < 0) listUsers.Items.Add(sTemp).Selected = true;
                        else listUsers.Items[iFound].Selected = true;
                    }
                    listUsers.Sort();
                    listUsers.Focus();
                }
            }
        }
        private void toolBtnEdit_Click(object sender, EventArgs e)
        {
            // Label editing is only started for a single selection; listUsers_AfterLabelEdit
            // validates the result.
            if (listUsers.SelectedItems.Count == 1) listUsers.SelectedItems[0].BeginEdit();
        }
        private void toolBtnRemove_Click(object sender, EventArgs e)
        {
            if (listUsers.SelectedItems.Count > 0 && MessageBox.Show(SR.CONFIRM_ADDR_DELETE, SR.APP_CAPTION, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                foreach (ListViewItem lvi in listUsers.SelectedItems)
                {
                    listUsers.Items.Remove(lvi);
                }
                SetModified();
            }
        }

        private void listUsers_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the active column flips its direction; clicking another column switches to
            // it in ascending order.
            if (e.Column == m_Sorter.SortColumn) // Reverse the current sort direction for this column.
            {
                if (m_Sorter.Order == SortOrder.Ascending)
                    m_Sorter.Order = SortOrder.Descending;
                else
                    m_Sorter.Order = SortOrder.Ascending;

                listUsers.SetSortIcon(e.Column, m_Sorter.Order);
            }
            else // Set the column number that is to be sorted; default to ascending.
            {
                m_Sorter.SortColumn = e.Column;
                m_Sorter.Order = SortOrder.Ascending;
                listUsers.SetSortIcon(e.Column, m_Sorter.Order);
            }

            // Perform the sort with these new sort options.
            listUsers.Sort();
        }
        private void listUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetButtonStatus();
        }

        private void listUsers_KeyUp(object sender, KeyEventArgs e)
        {
            // Delete goes through the same confirmation and removal path as the Remove button.
            if (e.KeyCode == Keys.Delete) toolBtnRemove_Click(null, null); 
        }

        private void listUsers_DoubleClick(object sender, EventArgs e)
        {
            toolBtnEdit_Click(null, null);
        }
        private void listUsers_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // A null label means the edit was cancelled or the text was left unchanged, so there
            // is nothing to check.
            if (e.Label == null) return;

            // The ListView never commits the typed text itself. On success the normalised address
            // is written to the item below, and it can differ from what was typed, for example
            // "@x.com" becomes "*@x.com".
            e.CancelEdit = true;
            string sTemp = e.Label;
            if (!ValidateEmail(ref sTemp, true))
            {
                MessageBox.Show(SR.FAILED_EMAIL_VALIDATION, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.CancelEdit = true;
                return;
            }

            // Skips the edited item's own index, so changing only the letter case of an address is
            // not reported as a duplicate.
            if (FindInList(sTemp, e.Item) != -1)
            {
                MessageBox.Show(SR.FAILED_EMAIL_DOUBLE, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.CancelEdit = true;
                return;
            }

            listUsers.Items[e.Item].Text = sTemp;
            listUsers.Sort();

            SetModified();
        }

        /// <summary>
        /// Linear, case-insensitive search that returns the first matching index or -1. Passing -1
        /// as iSkip checks every item.
        /// </summary>
        private int FindInList(String sAddr, int iSkip)
        {
            int iRecipCount = listUsers.Items.Count;
            for (int i = 0; i < iRecipCount; i++)
            {
                if (i != iSkip &&
                    String.Compare(listUsers.Items[i].Text, sAddr, true) == 0) return i;              
            }
            return -1;
        }
        #endregion recipients
        private void SetButtonStatus()
        {
            toolBtnEdit.Enabled = listUsers.SelectedItems.Count == 1;
            toolBtnRemove.Enabled = listUsers.SelectedItems.Count > 0;
        }
        #region validators
        /// <summary>
        /// Normalises sAddr in place only on success. Empty or whitespace input returns false when
        /// bFailEmpty is set; otherwise it returns true and sAddr becomes "".
        /// </summary>
        internal static bool ValidateEmail(ref string sAddr, bool bFailEmpty)
        {
            String sVal = sAddr;
            sVal = sVal.Trim();
            if (sVal.Length == 0)
            {
                if (bFailEmpty) return false;
            }

            if (sVal.Length == 0)
            {
                sAddr = sVal;
                return true;
            }

            bool bValid = false;
            int i = -1;
            int iCount = 0;
            // Counts the '*' characters in the trimmed text.
            do
            {
                i = sVal.IndexOf("*", i + 1);
                if (i != -1) iCount++;
            } while (i != -1) ;

            // One wildcard is allowed only as a leading "*@" or "@*", two only as a leading "*@*",
            // and more than two never; text without '*' passes this stage.
            if (iCount == 1)
            {
                bValid = (String.Compare(sVal, 0, "*@", 0, 2) == 0 || String.Compare(sVal, 0, "@*", 0, 2) == 0);
            }
            else if (iCount == 2)
            {
                bValid = (String.Compare(sVal, 0, "*@*", 0, 3) == 0);
            }
            else if (iCount > 2)
            {
                bValid = false;
            }
            else
            {
                bValid = true;
            }

            // A bare leading '@' gets a '*' prefix. For example, "@*.com" becomes "*@*.com", and
            // "@example.com" becomes "*@example.com".
            if (bValid && sVal[0] == '@') sVal = "*" + sVal;

            // Final shape checks: more than 2 characters, no spaces, at least one '@', and no
            // trailing '@' or '*'. For example, "*@*" is rejected because it ends in '*', while
            // "a@b" passes.
            if (!bValid || sVal.Length <= 2 ||
                sVal.IndexOf(" ") != -1 ||
                sVal.IndexOf("@") == -1 ||
                sVal[sVal.Length-1] == '@' ||
                sVal[sVal.Length-1] == '*')
            {
                return false;
			}

            sAddr = sVal;
            return true;
        }
		/// <summary>
		/// Adapts ValidateEmail to the single ref-string callback that AddListForm takes, with
		/// empty input allowed.
		/// </summary>
		internal static bool ValidateAdd(ref string sAddr)
		{
			return ValidateEmail(ref sAddr, false);
		}

        /// <summary>
        /// Checks run in order and stop at the first failure, each with its own message: a
        /// non-empty trimmed name, a name not already in m_namesList, at least one of delay or
        /// fallback enabled, and at least one address.
        /// </summary>
        public bool DoValidate()
        {
            String sName = textName.Text.Trim();
            if (sName.Length <= 0)
            {
                MessageBox.Show(SR.FAILED_EMPTY_OVER_NAME, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                textName.Focus();
                return false;
            }
			if (m_namesList != null)
			{
				foreach (ListViewItem lvi in m_namesList.Items)
				{
					if (String.Compare(lvi.Text, sName, true) == 0)
					{
						MessageBox.Show(SR.FAILED_OVER_NAME_IN_USE, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
						textName.Focus();
						return false;
					}
				}
			}
            if (!checkOverDelay.Checked && !checkOverFallback.Checked)
            {
                MessageBox.Show(SR.FAILED_NOTHING_TO_OVER, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (listUsers.Items.Count <= 0)
            {
                MessageBox.Show(SR.FAILED_EMPTY_ADDRLIST, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Both normalisations run only after every check passes: the trimmed name is written
            // back and the delay text is clamped.
            textName.Text = sName;
            txtDelayTime_Validating(null, null);

            return true;
        }

        #endregion validators
        private void SetModified()
        {
            m_bModified = true;
        }
        public bool Modified
        {
            get { return m_bModified; }
        }
    }
}

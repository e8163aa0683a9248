/*
 * Edits the recall settings held in CH.CfgProps: the retention delay, the fallback choice and an
 * ordered list of override records. LoadFromWdb copies the stored values into the controls once,
 * and SaveToWdb writes them back only after a change. Each list row keeps its record's index in
 * the stored list in its Tag, so rows can be reordered or removed in the view alone. SaveToWdb
 * then rebuilds the stored list in row order. Every edit goes through SetModified, which also
 * notifies CH.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using RCall;

namespace RCallConfig
{
    public partial class GeneralProps : UserControl
    {
        /// <summary>
        /// Set by SetModified and cleared after a save; SaveToWdb writes nothing while it is false.
        /// </summary>
        private bool m_bModified;
        /// <summary>
        /// Blocks a second load, and saving or validating before the first load.
        /// </summary>
        private bool m_bLoaded;

        public GeneralProps()
        {
            InitializeComponent();

            LoadFromWdb();

            SetButtonStatus();

            // Checking a radio button while loading fires simple_CheckedChanged, so the flag is
            // reset here after the load.
            m_bModified = false;
        }

        private void GeneralProps_SizeChanged(object sender, EventArgs e)
        {
            panelOverride.Width = ClientSize.Width;
            panelOverride.Height = ClientSize.Height - panelOverride.Top;
        }

        private void LoadFromWdb()
        {
            // Does nothing until CH is initialised, so the controls keep their designer values.
            if (!CH.IsInit || m_bLoaded) return;

            txtDelayTime.Text = ((int)CH.CfgProps.get_PropDat(RCallIDs.Delete_Time)).ToString();
            radioDeliverRecall.Checked = (bool)CH.CfgProps.get_PropDat(RCallIDs.Overide_BoolRecall);
            radioDelRecall.Checked = !radioDeliverRecall.Checked;

            LoadOverrides();

            m_bLoaded = true;
        }

        private void LoadOverrides()
        {
            rcallwdbnet.IWDBRecList list = CH.CfgProps as rcallwdbnet.IWDBRecList;
            int iCount = list.GetCount(RCallIDs.Overide_List);
            listOverrides.Items.Clear();
            for (int i = 0; i < iCount; ++i)
            {
                rcallwdbnet.IWDBRec rec = (rcallwdbnet.IWDBRec)list.GetItem(RCallIDs.Overide_List, i);
                listOverrides.Items.Add(new ListViewItem(rec.get_PropDat(RCallIDs.List_Addr).ToString()));
                // Row i holds the record at index i, which is what the Tag-based lookups rely on.
                listOverrides.Items[i].Tag = i;
            }
        }

        public void SaveToWdb()
        {
            if (CH.IsInit && m_bLoaded && m_bModified)
            {
                int iTime = 0;
                // Text that won't parse leaves the stored delay unchanged.
                if (int.TryParse(this.txtDelayTime.Text, out iTime))
                {
                    CH.CfgProps.set_PropDat(RCallIDs.Delete_Time, iTime);
                }

                CH.CfgProps.set_PropDat(RCallIDs.Overide_BoolRecall, radioDeliverRecall.Checked);
                
                rcallwdbnet.IWDBRecList list = CH.CfgProps as rcallwdbnet.IWDBRecList;
                // Collects the records in row order before anything is removed, because removal
                // shifts the indexes held in the Tags.
                List<rcallwdbnet.IWDBRec> items = new List<rcallwdbnet.IWDBRec>();
                // Records whose rows were removed aren't collected, so they drop out of the stored
                // list.
                foreach (ListViewItem item in listOverrides.Items)
                {
                    items.Add((rcallwdbnet.IWDBRec)list.GetItem(RCallIDs.Overide_List, (int)item.Tag));
                }
                // Removes from the last index down to 0, so each removal leaves the remaining
                // indexes in place.
                for (int count = list.GetCount(RCallIDs.Overide_List); count > 0; )
                {
                    list.Remove(RCallIDs.Overide_List, --count);
                }
                foreach (rcallwdbnet.IWDBRec rec in items)
                {
                    list.AddNew(RCallIDs.Overide_List, rec);
                }
                // Reloads the rows so each Tag again equals its new position.
                LoadOverrides();
                m_bModified = false;
            }
        }
        
        private void simple_CheckedChanged(object sender, EventArgs e)
        {
            SetModified();
        }

        private void txtDelayTime_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Blocks printable characters other than digits; control characters below 32, such as
            // backspace, pass through. Typing 'a' is blocked, while '5' or backspace marks the
            // page modified.
            e.Handled = (e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar >= 32;
            
            if (!e.Handled) SetModified();
        }

        private void txtDelayTime_Validating(object sender, CancelEventArgs e)
        {
            int i = 0;
            if (!int.TryParse(this.txtDelayTime.Text, out i))
            {
                // Text that won't parse, including an empty box, becomes 60; values are then
                // clamped to 0..300, so "450" becomes "300".
                this.txtDelayTime.Text = 60.ToString();
                return;
            }
            if (i < 0)
            {
                this.txtDelayTime.Text = 0.ToString();
                return;
            }
            if (i > 300)
            {
                this.txtDelayTime.Text = 300.ToString();
                return;
            }
        }

        private void toolBtnAdd_Click(object sender, EventArgs e)
        {
            // The new record is filled by the dialog through the ref argument.
            rcallwdbnet.IWDBRec rec = new rcallwdbnet.WDBRec64Class();
            rec.SetType(RCallIDs.Overide_Item);
            using (AddOverrideForm AddIn = new AddOverrideForm(ref rec, ref listOverrides))
            {
                if (AddIn.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                SetModified();
                rcallwdbnet.IWDBRecList list = CH.CfgProps as rcallwdbnet.IWDBRecList;
                listOverrides.SelectedItems.Clear();
                // The Tag is the stored count before AddNew, which is the index the record gets
                // when it is appended.
                listOverrides.Items.Add(new ListViewItem(rec.get_PropDat(RCallIDs.List_Addr).ToString())).Tag
                    = list.GetCount(RCallIDs.Overide_List);
                listOverrides.Items[listOverrides.Items.Count - 1].Selected = true;
                // Appends the record to the stored list at once, while a row removal only takes
                // effect in SaveToWdb.
                list.AddNew(RCallIDs.Overide_List, rec);
            }
        }

        private void toolBtnEdit_Click(object sender, EventArgs e)
        {
            if (listOverrides.SelectedItems.Count != 1)
            {
                return;
            }
            rcallwdbnet.IWDBRecList list = CH.CfgProps as rcallwdbnet.IWDBRecList;
            rcallwdbnet.IWDBRec rec = (rcallwdbnet.IWDBRec)list.GetItem(RCallIDs.Overide_List, (int)listOverrides.SelectedItems[0].Tag);
            // Changes go straight into the stored record, so only the modified flag needs setting
            // here.
            using (AddOverrideForm AddIn = new AddOverrideForm(ref rec))
            {
                if (AddIn.ShowDialog() == DialogResult.OK)
                {
                    SetModified();
                }
            }
        }

        private void toolBtnRemove_Click(object sender, EventArgs e)
        {
            if (listOverrides.SelectedItems.Count > 0)
            {
                if (MessageBox.Show(SR.CONFIRM_OVER_DELETE,
                    SR.APP_CAPTION, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    foreach (ListViewItem l in listOverrides.SelectedItems)
                    {
                        // Removes rows from the view only; SaveToWdb later drops the records they
                        // pointed to.
                        listOverrides.Items.Remove(l);
                    }
                    SetModified();
                }
            }
        }

        private void toolBtnUp_Click(object sender, EventArgs e)
        {
            if (listOverrides.SelectedItems.Count == 1)
            {
                ListViewItem selected = listOverrides.SelectedItems[0];
                int iIndex = listOverrides.Items.IndexOf(selected);
                if (iIndex > 0)
                {
                    // The row keeps its Tag when it moves, so it still points to the same record.
                    listOverrides.Items.Remove(selected);
                    listOverrides.Items.Insert(iIndex - 1, selected);
                    SetModified();
                }
            }
        }

        private void toolBtnDown_Click(object sender, EventArgs e)
        {
            if (listOverrides.SelectedItems.Count == 1)
            {
                ListViewItem selected = listOverrides.SelectedItems[0];
                int iIndex = listOverrides.Items.IndexOf(selected);
                if (iIndex < listOverrides.Items.Count - 1)
                {
                    listOverrides.Items.Remove(selected);
                    listOverrides.Items.Insert(iIndex + 1, selected);
                    SetModified();
                }
            }
        }

        private void listOverrides_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetButtonStatus();
        }

        private void listOverrides_KeyUp(object sender, KeyEventArgs e)
        {
            // Called with null arguments, which the handler never reads.
            if (e.KeyCode == Keys.Delete)
                toolBtnRemove_Click(null, null);
        }

        private void listOverrides_DoubleClick(object sender, EventArgs e)
        {
            toolBtnEdit_Click(null, null);
        }

        /// <summary>
        /// Compares texts case-insensitively, skips the row at iSkip and returns -1 when no row
        /// matches.
        /// </summary>
        private int FindInList(string sAddr, int iSkip)
        {
            int iCount = listOverrides.Items.Count;
            for (int i = 0; i < iCount; ++i)
            {
                if (i != iSkip && string.Compare(listOverrides.Items[i].Text, sAddr, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private void SetButtonStatus()
        {
            toolBtnEdit.Enabled = listOverrides.SelectedItems.Count == 1;
            toolBtnRemove.Enabled = listOverrides.SelectedItems.Count > 0;
            // When the selection isn't exactly one row, the && stops before SelectedItems[0] is
            // read.
            toolBtnUp.Enabled = toolBtnEdit.Enabled && (listOverrides.Items.IndexOf(listOverrides.SelectedItems[0]) > 0);
            toolBtnDown.Enabled = toolBtnEdit.Enabled && (listOverrides.Items.IndexOf(listOverrides.SelectedItems[0]) < listOverrides.Items.Count - 1);
        }

        private void SetModified()
        {
            m_bModified = true;
            CH.DoModified();
        }

        public bool DoValidate()
        {
            if (m_bLoaded && m_bModified)
            {
                // Applies the same fallback and clamping as leaving the box; the method returns
                // true in every case.
                txtDelayTime_Validating(null, null);
            }
            return true;
        }

        public bool Modified
        {
            get { return m_bModified; }
        }
    }
}

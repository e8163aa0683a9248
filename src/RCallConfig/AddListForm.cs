/*
 * Collects a multi-line list of entries and returns each non-blank, trimmed line that passes a
 * caller-supplied check. Clicking OK runs every line through the check delegate, which may rewrite
 * the value; accepted values go to NewAddresses and the dialog closes with OK. On the first
 * rejected line the dialog shows an error, selects that line and stays open.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace RCallConfig
{
    public partial class AddListForm : Form
    {
        /// <summary>
        /// Returns true to accept the entry; it may also replace the value through the ref
        /// parameter, and the replaced value is the one kept.
        /// </summary>
        public delegate bool ValidateEntry(ref string sValue);

        private ArrayList m_AddrList = new ArrayList();

        private ValidateEntry m_Validation = null;

        public AddListForm()
        {
            InitializeComponent();
            // Runs the layout once with null arguments, which the handler never reads.
            AddListForm_SizeChanged(null, null);
            btnOk.Enabled = false;
        }

        public AddListForm(string sTitle, string sDesc, ValidateEntry Validation)
        {
            InitializeComponent();
            Text = sTitle;
            labelDescription.Text = sDesc;
            // Without a validator the OK handler returns at once, so the dialog can't close with
            // OK.
            m_Validation = Validation;
        }

        /// <summary>
        /// Filled only by a successful OK click, which clears it first.
        /// </summary>
        public ArrayList NewAddresses
        {
            get { return m_AddrList; }
        }

        private void AddListForm_SizeChanged(object sender, EventArgs e)
        {
            // Keeps equal margins on both sides; with a client width of 292 and Left 12, the width
            // is 292 - 24 = 268.
            labelDescription.Width = ClientSize.Width - labelDescription.Left * 2;
            textEntries.Width = ClientSize.Width - textEntries.Left * 2;
            // Leaves 45 pixels below the box for the buttons; at a client height of 326 that gives
            // 326 - 65 - 45 = 216.
            textEntries.Height = ClientSize.Height - textEntries.Top - 45;
            btnCancel.Top = textEntries.Top + textEntries.Height + 4;
            btnCancel.Left = textEntries.Right - btnCancel.Width;
            btnOk.Top = textEntries.Top + textEntries.Height + 4;
            btnOk.Left = btnCancel.Left - 4 - btnOk.Width;
        }

        private void textEntries_TextChanged(object sender, EventArgs e)
        {
            // Text made only of whitespace leaves OK disabled.
            btnOk.Enabled = textEntries.Text.TrimStart().Length != 0;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (m_Validation == null) return;
            m_AddrList.Clear();
            foreach (string sLine in textEntries.Lines)
            {
                string sData = sLine.Trim();
                if (sData == string.Empty) continue;
                if (!m_Validation.Invoke(ref sData))
                {
                    MessageBox.Show(SR.FAILED_EMAIL_VALIDATION,
                        SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    // Uses the untrimmed line so its position matches the box text.
                    int iPos = textEntries.Text.IndexOf(sLine);
                    textEntries.SelectionStart = iPos;
                    textEntries.SelectionLength = sLine.Length;
                    textEntries.Focus();
                    return;
                }
                m_AddrList.Add(sData);
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

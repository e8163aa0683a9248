/*
 * Hosts the configuration editor: a tree on the left picks which of seven property pages is shown
 * in the right panel of the splitter, and a toolbar offers Apply and Close. The constructor's
 * order matters: it subscribes to CH.CfgChange, calls CH.InitializeDB and CH.CfgDBCheck, builds
 * the pages and tree, selects a start page, and finally clears Apply. The Enabled state of the
 * Apply button is the form's pending-changes flag, raised by SetCfgModified and read by
 * Form1_FormClosing. Saving validates every page, has each page save, then replaces the contents
 * of CH.WDB with CH.CfgProps and commits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices; // for COMException

namespace RCallConfig {
  public partial class Form1 : Form {
    /// <summary>
    /// Each page is created once in InitializePages and stays in Panel2 for the form's lifetime;
    /// visibility alone decides which one is shown.
    /// </summary>
    private GeneralProps m_pageGeneral;
    private ArchiveProps m_pageArchive;
    private LogProps m_pageLog;
    private StatusRptProps m_pageStatus;
    private UserEnablement m_pageUsers;
    private LicenseProp m_pageLic;
    private MiscProps m_pageMisc;

    public Form1() {
      InitializeComponent();
      CH.CfgChange += new CH.CfgModified(this.SetCfgModified);

      CH.InitializeDB();

      CH.CfgDBCheck(); // verify/update configuration database before anything else

      InitializePages();
      InitializeTree();
      // Setting SelectedNode raises BeforeSelect and AfterSelect, which show the chosen page;
      // every page is still disabled here, so no validation runs.
      treeView1.SelectedNode = treeView1.Nodes[SR.NODE_NAME_ROOT].Nodes[StartPage()];
      // Clears any pending-changes flag raised by a CfgChange event during setup, so the form
      // opens with nothing to save.
      btnApplyCfg.Enabled = false;
    }

    /// <summary>
    /// All pages are docked to fill Panel2 and stacked on each other; each starts hidden and
    /// disabled until treeView1_AfterSelect turns on the one matching the selected node.
    /// </summary>
    void InitializePages() {
      m_pageGeneral = new GeneralProps();
      m_pageArchive = new ArchiveProps();
      m_pageLog = new LogProps();
      m_pageStatus = new StatusRptProps();
      m_pageMisc = new MiscProps();
      m_pageUsers = new UserEnablement();
      m_pageLic = new LicenseProp();

//
// 'm_pageGeneral'
//
this.m_pageGeneral.Location = new System.Drawing.Point(0, 0);
this.m_pageGeneral.Name = "m_pageGeneral";
this.m_pageGeneral.Size = new System.Drawing.Size(100, 100);
this.m_pageGeneral.Dock = DockStyle.Fill;
this.m_pageGeneral.TabIndex = 0;
this.m_pageGeneral.Visible = false;
this.m_pageGeneral.Enabled = false;

//
// 'm_pageArchive'
//
this.m_pageArchive.Location = new System.Drawing.Point(0, 0);
this.m_pageArchive.Name = "m_pageArchive";
this.m_pageArchive.Size = new System.Drawing.Size(100, 100);
this.m_pageArchive.Dock = DockStyle.Fill;
this.m_pageArchive.TabIndex = 0;
this.m_pageArchive.Visible = false;
this.m_pageArchive.Enabled = false;

//
// 'm_pageLog'
//
this.m_pageLog.Location = new System.Drawing.Point(0, 0);
this.m_pageLog.Name = "m_pageLog";
this.m_pageLog.Size = new System.Drawing.Size(100, 100);
this.m_pageLog.Dock = DockStyle.Fill;
this.m_pageLog.TabIndex = 0;
this.m_pageLog.Visible = false;
this.m_pageLog.Enabled = false;

//
// 'm_pageStatus'
//
this.m_pageStatus.Location = new System.Drawing.Point(0, 0);
this.m_pageStatus.Name = "m_pageStatus";
this.m_pageStatus.Size = new System.Drawing.Size(100, 100);
this.m_pageStatus.Dock = DockStyle.Fill;
this.m_pageStatus.TabIndex = 0;
this.m_pageStatus.Visible = false;
this.m_pageStatus.Enabled = false;

//
// 'm_pageUsers'
//
this.m_pageUsers.Location = new System.Drawing.Point(0, 0);
this.m_pageUsers.Name = "m_pageUsers";
this.m_pageUsers.Size = new System.Drawing.Size(100, 100);
this.m_pageUsers.Dock = DockStyle.Fill;
this.m_pageUsers.TabIndex = 0;
this.m_pageUsers.Visible = false;
this.m_pageUsers.Enabled = false;

//
// 'm_pageLic'
//
this.m_pageLic.Location = new System.Drawing.Point(0, 0);
this.m_pageLic.Name = "m_pageLic";
this.m_pageLic.Size = new System.Drawing.Size(100, 100);
this.m_pageLic.Dock = DockStyle.Fill;
this.m_pageLic.TabIndex = 0;
this.m_pageLic.Visible = false;
this.m_pageLic.Enabled = false;

//
// 'm_pageMisc'
//
this.m_pageMisc.Location = new System.Drawing.Point(0, 0);
this.m_pageMisc.Name = "m_pageMisc";
this.m_pageMisc.Size = new System.Drawing.Size(100, 100);
this.m_pageMisc.Dock = DockStyle.Fill;
this.m_pageMisc.TabIndex = 0;
this.m_pageMisc.Visible = false;
this.m_pageMisc.Enabled = false;

splitContainer1.Panel2.Controls.Add(this.m_pageGeneral);
splitContainer1.Panel2.Controls.Add(this.m_pageArchive);
splitContainer1.Panel2.Controls.Add(this.m_pageLog);
splitContainer1.Panel2.Controls.Add(this.m_pageStatus);
splitContainer1.Panel2.Controls.Add(this.m_pageUsers);
splitContainer1.Panel2.Controls.Add(this.m_pageLic);
splitContainer1.Panel2.Controls.Add(this.m_pageMisc);
    }

    /// <summary>
    /// Node Names are the keys used by the Nodes[...] lookups in the constructor and BeforeSelect,
    /// and the page switch in AfterSelect compares against them, so they must stay in step with the
    /// SR name constants.
    /// </summary>
    void InitializeTree() {
TreeNode treeNode3 = new TreeNode();
TreeNode treeNode4 = new TreeNode();
TreeNode treeNode5 = new TreeNode();
TreeNode treeNode6 = new TreeNode();

TreeNode treeNode7 = new TreeNode();
TreeNode treeNode8 = new TreeNode();
TreeNode treeNode9 = new TreeNode();

TreeNode treeNode10 = new TreeNode(SR.NODE_DISPLAY_ROOT, new TreeNode[] {
    treeNode3,
    treeNode4,
    treeNode5,
    treeNode6,
    treeNode7,
    treeNode8,
    treeNode9});

          treeNode3.Name = SR.NODE_NAME_GENERAL;
          treeNode3.Text = SR.NODE_DISPLAY_GENERAL;

          treeNode4.Name = SR.NODE_NAME_ARCHIVING;
          treeNode4.Text = SR.NODE_DISPLAY_ARCHIVING;

          treeNode5.Name = SR.NODE_NAME_LOGGING;
          treeNode5.Text = SR.NODE_DISPLAY_LOGGING;

          treeNode6.Name = SR.NODE_NAME_STATUS;
          treeNode6.Text = SR.NODE_DISPLAY_STATUS;

          treeNode7.Name = SR.NODE_NAME_USERS;
          treeNode7.Text = SR.NODE_DISPLAY_USERS;

          treeNode8.Name = SR.NODE_NAME_LICENSING;
          treeNode8.Text = SR.NODE_DISPLAY_LICENSING;

          treeNode9.Name = SR.NODE_NAME_MISC;
          treeNode9.Text = SR.NODE_DISPLAY_MISC;

          treeNode10.Name = SR.NODE_NAME_ROOT;
          treeNode10.Text = SR.NODE_DISPLAY_ROOT;

treeView1.Nodes.AddRange(new TreeNode[] { treeNode10});
          treeView1.ExpandAll();
          treeView1.Select();
	}

    /// <summary>
    /// Shows only the page whose node Name matches; the root also maps to General. A page is
    /// enabled only when CH.IsInit is true, so without an initialized configuration the page is
    /// visible but cannot be edited.
    /// </summary>
    private void treeView1_AfterSelect(object sender, TreeViewEventArgs e) {
      string nm = treeView1.SelectedNode.Name;

      m_pageGeneral.Visible = ((nm.CompareTo(SR.NODE_NAME_GENERAL) == 0) || (nm.CompareTo(SR.NODE_NAME_ROOT) == 0));
      m_pageGeneral.Enabled = (CH.IsInit && m_pageGeneral.Visible);

      m_pageArchive.Visible = (nm.CompareTo(SR.NODE_NAME_ARCHIVING) == 0);
      m_pageArchive.Enabled = (CH.IsInit && m_pageArchive.Visible);
      
m_pageLog.Visible = (nm.CompareTo(SR.NODE_NAME_LOGGING) == 0);
      m_pageLog.Enabled = (CH.IsInit && m_pageLog.Visible);

      m_pageStatus.Visible = (nm.CompareTo(SR.NODE_NAME_STATUS) == 0);
      m_pageStatus.Enabled = (CH.IsInit && m_pageStatus.Visible);

      m_pageUsers.Visible = (nm.CompareTo(SR.NODE_NAME_USERS) == 0);
      m_pageUsers.Enabled = (CH.IsInit && m_pageUsers.Visible);

      m_pageLic.Visible = (nm.CompareTo(SR.NODE_NAME_LICENSING) == 0);
      m_pageLic.Enabled = (CH.IsInit && m_pageLic.Visible);

      m_pageMisc.Visible = (nm.CompareTo(SR.NODE_NAME_MISC) == 0);
      m_pageMisc.Enabled = (CH.IsInit && m_pageMisc.Visible);
}

    /// <summary>
    /// Validation is skipped for disabled pages; since AfterSelect enables at most the visible
    /// page, this checks only the page being left.
    /// </summary>
    private void treeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
      if (e == null)
        return;
      if (m_pageGeneral.Enabled && !m_pageGeneral.DoValidate() ||
          m_pageArchive.Enabled && !m_pageArchive.DoValidate() ||
          m_pageLog.Enabled && !m_pageLog.DoValidate() ||
          m_pageStatus.Enabled && !m_pageStatus.DoValidate() ||
          m_pageUsers.Enabled && !m_pageUsers.DoValidate() ||
          m_pageMisc.Enabled && !m_pageMisc.DoValidate() ||
          m_pageLic.Enabled && !m_pageLic.DoValidate()) {
        // Cancelling keeps the user on the invalid page until it passes DoValidate.
        e.Cancel = true;
        return;
      }

      // Redirecting to General raises BeforeSelect again for the General node, so validation runs
      // a second time before the change.
      if (e.Node.Name.CompareTo(SR.NODE_NAME_ROOT) == 0) { // select 'General' instead of 'Root'
        e.Cancel = true;
        treeView1.SelectedNode = treeView1.Nodes[SR.NODE_NAME_ROOT].Nodes[SR.NODE_NAME_GENERAL];
      }
    }

    private void btnApply_Click(object sender, EventArgs e) {
      DoSaveChanges();
    }

    private void btnCloseCfg_Click(object sender, EventArgs e) {
      this.Close();
    }

    private void Form1_FormClosing(object sender, FormClosingEventArgs e) {
      // Apply being enabled means a CfgChange was seen since the last successful save.
      if (btnApplyCfg.Enabled) { // prompt user to save pending changes
        DialogResult dlgResult;

        dlgResult = MessageBox.Show(SR.CONFIRM_SAVE_CHANGES,
                    SR.APP_CAPTION,
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Warning);

        if (dlgResult == DialogResult.Cancel) {
          e.Cancel = true; // don't close the window
          return;
        } else if (dlgResult == DialogResult.No) {
          // No lets the form close and discards the pending changes.
          return;
        } else if (this.DoSaveChanges()) { // save, then close the window
          // CH.WDB is closed only on this save-then-close path.
          CH.WDB.Close();
          return;
        } else {
          // A failed save, from validation or an exception already reported by DoSaveChanges,
          // keeps the form open so nothing is lost.
          e.Cancel = true; // don't close the window
        }
      }
    }

    /// <summary>
    /// Returns the Name of the child node to select first: General by default, Licensing when the
    /// license check reports a problem.
    /// </summary>
    private string StartPage() {
      string page = SR.NODE_NAME_GENERAL; // return this if all else defaults...
      // One 512-character buffer receives the message text from both calls below; the length
      // passed is Capacity + 1, which is 513.
      StringBuilder buf = new StringBuilder(512);

      // Without an initialized configuration the checks below are skipped.
      if (!CH.IsInit)
        return SR.NODE_NAME_GENERAL;

      try {
        // A zero result with non-empty text is shown as a warning before the license check runs.
        if (CH.AttendantStarted(buf, buf.Capacity + 1) == 0 && (buf.Length > 0))
          MessageBox.Show(buf.ToString(),
                    SR.APP_CAPTION,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

        uint licenseResult = CH.LicenseChecks(CH.WDB, buf, buf.Capacity + 1);
        // Results 1 through 6 open the Licensing page; 0 or any other value keeps General.
        switch (licenseResult) {
          case 1:
          case 2:
          case 3:
          case 4:
          case 5:
          case 6:
            page = SR.NODE_NAME_LICENSING;
            break;
        }

        // Any text left in the buffer after the license check is shown as a warning, whatever the
        // result code.
        if (buf.Length > 0) {
          MessageBox.Show(buf.ToString(),
                  SR.APP_CAPTION,
                  MessageBoxButtons.OK,
                  MessageBoxIcon.Warning);
        }
      }
      catch {
      }

      // Exceptions are swallowed above, so startup continues with the page chosen so far, General
      // unless the switch had already run.
      return page;
    }

    /// <summary>
    /// Shared by Apply and the closing prompt; returns true only if validation, every page save and
    /// the commit all succeed.
    /// </summary>
    private bool DoSaveChanges() {
      bool result = false;

      try {
        // Unlike BeforeSelect, this validates all seven pages whether or not they are enabled; a
        // failure returns false without any message from this method.
        if (!m_pageGeneral.DoValidate() ||
            !m_pageArchive.DoValidate() ||
            !m_pageLog.DoValidate() ||
            !m_pageStatus.DoValidate() ||
            !m_pageUsers.DoValidate() ||
            !m_pageLic.DoValidate() ||
            !m_pageMisc.DoValidate())
          return false;

        // Every page saves before CH.WDB is cleared, so the appended CH.CfgProps follows the edits
        // made on all pages.
        m_pageGeneral.SaveToWdb();
        m_pageArchive.SaveToWdb();
        m_pageLog.SaveToWdb();
        m_pageStatus.SaveToWdb();
        m_pageUsers.SaveToWdb();
        m_pageLic.SaveToWdb();
        m_pageMisc.SaveToWdb();

        CH.WDB.DeleteAll();
        CH.WDB.Append(CH.CfgProps);
        CH.WDB.Commit(true);
        // Cleared only after Commit returns, so on any exception Apply stays enabled and the close
        // prompt still appears.
        btnApplyCfg.Enabled = false;

        result = true;
      }
      catch (COMException err2) {
        string errDesc;

        // Adds the COM message and its numeric ErrorCode to the standard failure text.
        errDesc = string.Format(SR.FAILED_SAVE_DB + "\r\n\r\nDetails: {0} ({1})", err2.Message, err2.ErrorCode);
        MessageBox.Show(errDesc,
                        SR.APP_CAPTION,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
      }
      catch {
        MessageBox.Show(SR.FAILED_SAVE_DB,
                        SR.APP_CAPTION,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
      }

      return result;
    }

    /// <summary>
    /// Handler for CH.CfgChange; enabling Apply records that there are unsaved changes.
    /// </summary>
    private void SetCfgModified() {
      btnApplyCfg.Enabled = true;
    }
  }
}

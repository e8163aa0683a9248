/*
 * Renders a page that lists messages from the signed-in user's mailbox and lets the user request a
 * recall of one message. Each server call impersonates the caller's Windows identity and builds an
 * OwaRecallHlp with default credentials. A finally block undoes the impersonation. Page_Load calls
 * FillPageInfo, which restores mailbox and folder details from hidden fields or reads them from
 * the Sent Items folder. FillPageInfo then fills the folder list, one page of messages and the
 * recall dialog, as the hidden fields require. Hidden fields carry all state between postbacks,
 * and the recall button handler runs after Page_Load to send the recall and show its result.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Security.Principal;
using System.Net.Security;

using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using ZaldeRia.EWS.EX07.SP1;
using ZaldeRia.MsgRecall.OwaRecall;

public partial class owarecall : System.Web.UI.Page
{
    #region Private Constants
    // Title text
    private const string TXT_EML_TO_CLMN = "To";
    private const string TXT_EML_SBJ_CLMN = "Subject";
    private const string TXT_EML_SENT_CLMN = "Sent";
    private const string TXT_USRMBX_LABEL = " mailbox - ";
    // Dialog text
    private const string TXT_RC_TITLE = "Recall This Message";
    private const string TXT_RC_NOTIF = "Tell me if recall succeeds or fails for each recipient";
    private const string TXT_RC_DATE = "Sent: ";
    private const string TXT_RC_TO = "To: ";
    private const string TXT_RC_CC = "Cc: ";
    private const string TXT_RC_BCC = "Bcc: ";
    private const string TXT_RC_OK_BTN = "Recall";
    private const string TXT_RC_CANCEL_BTN = "Cancel";
    private const string TXT_RC_CLOSE_BTN = "Close";
    private const string TXT_RC_OK_ICO = "Success!";
    private const string TXT_RC_ERR_ICO = "Failed!";
    // Icons
    private const string IMG_RC_ON_BTN = "btn_recall_on.png";
    private const string IMG_RC_OFF_BTN = "btn_recall_off.png";
    private const string IMG_RC_CLOSE_BTN = "btn_close_on.png";
    private const string IMG_RC_CANCEL_BTN = "btn_cancel_on.png";
    private const string IMG_RC_OK_ICO = "icon_success.gif";
    private const string IMG_RC_ERR_ICO = "icon_error.gif";

    // Information messages
    private const string INFO_NO_MBX_ACCESS = "Unable to open mailbox for user {0}";
    private const string INFO_EMPTY_FLD = "No messages found in current folder.";
    private const string INFO_END_FLD = "No more messages in current folder.";


    // Error message
    private const string ERR_RC_SUCCESS = "Recall Request successfully submitted. If notifications were requested, look for Success/Failure notifications to determine whether the Recall operations request was fulfilled. ";
    private const string ERR_RC_UNKNOWN = "Unknown Error. If the problem persists please contact ZaldeRia support and let them know the type of operations that have lead to this error.";
    private const string ERR_RC_UNEXPECTED = "Unexpected Error. If the problem persists please contact ZaldeRia support and let them know the type of operations that have lead to this error.";
    private const string ERR_RC_GETITEM = "Error on reading message information. The application is unable to process this operation at the moment.";
    private const string ERR_RC_MSGTYPE = "Unable to recall messages of this type. This does not appear to be a standard email message. A recall request cannot be generated for this message.";
    private const string ERR_RC_NOFROM = "Missing Sender information. Email might have not yet been sent. A recall request cannot be generated for this message.";
    private const string ERR_RC_NORCP = "Missing Recipient information. Email might have not yet been sent. A recall request cannot be generated for this message.";
    private const string ERR_RC_NOPROPS = "Missing required message properties. A recall request cannot be generated for this message.";
    private const string ERR_RC_UNSENT = "Message has not been sent yet. A recall request cannot be generated for this message.";
    private const string ERR_RC_NOTSENDER = "You do not appear to be the original email sender. A recall request cannot be generated for this message.";
    private const string ERR_RC_FAIL = "Failed on generating Message Recall Request. A recall request cannot be generated for this message. If the problem persists please contact ZaldeRia support.";


    // Limits
    private const int MAX_TO_CLMN = 25;
    private const int MAX_SBJ_CLMN = 75;
    private const int MAX_RCALL_SBJ = 200;
    private const int MAX_RCALL_FROM = 200;
    private const int MAX_RCALL_HDR = 100;
    /// <summary>
    /// Page size: the number of items requested for each page, and also the step GetItemStart moves
    /// the offset by for previous and next.
    /// </summary>
    private const int MAX_EML_PAGE = 50;

    // MAPI property tag of the mailbox owner
    private const int TAG_MBX_OWNER_DN = 268108034;

    /// <summary>
    /// Flag passed unchanged to both CRes.GetTopBlock and CRes.GetEndBlock in Page_Load.
    /// </summary>
    private const bool __bNormScript = true;
    #endregion
    #region Visual Studio Designer Controls Declaration

    // Main Form Controls
    protected System.Web.UI.WebControls.Label lblUserName;
    protected System.Web.UI.WebControls.LinkButton linkFolders;
    /// <summary>
    /// Holds the 1-based index of the first message on the page. GetItemStart reads it and writes
    /// back the normalized value, and FillPageInfo makes it read-only.
    /// </summary>
    protected System.Web.UI.WebControls.TextBox itemOffset;
    /// <summary>
    /// Shows the index of the last message on the page (offset plus count), or 0 when no messages
    /// are returned.
    /// </summary>
    protected System.Web.UI.WebControls.Label lblItemTot;
    /// <summary>
    /// Shows the folder's total item count. An empty value makes InitEmailList restart at the first
    /// page and fetch the total again.
    /// </summary>
    protected System.Web.UI.WebControls.Label lblFldTot;
    protected System.Web.UI.WebControls.ImageButton btnItemFirst;
    protected System.Web.UI.WebControls.ImageButton btnItemPrev;
    protected System.Web.UI.WebControls.ImageButton btnItemNext;
    protected System.Web.UI.WebControls.ImageButton btnItemLast;

    protected System.Web.UI.WebControls.Table tblEmailList;
    protected System.Web.UI.WebControls.Panel panelEmlList;

    /// <summary>
    /// Filled by InitFolderList only while the folder panel is visible. Item values are folder ids
    /// and item texts are indented display names.
    /// </summary>
    protected System.Web.UI.WebControls.ListBox listFolders;
    protected System.Web.UI.WebControls.ImageButton btnFldOk;
    protected System.Web.UI.WebControls.ImageButton btnFldCancel;
    protected System.Web.UI.WebControls.Panel panelFolderOpts;
    protected System.Web.UI.WebControls.Panel panelFolders;

    // Recall Dialog Controls
    protected System.Web.UI.WebControls.ImageButton btnCloseX;
    protected System.Web.UI.WebControls.Label labelRecallTitle;
    protected System.Web.UI.WebControls.TextBox txtRecallSbj;
    protected System.Web.UI.WebControls.TextBox txtRecallFrom;
    protected System.Web.UI.WebControls.Table tblRecallHdrs;
    protected System.Web.UI.WebControls.Panel panelRecallHdrs;
    /// <summary>
    /// Receives the HTML-encoded plain-text body, at most 32000 characters, from OpenRecallEml.
    /// </summary>
    protected System.Web.UI.HtmlControls.HtmlGenericControl preRecallBdy;
    protected System.Web.UI.WebControls.CheckBox chkRecallNotif;
    protected System.Web.UI.WebControls.Panel panelRecallOpts;
    protected System.Web.UI.WebControls.Panel panelRecallEml;
    protected System.Web.UI.WebControls.Image iconRes;
    protected System.Web.UI.WebControls.TextBox textRclMsg;
    protected System.Web.UI.WebControls.Panel panelRecallRes;
    protected System.Web.UI.WebControls.ImageButton btnRecallOk;
    protected System.Web.UI.WebControls.ImageButton btnRecallCancel;
    protected System.Web.UI.WebControls.Panel panelRecallBtns;
    protected System.Web.UI.WebControls.Panel panelRecallDlgBdy;
    protected System.Web.UI.WebControls.Panel panelRecallDlg;


    protected System.Web.UI.WebControls.LinkButton linkBack;

    /// <summary>
    /// Holds the HTML-encoded mailbox label. When it, currentFldName and currentFldId are all
    /// non-empty, InitMbxInfo reuses them instead of querying the server.
    /// </summary>
    protected System.Web.UI.WebControls.HiddenField currentUser;
    protected System.Web.UI.WebControls.HiddenField currentFldId;
    protected System.Web.UI.WebControls.HiddenField currentFldName;
    /// <summary>
    /// A non-empty value shows the folder panel. FillPageInfo clears it when a message is selected,
    /// so the folder panel and the recall dialog are not shown together.
    /// </summary>
    protected System.Web.UI.WebControls.HiddenField fldPanelState;

    /// <summary>
    /// A non-empty value opens the recall dialog for that item id, and lets btnRecallOk_Click act
    /// on it.
    /// </summary>
    protected System.Web.UI.WebControls.HiddenField currentMsgId;
    /// <summary>
    /// Holds a numeric RcallRes value as text. Empty means the dialog shows message details; any
    /// other value means it shows the result view.
    /// </summary>
    protected System.Web.UI.WebControls.HiddenField currentMsgRes;

    /// <summary>
    /// Cached folder total. GetItemTot treats non-numeric or negative values as 0.
    /// </summary>
    protected System.Web.UI.WebControls.HiddenField currentFldTot;
    /// <summary>
    /// Paging command read by GetItemShift: -2 first page, -1 previous, +1 next, +2 last, 0 stay.
    /// Page_Load sets it back to 0 after FillPageInfo has used it.
    /// </summary>
    protected System.Web.UI.WebControls.HiddenField itemShift;

    protected System.Web.UI.HtmlControls.HtmlForm form1;
    #endregion

    #region Helpers: SSL Certificate validation callback
    /// <summary>
    /// Created once and reused. Page_Load assigns it to ServicePointManager on every request, which
    /// affects all outgoing HTTPS connections in the application domain.
    /// </summary>
    private static RemoteCertificateValidationCallback certCallback;

    /// <summary>
    /// Delegate for SSL certificate validation used in web callers.
    /// </summary>
    /// <param name="obj">Callback object.</param>
    /// <param name="certificate">Certificate being validated.</param>
    /// <param name="chain">Certificate chain to validate.</param>
    /// <param name="errors">Return parameter with additional SSL policy errors.</param>
    /// <returns>True if SSL certificated is accepted.</returns>
    private static bool CertificateCallback(Object obj, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors errors)
    {
        // Accepts the server certificate only when the framework reported no name, chain or
        // availability error. Any other flag rejects the connection.
        return errors == SslPolicyErrors.None;
    }
    #endregion

    #region Private Properties
    /// <summary>
    /// Gets user profile (mbx).
    /// </summary>
    protected new DefaultProfile Profile
    {
        // Casts Context.Profile to DefaultProfile, which throws InvalidCastException if the
        // configured profile is of another type.
        get { return (DefaultProfile)Context.Profile; }
    }
    /// <summary>
    /// Gets context application instance.
    /// </summary>
    protected new HttpApplication ApplicationInstance
    {
        get { return this.Context.ApplicationInstance; }
    }
    #endregion

    #region Page load
    /// <summary>
    /// Called when the page opens - Main entry point
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Register the SSL certificate validator
        if (certCallback == null) {
            // The delegate is built once and kept in a static field, so every request reuses the
            // same instance.
            certCallback = new RemoteCertificateValidationCallback(CertificateCallback);
        }
        // Assigned before FillPageInfo, so the server calls made during this request are checked
        // by CertificateCallback.
        ServicePointManager.ServerCertificateValidationCallback = certCallback;

        // Register client initialization script
        string scriptTob = CRes.GetTopBlock(__bNormScript);
        // Registered under the key TopBlock. ClientScriptManager ignores a second registration
        // with the same type and key.
        ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "TopBlock", scriptTob);

        // Disable all dialogs
        panelRecallDlg.Visible = false;
        // These defaults remain if FillPageInfo fails or cannot open the mailbox. Otherwise
        // FillPageInfo recomputes each one from the hidden fields.
        panelFolders.Visible = false;
        panelEmlList.Enabled = false;
        linkFolders.Enabled = false;
        
        // Initialize
        this.FillPageInfo();

        // Start at first message
        this.itemShift.Value = "0";

        // Add folder selector event handler
        this.linkFolders.Attributes.Add("onclick", (this.linkFolders.Enabled ? "return DoOpenFolders();" : "return false;"));

        // Register client end script
        string scriptEob = CRes.GetEndBlock(__bNormScript);
        // Registered as a startup script, so it is emitted at the end of the form, after the
        // controls it may reference.
        ClientScript.RegisterStartupScript(this.Page.GetType(), "BottomBlock", scriptEob);

    }

    /// <summary>
    /// Builds the page state for this request under the caller's identity. A selected message shows
    /// the recall dialog. The message list and its paging buttons are enabled only when neither
    /// overlay is shown. Any exception, including a failed user lookup in InitMbxInfo, leaves the
    /// list disabled with the no-access message.
    /// </summary>
    protected void FillPageInfo()
    {
        // Holds the impersonation context. It stays null if StartRecallFnc throws before
        // impersonating, and then the finally block does nothing.
        WindowsImpersonationContext exchangeService = null;
        OwaRecallHlp  orHelp = null;
        string        sSelectedFldId = null;

        try
        {
            // Start OwaRecall impersonated function call
            StartRecallFnc(out orHelp, out exchangeService);

            // Get Mailbox and folder information
            if (this.InitMbxInfo(orHelp, out sSelectedFldId) == true)
            {
                // A selected message takes priority over the folder picker. Clearing the flag here
                // keeps panelFolders hidden while the recall dialog is open.
                if (this.currentMsgId.Value.Length > 0) {
                    this.fldPanelState.Value = "";
                }

                this.panelRecallDlg.Visible = (this.currentMsgId.Value.Length > 0);
                this.panelFolders.Visible   = (this.fldPanelState.Value.Length > 0);
                
                // Example: with currentMsgId set, panelRecallDlg is visible, so the list, the
                // folder link and all four paging buttons are disabled.
                this.panelEmlList.Enabled = !this.panelRecallDlg.Visible && !this.panelFolders.Visible;
                this.linkFolders.Enabled  = this.panelEmlList.Enabled;
                this.btnItemFirst.Enabled = this.panelEmlList.Enabled;
                this.btnItemPrev.Enabled  = this.panelEmlList.Enabled;
                this.btnItemNext.Enabled  = this.panelEmlList.Enabled;
                this.btnItemLast.Enabled  = this.panelEmlList.Enabled;
                // The offset box is read-only. GetItemStart recomputes its value from itemShift.
                this.itemOffset.ReadOnly  = true;

                if (this.panelFolders.Visible == true) {
                    // Fill folder list
                    this.InitFolderList(orHelp, sSelectedFldId);
                }

                // The list is still built while a dialog is open, but MakeEmlRow leaves out the
                // row handlers in that case.
                if (sSelectedFldId != null) {
                    // Fill email table
                    this.InitEmailList(orHelp, sSelectedFldId, MAX_EML_PAGE);
                }

                // Which view opens depends on currentMsgRes, as chosen in OpenRecallDlg.
                if (this.panelRecallDlg.Visible == true) {
                    // Open recall dialog
                    this.OpenRecallDlg(orHelp, this.currentMsgId.Value);
                }

            }
            else
            {
                // Disable email table
                this.tblEmailList.Enabled = false;
                // Show error message
                this.MakeEmptyTableRow(String.Format(INFO_NO_MBX_ACCESS, HttpContext.Current.User.Identity.Name));
            }

        }
        catch (System.Exception)
        { 
            // Disable email table and show error message
            this.tblEmailList.Enabled = false;
            // Reached when InitMbxInfo throws on an unresolvable owner or when any helper call
            // fails. The message uses the authenticated user name because lblUserName may not be
            // set.
            this.MakeEmptyTableRow(String.Format(INFO_NO_MBX_ACCESS, HttpContext.Current.User.Identity.Name));
        }
        finally
        {
            // End OwaRecall impersonated function call
            EndRecallFnc(ref exchangeService);
        }

    }
    #endregion

    #region Mailbox
    /// <summary>
    /// Initializes information based on requested mailbox user.
    /// </summary>
    /// <param name="orHelp">EWS helper instance.</param>
    /// <param name="sSelectedFldId">Out parameter id for selected mailbox.</param>
    /// <returns>True if mailbox can be opened</returns>
    protected bool InitMbxInfo(OwaRecallHlp orHelp, out string sSelectedFldId)
    {
        BaseFolderType mbxProps = null;

        // Reset
        this.lblUserName.Text   = "";
        this.linkFolders.Text   = "";
        sSelectedFldId = "";
        this.lblItemTot.Text    = "";
        this.lblFldTot.Text     = "";

        // Fast path: after a previous request has cached user, folder name and id, these values
        // are reused. They are stored HTML-encoded, so each displayed value is decoded and then
        // encoded again. For example, a folder named A&B is stored as A&amp;B and shown the same
        // way.
        if ((this.currentUser.Value.Length > 0) && (this.currentFldName.Value.Length > 0) && (this.currentFldId.Value.Length > 0))
        {
            // Get hidden values
            this.lblUserName.Text  = this.Server.HtmlEncode(this.Server.HtmlDecode(this.currentUser.Value).Trim());
            this.linkFolders.Text  = this.Server.HtmlEncode(this.Server.HtmlDecode(this.currentFldName.Value).Trim());
            // The id is only decoded, not encoded again, because it is passed to the helper and
            // not displayed.
            sSelectedFldId         = this.Server.HtmlDecode(this.currentFldId.Value.Trim());
            this.lblFldTot.Text    = this.Server.HtmlEncode(this.Server.HtmlDecode(this.currentFldTot.Value));
            return true;
        }

        // Reset
        this.currentUser.Value   = "";
        this.currentFldName.Value = "";
        this.currentFldId.Value   = "";
        this.currentFldTot.Value  = "";

        // Get mailbox props

        // request by distinguished folder id name (good for multiple EWS impersonators)
        mbxProps = orHelp.GetFolderProps( 
                    OwaRecallHlp.MakeFolderId(DistinguishedFolderIdNameType.sentitems),
                    new UnindexedFieldURIType[] { UnindexedFieldURIType.folderDisplayName, UnindexedFieldURIType.folderTotalCount },
                    new int[] { TAG_MBX_OWNER_DN } );

        // Without extended properties the owner tag is missing and the user cannot be named, so
        // the mailbox is treated as unreadable.
        if (mbxProps == null || mbxProps.ExtendedProperty == null) {
            return false;
        }

        // Get Default folder id and DisplayName
        sSelectedFldId = mbxProps.FolderId.Id;
        // The Sent Items folder becomes the default selection, and its id and name are cached
        // below.
        this.linkFolders.Text = mbxProps.DisplayName != null ? this.Server.HtmlEncode(mbxProps.DisplayName) : "";

        // Get Item count
        this.lblFldTot.Text = mbxProps.TotalCountSpecified ? mbxProps.TotalCount.ToString() : "0";

        // Get Mailbox info
        foreach (ExtendedPropertyType prop in mbxProps.ExtendedProperty)
        {
            // Only the owner property matters. The loop ends at the first match whether or not a
            // name was found.
            if (OwaRecallHlp.ConvertToMapiTag(prop.ExtendedFieldURI) != TAG_MBX_OWNER_DN) {
                continue;
            }

            // Get user name
            string realDN = OwaRecallHlp.GetMailboxDN(prop);
            // Both exceptions are caught by FillPageInfo, which then shows the no-access message.
            if (realDN == null) {
                throw new Exception("Unable to determine user DN");
            }

            ResolutionType resUser = orHelp.GetUserAddress(realDN, true);
            if (resUser == null) {
                throw new Exception("Unable to resolve user address: " + realDN);
            }

            // The contact display name is preferred, and the mailbox name is used only when there
            // is no contact name. With neither, lblUserName stays empty.
            if (resUser.Contact != null && resUser.Contact.DisplayName != null)
            {
                this.lblUserName.Text = this.Server.HtmlEncode(resUser.Contact.DisplayName + TXT_USRMBX_LABEL);
                break;
            }

            if (resUser.Mailbox != null && resUser.Mailbox.Name != null)
            {
                this.lblUserName.Text = this.Server.HtmlEncode(resUser.Mailbox.Name + TXT_USRMBX_LABEL);
                break;
            }

            break;
        }

        // Capture Username
        this.currentUser.Value = this.lblUserName.Text;

        // Capture Folder info
        this.currentFldName.Value = this.linkFolders.Text;

        // The id is stored encoded and decoded again on the fast path, so it comes back unchanged.
        this.currentFldId.Value = this.Server.HtmlEncode(sSelectedFldId);

        this.currentFldTot.Value = this.lblFldTot.Text;

        return true;
    }
    #endregion

    #region Helpers: Folder list
    /// <summary>
    /// Initializes folder information of requested mailbox user.
    /// </summary>
    /// <param name="orHelp">EWS helper instance.</param>
    /// <param name="sSelectedFldId">Selected mailbox</param>
    protected void InitFolderList(OwaRecallHlp orHelp, string sSelectedFldId)
    {
        // Clear listbox
        if (this.listFolders.Items.Count > 0)
        {
            this.listFolders.Items.Clear();
        }

        int iFldLvl = 0;
        // The walk starts at the message folder root with iFldLvl at 0, so top-level folders get
        // no indent.
        AddFolders(OwaRecallHlp.MakeFolderId(DistinguishedFolderIdNameType.msgfolderroot), orHelp, ref iFldLvl);

        // FindByValue matches the folder id exactly. A selected folder deeper than the listing
        // reaches is not found, and nothing is selected.
        ListItem selected = this.listFolders.Items.FindByValue(sSelectedFldId);
        if (selected != null) {
            selected.Selected = true;
        }
    }
    /// <summary>
    /// Recursive helper for folder info.
    /// </summary>
    /// <param name="fldId">Root folder id.</param>
    /// <param name="orHelp">EWS helper instance.</param>
    /// <param name="iLevel">Tree level.</param>
    protected void AddFolders(BaseFolderIdType fldId, OwaRecallHlp orHelp, ref int iLevel)
    {
        // Also called at level 5, where the returned subfolders are listed but not expanded. A
        // null result adds nothing.
        BaseFolderType[] subFld = orHelp.GetSubFolders(fldId);

        // Each level adds five non-breaking spaces, which a list box keeps where ordinary spaces
        // would collapse. At level 2 the prefix is 10 of them.
        char[] spaces = new char[] {'\u00A0', '\u00A0', '\u00A0', '\u00A0', '\u00A0'};
        StringBuilder levelSpace = new StringBuilder();
        for (int i = 0; i < iLevel; i++)
        {
            levelSpace.Append(spaces);
        }

        if (subFld != null)
        {
            // The walk is depth-first: each folder is added and then its whole subtree, so
            // children directly follow their parent in the list.
            foreach (BaseFolderType fld in subFld)
            {
                // The item value is the folder id, which InitFolderList later matches against the
                // selected id.
                ListItem newItem = new ListItem(levelSpace.ToString() + fld.DisplayName, fld.FolderId.Id);
                this.listFolders.Items.Add(newItem);
                // Recursion stops below level 5, so at most six levels appear. iLevel is passed by
                // ref, so it is raised before the call and lowered after it, ready for the next
                // sibling.
                if (iLevel < 5) {
                    ++iLevel;
                    this.AddFolders(fld.FolderId, orHelp, ref iLevel);
                    --iLevel;
                }
            }
        }
    }
    #endregion
    #region Helpers: Email list
    /// <summary>
    /// Gets pagination shift.
    /// </summary>
    /// <returns>Shift from current</returns>
    protected Int32 GetItemShift()
    {
        Int32 iShift = 0;
        // Non-numeric text makes Convert throw. The empty catch then keeps 0, which means stay on
        // the current page.
        try
        {
            // Try to convert to number
            iShift = Convert.ToInt32(this.itemShift.Value);
            // Validate
            if (iShift < -2 || iShift > 2)
            {
                // Values outside -2..2 are not paging commands and are treated as 0.
                iShift = 0;
            }
        }
        catch (Exception) { }
        return iShift;
    }
    /// <summary>
    /// Gets total emails in the specified folder.
    /// </summary>
    /// <returns>Items in folder.</returns>
    protected Int32 GetItemTot()
    {
        Int32 iTot = 0;
        // Bad text falls back to 0. With a total of 0, the last-page command gives a start below
        // 1, which GetItemStart clamps to 1.
        try
        {
            // Try to convert to number
            iTot = Convert.ToInt32(this.currentFldTot.Value);
            // Validate
            if (iTot < 0)
            {
                iTot = 0;
            }
        }
        catch (Exception) { }
        return iTot;
    }
    /// <summary>
    /// Gets the value of pagination first item shown.
    /// </summary>
    /// <returns>Theoretical first item.</returns>
    protected Int32 GetItemStart()
    {
        // Stays 1 if itemOffset is not a number, because Convert throws before iStart is assigned.
        Int32 iStart = 1;
        Int32 iShift = this.GetItemShift();
        try
        {
            // Try to convert to number
            iStart = Convert.ToInt32(this.itemOffset.Text);
            // Compute new offset
            switch (iShift)
            {
                // Example with 120 items and offset 51: -2 gives 1, -1 gives 1, +1 gives 101, and
                // +2 gives 120 - 50 + 1 = 71.
                case -2:    iStart = 1; break;
                case -1:    iStart -= MAX_EML_PAGE; break;
                case +1:    iStart += MAX_EML_PAGE; break;
                case +2:    iStart = this.GetItemTot() - MAX_EML_PAGE + 1; break;
            }
            // Normalize
            if (iStart < 1)         { iStart = 1;       }
            // Clamped to 1..1000000. With 30 items, the last-page case gives -19, which becomes 1.
            if (iStart > 1000000)   { iStart = 1000000; }
        }
        catch (Exception) { }
        // Normalize
        this.itemOffset.Text = iStart.ToString();
        // The normalized start is written back to itemOffset, so the next postback pages from it.
        return iStart;
    }
    /// <summary>
    /// Refresh the email total for the specified folder.
    /// </summary>
    /// <param name="orHelp">EWS helper instance.</param>
    /// <param name="sSelectedFldId">Folder identifier.</param>
    protected void RefreshFolderTotal(OwaRecallHlp orHelp, string sSelectedFldId)
    {
        BaseFolderType fldProps = null;
        // Requests only the total count; no extended properties are needed here.
        fldProps = orHelp.GetFolderProps( 
                    OwaRecallHlp.MakeFolderId(sSelectedFldId, null),
                    new UnindexedFieldURIType[] { UnindexedFieldURIType.folderTotalCount },
                    null );

        // An unspecified count leaves lblFldTot and the cache unchanged, so the label may stay
        // empty.
        if (fldProps != null && fldProps.TotalCountSpecified)
        {
            this.lblFldTot.Text = fldProps.TotalCount.ToString();
            this.currentFldTot.Value = this.lblFldTot.Text;
        }
    }
    /// <summary>
    /// Initializes the recent emails table of the requested folder.
    /// </summary>
    /// <param name="orHelp">EWS helper instance.</param>
    /// <param name="sFldId">Folder identifier</param>
    /// <param name="iMax">Max emails to show</param>
    /// <returns>Number of emails found in folder.</returns>
    protected Int32 InitEmailList(OwaRecallHlp orHelp, string sFldId, Int32 iMax)
    {
        Int32 iRes  = 0;
        Int32 iOff  = 1;
        ItemType[] emails = null;

        // Get total email count
        if (this.lblFldTot.Text.Length == 0)
        {
            // No known total means a freshly opened folder: start at item 1 (offset 0) and fetch
            // the count.
            this.itemOffset.Text = "1";
            iOff = 0;
            this.RefreshFolderTotal(orHelp, sFldId);
        }
        else
        {
            // GetItemStart is 1-based while the helper takes a 0-based offset, so start 51 becomes
            // offset 50.
            iOff = this.GetItemStart() - 1;
        }

        // Get items by folder index (offset)
        emails = orHelp.GetItems(OwaRecallHlp.MakeFolderId(sFldId, null), iOff, iMax);
        if (emails != null && emails.Length > 0)
        {
            iRes = emails.Length;
            // Shows the last index on this page: offset 50 with 20 messages gives 70.
            this.lblItemTot.Text = (iOff + emails.Length).ToString();
            this.tblEmailList.Enabled = true;
            // Create email table header
            TableHeaderRow tblHdr = new TableHeaderRow();            
            TableHeaderCell clmnEmlTo = new TableHeaderCell();
            clmnEmlTo.Text = TXT_EML_TO_CLMN;
            clmnEmlTo.Style[HtmlTextWriterStyle.Width] = "150px";
            tblHdr.Cells.Add(clmnEmlTo);
            TableHeaderCell clmnEmlSbj = new TableHeaderCell();
            clmnEmlSbj.Text = TXT_EML_SBJ_CLMN;
            tblHdr.Cells.Add(clmnEmlSbj);
            TableHeaderCell clmnEmlSent = new TableHeaderCell();
            clmnEmlSent.Text = TXT_EML_SENT_CLMN;
            clmnEmlSent.Style[HtmlTextWriterStyle.Width] = "120px";
            tblHdr.Cells.Add(clmnEmlSent);
            this.tblEmailList.Rows.Add(tblHdr);

            foreach (ItemType eml in emails)
            {
                this.tblEmailList.Rows.Add(this.MakeEmlRow(eml));
            }
        }
        else
        {
            this.lblItemTot.Text = "0";
            this.tblEmailList.Enabled = false;
            // Offset 0 means the folder itself is empty. Any later offset means paging went past
            // the end of the folder.
            this.MakeEmptyTableRow((iOff == 0) ? INFO_EMPTY_FLD : INFO_END_FLD);
        }
        // Returns the number of messages shown; FillPageInfo does not use it.
        return iRes;
    }
    /// <summary>
    /// Makes an email table row based on message info.
    /// </summary>
    /// <param name="eml">Message info</param>
    /// <returns>New table row.</returns>
    protected TableRow MakeEmlRow(ItemType eml)
    {
        TableRow emlRow = new TableRow();

        // Hover and double-click handlers are added only when no overlay is open, so rows do
        // nothing behind the dialog or the folder picker. DoOpenMsg receives the item id inside a
        // quoted script string.
        if (this.panelRecallDlg.Visible == false && this.panelFolders.Visible == false)
        {
            emlRow.Attributes.Add("onMouseOver",  "HoverIn(this)");
            emlRow.Attributes.Add("onMouseOut",   "HoverOut(this)");
            emlRow.Attributes.Add("ondblclick",   "DoOpenMsg('" + eml.ItemId.Id + "')");
        }

        TableCell clmnEmlTo = new TableCell();
        // Text is truncated before it is encoded, so the ellipsis cannot cut an entity in half.
        clmnEmlTo.Text = this.Server.HtmlEncode(this.NormalizeText(eml.DisplayTo, MAX_TO_CLMN));
        emlRow.Cells.Add(clmnEmlTo);

        TableCell clmnEmlSbj = new TableCell();
        clmnEmlSbj.Text = this.Server.HtmlEncode(this.NormalizeText(eml.Subject, MAX_SBJ_CLMN));
        emlRow.Cells.Add(clmnEmlSbj);

        TableCell clmnEmlSent = new TableCell();
        // A missing send time gives an empty cell. Otherwise the local time is formatted relative
        // to today by NormalizeTime.
        clmnEmlSent.Text = this.Server.HtmlEncode(eml.DateTimeSentSpecified ? this.NormalizeTime(eml.DateTimeSent.ToLocalTime()) : "");
        emlRow.Cells.Add(clmnEmlSent);

        return emlRow;
    }
    /// <summary>
    /// Makes message table row with labeled text.
    /// </summary>
    /// <param name="sText">Text.</param>
    protected void MakeEmptyTableRow(string sText)
    {
        TableRow emlRow  = new TableRow();
        TableCell clmnEml = new TableCell();
        // The message is encoded before it is wrapped in markup, because a cell's Text is written
        // to the page as it stands.
        clmnEml.Text = "<center style='font-size: 10pt; font-style: italic;'>" + this.Server.HtmlEncode(this.NormalizeText(sText, MAX_SBJ_CLMN)) + "</center>";
        emlRow.Cells.Add(clmnEml);
        this.tblEmailList.Rows.Add(emlRow);
    }
    #endregion

    #region Helpers: Recall Dialog
    /// <summary>
    /// Opens message recall dialog based on a specified message id.
    /// </summary>
    /// <param name="orHelp">EWS helper instance.</param>
    /// <param name="sId">Message id.</param>
    protected void OpenRecallDlg(OwaRecallHlp orHelp, string sId)
    {
        // The stored result code chooses the view. Empty means no recall has been tried yet, so
        // the message details are fetched. Any code shows the result view without contacting the
        // server.
        if (this.currentMsgRes.Value.Length == 0)
        {
            this.OpenRecallEml(orHelp, sId);
            return;
        }
        this.OpenRecallRes();
    }
    /// <summary>
    /// Gets recall result description.
    /// </summary>
    /// <param name="resTxt">Result number.</param>
    /// <returns>Message.</returns>
    protected string RcallResTxt(string resTxt)
    {
        try
        {
            // Casting an out-of-range number to the enum does not throw; it matches no case and
            // falls through to the unknown message. Non-numeric text reaches the same message
            // through the catch.
            RcallRes eRes = (RcallRes) Convert.ToInt32(resTxt);
            switch (eRes)
            {
            case RcallRes.Success:          return ERR_RC_SUCCESS;
            case RcallRes.UnknownError:     return ERR_RC_UNKNOWN;
            case RcallRes.Unexpected:       return ERR_RC_UNEXPECTED;
            case RcallRes.CannotGetItem:    return ERR_RC_GETITEM;
            case RcallRes.WrongItemType:    return ERR_RC_MSGTYPE;
            case RcallRes.BlankFrom:        return ERR_RC_NOFROM;
            case RcallRes.NoRecipients:     return ERR_RC_NORCP;
            case RcallRes.InvalidItemProps: return ERR_RC_NOPROPS;
            case RcallRes.ItemNotSent:      return ERR_RC_UNSENT;
            case RcallRes.NotSender:        return ERR_RC_NOTSENDER;
            case RcallRes.RecallFailed:     return ERR_RC_FAIL;
            }
        }
        catch (Exception)  { }
        return ERR_RC_UNKNOWN;
    }
    /// <summary>
    /// Recall dialog - opens recall result.
    /// </summary>
    protected void OpenRecallRes()
    {
        this.labelRecallTitle.Text = TXT_RC_TITLE;
        this.panelRecallEml.Visible = false;
        this.panelRecallRes.Visible = true;

        // The Recall button is disabled and greyed, and the cancel button is relabelled Close, so
        // this view offers no way to send another recall.
        this.btnRecallOk.Enabled                 = false;
        this.btnRecallOk.AlternateText           = TXT_RC_OK_BTN;
        this.btnRecallOk.ImageUrl                = IMG_RC_OFF_BTN;
        this.btnRecallCancel.AlternateText       = TXT_RC_CLOSE_BTN;
        this.btnRecallCancel.ImageUrl            = IMG_RC_CLOSE_BTN;
        // Success is decided by comparing text with the numeric value of RcallRes.Success. Any
        // other code, including unparsable text, shows the error icon.
        this.iconRes.AlternateText     = (this.currentMsgRes.Value == ((Int32)RcallRes.Success).ToString()) ? TXT_RC_OK_ICO : TXT_RC_ERR_ICO;
        this.iconRes.ImageUrl          = (this.currentMsgRes.Value == ((Int32)RcallRes.Success).ToString()) ? IMG_RC_OK_ICO : IMG_RC_ERR_ICO;
        this.textRclMsg.Text          = this.RcallResTxt(this.currentMsgRes.Value);
    }
    /// <summary>
    /// Recall dialog - opens message recall paramenters.
    /// </summary>
    /// <param name="orHelp">EWS helper instance.</param>
    /// <param name="sId">Message id.</param>
    protected void OpenRecallEml(OwaRecallHlp orHelp, string sId)
    {
        RcallRes rclRes   = RcallRes.Success;
        ItemType item = null;

        // These fields are needed both to validate the recall and to display subject, sender,
        // recipients, send time and body.
        UnindexedFieldURIType[] rcls = new UnindexedFieldURIType[] {
            UnindexedFieldURIType.itemSubject,
            UnindexedFieldURIType.itemDateTimeSent,
            UnindexedFieldURIType.messageFrom,
            UnindexedFieldURIType.messageToRecipients,
            UnindexedFieldURIType.messageCcRecipients,
            UnindexedFieldURIType.messageBccRecipients,
            UnindexedFieldURIType.itemBody
        };

        // Puts the dialog in message view with an active Recall button and a Cancel button, the
        // reverse of OpenRecallRes.
        this.labelRecallTitle.Text = TXT_RC_TITLE;
        this.panelRecallEml.Visible = true;
        this.panelRecallRes.Visible = false;

        this.chkRecallNotif.Text           = TXT_RC_NOTIF;
        this.btnRecallOk.AlternateText     = TXT_RC_OK_BTN;
        this.btnRecallOk.ImageUrl          = IMG_RC_ON_BTN;
        this.btnRecallCancel.AlternateText = TXT_RC_CANCEL_BTN;
        this.btnRecallCancel.ImageUrl      = IMG_RC_CANCEL_BTN;

        // Request message properties
        item = orHelp.GetItemProps(
            sId,
            OwaRecallHlp.GetRcallFields(rcls),
            OwaRecallHlp.GetRecallProps(null),
            BodyTypeResponseType.Text
        );
        // Call Recall Validation
        rclRes = orHelp.RcallValidate(item, null);

        // When validation succeeds, the item is treated as a MessageType and the header table is
        // rebuilt from empty.
        if (rclRes == RcallRes.Success)
        {
            MessageType msg = (MessageType)item;
            // Fill recall dialog - header
            txtRecallSbj.Text       = this.NormalizeText(msg.Subject, MAX_RCALL_SBJ);
            txtRecallFrom.Text      = this.NormalizeSender(msg, MAX_RCALL_FROM);

            this.tblRecallHdrs.Rows.Clear();
            // Header - Date Sent
            this.AddDateSentRow(this.tblRecallHdrs, msg);
            // Header - Recipient Lists
            this.AddAddrsRow(this.tblRecallHdrs, TXT_RC_TO,  msg.ToRecipients, false);
            // The true flag leaves out the Cc and Bcc rows when they are empty, while To is passed
            // false and is always shown.
            this.AddAddrsRow(this.tblRecallHdrs, TXT_RC_CC,  msg.CcRecipients, true);
            this.AddAddrsRow(this.tblRecallHdrs, TXT_RC_BCC, msg.BccRecipients, true);
            // Fill recall dialog - body
            if (msg.Body != null && msg.Body.Value != null)
            {
                string emlBody = msg.Body.Value;
                // Bodies longer than 32000 characters keep only their first 32000.
                if (emlBody.Length > 32000) 
                {
                    emlBody = emlBody.Remove(32000, emlBody.Length - 32000);
                }
                // Pairs of newlines collapse to one. The replace does not rescan its output, so
                // four newlines become two. Encoding shows the body as text inside the pre
                // element.
                this.preRecallBdy.InnerHtml = this.Server.HtmlEncode(emlBody.Replace("\n\n","\n"));
            }
        }
        else
        {
            // Storing the failure code means later postbacks go straight to the result view
            // through OpenRecallDlg.
            this.currentMsgRes.Value = ((Int32) rclRes).ToString();
            this.OpenRecallRes();
        }
    }
    /// <summary>
    /// Adds a row with a bold Sent label and the local send time as a long date plus a short time.
    /// The value is blank when no send time is specified.
    /// </summary>
    protected void AddDateSentRow(Table htmlTable, MessageType msgProps)
    {
        TableRow hdrRow = new TableRow();
        TableCell clmnEml = new TableCell();

        clmnEml.Text = "<b>" + TXT_RC_DATE + "</b>";
        clmnEml.Style.Add("Width", "6em");
        hdrRow.Cells.Add(clmnEml);

        string sTxt = "";
        // The long date and short time follow the server's current culture and local time zone.
        if (msgProps.DateTimeSentSpecified)
        {
            DateTime ot = msgProps.DateTimeSent.ToLocalTime();
            sTxt = ot.ToLongDateString()+" "+ msgProps.DateTimeSent.ToLocalTime().ToShortTimeString();
        }

        clmnEml = new TableCell();
        clmnEml.Text = this.Server.HtmlEncode(this.NormalizeText(sTxt, MAX_RCALL_HDR));
        hdrRow.Cells.Add(clmnEml);

        htmlTable.Rows.Add(hdrRow);
    }
    /// <summary>
    /// Builds one labelled row for a recipient list. A null or empty list adds nothing when
    /// bSkipEmpty is set; otherwise the row has the label and an empty value cell.
    /// </summary>
    protected void AddAddrsRow(Table htmlTable, string sText, EmailAddressType[] addrList, bool bSkipEmpty)
    {
        Boolean bSkip   = false;
        string  sAddrs  = "";

        if (addrList == null || addrList.Length == 0)
        {
            if (bSkipEmpty) {
              return;
            }
            bSkip = true;
        }
        TableRow hdrRow = new TableRow();
        TableCell clmnEml = new TableCell();
        clmnEml.Text = "<b>" + sText + "</b>";
        clmnEml.Style.Add("Width", "6em");
        hdrRow.Cells.Add(clmnEml);

        if (!bSkip)
        {
            foreach (EmailAddressType prop in addrList)
            {
                string sAddr = "";
                // The display name is preferred. The address is used only for SMTP routing,
                // compared without case; otherwise the entry is an empty string that is still
                // joined.
                if (!String.IsNullOrEmpty(prop.Name))
                {
                    sAddr = prop.Name;
                }
                else if (String.Compare(prop.RoutingType, "smtp", true) == 0)
                {
                    sAddr = prop.EmailAddress;
                }
                // Entries are joined with "; ", so three names A, B and C become "A; B; C".
                sAddrs = (sAddrs.Length == 0) ? sAddr : (sAddrs + "; " + sAddr);
            }
            
        // The joined list is truncated to 100 characters, encoded, and placed in the value
        // attribute of a read-only input. Double quotes become &quot; so they cannot end the
        // quoted attribute.
        sAddrs = "<input type='text' class='basicTxtBox' readonly='readonly' value=\"" + this.Server.HtmlEncode(this.NormalizeText(sAddrs, MAX_RCALL_HDR)).Replace("\"", "&quot;") + "\"/>";
        }

        clmnEml = new TableCell();
        clmnEml.Text = sAddrs;
        hdrRow.Cells.Add(clmnEml);

        htmlTable.Rows.Add(hdrRow);
    }
    /// <summary>
    /// Normalizes the sender of the message.
    /// </summary>
    /// <param name="msgProps">Message info.</param>
    /// <param name="iMax">Lenght limit in characters.</param>
    /// <returns>Message.</returns>
    protected string NormalizeSender(MessageType msgProps, Int32 iMax)
    {
        string sender = "";
        if (msgProps.From != null && msgProps.From.Item != null)
        {
            // SMTP senders show as the name followed by the address in angle brackets; other
            // senders show by name only. The routing type comparison ignores case.
            if (String.Compare(msgProps.From.Item.RoutingType, "smtp", true) == 0)
              { sender = String.Format("{0} <{1}>", msgProps.From.Item.Name, msgProps.From.Item.EmailAddress); }
            else
              sender = msgProps.From.Item.Name;
        }
        return this.NormalizeText(sender, iMax);
    }
    /// <summary>
    /// Normalizes text - returns an empty string if message is null; truncates to the requested lenght.
    /// </summary>
    /// <param name="strIn">Input text.</param>
    /// <param name="iMax">Length limit in characters.</param>
    /// <returns>Input text.</returns>
    protected string NormalizeText(string strIn, Int32 iMax)
    {
        // Validate
        if (strIn == null)
            return "";
        // Longer text keeps iMax - 3 characters plus "...", so the result is exactly iMax long.
        // For example, an 80-character subject with iMax 75 keeps 72 characters.
        if (strIn.Length > iMax)
            return strIn.Substring(0, iMax - 3) + "...";
        
        return strIn;
    }
    /// <summary>
    /// Normalizes date-time for email list table.
    /// </summary>
    /// <param name="timeIn">Input value.</param>
    /// <returns>String with normalized date-time.</returns>
    protected string NormalizeTime(DateTime timeIn)
    {
        // Both now and the week boundary use server local time, matching the ToLocalTime call in
        // MakeEmlRow.
        DateTime now  = DateTime.Now;
        DateTime td   = now.Date;
        // se is the Sunday that starts last week. DayOfWeek counts from Sunday = 0, so on a
        // Wednesday (3) it is today minus 10 days.
        DateTime se   = td.AddDays(-7 - ((Int32)now.DayOfWeek));
        
        DateTimeFormatInfo fi = DateTimeFormatInfo.CurrentInfo;
        // Today's messages show only the time. Messages after that Sunday's midnight show the
        // weekday and the month and day. Anything older shows the short date, all in the current
        // culture.
        if (now.Date == timeIn.Date)
        {
            return timeIn.ToString(fi.ShortTimePattern);
        }
        if (se < timeIn)
        {
            return fi.GetAbbreviatedDayName(timeIn.DayOfWeek) + " " + timeIn.ToString(fi.MonthDayPattern);
        }
        return timeIn.ToString(fi.ShortDatePattern);
    }
    #endregion

    #region EWS/Recall Impersonation
    /// <summary>
    /// Impersonate EWS handler and create message recall helper.
    /// </summary>
    /// <param name="rcallHlp">Out parameter Message Recall helper instance.</param>
    /// <param name="context">Out parameter calling user impersonation.</param>
    public void StartRecallFnc(out OwaRecallHlp rcallHlp, out WindowsImpersonationContext context)
    {
        // Impersonate calling user
        context = ((WindowsIdentity)HttpContext.Current.User.Identity).Impersonate();

        // Create Message recall helper instance
        // currently using the default/connecting user retreived through integrated Windows Authentication
        rcallHlp = new OwaRecallHlp(null, CredentialCache.DefaultCredentials);
    }
    /// <summary>
    /// Terminates EWS/Recall impersonation.
    /// </summary>
    /// <param name="context">Calling user impersonation.</param>
    public void EndRecallFnc(ref WindowsImpersonationContext context)
    {
        // Undo returns the thread to the application's own identity. Callers run this in finally
        // so the thread does not keep the user's identity after the call.
        if (context != null) 
        {
            context.Undo();
        }
    }
    #endregion


    #region Form Event Handlers

    /// <summary>
    /// Event handler for recall dialog submission.
    /// </summary>
    protected void btnRecallOk_Click(object sender, EventArgs e)
    {
        // Runs after Page_Load in the same postback, so the dialog already shows the message
        // details; this handler switches it to the result view.
        WindowsImpersonationContext exchangeService = null;
        OwaRecallHlp  orHelp = null;
        RcallRes    rclRes  = RcallRes.Success;

        // Without a selected message the click does nothing.
        if (this.currentMsgId.Value.Length > 0)
        {
            try
            {
                // Start OwaRecall impersonated function call
                this.StartRecallFnc(out orHelp, out exchangeService);

                // Call Recall
                rclRes = orHelp.RecallMsg(this.currentMsgId.Value, this.chkRecallNotif.Checked);
            }
            catch (System.Exception)
            {
                // Send unexpected
                rclRes = RcallRes.Unexpected;
            }
            finally
            {
                // End OwaRecall impersonated function call
                this.EndRecallFnc(ref exchangeService);

                // Report Result
                this.currentMsgRes.Value = ((Int32)rclRes).ToString();
                // The result is stored and shown in finally, after impersonation ends, so a recall
                // that throws still produces the Unexpected result view.
                this.OpenRecallRes();
            }
        }
    }

    /// <summary>
    /// Event handler for recall dialog cancelation.
    /// </summary>
    protected void btnRecallCancel_Click(object sender, EventArgs e)
    {
        // Reset result
        this.chkRecallNotif.Checked                 = true;
        // Restores the message-view look of both buttons and checks the notification box again. It
        // does not change currentMsgId or currentMsgRes.
        this.btnRecallOk.Enabled           = true;
        this.btnRecallOk.ImageUrl          = IMG_RC_ON_BTN;
        this.btnRecallCancel.AlternateText = TXT_RC_CANCEL_BTN;
        this.btnRecallCancel.ImageUrl      = IMG_RC_CANCEL_BTN;
    }
    #endregion

    protected void linkBack_Click(object sender, EventArgs e)
    {

    }
}

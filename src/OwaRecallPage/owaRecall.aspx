<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="owarecall" %>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
  <title>Message Recall</title>
  <style type="text/css">
    body { font-family: Tahoma, Arial, sans-serif; font-size: 9pt; margin: 8px; }
    table.emlList { width: 100%; border-collapse: collapse; }
    table.emlList th { text-align: left; background: #E3E8EE; border-bottom: 1px solid #A0A8B0; }
    table.emlList td { border-bottom: 1px solid #E8E8E8; }
    .basicTxtBox { width: 98%; border: 1px solid #A0A8B0; }
    .dlg { position: absolute; left: 60px; top: 60px; width: 560px; background: #F4F6F8; border: 1px solid #506070; padding: 8px; }
    .dlgTitle { font-weight: bold; background: #506070; color: #FFFFFF; padding: 3px; }
    pre { white-space: pre-wrap; border: 1px solid #A0A8B0; background: #FFFFFF; height: 160px; overflow: auto; }
  </style>
</head>
<body>
<form id="form1" runat="server">
  <asp:HiddenField ID="currentUser" runat="server" />
  <asp:HiddenField ID="currentFldId" runat="server" />
  <asp:HiddenField ID="currentFldName" runat="server" />
  <asp:HiddenField ID="currentFldTot" runat="server" />
  <asp:HiddenField ID="fldPanelState" runat="server" />
  <asp:HiddenField ID="currentMsgId" runat="server" />
  <asp:HiddenField ID="currentMsgRes" runat="server" />
  <asp:HiddenField ID="itemShift" runat="server" />

  <div>
    <asp:Label ID="lblUserName" runat="server" />
    <asp:LinkButton ID="linkFolders" runat="server" />
    (<asp:Label ID="lblFldTot" runat="server" />)
    &nbsp;&nbsp;
    <asp:ImageButton ID="btnItemFirst" runat="server" ImageUrl="btn_first.png" AlternateText="First" />
    <asp:ImageButton ID="btnItemPrev" runat="server" ImageUrl="btn_prev.png" AlternateText="Previous" />
    <asp:TextBox ID="itemOffset" runat="server" Columns="5" Text="1" />
    - <asp:Label ID="lblItemTot" runat="server" />
    <asp:ImageButton ID="btnItemNext" runat="server" ImageUrl="btn_next.png" AlternateText="Next" />
    <asp:ImageButton ID="btnItemLast" runat="server" ImageUrl="btn_last.png" AlternateText="Last" />
    &nbsp;&nbsp;
    <asp:LinkButton ID="linkBack" runat="server" Text="Back to Outlook Web Access" OnClick="linkBack_Click" />
  </div>

  <asp:Panel ID="panelEmlList" runat="server">
    <asp:Table ID="tblEmailList" runat="server" CssClass="emlList" EnableViewState="false" />
  </asp:Panel>

  <asp:Panel ID="panelFolders" runat="server" CssClass="dlg">
    <div class="dlgTitle">Select Folder</div>
    <asp:ListBox ID="listFolders" runat="server" Rows="15" Width="100%" />
    <asp:Panel ID="panelFolderOpts" runat="server" HorizontalAlign="Right">
      <asp:ImageButton ID="btnFldOk" runat="server" ImageUrl="btn_ok_on.png" AlternateText="OK" />
      <asp:ImageButton ID="btnFldCancel" runat="server" ImageUrl="btn_cancel_on.png" AlternateText="Cancel" />
    </asp:Panel>
  </asp:Panel>

  <asp:Panel ID="panelRecallDlg" runat="server" CssClass="dlg">
    <div class="dlgTitle">
      <asp:Label ID="labelRecallTitle" runat="server" />
      <asp:ImageButton ID="btnCloseX" runat="server" ImageUrl="btn_closex.png" AlternateText="Close" ImageAlign="Right" OnClick="btnRecallCancel_Click" />
    </div>
    <asp:Panel ID="panelRecallDlgBdy" runat="server">
      <asp:Panel ID="panelRecallEml" runat="server">
        <asp:Panel ID="panelRecallHdrs" runat="server">
          <table width="100%">
            <tr><td style="width: 6em"><b>Subject: </b></td><td><asp:TextBox ID="txtRecallSbj" runat="server" CssClass="basicTxtBox" ReadOnly="true" /></td></tr>
            <tr><td><b>From: </b></td><td><asp:TextBox ID="txtRecallFrom" runat="server" CssClass="basicTxtBox" ReadOnly="true" /></td></tr>
          </table>
          <asp:Table ID="tblRecallHdrs" runat="server" Width="100%" EnableViewState="false" />
        </asp:Panel>
        <pre id="preRecallBdy" runat="server"></pre>
        <asp:Panel ID="panelRecallOpts" runat="server">
          <asp:CheckBox ID="chkRecallNotif" runat="server" Checked="true" />
        </asp:Panel>
      </asp:Panel>
      <asp:Panel ID="panelRecallRes" runat="server">
        <asp:Image ID="iconRes" runat="server" />
        <asp:TextBox ID="textRclMsg" runat="server" TextMode="MultiLine" Rows="4" CssClass="basicTxtBox" ReadOnly="true" />
      </asp:Panel>
    </asp:Panel>
    <asp:Panel ID="panelRecallBtns" runat="server" HorizontalAlign="Right">
      <asp:ImageButton ID="btnRecallOk" runat="server" OnClick="btnRecallOk_Click" />
      <asp:ImageButton ID="btnRecallCancel" runat="server" OnClick="btnRecallCancel_Click" />
    </asp:Panel>
  </asp:Panel>
</form>
</body>
</html>

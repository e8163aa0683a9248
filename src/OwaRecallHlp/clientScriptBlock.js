// Client functions of the recall page. The page keeps its state in hidden fields and every
// action posts the form back, so these only set fields and submit.

// Sets a hidden field of the page by its id.
function SetField(sId, sValue) {
  var fld = document.getElementById(sId);
  if (fld != null) fld.value = sValue;
}

// Posts the page back with the current field values.
function PostBack() {
  document.forms[0].submit();
  return false;
}

// Opens the folder picker.
function DoOpenFolders() {
  SetField('fldPanelState', '1');
  return PostBack();
}

// Opens the recall dialog for one message.
function DoOpenMsg(sId) {
  SetField('currentMsgId', sId);
  SetField('currentMsgRes', '');
  return PostBack();
}

// Paging: -2 first, -1 previous, +1 next, +2 last.
function DoShift(iShift) {
  SetField('itemShift', iShift);
  return true;
}

// Takes the folder chosen in the picker; its total is read again on the way back.
function DoFolderOk() {
  var lst = document.getElementById('listFolders');
  if (lst == null || lst.selectedIndex < 0) return DoFolderCancel();
  var opt = lst.options[lst.selectedIndex];
  SetField('currentFldId', opt.value);
  SetField('currentFldName', opt.text.replace(/^[\s\u00A0]+/, ''));
  SetField('currentFldTot', '');
  SetField('itemShift', '-2');
  SetField('fldPanelState', '');
  return true;
}

function DoFolderCancel() {
  SetField('fldPanelState', '');
  return true;
}

// Closes the recall dialog.
function DoCloseMsg() {
  SetField('currentMsgId', '');
  SetField('currentMsgRes', '');
  return true;
}

// Row highlight in the message list.
function HoverIn(row) {
  row.style.backgroundColor = '#DDE7F5';
  row.style.cursor = 'pointer';
}

function HoverOut(row) {
  row.style.backgroundColor = '';
}

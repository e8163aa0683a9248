// Runs after the form: ties the page's buttons to the hidden fields before they post back.

// Adds a click handler to a control of the page, if the page shows it.
function OnClick(sId, fnc) {
  var ctl = document.getElementById(sId);
  if (ctl != null) ctl.onclick = fnc;
}

OnClick('btnItemFirst', function () { return DoShift(-2); });
OnClick('btnItemPrev', function () { return DoShift(-1); });
OnClick('btnItemNext', function () { return DoShift(1); });
OnClick('btnItemLast', function () { return DoShift(2); });
OnClick('btnFldOk', DoFolderOk);
OnClick('btnFldCancel', DoFolderCancel);
OnClick('btnCloseX', DoCloseMsg);
OnClick('btnRecallCancel', DoCloseMsg);
OnClick('linkBack', function () { DoCloseMsg(); window.history.back(); return false; });

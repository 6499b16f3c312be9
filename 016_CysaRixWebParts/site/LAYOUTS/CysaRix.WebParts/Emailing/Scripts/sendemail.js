/* sendemail.js: the Send Email action of the list views and display forms. The server
   (SendEmailItemSiteAction) writes the lists whose item menu offers it, "|{LIST-ID}|...|", in
   window.SendEmail_SendEmailLists, and a display form's send page address in
   window.Emailing_InfopathSendEmailURL. SharePoint calls Custom_AddListMenuItems and
   Custom_AddDocLibMenuItems when it builds an item's menu (ctx: the list view's context). */

/* The send page of these items of a list (ids: one id or several), returning to this page. */
function SendEmail_SendPageUrl(webUrl, listId, ids) {
    var url = (webUrl || "").replace(/\/$/, "") + "/_layouts/CysaRix.WebParts/Emailing/SendEmailV4.aspx?List=" + encodeURIComponent(listId);
    url += ids.length == 1 ? "&ID=" + encodeURIComponent(ids[0]) : "&selectedItems=" + encodeURIComponent(ids.join("|"));
    return url + "&Source=" + encodeURIComponent(window.location.href);
}

/* Opens the send page, in SharePoint's dialog where there is one. */
function SendEmail_Open(url) {
    if (window.SP && SP.UI && SP.UI.ModalDialog) {
        SP.UI.ModalDialog.showModalDialog({ url: url + "&IsDlg=1", dialogReturnValueCallback: function () { window.location.reload(); } });
    } else {
        window.location.href = url;
    }
}

function SendEmail_IsSendEmailList(listId) {
    return !!window.SendEmail_SendEmailLists && !!listId &&
        window.SendEmail_SendEmailLists.indexOf("|" + listId.toUpperCase() + "|") >= 0;
}

function SendEmail_AddMenuItem(m, ctx) {
    if (SendEmail_IsSendEmailList(ctx.listName) && typeof CAMOpt == "function") {
        var url = SendEmail_SendPageUrl(ctx.HttpRoot, ctx.listName, [window.currentItemID]);
        CAMOpt(m, "Send Email", "SendEmail_Open('" + url.replace(/'/g, "\\'") + "')", "/_layouts/images/CysaRix.WebParts/Email/email_16.png");
    }
    return false;
}

/* The item menu's hooks; hooks of other scripts defined before are kept. */
(function () {
    var listHook = window.Custom_AddListMenuItems;
    var docLibHook = window.Custom_AddDocLibMenuItems;
    window.Custom_AddListMenuItems = function (m, ctx) {
        SendEmail_AddMenuItem(m, ctx);
        return listHook ? listHook(m, ctx) : false;
    };
    window.Custom_AddDocLibMenuItems = function (m, ctx) {
        SendEmail_AddMenuItem(m, ctx);
        return docLibHook ? docLibHook(m, ctx) : false;
    };
})();

/* The display form's Send Email command. */
function SendEmail_SendDisplayedItem() {
    if (window.Emailing_InfopathSendEmailURL) {
        SendEmail_Open(window.Emailing_InfopathSendEmailURL.replace(/&IsDlg=[01]/, ""));
    }
}

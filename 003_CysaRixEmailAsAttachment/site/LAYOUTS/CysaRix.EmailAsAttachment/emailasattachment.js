// CysaRix E-mail as Attachment, on every page: the item menu's actions for the lists the site action
// registers (window.EmailAsAttachment_SendEmailLists, ...Zip_..., ...ZipDownload_...: "|{LIST ID}|...|"),
// and the action itself: the proxy page gives the selected items' files, then a mail is opened
// (mailto: the files' links, or the link of their ZIP archive) or the ZIP archive is downloaded.
// The site action's texts are in window.AB_EmailAsAttachmentLocalization (an Expiration text means the
// licence has expired: the action then shows it and opens window.AB_LicensePage), the web's URL in
// window.AB_ServerName.

function EmailAsAttachment_IsRegistered(registry, listId) {
    return !!registry && !!listId && registry.toUpperCase().indexOf("|" + listId.toUpperCase() + "|") >= 0;
}

function EmailAsAttachment_Texts() {
    return window.AB_EmailAsAttachmentLocalization || {};
}

function EmailAsAttachment_Status(text) {
    if (typeof addStatus == "function") {
        addStatus(EmailAsAttachment_Texts().DialogTitle, text);
    }
}

function EmailAsAttachment_Url(page) {
    return (window.AB_ServerName || "") + "/_layouts/CysaRix.EmailAsAttachment/" + page;
}

// The ZIP handler's URL for these files (their URLs joined by '|').
function EmailAsAttachment_ArchiveUrl(files) {
    var urls = [];
    for (var i = 0; i < files.length; i++) {
        urls.push(files[i].URL);
    }
    return EmailAsAttachment_Url("EmailArchiveHandler.ashx?files=" + encodeURIComponent(urls.join("|")));
}

// Runs an action ("mail", "zip" or "download") on these items of the list.
function EmailAsAttachment_Run(mode, listId, itemIds) {
    var texts = EmailAsAttachment_Texts();
    if (texts.Expiration) {
        alert(texts.Expiration);
        if (window.AB_LicensePage) {
            window.location.href = window.AB_LicensePage;
        }
        return;
    }
    EmailAsAttachment_Status(itemIds.length > 1 ? texts.Loading : texts.LoadingFile);
    var request = new XMLHttpRequest();
    request.open("POST", EmailAsAttachment_Url("EmailProxyPage.aspx"), true);
    request.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    request.onreadystatechange = function () {
        if (request.readyState != 4) {
            return;
        }
        var answer = request.status == 200 ? request.responseText : "e" + request.status + " " + request.statusText;
        if (answer.charAt(0) != "s") {
            alert(answer.substring(1));
            return;
        }
        var files = JSON.parse(answer.substring(1));
        if (files.length == 0) {
            alert(texts.NoFilesLoadedError);
            return;
        }
        EmailAsAttachment_Deliver(mode, files);
    };
    request.send("ListId=" + encodeURIComponent(listId) + "&ItemID=" + encodeURIComponent(itemIds.join(",")));
}

function EmailAsAttachment_Deliver(mode, files) {
    if (mode == "download") {
        window.location.href = EmailAsAttachment_ArchiveUrl(files);
        return;
    }
    EmailAsAttachment_Status(EmailAsAttachment_Texts().OpeningOutlook);
    var names = [];
    var body = [];
    for (var i = 0; i < files.length; i++) {
        names.push(files[i].Name);
        body.push(files[i].Name + ": " + files[i].URL);
    }
    if (mode == "zip") {
        body = ["attachment.zip (" + names.join(", ") + "): " + EmailAsAttachment_ArchiveUrl(files)];
    }
    window.location.href = "mailto:?subject=" + encodeURIComponent(names.join(", ")) + "&body=" + encodeURIComponent(body.join("\r\n"));
}

// The item menu's options (SharePoint calls these hooks when an item's menu opens; hooks of other
// scripts defined before are kept).
(function () {
    var docLibHook = window.Custom_AddDocLibMenuItems;
    var listHook = window.Custom_AddListMenuItems;
    function add(m, ctx) {
        var action = "', '" + ctx.listName + "', [currentItemID]);";
        if (EmailAsAttachment_IsRegistered(window.EmailAsAttachment_SendEmailLists, ctx.listName)) {
            CAMOpt(m, "Send as Attachment", "EmailAsAttachment_Run('mail" + action);
        }
        if (EmailAsAttachment_IsRegistered(window.EmailAsAttachmentZip_SendEmailLists, ctx.listName)) {
            CAMOpt(m, "Send as ZIP", "EmailAsAttachment_Run('zip" + action);
        }
        if (EmailAsAttachment_IsRegistered(window.EmailAsAttachmentZipDownload_SendEmailLists, ctx.listName)) {
            CAMOpt(m, "Download as ZIP", "EmailAsAttachment_Run('download" + action);
        }
    }
    window.Custom_AddDocLibMenuItems = function (m, ctx) {
        add(m, ctx);
        return docLibHook ? docLibHook(m, ctx) : false;
    };
    window.Custom_AddListMenuItems = function (m, ctx) {
        add(m, ctx);
        return listHook ? listHook(m, ctx) : false;
    };
})();

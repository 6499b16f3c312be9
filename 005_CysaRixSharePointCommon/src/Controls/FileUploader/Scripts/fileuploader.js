/* fileuploader.js: the client side of FileUploader (needs util.js). The control writes
   window["<ClientID>_Data"] = {ID, Name, BtnID, LayoutTable} and calls
   AB_FileUploader_CreateUpload("<ClientID>"). Each file input, named "<Name>_upload<n>", lies
   unseen over the upload button; once a file is chosen it moves into the list "<ClientID>_Files"
   with a remove link, and a new one takes its place. "<Name>_UploadCount" posts how many inputs
   were made, which FileUploader.Files reads back. */

function AB_FileUploader_CreateUpload(id) {
    var data = window[id + "_Data"];
    var control = document.getElementById(data.ID);
    if (!data.count) {
        data.count = 0;
        data.countInput = AB_Util_CreateElement("input",
            { type: "hidden", name: data.Name + "_UploadCount", value: "0" }, control);
    }

    var index = data.count++;
    data.countInput.value = data.count;

    var input = AB_Util_CreateElement("input",
        { type: "file", name: data.Name + "_upload" + index, id: id + "_upload" + index },
        document.getElementById(data.BtnID));
    AB_Util_AddEvent(input, "change", function () {
        if (input.value) {
            AB_FileUploader_AddFile(id, input);
            AB_FileUploader_CreateUpload(id);
        }
    });
}

/* Moves the chosen file input into the list, shown by its file name and a remove link. */
function AB_FileUploader_AddFile(id, input) {
    var data = window[id + "_Data"];
    var list = document.getElementById(id + "_Files");
    var entry;
    if (data.LayoutTable) {
        entry = list.insertRow(-1).insertCell(-1);
    } else {
        entry = AB_Util_CreateElement("div", {}, list);
    }
    entry.className = "ab-fileupload-file";

    var name = input.value.replace(/^.*[\\\/]/, "");
    entry.appendChild(document.createTextNode(name + " "));
    var remove = AB_Util_CreateElement("a", { href: "javascript://" }, entry);
    remove.appendChild(document.createTextNode("Remove"));
    AB_Util_AddEvent(remove, "click", function (e) {
        var row = data.LayoutTable ? entry.parentNode : entry;
        row.parentNode.removeChild(row);
        if (e && e.preventDefault) {
            e.preventDefault();
        }
        return false;
    });

    input.style.display = "none";
    entry.appendChild(input);
}

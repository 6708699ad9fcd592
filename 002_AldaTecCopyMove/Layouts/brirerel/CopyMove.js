// CopyMove commands of the ribbon, the item menu and the list menus: each opens its dialog under
// /_layouts/15/brirerel/ for the list, folder, view and items the user is on.
var BRIREREL = BRIREREL || {};
BRIREREL.CopyMove = (function () {
    function pageContext() {
        // SharePoint's own page context: the page's web and list.
        return { webUrl: _spPageContextInfo.webServerRelativeUrl, listId: _spPageContextInfo.pageListId };
    }

    function selectedIds() {
        var items = SP.ListOperation.Selection.getSelectedItems(), ids = [];
        for (var i = 0; i < items.length; i++) { ids.push(items[i].id); }
        return ids;
    }

    function open(page, webUrl, listId, ids, title) {
        var c = pageContext();
        webUrl = webUrl || c.webUrl || '';
        listId = listId || c.listId;
        var url = webUrl.replace(/\/$/, '') + '/_layouts/15/brirerel/' + page + '?List=' + encodeURIComponent(listId || '');
        if (ids && ids.length) { url += '&Items=' + ids.join('-'); }
        url += '&Source=' + encodeURIComponent(window.location.href) + '&RootFolder=' + encodeURIComponent(window.location.href);
        if (window.SP && SP.UI && SP.UI.ModalDialog) {
            SP.UI.ModalDialog.showModalDialog({ url: url, title: title || 'CopyMove' });
        } else {
            window.location.href = url;
        }
    }

    return {
        copyItems: function () { open('CopyItemsDialog.aspx', null, null, selectedIds(), 'Copy'); },
        moveItems: function () { open('MoveItemsDialog.aspx', null, null, selectedIds(), 'Move'); },
        exportItems: function () { open('ExportItemsDialog.aspx', null, null, selectedIds(), 'Export'); },
        exportAll: function () { open('ExportAllOptionsDialog.aspx', null, null, null, 'Export'); },
        importItems: function (title) { open('ImportUploadDialog.aspx', null, null, null, title || 'Import'); },
        copyItem: function (id) { open('CopyItemsDialog.aspx', null, null, [id], 'Copy'); },
        moveItem: function (webUrl, listId, unused, title) {
            if (listId === undefined) { open('MoveItemsDialog.aspx', null, null, [webUrl], 'Move'); return; }
            open('MoveItemsDialog.aspx', webUrl, listId, selectedIds(), title);
        },
        exportItem: function (webUrl, listId, unused, title) { open('ExportItemsDialog.aspx', webUrl, listId, selectedIds(), title); },
        movePictures: function (title) { open('MoveItemsDialog.aspx', null, null, selectedIds(), title); },
        exportPictures: function (title) { open('ExportItemsDialog.aspx', null, null, selectedIds(), title); }
    };
})();

// Hides the Copy (copy) and Move (move) entries of the item menu: 1 hides, 0 and 2 keep them.
function BRIREREL_TrimECBItems(copy, move) {
    var hide = { 'BRIREREL.CopyMove.ECB.Copy': copy === 1, 'BRIREREL.CopyMove.ECB.Move': move === 1 };
    for (var id in hide) {
        if (hide[id]) {
            var entries = document.querySelectorAll('[data-custom-action="' + id + '"]');
            for (var i = 0; i < entries.length; i++) { entries[i].style.display = 'none'; }
        }
    }
}

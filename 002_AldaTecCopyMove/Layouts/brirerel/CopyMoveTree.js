// The destination tree of the target dialogs: the nodes come from CopyMoveController.svc (GetTreeNode) of the
// dialog's web for the dialog's list; a click opens a node, and a click on a list or folder writes its URL into
// the dialog's TargetTextBox, the field the page reads the destination from, and posts it back.
(function () {
    var tree = document.getElementById('DestinationTree');
    var target = document.querySelector('input[id$="TargetTextBox"]');
    if (!tree || !target) {
        return;
    }
    var webPath = window.location.pathname.split('/_layouts/')[0];
    var service = webPath.replace(/\/$/, '') + '/_vti_bin/brirerel/CopyMoveController.svc/';
    var selected = null;

    // The dialog's own List and RootFolder go with every request: they choose the lists of the source kind.
    function pageParameters() {
        var result = '', pairs = window.location.search.substring(1).split('&');
        for (var i = 0; i < pairs.length; i++) {
            var name = pairs[i].split('=')[0];
            if (name === 'List' || name === 'RootFolder') {
                result += '&' + pairs[i];
            }
        }
        return result;
    }

    function join(a, b) {
        return a.replace(/\/$/, '') + '/' + b.replace(/^\//, '');
    }

    // Where a node stands: its web URL, and below it the list's root folder URL and the folder path in the list.
    function place(node, parent) {
        var attr = node.a_attr || {};
        if (node.type === 'list' || node.type === 'folder' || node.type === 'disabled') {
            if (parent.list) {
                return { web: parent.web, list: parent.list, folder: parent.folder ? join(parent.folder, attr.value) : attr.value };
            }
            return { web: parent.web, list: attr.value };
        }
        return attr.value ? { web: attr.value } : {};
    }

    // The "site;list;folder" value of GetTreeNode for the node's children.
    function value(at) {
        if (!at.web) {
            return null;
        }
        var text = at.web;
        if (at.list) {
            text += ';' + at.list;
            if (at.folder) {
                text += ';' + at.folder;
            }
        }
        return text;
    }

    function load(id, at, done) {
        var url = service + 'GetTreeNode/' + encodeURIComponent(id) + '?' + pageParameters().substring(1);
        var v = value(at);
        if (v) {
            url += '&value=' + encodeURIComponent(v);
        }
        var request = new XMLHttpRequest();
        request.open('GET', url, true);
        request.onreadystatechange = function () {
            if (request.readyState !== 4) {
                return;
            }
            var nodes;
            try {
                nodes = request.status === 200 ? JSON.parse(request.responseText) : null;
            } catch (e) {
                nodes = null;
            }
            if (nodes && !(nodes instanceof Array)) {
                nodes = [nodes];
            }
            done(nodes || [{ type: 'error', text: request.status + ' ' + request.statusText }]);
        };
        request.send();
    }

    function select(link, url) {
        if (selected) {
            selected.style.fontWeight = '';
        }
        selected = link;
        link.style.fontWeight = 'bold';
        target.value = url;
        // The box posts a change back (its AutoPostBack), so the page's rules see the chosen destination.
        if (target.onchange) {
            target.onchange();
        }
    }

    function render(nodes, parent, ul) {
        for (var i = 0; i < nodes.length; i++) {
            ul.appendChild(item(nodes[i], parent));
        }
    }

    function item(node, parent) {
        var at = place(node, parent);
        var li = document.createElement('li');
        var toggle = document.createElement('span');
        var link = document.createElement('a');
        var children = null;
        var lazy = node.children === true;
        li.setAttribute('data-id', node.id || '');
        toggle.style.display = 'inline-block';
        toggle.style.width = '12px';
        toggle.style.cursor = 'pointer';
        if (node.icon) {
            var icon = document.createElement('img');
            icon.src = node.icon;
            icon.alt = '';
            icon.style.verticalAlign = 'middle';
            icon.style.marginRight = '4px';
            link.appendChild(icon);
        }
        link.appendChild(document.createTextNode(node.text || ''));
        if (node.state && node.state.disabled) {
            link.style.color = '#999';
        }
        li.appendChild(toggle);
        li.appendChild(link);

        function open(show) {
            if (!children && !lazy) {
                return;
            }
            if (children) {
                children.style.display = show ? '' : 'none';
                toggle.textContent = show ? '-' : '+';
                return;
            }
            if (!show) {
                return;
            }
            lazy = false;
            children = document.createElement('ul');
            li.appendChild(children);
            toggle.textContent = '-';
            load(node.id, at, function (loaded) {
                toggle.textContent = loaded.length ? '-' : '';
                render(loaded, at, children);
            });
        }

        if (node.children instanceof Array) {
            children = document.createElement('ul');
            li.appendChild(children);
            render(node.children, at, children);
            open(!node.state || node.state.opened !== false);
        } else if (lazy) {
            toggle.textContent = '+';
        }
        toggle.onclick = function () {
            open(!children || children.style.display === 'none');
        };
        link.onclick = function () {
            if (node.type === 'list' || node.type === 'folder') {
                select(link, join(at.web, at.folder ? join(at.list, at.folder) : at.list));
            } else if (node.type === 'recent') {
                select(link, (node.a_attr || {}).value);
            }
            open(true);
            return false;
        };
        return li;
    }

    load('root', {}, function (nodes) {
        var ul = document.createElement('ul');
        tree.appendChild(ul);
        render(nodes, {}, ul);
    });
})();

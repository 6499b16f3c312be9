/* The shop web part's client script: its buttons and forms call the shop's page methods
   (_layouts/Cysarix.ShopingCart/WebMethods.aspx/<Method>, {"model": {...}} with the web's and the
   page's URLs), show each answer's success or error text in the web part's message bar and follow
   an answer's redirect URL. */
var ShopingCart = (function () {
    var current = {};

    function root() { return document.querySelector('.shopping-cart'); }

    function webUrl() { return root().getAttribute('data-weburl').replace(/\/$/, ''); }

    function form(name) { return root().querySelector('[data-form="' + name + '"]'); }

    function field(container, name) { return container.querySelector('[data-field="' + name + '"]'); }

    function viewUrl(view) { return location.pathname + '?view=' + view; }

    function message(text, isError) {
        var bar = root().querySelector('[data-role="message"]');
        bar.textContent = text || '';
        bar.className = 'sc-message' + (isError ? ' sc-error' : ' sc-success');
    }

    /* Calls a page method; done gets the answer's data when the answer is neither an error nor a redirect. */
    function call(method, model, done, failed) {
        model = model || {};
        model.WebUrl = webUrl();
        model.PageUrl = location.href;
        var request = new XMLHttpRequest();
        request.open('POST', webUrl() + '/_layouts/Cysarix.ShopingCart/WebMethods.aspx/' + method, true);
        request.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
        request.onreadystatechange = function () {
            if (request.readyState !== 4) {
                return;
            }
            var answer;
            try {
                answer = JSON.parse(JSON.parse(request.responseText).d);
            } catch (e) {
                message(request.statusText || request.responseText, true);
                return;
            }
            if (answer.redirectUrl) {
                location.href = answer.redirectUrl;
            } else if (answer.error) {
                if (failed) {
                    failed(answer.error);
                } else {
                    message(answer.error, true);
                }
            } else {
                message(answer.success, false);
                if (done) {
                    done(answer.data);
                }
            }
        };
        request.send(JSON.stringify({ model: model }));
    }

    function show(name) {
        var f = form(name);
        f.style.display = 'block';
        return f;
    }

    function close(element) {
        var f = element.closest('[data-form]');
        if (f) {
            f.style.display = 'none';
        }
    }

    /* The product a button belongs to: its id and its chosen size and type. */
    function product(element) {
        var p = element.closest('[data-role="product"]');
        var size = p.querySelector('[data-role="size"]');
        var type = p.querySelector('[data-role="type"]');
        return {
            element: p,
            ProductId: parseInt(p.getAttribute('data-pid'), 10),
            Size: size && size.style.display !== 'none' ? size.value : p.getAttribute('data-size'),
            Type: type && type.style.display !== 'none' ? type.value : p.getAttribute('data-type'),
            Quantity: parseInt(p.getAttribute('data-quantity'), 10)
        };
    }

    function cartCount(add) {
        var count = root().querySelector('[data-role="cart-count"]');
        if (count) {
            count.textContent = (parseInt(count.textContent, 10) || 0) + add;
        }
    }

    function reload() { location.reload(); }

    function lines(text) {
        return (text || '').split(/\r?\n/).map(function (l) { return l.trim(); }).filter(function (l) { return l.length > 0; });
    }

    /* Price and stock of the chosen size and type. */
    function priceChanged(select) {
        var p = product(select);
        call('GetProductPrice', { ProductId: p.ProductId, Size: p.Size, Type: p.Type }, function (data) {
            p.element.querySelector('[data-role="price"]').innerHTML = data.price;
            var stock = p.element.querySelector('[data-role="stock"]');
            stock.textContent = data.stock;
            stock.className = data.cssClass;
        });
    }

    /* The order form: a field for each of the template's fields (a picker field is the form's people picker, under its label; a choice starts on its first choice). */
    function orderForm(payPal) {
        call('GetOrderForm', {}, function (data) {
            var f = show('orderNow');
            var container = f.querySelector('[data-role="fields"]');
            container.innerHTML = '';
            f.setAttribute('data-paypal', payPal ? 'true' : 'false');
            current.orderFields = data.fields;
            data.fields.forEach(function (item) {
                var label = document.createElement('label');
                label.textContent = item.Title + (item.Required ? ' *' : '') + ' ';
                var input;
                if (item.Type === 3) {
                    input = document.createElement('select');
                    (item.Items || []).forEach(function (o) {
                        var option = document.createElement('option');
                        option.value = o.Value;
                        option.textContent = o.Key;
                        input.appendChild(option);
                    });
                } else if (item.Type === 2) {
                    input = document.createElement('textarea');
                    input.rows = item.RowCount || 3;
                } else if (item.Type === 4) {
                    var picker = f.querySelector('[id$="_' + item.Key + '"]');
                    if (picker && picker.parentNode.tagName !== 'LABEL') {
                        picker.parentNode.insertBefore(label, picker);
                        label.appendChild(picker);
                    }
                    return;
                } else {
                    input = document.createElement('input');
                    input.type = 'text';
                }
                input.setAttribute('data-key', item.Key);
                if (item.Value || item.Type !== 3) {
                    input.value = item.Value || '';
                }
                label.appendChild(input);
                container.appendChild(label);
            });
            f.querySelector('[data-role="total"]').innerHTML = data.total;
        });
    }

    function confirmOrder(button) {
        var f = button.closest('[data-form]');
        var model = { TextFields: [], PickerFields: [], PayPalPayment: f.getAttribute('data-paypal') === 'true' };
        (current.orderFields || []).forEach(function (item) {
            if (item.Type === 4) {
                var editor = f.querySelector('[id$="_' + item.Key + '"] input') || f.querySelector('[id$="' + item.Key + '_hiddenSpanData"]');
                var names = editor ? editor.value.split(';').map(function (s) { return s.trim(); }).filter(function (s) { return s; }) : [];
                model.PickerFields.push({ Key: item.Key, Title: item.Title, Items: names.map(function (n) { return { Name: n, LoginName: n }; }) });
            } else {
                model.TextFields.push({ Key: item.Key, Title: item.Title, Value: f.querySelector('[data-key="' + item.Key + '"]').value });
            }
        });
        call('ConfirmOrder', model, function () {
            close(button);
            cartCount(-(parseInt(root().querySelector('[data-role="cart-count"]').textContent, 10) || 0));
            root().querySelector('.products').innerHTML = '';
        }, function (error) {
            if (model.PayPalPayment && error.indexOf('ErrorCode=') === 0) {
                location.href = viewUrl('paypalerror') + '&' + error;
            } else {
                message(error, true);
            }
        });
    }

    /* The order form designer's rows. */
    var types = ['None', 'Text', 'TextMulti', 'Dropdown', 'Picker'];

    function designerRow(tbody, item) {
        var row = form('orderNowEdit').querySelector('template[data-role="row"]').content.firstElementChild.cloneNode(true);
        field(row, 'Title').value = item.Title || '';
        field(row, 'Key').value = item.Key || '';
        field(row, 'Type').value = types[item.Type] || 'Text';
        field(row, 'Required').checked = !!item.Required;
        field(row, 'Extra').value = item.Type === 2 ? (item.RowCount || 3) : item.Type === 3 ? (item.Items || []).map(function (i) { return i.Key; }).join('|') : '';
        tbody.appendChild(row);
    }

    function saveDesigner() {
        var model = { TextFields: [], MultiTextFields: [], DropdownFields: [], PickerFields: [] };
        var rows = form('orderNowEdit').querySelectorAll('tbody[data-role="rows"] tr');
        Array.prototype.forEach.call(rows, function (row, index) {
            var item = { Title: field(row, 'Title').value, Key: field(row, 'Key').value, Required: field(row, 'Required').checked, DisplayIndex: index };
            var type = field(row, 'Type').value;
            var extra = field(row, 'Extra').value;
            if (type === 'TextMulti') {
                item.RowCount = parseInt(extra, 10) || 3;
                model.MultiTextFields.push(item);
            } else if (type === 'Dropdown') {
                item.Items = extra.split('|').filter(function (s) { return s.trim(); }).map(function (s) { return { Key: s.trim(), Value: s.trim() }; });
                model.DropdownFields.push(item);
            } else if (type === 'Picker') {
                model.PickerFields.push(item);
            } else {
                model.TextFields.push(item);
            }
        });
        call('SaveOrderNowTemplate', model);
    }

    /* The price editor: a row of price and stock for each size and type. */
    function pricesTable(prices) {
        var f = form('editPrices');
        var sizes = lines(field(f, 'Sizes').value);
        var types = lines(field(f, 'Types').value);
        var tbody = f.querySelector('[data-role="prices"]');
        var old = current.prices || [];
        tbody.innerHTML = '';
        (sizes.length ? sizes : ['-']).forEach(function (size) {
            (types.length ? types : ['-']).forEach(function (type) {
                var known = (prices || old).filter(function (p) { return p.Size === size && p.Type === type; })[0] || { Price: '', Stock: -1, StockOld: -1 };
                var row = document.createElement('tr');
                row.setAttribute('data-size', size);
                row.setAttribute('data-type', type);
                row.setAttribute('data-stock-old', known.StockOld);
                row.innerHTML = '<td></td><td></td><td><input type="text" data-field="Price" /></td><td><input type="text" data-field="Stock" /></td>';
                row.cells[0].textContent = size;
                row.cells[1].textContent = type;
                field(row, 'Price').value = known.Price;
                field(row, 'Stock').value = known.Stock;
                tbody.appendChild(row);
            });
        });
    }

    function savePrices() {
        var f = form('editPrices');
        var prices = [];
        Array.prototype.forEach.call(f.querySelectorAll('[data-role="prices"] tr'), function (row) {
            var price = parseFloat(field(row, 'Price').value);
            if (!isNaN(price)) {
                prices.push({
                    Size: row.getAttribute('data-size'), Type: row.getAttribute('data-type'), Price: price,
                    Stock: parseInt(field(row, 'Stock').value, 10), StockOld: parseInt(row.getAttribute('data-stock-old'), 10)
                });
            }
        });
        call('SavePrices', {
            ProductId: current.productId, Price: parseFloat(field(f, 'Price').value) || 0,
            Stock: parseInt(field(f, 'Stock').value, 10), StockOld: current.stockOld,
            Prices: prices, Sizes: lines(field(f, 'Sizes').value), Types: lines(field(f, 'Types').value)
        }, reload);
    }

    function fill(f, data) {
        Object.keys(data).forEach(function (name) {
            var input = field(f, name);
            if (input && input.type === 'checkbox') {
                input.checked = !!data[name];
            } else if (input) {
                input.value = data[name] === null ? '' : data[name];
            }
        });
    }

    function read(f) {
        var model = {};
        Array.prototype.forEach.call(f.querySelectorAll('[data-field]'), function (input) {
            model[input.getAttribute('data-field')] = input.type === 'checkbox' ? input.checked : input.value;
        });
        return model;
    }

    function gallery(step) {
        var f = form('gallery');
        current.picture = (current.picture + step + current.pictures.length) % current.pictures.length;
        f.querySelector('[data-role="picture"]').src = current.pictures[current.picture];
    }

    var actions = {
        closeForm: close,
        addToCart: function (b) { current.product = product(b); show('cartAdd'); },
        confirmAddToCart: function (b) {
            var amount = parseInt(field(form('cartAdd'), 'Amount').value, 10) || 0;
            var p = current.product;
            call('AddToCart', { ProductId: p.ProductId, Size: p.Size, Type: p.Type, Amount: amount }, function (data) {
                close(b);
                cartCount(data.amount);
                if (location.search.toLowerCase().indexOf('view=cart') >= 0) {
                    reload();
                }
            });
        },
        removeFromCart: function (b) { current.product = product(b); show('cartRemove'); },
        confirmRemoveFromCart: function () {
            var p = current.product;
            call('RemoveFromCart', { ProductId: p.ProductId, Size: p.Size, Type: p.Type, Amount: parseInt(field(form('cartRemove'), 'Amount').value, 10) || 0 }, reload);
        },
        removeAllFromCart: function (b) {
            var p = product(b);
            call('RemoveAllFromCart', { ProductId: p.ProductId, Size: p.Size, Type: p.Type, Amount: p.Quantity }, reload);
        },
        lcaBid: function (b) { current.product = product(b); show('makeBid'); },
        confirmBid: function (b) {
            call('DoMakeBid', { ProductId: String(current.product.ProductId), Amount: field(form('makeBid'), 'Amount').value }, function (data) {
                close(b);
                message(data.lastBid, false);
            });
        },
        orderNow: function () { orderForm(false); },
        payPalConfirm: function () { orderForm(true); },
        confirmOrder: confirmOrder,
        reorder: function () {
            call('ResendOrder', { OrderId: parseInt(root().querySelector('[data-role="orders"]').value, 10) || 0 });
        },
        sort: function (a) {
            var select = root().querySelector('[data-role="sort"]');
            select.value = a.getAttribute('data-sort');
            select.form.submit();
        },
        addProduct: function () { call('AddNewProduct', {}); },
        deleteProduct: function (b) { call('DeleteProduct', { ProductId: product(b).ProductId }); },
        editPrices: function (b) {
            current.productId = product(b).ProductId;
            call('GetPrices', { ProductId: current.productId }, function (data) {
                var f = show('editPrices');
                current.prices = data.Prices;
                current.stockOld = data.Stock2;
                field(f, 'Price').value = data.Price === null ? '' : data.Price;
                field(f, 'Stock').value = data.Stock1;
                field(f, 'Sizes').value = (data.Sizes || []).join('\n');
                field(f, 'Types').value = (data.Types || []).join('\n');
                pricesTable(data.Prices);
            });
        },
        pricesTable: function () { pricesTable(null); },
        savePrices: savePrices,
        newBiddingInfo: function (b) { call('NewBiddingInfo', { ProductId: String(product(b).ProductId) }, reload); },
        deleteBiddingInfo: function (b) { call('DeleteBiddingInfo', { ProductId: String(product(b).ProductId) }, reload); },
        generalSettings: function () { call('GetGeneralSettings', {}, function (data) { fill(show('generalSettings'), data); }); },
        saveGeneralSettings: function () { call('SaveGeneralSettings', read(form('generalSettings'))); },
        payPalSettings: function () { call('GetPayPalSettings', {}, function (data) { fill(show('payPalSettings'), data); }); },
        savePayPalSettings: function () {
            var model = read(form('payPalSettings'));
            model.Timeout = parseInt(model.Timeout, 10) || 15000;
            call('SavePayPalSettings', model);
        },
        orderNowEdit: function () {
            call('GetOrderNowEdit', {}, function (data) {
                var tbody = show('orderNowEdit').querySelector('tbody[data-role="rows"]');
                tbody.innerHTML = '';
                data.fields.forEach(function (item) { designerRow(tbody, item); });
            });
        },
        rowAdd: function () { designerRow(form('orderNowEdit').querySelector('tbody[data-role="rows"]'), { Type: 1 }); },
        rowUp: function (b) { var row = b.closest('tr'); if (row.previousElementSibling) { row.parentNode.insertBefore(row, row.previousElementSibling); } },
        rowDown: function (b) { var row = b.closest('tr'); if (row.nextElementSibling) { row.parentNode.insertBefore(row.nextElementSibling, row); } },
        rowDelete: function (b) { b.closest('tr').remove(); },
        saveOrderNowEdit: saveDesigner,
        gallery: function (b) {
            current.pictures = lines(b.getAttribute('data-images'));
            current.picture = 0;
            show('gallery');
            gallery(0);
        },
        galleryNext: function () { gallery(1); },
        galleryPrevious: function () { gallery(-1); },
        showLog: function () {
            show('log').querySelector('[data-role="log"]').innerHTML = root().querySelector('input[id$="hdnLog1"]').value;
        }
    };

    /* The payer's details on the PayPal review view. */
    function showPayer() {
        var info = root() && root().querySelector('input[id$="hdnPayPalInfo"]');
        var table = root() && root().querySelector('[data-role="payer"]');
        if (!info || !table || !info.value) {
            return;
        }
        JSON.parse(info.value).forEach(function (item) {
            var row = table.insertRow(-1);
            row.insertCell(-1).textContent = item.Title;
            row.insertCell(-1).textContent = item.Value;
        });
    }

    /* Errors the page collected while building the view. */
    function showErrors() {
        var error = root() && root().querySelector('input[id$="hdnError"]');
        if (error && error.value) {
            message(error.value, true);
        }
    }

    document.addEventListener('click', function (e) {
        var target = e.target.closest && e.target.closest('[data-action]');
        if (target && root() && root().contains(target) && actions[target.getAttribute('data-action')]) {
            e.preventDefault();
            actions[target.getAttribute('data-action')](target);
        }
    });

    document.addEventListener('change', function (e) {
        var role = e.target.getAttribute && e.target.getAttribute('data-role');
        if ((role === 'size' || role === 'type') && e.target.closest('[data-role="product"]')) {
            priceChanged(e.target);
        }
    });

    document.addEventListener('DOMContentLoaded', function () {
        showPayer();
        showErrors();
    });

    return { call: call, message: message };
})();

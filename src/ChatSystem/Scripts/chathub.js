// Client for the /signalr stand-in: var hub = chatHub.connect('ChatHub', { onConnected: function (id, name) {..}, .. });
// each call the hub makes runs the handler of that name; hub.invoke('Connect', name, email, id) returns a promise of the result.
(function (window) {
    'use strict';
    function request(method, url, body) {
        return fetch(url, { method: method, credentials: 'same-origin', cache: 'no-store', body: body,
            headers: { 'Content-Type': 'application/json' } }).then(function (r) {
            return r.text().then(function (text) {
                if (r.ok) return text ? JSON.parse(text) : null;
                var e = new Error(text || r.statusText); e.status = r.status; throw e;
            });
        });
    }
    // hub.id: the connection id; hub.state: the members the hub set on Clients.Caller.
    function connect(hubName, handlers, baseUrl) {
        var base = baseUrl || '/signalr', hub = { id: null, state: {}, stopped: false }, ready;
        function q(name, value) { return name + '=' + encodeURIComponent(value); }
        function handler(name) {
            if (handlers[name]) return handlers[name];
            for (var k in handlers) if (k.toLowerCase() === name.toLowerCase()) return handlers[k];
        }
        function start() {
            ready = request('POST', base + '/connect?' + q('hub', hubName)).then(function (r) {
                hub.id = r.connectionId; poll(hub.id); return hub.id;
            });
            ready.catch(function () { if (!hub.stopped) setTimeout(start, 5000); });
            return ready;
        }
        function poll(id) {
            if (hub.stopped || id !== hub.id) return;
            request('GET', base + '/poll?' + q('connectionId', id)).then(function (r) {
                if (hub.stopped) return;
                for (var k in r.state) hub.state[k] = r.state[k];
                r.messages.forEach(function (m) {
                    var f = handler(m.method);
                    try { if (f) f.apply(hub, m.args); } catch (e) { console.error(e); }
                });
                poll(id);
            }, function (e) {
                if (e.status === 400) start(); // connection forgotten by the server: connect again
                else setTimeout(function () { poll(id); }, 2000);
            });
        }
        hub.invoke = function (method) {
            var args = Array.prototype.slice.call(arguments, 1);
            return ready.then(function (id) {
                return request('POST', base + '/send?' + q('connectionId', id) + '&' + q('hub', hubName) + '&' + q('method', method), JSON.stringify(args));
            }).then(function (r) { return r.result; });
        };
        hub.stop = function () {
            if (hub.stopped) return;
            hub.stopped = true;
            if (hub.id) navigator.sendBeacon(base + '/disconnect?' + q('connectionId', hub.id));
        };
        window.addEventListener('pagehide', hub.stop);
        start();
        return hub;
    }
    window.chatHub = { connect: connect };
})(window);

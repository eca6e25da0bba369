// The debugger page's connection to a script (DevTools protocol over the WebSocket InspectorManager hands to the
// script engine): numbered commands, every message (answer or event) goes to onMessage.
var InspectorBackend = {
    socket: null,
    lastId: 0,
    onMessage: function (message) { },
    connect: function (url, onOpen) {
        var self = this;
        self.socket = new WebSocket(url);
        self.socket.onopen = onOpen;
        self.socket.onmessage = function (e) { self.onMessage(JSON.parse(e.data)); };
    },
    send: function (method, params) {
        this.socket.send(JSON.stringify({ id: ++this.lastId, method: method, params: params || {} }));
    }
};

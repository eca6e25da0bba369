// The Runtime domain's commands the debugger page offers (an expression evaluated in the script).
var Runtime = {
    enable: function () { InspectorBackend.send('Runtime.enable'); },
    evaluate: function (expression) { InspectorBackend.send('Runtime.evaluate', { expression: expression }); }
};

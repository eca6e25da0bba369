// The Debugger domain's commands the debugger page offers.
var Debugger = {
    enable: function () { InspectorBackend.send('Debugger.enable'); },
    pause: function () { InspectorBackend.send('Debugger.pause'); },
    resume: function () { InspectorBackend.send('Debugger.resume'); },
    stepOver: function () { InspectorBackend.send('Debugger.stepOver'); },
    stepInto: function () { InspectorBackend.send('Debugger.stepInto'); },
    stepOut: function () { InspectorBackend.send('Debugger.stepOut'); }
};

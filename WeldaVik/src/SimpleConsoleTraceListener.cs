using System;
using System.Diagnostics;

/// <summary>
/// Writes log messages of level Information and above to the console, one line each.
/// </summary>
internal sealed class SimpleConsoleTraceListener : TraceListener
{
    public SimpleConsoleTraceListener()
    {
        Filter = new EventTypeFilter(SourceLevels.Information);
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
    {
        if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            WriteLine(message);
    }

    public override void Write(string message)
    {
        Console.Write(message);
    }

    public override void WriteLine(string message)
    {
        Console.WriteLine(message);
    }
}

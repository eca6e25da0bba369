using System;
using System.Diagnostics;
using System.Linq;
using MelnoTec.Common;

/// <summary>
/// Runs actions while all log listeners are detached.
/// </summary>
static class TraceListenerSuppressor
{
    /// <summary>
    /// Runs <paramref name="action"/> without log listeners and logs an occurring error afterwards.
    /// </summary>
    /// <param name="action">The action to run.</param>
    internal static void RunWithoutListeners(Action action)
    {
        if (action == null)
        {
            return;
        }

        Exception error = null;
        // Listeners are copied first so they can be restored after clearing.
        TraceListener[] listeners = Logging.Listeners.ToArray();
        Logging.Listeners.Clear();
        try
        {
            // Exceptions are caught, not rethrown, so listeners are always restored.
            action();
        }
        catch (Exception ex)
        {
            error = ex;
        }

        foreach (TraceListener listener in listeners)
        {
            Logging.Listeners.Add(listener);
        }

        if (error != null)
        {
            // The error is logged only after listeners are back, so the message is not lost.
            Logging.WriteError(error.Message);
        }
    }
}

/*
 * Runs a list of Schedule objects on a background thread. Begin starts a loop that calls
 * ProcessItems, then waits; Commit sets the abort flag and wakes the wait. Each pass runs the due
 * schedules, calls CompleteCycle, and sets the next wait from the schedules' time until due,
 * clamped to 1 to 600 seconds. Subclasses gate each pass with BeforeThreadWork and keep the list
 * current through SyncItems, which matches schedules by name.
 */
using MelnoTec.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

abstract class PollingWorker : WorkerBase
{
    /// <summary>
    /// Only cuts the wait short: Commit sets it, and Begin resets it before starting a thread.
    /// </summary>
    ManualResetEvent manualResetEvent = new ManualResetEvent(false);
    Thread thread;
    /// <summary>
    /// Wait between passes in milliseconds; 10 s until PrepareInterval first runs.
    /// </summary>
    private int interval = 10000;

    protected abstract bool BeforeThreadWork();

    protected abstract void CompleteCycle();

    private int GetIntervalMS()
    {
        return interval;
    }

    private void SetIntervalMS(int ms)
    {
        interval = ms;
    }

    /// <summary>
    /// Set only by Commit; checked before each due schedule and before each loop pass.
    /// </summary>
    bool DoAbort = false;
    List<Schedule> mailStructures = new List<Schedule>();

    /// <summary>
    /// Returns the largest exit code or delay of the schedules run, -1 on abort, or 4 when any
    /// exception is caught.
    /// </summary>
    public int ProcessItems(bool testing, bool runNow)
    {
        int returnCode = 0;

        try
        {
            // A false result becomes an exception so that it is logged and yields code 4 through
            // the catch.
            if (!BeforeThreadWork())
                throw new Exception("BeforeThreadWork is FALSE! Please check the log for details.");
            foreach (Schedule schedule in mailStructures)
            {
                // In testing mode every schedule runs regardless of IsDue.
                if (testing || schedule.IsDue())
                {
                    if (DoAbort)
                    {
                        Console.WriteLine("Abort ordered.");
                        return -1;
                    }

                    Logging.WriteInfo(Msg.PROCESS_SERVICE, schedule.GetName());

                    // With runNow false the schedule is not run, and its delay seconds enter the
                    // maximum instead; MarkRun is still called. Example: codes 0, 2 and 1 give 2.
                    returnCode = Math.Max(runNow ? schedule.Run() : schedule.GetDelaySeconds(), returnCode);

                    Logging.WriteInfo(Msg.PROCESS_ENDSERVICE, schedule.GetName());

                    schedule.MarkRun();
                }
            }

            CompleteCycle();

            // An exception from a schedule skips this, so the previous interval stays.
            PrepareInterval();

        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            returnCode = 4;
        }

        return returnCode;
    }

    public override void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
       // nothing todo here
    }

    public override void Begin()
    {
        manualResetEvent.Reset();
        thread = new Thread(new ThreadStart(ProcessTimerFire));
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// Return codes are ignored; the loop keeps going after failures because ProcessItems catches
    /// its own exceptions.
    /// </summary>
    private void ProcessTimerFire()
    {
        try
        {
            while (!DoAbort)
            {
                ProcessItems(false, true);

                GC.Collect();

                // Returns early once Commit sets the event; the event stays set, and the loop then
                // exits on the abort check.
                manualResetEvent.WaitOne(GetIntervalMS());
            }
        }
        finally
        {
            try
            {
                Logging.WriteWarn(Msg.PROCESS_ABORT, this.GetType().Name);
            }
            catch { }
        }
    }

    /// <summary>
    /// Sets the abort flag and ends the current wait; the thread ends after its cycle check.
    /// </summary>
    public override void Commit()
    {
        // trigger abort
        DoAbort = true;
        manualResetEvent.Set();
    }

    /// <summary>
    /// Example: schedules due in 0 and 45 seconds give 0, raised to 1, so the next pass comes after
    /// 1000 ms; with no schedules the wait is 60 s.
    /// </summary>
    private void PrepareInterval()
    {
		// initialisierung auf 60 sek
        int tempInterval = 60;

        if (mailStructures.Count > 0)
            tempInterval = mailStructures.Min(x => x.GetSecondsUntilDue());

        // mindestens 1sek warten
        if (tempInterval < 1)
            tempInterval = 1;

        // maximal 10min warten
        if (tempInterval > 600)
            tempInterval = 600;

        // interval_ms 
        SetIntervalMS(tempInterval * 1000);
    }

    /// <summary>
    /// Removes schedules whose name is missing from incomingMs, then adds new names, updates in
    /// place a same-named schedule of the same type, and replaces one whose type changed. Returns
    /// true on every path; an empty list is only logged.
    /// </summary>
    protected bool SyncItems(IEnumerable<Schedule> incomingMs)
    {

        var mailsToDelete = mailStructures.Where(x => !incomingMs.Any(y => y.GetName().Equals(x.GetName()))).ToArray();

        foreach (Schedule x in mailsToDelete)
            mailStructures.Remove(x);

        //Hinzufügen oder Konfigurationswechsel   
        foreach (Schedule ms in incomingMs)
        {
            Schedule mm = mailStructures.FirstOrDefault(x => x.GetName().Equals(ms.GetName()));

            if (mm == null)
            {
                mailStructures.Add(ms);
            }
            else if (ms.GetType().Equals(mm.GetType()))
            {
                // Keeping the existing object keeps any state it holds beyond its config.
                mm.SetConfig(ms.Config);
            }
            else
            {
                mailStructures.Remove(mm);
                mailStructures.Add(ms);
            }                
        }                   

        if (mailStructures.Count == 0)
        {
            Logging.WriteError(Msg.MESSAGE_SERVICE_NOTHING);
        }

        return true;

    }        
           
}

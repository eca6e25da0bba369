/*
 * Runs an IDmsSession as a Windows service. The constructor creates the session through the
 * supplied factory, exits the process with code 1 if that fails, and sets the service's capability
 * flags from session queries. OnStart and OnStop run the session's Begin and Commit on a worker
 * task and wait for it, asking the service control manager for more time while it runs.
 * StartService and StopService call the same handlers directly.
 */
#pragma warning disable 612, 618
using System;
using System.Threading.Tasks;

using MelnoTec.Common;


///<summary>
///Service controller...
///</summary>
public sealed class HostService : System.ServiceProcess.ServiceBase
{
  public string ConfiguredName;

  IDmsSession serviceHooks;

  public HostService(SessionFactory fnServiceHooksCreator)
  {
    var mySN = ServiceNameAttribute.GetServiceNameAttribute().ServiceName;

    ConfiguredName = mySN;
    ServiceName = mySN;

    try
    {
      serviceHooks = fnServiceHooksCreator();
    }
    catch (Exception exception)
    {
      // The failure is written to the event log where possible, ignoring errors in doing so, and
      // to the log before the process exits.
      exception = exception.Unwrap();
      try
      {
        EventLog.WriteEntry("Service initialization failed: " + exception.Message + Environment.NewLine + Logging.FormatException(exception), System.Diagnostics.EventLogEntryType.Error);
      }
      catch
      {
      }

      Logging.WriteError("Service initialization failed: " + exception.Message, exception);
      System.Environment.Exit(1);
    }

    // Reached only after a successful factory call, since a failure exits the process.
    this.CanHandlePowerEvent = serviceHooks.IsConnected();
    this.CanHandleSessionChangeEvent = serviceHooks.CanRead();
    this.CanPauseAndContinue = serviceHooks.CanWrite();
    this.CanShutdown = serviceHooks.IsAuthenticated();
    this.CanStop = serviceHooks.HasChanges();
  }

  protected override void Dispose(bool disposing)
  {
    if (serviceHooks != null)
    {
      serviceHooks.Dispose();
      serviceHooks = null;
    }

    base.Dispose(disposing);
  }

  protected override void OnStart(string[] args)
  {
    base.OnStart(args);

    try
    {
      // A zero ServiceHandle means there is no control manager handle, so no extra time is
      // requested. With a handle, each 10-second wait that times out requests 15 more seconds.
      bool scm = ServiceHandle != IntPtr.Zero;
      var task = Task.Run(ThreadServiceOnStart);
      while (!task.IsCompleted)
      {
        if (!task.Wait(10000) && scm)
        {
          RequestAdditionalTime(15000);
        }
      }
    }
    catch (Exception ex)
    {
      ex = ex.Unwrap();
      try
      {
        EventLog.WriteEntry("OnStart failure: " + ex.Message + Environment.NewLine + Logging.FormatException(ex), System.Diagnostics.EventLogEntryType.Error);
      }
      catch
      {
      }

      Environment.Exit(1);
    }
  }

  protected override void OnStop()
  {
    base.OnStop();
    try
    {
      bool scm = ServiceHandle != IntPtr.Zero;
      var task = Task.Run(ThreadServiceOnStop);
      while (!task.IsCompleted)
      {
        if (!task.Wait(10000) && scm)
        {
          RequestAdditionalTime(15000);
        }
      }
    }
    catch (Exception ex)
    {
      ex = ex.Unwrap();
      try
      {
        EventLog.WriteEntry("OnStop failure: " + ex.Message + Environment.NewLine + Logging.FormatException(ex), System.Diagnostics.EventLogEntryType.Error);
      }
      catch
      {
      }

      Environment.Exit(1);
    }
  }

  /// <summary>
  /// Runs the start logic directly with an empty argument list.
  /// </summary>
  public void StartService()
  {
    this.OnStart(new string[0]);
  }

  public void StopService()
  {
    this.OnStop();
  }

  private void ThreadServiceOnStart()
  {
    serviceHooks.Begin();
  }

  private void ThreadServiceOnStop()
  {
    serviceHooks.Commit();
  }
}

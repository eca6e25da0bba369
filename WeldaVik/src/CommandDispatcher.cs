/*
 * Chooses the program's run mode from command-line switches, which are looked up by name from
 * StringTable through the shared CommandLine singleton. The branches are checked in a fixed order
 * and only the first match runs. Those branches run the caller's commandAction, install the
 * Windows service, uninstall it, or host HostService in this process until a named event is
 * signalled, the fallback returns or a console line is read. With no recognised switch, the
 * process hands a HostService to ServiceBase.Run.
 */
using System;
using System.ServiceProcess;
using System.Configuration.Install;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.DMSXImport;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.Common.Expression;

public static class CommandDispatcher
{
    /// <summary>
    /// Caller's work for the first switch group; Dispatch invokes it directly and does not catch
    /// its exceptions.
    /// </summary>
    public delegate void CommandAction();
    /// <summary>
    /// Used only in the in-process hosting branch when no event name is given; it may be null, and
    /// then Dispatch waits for a console line instead.
    /// </summary>
    public delegate void FallbackAction();

    public static void Dispatch(SessionFactory sessionFactory, CommandAction commandAction, FallbackAction fallbackAction)
    {
        // If several switch groups are given, only this first matching branch runs, so the command
        // switches take precedence over install, uninstall and in-process hosting.
        if (Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(StringTable.Get(-1086265932)) || Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(StringTable.Get(-1086265924)) || Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(StringTable.Get(-1086266044)))
        {
            commandAction.Invoke();
        }
        else if (Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(StringTable.Get(-1086289516)) || Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(StringTable.Get(-1086289502)))
        {
            WindowsServiceInstaller.InstallService();
        }
        else if (Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(StringTable.Get(-1086266031)) || Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(StringTable.Get(-1086266015)))
        {
            WindowsServiceInstaller.UninstallService();
        }
        else if (Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(StringTable.Get(-1086266007)) || Singleton<CommandLine, CommandLine>.Instance.ParamSpecified(StringTable.Get(-1086265999)))
        {
            // The using block disposes the service even if the wait throws; StopService runs only
            // when the wait ends normally.
            using (var service = new HostService(sessionFactory))
            {
                service.StartService();

                // ValueSpecified requires the switch to carry a value, which is then used as the
                // name of a system-wide event.
                if (Singleton<CommandLine, CommandLine>.Instance.ValueSpecified(StringTable.Get(-1086265989)))
                {
                    // event signal for deactivation
                    var deactivateEvent = Singleton<CommandLine, CommandLine>.Instance[StringTable.Get(-1086265989)];

                    System.Threading.EventWaitHandle eventWaitDeactivated = null;

                    // Opens an event another process already created; if none exists yet, this
                    // process creates it (auto-reset, unsignalled), so the signalling side may
                    // start before or after this one.
                    try
                    {
                        eventWaitDeactivated = System.Threading.EventWaitHandle.OpenExisting(deactivateEvent);
                    }
                    catch (System.Threading.WaitHandleCannotBeOpenedException)
                    {
                        eventWaitDeactivated = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, deactivateEvent);
                    }

                    eventWaitDeactivated.WaitOne();
                }
                else if (fallbackAction != null)
                {
                    fallbackAction.Invoke();
                }
                else
                {
                    // Console.ReadLine returns null at end of input, so with redirected empty
                    // input the service stops at once.
                    Console.WriteLine(StringTable.Get(-1086266101));
                    Console.ReadLine();
                }

                service.StopService();
            }
        }
        else
        {
            Console.WriteLine("WELDAVIK");
            // ServiceBase.Run blocks until the service control manager stops the service.
            ServiceBase.Run(new HostService(sessionFactory));
        }
    }
}

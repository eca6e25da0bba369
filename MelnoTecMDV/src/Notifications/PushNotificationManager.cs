/*
 * Runs a background worker that, while notifications are enabled in the configuration, connects
 * over a named pipe to the notification center of the current Windows session and pushes the
 * notifications of each connected server and cloud connection to it, pass after pass. Start and
 * Stop create and end the worker, and the two configuration change handlers call them or wake the
 * worker. WakeUp cuts the current wait short. Each notification source hands back an opaque state
 * object, which is kept per connection and source in m_PluginState and given back on the next
 * pass. WakeUpIpc and CloseIpc send single requests to the same center on the caller's thread.
 */
using TorroNix.Dashboard;
using TorroNix.IPC;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System;
using System.Linq;

namespace TorroNix.Notifications
{
    class PushNotificationManager : Singleton<PushNotificationManager>
    {
        /// <summary>
        /// Worker running threadfunc; null while stopped, and Start uses that null as its "not
        /// running" test.
        /// </summary>
        Thread m_thread;

        /// <summary>
        /// Auto-reset, so one Set releases a single wait; a Set made while the worker is busy is
        /// kept, and the worker's next wait then returns at once.
        /// </summary>
        AutoResetEvent m_event = new AutoResetEvent(false);
        /// <summary>
        /// Checked by the worker at the top of the loop and before each wait; Stop sets it to end
        /// the loop.
        /// </summary>
        bool m_bStop;

        /// <summary>
        /// The outer key is the connection Uri and the inner key is the plugin name or the
        /// dashboard name. The value is whatever the source handed back through its ref parameter,
        /// given back unchanged on the next pass. Written by the worker and also by ResetToken.
        /// </summary>
        Dictionary<string, Dictionary<string, object>> m_PluginState = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Subscribes to the two settings for the lifetime of the singleton; the worker itself is
        /// started only by Start.
        /// </summary>
        public PushNotificationManager()
        {
            Singleton<ConfigManager>.Instance.General.ShowNotifications.PropertyChanged += ShowNotificationsPropertyChanged;
            Singleton<ConfigManager>.Instance.General.NotificationInterval.PropertyChanged += NotificationIntervalPropertyChanged;            
        }

        /// <summary>
        /// Follows the setting: switching it on starts the worker, and switching it off stops and
        /// joins the worker on the thread that raised the change.
        /// </summary>
        private void ShowNotificationsPropertyChanged(object a, PropertyChangedEventArgs b)
        {
            if (Singleton<ConfigManager>.Instance.General.ShowNotifications.Value)
            {
                Start();
            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// Does nothing if a worker already exists or the setting is off. The worker is a
        /// background thread, so it does not keep the process alive.
        /// </summary>
        public void Start()
        {
            if (m_thread != null)
            {
                return;
            }

            if (!Singleton<ConfigManager>.Instance.General.ShowNotifications.Value)
            {
                return;
            }

            m_bStop = false;
            m_thread = new Thread(threadfunc);
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        /// <summary>
        /// Sets the stop flag, wakes the worker out of its wait and gives it up to 10 seconds
        /// (10000 ms) to leave the loop before aborting it. m_thread is cleared in every case, so a
        /// later Start creates a new worker.
        /// </summary>
        public void Stop()
        {
            m_bStop = true;

            if (m_thread != null)
            {
                if (m_thread.IsAlive)
                {
                    m_event.Set();

                    if (!m_thread.Join(10000))
                    {
                        m_thread.Abort();
                    }
                }
            } 

            m_thread = null;
        }

        /// <summary>
        /// Ends the worker's current wait early, so the next pass runs now instead of after the
        /// interval.
        /// </summary>
        public void WakeUp()
        {
            m_event.Set();
        }

        /// <summary>
        /// Returns null when the messenger's named mutex does not exist, which is taken to mean the
        /// notification center is not running. OpenExisting throws in that case, so the empty catch
        /// is the normal "absent" path. Otherwise it builds a channel without transport security.
        /// Creating the channel does not contact the center, so connection errors surface on the
        /// first call.
        /// </summary>
        private IIPCNotificationService GetService()
        {
            bool bFound = false;
            try
            {
                using (Mutex.OpenExisting(IPCGlobals.MutexNameMessenger))
                {
                    bFound = true;
                }
            }
            catch
            {
                //Not existing
            }
            if (!bFound)
            {
                return null;
            }
            try
            {
                // The notification center's endpoint in this Windows session (Program.RunAsNotificationCenter
                // opens it), so each session reaches its own center rather than another user's.
                string httpPath = IPCGlobals.PipeName_NotificationInterface1 + "_NotifyGui_Session" + Process.GetCurrentProcess().SessionId + AppMetaData.IpcMutexID;
                var netNamedPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                IPCGlobals.SetupBindingLimits(netNamedPipeBinding, false);
                return ChannelFactory<IIPCNotificationService>.CreateChannel(netNamedPipeBinding, new EndpointAddress(httpPath));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return null;
            }
        }

        /// <summary>
        /// Sends one WakeUp request on the caller's thread and does nothing when the center is not
        /// running. Errors are logged, and the channel is closed in every case.
        /// </summary>
        public void WakeUpIpc()
        {
            IIPCNotificationService service = null;
            try
            {
                service = GetService();
                if (service != null)
                {
                    service.WakeUp(new WakeUpRequest());
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            finally
            {
                CloseChannel(service);
            }
        }

        /// <summary>
        /// Accepts null and returns. A faulted channel is aborted because Close throws on it. If
        /// Close fails for any other reason, the channel is aborted so it is not left open.
        /// </summary>
        private static void CloseChannel(IIPCNotificationService service)
        {
            var channel = service as ICommunicationObject;
            if (channel == null)
            {
                return;
            }
            try
            {
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
            catch
            {
                channel.Abort();
            }
        }

        /// <summary>
        /// Asks the center to close, using the same one-shot pattern as WakeUpIpc.
        /// </summary>
        public void CloseIpc()
        {
            IIPCNotificationService service = null;
            try
            {
                service = GetService();
                if (service != null)
                {
                    service.Close(new CloseRequest());
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            finally
            {
                CloseChannel(service);
            }
        }

        /// <summary>
        /// Drops the stored source state of a connection whose notifications are off, so its
        /// sources start again from null state when notifications are turned back on.
        /// </summary>
        public void ResetToken(SystemConnection conn)
        {
            if (!conn.ShowNotifications)
            {
                m_PluginState.Remove(conn.Uri);
            }
        }

        /// <summary>
        /// Each pass gets a channel, or waits up to 15 s (15 * 1000 ms) if the center is absent.
        /// Otherwise it negotiates API version 1, pushes one request per connected connection,
        /// closes the channel and waits for the configured interval or a WakeUp. Exceptions are
        /// caught per connection, per pass and per loop turn, so one failing connection or pass
        /// does not end the worker.
        /// </summary>
        void threadfunc()
        {
            bool pluginHasChanges = false;

            while (m_bStop == false)
            {
                try
                {
                    var service = GetService();

                    if (service == null)
                    {
                        if (m_bStop)
                        {
                            break;
                        }
                        // Retry wait; WakeUp or Stop ends it early.
                        m_event.WaitOne(15 * 1000);
                    }
                    else
                    {
                        try
                        {
                            // Min and max are both 1, so only version 1 is requested; any result
                            // other than Ok skips the whole pass.
                            var result = service.Initialize(new InitializeRequest() { MinAPIVersion = 1, MaxAPIVersion = 1 });
                            if (result != null && result.Type == RequestResultType.Ok)
                            {
                                // Union removes connections that compare equal across both lists,
                                // so such a connection gets a single push per pass.
                                foreach (var conn in ConnectionManager.GetServers().Union(ConnectionManager.GetCloudConnections()))
                                {
                                    // Disabled connections also lose their state here, so turning
                                    // them back on starts their sources from null state.
                                    if (!conn.ShowNotifications)
                                    {
                                        m_PluginState.Remove(conn.Uri);
                                        continue;
                                    }

                                    try
                                    {
                                        // Connections that are not connected are skipped but keep
                                        // their stored state.
                                        if (conn.Connected)
                                        {
                                            try
                                            {
                                                if (!m_PluginState.ContainsKey(conn.Uri))
                                                {
                                                    m_PluginState[conn.Uri] = new Dictionary<string, object>();
                                                }

                                                var dict = m_PluginState[conn.Uri];

                                                var requestPlugins = new List<IPCNotificationsWithPlugin>();

                                                // The dashboard is treated as a source only when the
                                                // connection's permissions include it; its state is
                                                // stored under DASHBOARD_PLUGIN_NAME, like a
                                                // plugin's.
                                                if (conn.Configuration.Permissions.Contains(DMSConnection.DASHBOARD))
                                                {
                                                    // state stays null when nothing is stored yet, and
                                                    // the source receives that null on its first call.
                                                    dict.TryGetValue(DashboardNotifications.DASHBOARD_PLUGIN_NAME, out object state);

                                                    var notifications = DashboardNotifications.GetNotifications(conn, ref state, out bool hasChanges);

                                                    requestPlugins.Add(new IPCNotificationsWithPlugin()
                                                    {
                                                        PluginName = DashboardNotifications.DASHBOARD_PLUGIN_NAME,
                                                        HasChanged = hasChanges,
                                                        Notifications = IPCTypeMapping.MapTo<IEnumerable<IConnectionNotification>, IPCNotification[]>(notifications)
                                                    });

                                                    dict[DashboardNotifications.DASHBOARD_PLUGIN_NAME] = state;
                                                }

                                                // Each plugin gets back the state it returned on the
                                                // last pass (null the first time) and returns the
                                                // state to keep. That state is stored before the
                                                // next plugin runs. If a plugin throws, the stored
                                                // states of the plugins before it are already
                                                // updated, but no request is sent for this
                                                // connection on this pass.
                                                foreach (var plugin in conn.Plugins)
                                                {
                                                    object state;
                                                    if (!dict.ContainsKey(plugin.Name))
                                                    {
                                                        state = null;
                                                    }
                                                    else
                                                    {
                                                        state = dict[plugin.Name];
                                                    }

                                                    var notifications = plugin.Addon.GetNotifications(ref state, out pluginHasChanges);

                                                    requestPlugins.Add(new IPCNotificationsWithPlugin()
                                                    {
                                                        PluginName = plugin.Name,
                                                        HasChanged = pluginHasChanges,
                                                        Notifications = IPCTypeMapping.MapTo<IEnumerable<IConnectionNotification>, IPCNotification[]>(notifications)
                                                    });

                                                    dict[plugin.Name] = state;
                                                }

                                                // One request per connection carries every source's
                                                // notifications together with its HasChanged flag.
                                                var request = new PushNotificationsRequest();
                                                request.ConnectionUri = conn.ConnectionUri.ToString();
                                                request.Notifications = requestPlugins.ToArray();
                                                service.PushNotifications(request);

                                                if (result.Type != RequestResultType.Ok)
                                                {
                                                    m_PluginState.Remove(conn.Uri);
                                                }
                                            }
                                            catch (Exception bex)
                                            {
                                                Logging.WriteException(bex);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.WriteException(ex);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                        }
                        finally
                        {
                            // The channel is closed after every pass, and a new one is opened on
                            // the next.
                            CloseChannel(service);
                        }
                        if (m_bStop)
                        {
                            break;
                        }
                        // Waits for the configured interval; for example, an interval of 2 minutes
                        // gives WaitOne(120000). A WakeUp, a change of the interval or Stop ends
                        // the wait early.
                        m_event.WaitOne((int)Singleton<ConfigManager>.Instance.General.NotificationInterval.Value.TotalMilliseconds);
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Wakes the worker so that it runs a pass now and then waits with the new interval.
        /// </summary>
        private void NotificationIntervalPropertyChanged(object a, PropertyChangedEventArgs b)
        {
            WakeUp();
        }
    }
}

/*
 * Connects a plugin-side bridge to a DMS connection so that the callback handler receives
 * connection events and actions arrive as serialized requests. The constructor builds a private
 * connection object by reflection, hooks its events and registers the instance in a static
 * registry keyed by the system connection id. Each event is turned into a type string plus
 * serialized content and passed to the handler. Incoming actions return a serialized value or a
 * serialized exception. Dispose releases held locks, unhooks events and leaves the registry;
 * disconnecting happens only for the last instance of an id whose shared entry has its disconnect
 * flag set, and only when KeepConnected is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.SME.GUI.Progress;
using ItemNotificationEventArgs = MelnoTec.DMS.App.Connect.ItemNotificationEventArgs;
using SessionLostEventArgs = MelnoTec.DMS.App.Connect.SessionLostEventArgs;
using CustomNotificationEventArgs = MelnoTec.DMS.App.Connect.CustomNotificationEventArgs;
using EntryLock = MelnoTec.DMS.App.Connect.EntryLock;

namespace TorroNix
{
    partial class ConnectionDispatch: IDisposable
    {
        /// <summary>
        /// Supplies the id used as the key into sharedConnections, both when registering in the
        /// constructor and when leaving in Dispose.
        /// </summary>
        private SystemConnection systemConnection;
        private Connection connection;
        private PluginBridge bridge;
        private IConnectionCallbackHandler connectionCallback;
        private bool disposed; 
        private bool keepConnected;
        /// <summary>
        /// A fresh GUID string per instance, so two dispatches on the same connection id still have
        /// distinct handles.
        /// </summary>
        private string handle = Guid.NewGuid().ToString();
        /// <summary>
        /// Locks held by this dispatch, keyed by string; Dispose disposes every value and clears
        /// the map under a lock on the dictionary itself.
        /// </summary>
        private Dictionary<string, EntryLock> acquiredLocks = new Dictionary<string, EntryLock>();

        /// <summary>
        /// The parameter named connection hides the field of the same name, which is why the field
        /// is written through this.connection.
        /// </summary>
        public ConnectionDispatch(PluginBridge parent, SystemConnection connection, IConnectionCallbackHandler callbackHandler)
        {
            connectionCallback = callbackHandler;
            bridge = parent;
            systemConnection = connection;
            this.connection = CreateConnection(connection.ContentConnection);
            // Events are hooked only when a handler exists, because without one every
            // RaiseCallback call would do nothing.
            if (callbackHandler != null)
            {
                this.connection.ConnectionStatusChanged += OnConnectionStatusChanged;
                this.connection.SessionLost += OnSessionLost;
                this.connection.ItemAdded += OnItemAdded;
                this.connection.ItemChanged += OnItemChanged;
                this.connection.ItemCredentialsChanged += OnItemCredentialsChanged;
                this.connection.ItemLockChanged += OnItemLockChanged;
                this.connection.ItemRemoved += OnItemRemoved;
                this.connection.SecondFactorRequired += OnSecondFactorRequired;
                this.connection.CustomNotification += OnCustomNotification;
            }
            // Registration runs under a lock on the static map because instances for the same id
            // can be created and disposed from different threads; the first instance for an id
            // creates its SharedConnection entry.
            lock (sharedConnections)
            {
                if (!sharedConnections.ContainsKey(connection.Id))
                {
                    sharedConnections[connection.Id] = new SharedConnection();
                }
                sharedConnections[connection.Id].GetDispatches().Add(this);
            }
        }

        /// <summary>
        /// Static registry of live dispatches per SystemConnection.Id, shared by all instances;
        /// every read and write in this class happens inside lock (sharedConnections).
        /// </summary>
        private static Dictionary<string, SharedConnection> sharedConnections = new Dictionary<string, SharedConnection>();

        /// <summary>
        /// Serializes content with ConnectAPI and sends it with the type string; it does nothing
        /// when there is no handler, and any exception from serializing or from the handler is
        /// logged and swallowed so event sources never see it.
        /// </summary>
        private void RaiseCallback(string type, object content)
        {
            try
            {
                if (connectionCallback != null)
                {
                    connectionCallback.Callback(new CallbackRequest()
                    {
                        Type = type,
                        SerializedContent = ConnectAPI.Serialize(content)
                    });
                }
            }
            catch (Exception exc)
            {
                Logging.WriteException(exc);
            }
        }

        /// <summary>
        /// Like the void form, but it deserializes the handler's SerializedResult into T; it
        /// returns default(T) when there is no handler or when any step throws, so callers cannot
        /// tell a failure from a real default value.
        /// </summary>
        private T RaiseCallback<T>(string type, object content)
        {
            try
            {
                if (connectionCallback != null)
                {
                    return ConnectAPI.Deserialize<T>(connectionCallback.Callback(new CallbackRequest()
                    {
                        Type = type,
                        SerializedContent = ConnectAPI.Serialize(content)
                    }).SerializedResult);
                }
            }
            catch (Exception exc)
            {
                Logging.WriteException(exc);
            }
            return default;
        }

        private void OnSessionLost(object sender, SessionLostEventArgs e)
        {
            RaiseCallback("EventSessionLost", new SerializedSessionLostEventArgs()
            {
                ByDisconnect = e.ByDisconnect,
                Message = e.Message
            });
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing; with disposing false only the flag is
        /// set and managed resources are left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Held entry locks are released first, before the connection they belong to is
                    // disposed further down.
                    lock (acquiredLocks)
                    {
                        foreach(EntryLock entryLock in acquiredLocks.Values)
                        {
                            entryLock.Dispose();
                        }
                        acquiredLocks.Clear();
                    }
                    if (connection != null)
                    {
                        connection.ConnectionStatusChanged -= OnConnectionStatusChanged;
                        connection.SessionLost -= OnSessionLost;
                        connection.ItemAdded -= OnItemAdded;
                        connection.ItemChanged -= OnItemChanged;
                        connection.ItemCredentialsChanged -= OnItemCredentialsChanged;
                        connection.ItemLockChanged -= OnItemLockChanged;
                        connection.ItemRemoved -= OnItemRemoved;
                        connection.SecondFactorRequired -= OnSecondFactorRequired;
                        connection.CustomNotification -= OnCustomNotification;
                        bool doDisconnect = false;
                        // Leaving the registry and checking whether the list is empty happen under
                        // one lock, so only the instance that removes the last entry reads the
                        // disconnect flag.
                        lock (sharedConnections)
                        {
                            var dispatch = sharedConnections[systemConnection.Id];
                            dispatch.GetDispatches().Remove(this);
                            if (dispatch.GetDispatches().Count == 0)
                            {
                                sharedConnections.Remove(systemConnection.Id);
                                doDisconnect = dispatch.ShouldDisconnect();
                            }
                        }
                        // Disconnect runs only for the last dispatch of the id, when the shared
                        // flag is set and this instance is not KeepConnected; any error it throws
                        // is ignored so that Dispose still reaches connection.Dispose.
                        if (doDisconnect && !KeepConnected)
                        {
                            try
                            {
                                connection.Disconnect();
                            }
                            catch { }
                        }
                        connection.Dispose();
                    }
                    connection = null;
                }
                disposed = true;
            }
        }

        private void OnConnectionStatusChanged(object sender, EventArgs e)
        {
            RaiseCallback("EventConnectionStatusChanged", null);
        }

        /// <summary>
        /// When true, this instance never calls Disconnect on release, even as the last one for its
        /// id, but its connection object is still disposed.
        /// </summary>
        public bool KeepConnected { get => keepConnected; set => keepConnected = value; }

        public void Dispose()
        {
            Dispose(true);
        }

        private void OnItemRemoved(object sender, ItemNotificationEventArgs e)
        {
            RaiseCallback("EventItemRemoved", ToNotification(e));
        }

        private void OnItemLockChanged(object sender, ItemNotificationEventArgs e)
        {
            RaiseCallback("EventItemLockChanged", ToNotification(e));
        }

        private void OnItemCredentialsChanged(object sender, ItemNotificationEventArgs e)
        {
            RaiseCallback("EventItemCredentialsChanged", ToNotification(e));
        }

        private void OnItemChanged(object sender, ItemNotificationEventArgs e)
        {
            RaiseCallback("EventItemChanged", ToNotification(e));
        }

        private void OnItemAdded(object sender, ItemNotificationEventArgs e)
        {
            RaiseCallback("EventItemAdded", ToNotification(e));
        }

        private void OnCustomNotification(object sender, CustomNotificationEventArgs e)
        {
            // Data is copied into a new key/value dictionary so the serialized payload carries
            // plain pairs rather than the event's own collection.
            RaiseCallback("EventCustomNotification", new SerializedCustomNotificationEventArgs
            {
                Source = e.Source,
                Name = e.Name,
                Data = e.Data.ToDictionary((kv) => kv.Key, (kv) => kv.Value)
            });
        }
        public SystemConnection Connection { get => systemConnection; }
        public string Handle { get => handle; }

        /// <summary>
        /// Runs the request through DispatchAction and returns either its serialized return value
        /// (with Data filled through the out argument) or a SerializedException whose Type and
        /// serialized parameters the caller can rebuild.
        /// </summary>
        public ConnectionActionResult ConnectionAction(ConnectionActionRequest request)
        {
            var result = new ConnectionActionResult();
            try
            {
                result.SerializedReturn = DispatchAction(request, out result.Data);
            }
            catch (LoginException lex)
            {
                // A login failure carries four parameters, adding SecondFactorKey to the type,
                // code and message a connection failure carries.
                result.Exception = new SerializedException()
                {
                    Type = "LoginException",
                    SerializedParameters = SerializeParameters(new object[] { lex.Type, lex.Code, lex.Message, lex.SecondFactorKey }),
                };
            }
            catch (ConnectionException cex)
            {
                result.Exception = new SerializedException()
                {
                    Type = "ConnectionException",
                    SerializedParameters = SerializeParameters(new object[] { cex.Type, cex.Code, cex.Message }),
                };

            }
            catch (Exception generalException)
            {
                // Any other exception is logged and sent as a ConnectionException of type Internal
                // with code -101 and the original message.
                Logging.WriteException(generalException);
                result.Exception = new SerializedException()
                {
                    Type = "ConnectionException",
                    SerializedParameters = SerializeParameters(new object[] { ExceptionErrorType.Internal, -101L, generalException.Message })
                };
            }
            return result;
        }

        /// <summary>
        /// Runs func inside a hidden modal form so that whatever it shows is modal to the given
        /// window; when that window needs invoking, the whole body is marshalled to its thread
        /// through window.Invoke.
        /// </summary>
        private T RunInModalWindow<T>(IParentWindow window, Func<IParentWindow, T> func)
        {
            Func<T> f = () =>
            {
                IntPtr pid = IntPtr.Zero;
                if (window != null)
                {
                    // Prefers an enabled popup owned by the window, so a dialog already open over
                    // it becomes the owner; when that lookup returns zero, the window handle
                    // itself is used.
                    pid = Win32.GetWindow(window.Handle, Win32.GetWindowCmd.GW_ENABLEDPOPUP);
                    if (pid == IntPtr.Zero)
                    {
                        pid = window.Handle;
                    }
                }
                T result = default;
                // The form is borderless, kept off the taskbar, fully transparent and shrunk to
                // zero size on Load, so only what func opens can be seen.
                var form = new System.Windows.Forms.Form();
                form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                form.ShowInTaskbar = false;
                form.Size = new System.Drawing.Size(1, 1);
                form.Opacity = 0;
                form.Load += (_, __) =>
                {
                    form.Size = new System.Drawing.Size(0, 0);
                };
                // func runs once the modal form is shown; setting DialogResult in finally closes
                // the form even if func throws, so ShowDialog returns in both cases.
                form.Shown += (_, __) =>
                {
                    try
                    {
                        result = func(new FormsParentWindow(form, false));
                    }
                    finally
                    {
                        form.DialogResult = System.Windows.Forms.DialogResult.OK;
                    }
                };
                // With an owner handle the form is centred on it and owned by it; without one it
                // is shown centred on the screen with no owner.
                if (pid != IntPtr.Zero)
                {
                    form.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    form.ShowDialog(Helper.ToWindow(pid));
                }
                else
                {
                    form.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    form.ShowDialog();
                }
                return result;
            };
            if (window?.InvokeRequired ?? false)
            {
                return window.Invoke(f);
            }
            return f();
        }
        /// <summary>
        /// Each shorter InvokeAction pads its type list to five with Unused and drops the extra
        /// arguments, so all arities share one path through the five-argument form.
        /// </summary>
        private string InvokeAction<T1>(string[] parameters, Action<T1> action)
        {
            return InvokeAction<T1, Unused, Unused, Unused, Unused>(parameters, (p1, _, __, ___, ____) =>
            {
                action(p1);
            });
        }
        private string InvokeAction<T1, T2>(string[] parameters, Action<T1, T2> action)
        {
            return InvokeAction<T1, T2, Unused, Unused, Unused>(parameters, (p1, p2, _, __, ___) =>
            {
                action(p1, p2);
            });
        }
        private string InvokeAction<T1, T2, T3>(string[] parameters, Action<T1, T2, T3> action)
        {
            return InvokeAction<T1, T2, T3, Unused, Unused>(parameters, (p1, p2, p3, _, __) =>
            {
                action(p1, p2, p3);
            });
        }
        private string InvokeAction<T1, T2, T3, T4>(string[] parameters, Action<T1, T2, T3, T4> action)
        {
            return InvokeAction<T1, T2, T3, T4, Unused>(parameters, (p1, p2, p3, p4, _) =>
            {
                action(p1, p2, p3, p4);
            });
        }
        /// <summary>
        /// An action is turned into a function that returns null, so actions and functions go
        /// through the same InvokeFunction code.
        /// </summary>
        private string InvokeAction<T1, T2, T3, T4, T5>(string[] parameters, Action<T1, T2, T3, T4, T5> action)
        {
            return InvokeFunction<T1, T2, T3, T4, T5>(parameters, (p1, p2, p3, p4, p5) =>
            {
                action(p1, p2, p3, p4, p5);
                return null;
            });
        }

        /// <summary>
        /// The zero- and one-argument forms pass func's result through ConnectAPI.Serialize; the
        /// two- to four-argument forms pass func's object result on as it is.
        /// </summary>
        private string InvokeFunction(string[] parameters, Func<object> func)
        {
            return InvokeFunction<Unused, Unused, Unused, Unused, Unused>(parameters, (_, __, ___, ____, _____) => ConnectAPI.Serialize(func()));
        }
        private string InvokeFunction<T1>(string[] parameters, Func<T1, object> func)
        {
            return InvokeFunction<T1, Unused, Unused, Unused, Unused>(parameters, (p1, _, __, ___, ____) => ConnectAPI.Serialize(func(p1)));
        }
        private string InvokeFunction<T1, T2>(string[] parameters, Func<T1, T2, object> func)
        {
            return InvokeFunction<T1, T2, Unused, Unused, Unused>(parameters, (p1, p2, _, __, ___) => func(p1, p2));
        }
        private string InvokeFunction<T1, T2, T3>(string[] parameters, Func<T1, T2, T3, object> func)
        {
            return InvokeFunction<T1, T2, T3, Unused, Unused>(parameters, (p1, p2, p3, _, __) => func(p1, p2, p3));
        }
        private string InvokeFunction<T1, T2, T3, T4>(string[] parameters, Func<T1, T2, T3, T4, object> func)
        {
            return InvokeFunction<T1, T2, T3, T4, Unused>(parameters, (p1, p2, p3, p4, _) => func(p1, p2, p3, p4));
        }

        /// <summary>
        /// Unused slots return default without touching the array, so a one-argument call never
        /// reads index 1 to 4.
        /// </summary>
        private T GetParameter<T>(string[] parameters, int index)
        {
            if (typeof(T) == typeof(Unused))
            {
                return default;
            }
            // A request with too few parameters is treated as coming from an older client: for
            // example, a length of 2 with index 2 throws ConnectionException
            // ApplicationIsOutOfDate with code -103.
            if (parameters.Length <= index)
            {
                throw new ConnectionException(ExceptionErrorType.ApplicationIsOutOfDate, -103L, "ANE_INVALID_CLIENT_VERSION");
            }
            return ConnectAPI.Deserialize<T>(parameters[index]);
        }

        /// <summary>
        /// Finds a class by name in the assembly that defines Connection, then picks a constructor
        /// taking exactly a DMSConnection and a bool, public or not, and calls it with true.
        /// </summary>
        private static Connection CreateConnection(DMSConnection dmsConnection)
        {
            Type type = typeof(Connection).Assembly.GetType("MelnoTec.DMS.App.Connect.DirectConnection");
            // When the type or a matching constructor is not found, a general Exception with a
            // translated message is thrown, so the constructor of this class fails as well.
            if (type == null)
            {
                throw new Exception(tr.@_("Type descriptor missing"));
            }
            ConstructorInfo constructor = type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(c =>
            {
                var parameters = c.GetParameters();
                if (parameters.Length != 2)
                {
                    return false;
                }
                if (parameters[0].ParameterType != typeof(DMSConnection))
                {
                    return false;
                }
                if (parameters[1].ParameterType != typeof(bool))
                {
                    return false;
                }
                return true;
            });
            if (constructor == null)
            {
                throw new Exception(tr.@_("Constructor descriptor missing"));
            }
            return (Connection)constructor.Invoke(new object[] { dmsConnection, true });
        }

        /// <summary>
        /// Serializes each value on its own and keeps the order, so the receiver can map the
        /// strings back by position.
        /// </summary>
        private string[] SerializeParameters(object[] values)
        {
            return values.Select(ConnectAPI.Serialize).ToArray();
        }
        private Dictionary<string, string> ConvertEntry(EntryNotifcation entry)
        {
            return EntryToDictionary(entry);
        }

        /// <summary>
        /// Keeps ParentId and turns each entry into a string dictionary, giving an API-side
        /// notification that can be serialized.
        /// </summary>
        private object ToNotification(ItemNotificationEventArgs e)
        {
            return new MelnoTec.DMS.ClientPlugin.API.ItemNotificationEventArgs()
            {
                ParentId = e.ParentId,
                Entries = e.Entries.Select(ConvertEntry).ToArray()
            };
        }

        /// <summary>
        /// Copies each key with its value through the indexer; a key the entry lists twice ends
        /// with its last value rather than throwing.
        /// </summary>
        private Dictionary<string, string> EntryToDictionary(EntryNotifcation entry)
        {
            var dic = new Dictionary<string, string>();
            foreach (var key in entry.Keys)
            {
                dic[key] = entry[key];
            }
            return dic;
        }

        /// <summary>
        /// Marker type for unused generic slots; GetParameter checks for it and returns default
        /// without reading any parameter.
        /// </summary>
        private sealed class Unused
        {
            public Unused()
            {
            }
        }

        /// <summary>
        /// Per-id record of the dispatches sharing one system connection, plus the flag read when
        /// the last of them is disposed; every access in this class is made while holding the lock
        /// on sharedConnections.
        /// </summary>
        private sealed class SharedConnection
        {
            private bool disconnectOnRelease;

            private readonly List<ConnectionDispatch> dispatches = new List<ConnectionDispatch>();

            public SharedConnection()
            {
            }

            public bool ShouldDisconnect()
            {
                return disconnectOnRelease;
            }

            public void SetShouldDisconnect(bool value)
            {
                disconnectOnRelease = value;
            }

            /// <summary>
            /// Returns the live list rather than a copy, so callers change the registry directly
            /// and must hold the lock on sharedConnections while doing so.
            /// </summary>
            public List<ConnectionDispatch> GetDispatches()
            {
                return dispatches;
            }
        }
    }
}

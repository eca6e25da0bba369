/*
 * Hosts a WPF WebView2 control for a window: it creates the browser environment under the
 * configured path, then, once the core is ready, exposes a JSBridge to page script, trims the
 * context menu, applies settings and sends the page's console output to the application log. The
 * constructor subscribes to CoreWebView2InitializationCompleted before starting InitializeAsync,
 * so the ready event is raised from that handler, and GetInitializationTask lets callers await the
 * same start-up. Same-host pop-ups open in PositionAwareWebWindow instances whose core is handed
 * back to the page. A 404 on the start address raises the not-found event, and unloading blanks
 * the view and disposes it later.
 */
using AppWindows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.BAF;
using MelnoTec.DMS.ClientPlugin.BAF.Bridge;
using MelnoTec.DMS.ClientPlugin.BAF.Models;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

internal sealed class WebViewHost
{
    private readonly ConnectionAddon _connectionAddon;
    private WebView2 _webView;
    private FrameworkElement _parentControl;
    private EventHandler _coreInitializedCompleted;
    private EventHandler _signInFailed;
    private readonly Task _initializedTask;

    /// <summary>
    /// Win32 P/Invoke declaration for reading a value from an INI file, with Unicode strings.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
    public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

    /// <summary>
    /// The view and parent control are kept in fields and used by every handler below; the parent's
    /// DataContext decides the bridge's application id, the permission origin check, pop-up
    /// parenting and 404 detection.
    /// </summary>
    public WebViewHost(ConnectionAddon connectionAddon, WebView2 webView, FrameworkElement parentControl)
    {
        _connectionAddon = connectionAddon;
        _webView = webView;
        _parentControl = parentControl;
        _parentControl.Unloaded += Unloaded;
        // Subscribed before InitializeAsync starts so that the completion raised by
        // EnsureCoreWebView2Async is not missed.
        _webView.CoreWebView2InitializationCompleted += (s, e) =>
        {
            if (_webView.CoreWebView2 != null)
            {
                var appId = string.Empty;

                // A DataContext that is not an IHostedViewModel leaves the bridge with an empty
                // application id.
                var wnd = _parentControl.DataContext as IHostedViewModel;
                if (wnd != null)
                {
                    appId = wnd.ApplicationId;
                }
                var baf = new JSBridge(_connectionAddon, _parentControl, _webView.CoreWebView2, appId);
                // Page script reaches this object as the host object named "baf".
                _webView.CoreWebView2.AddHostObjectToScript("baf", baf);
                _webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
                _webView.CoreWebView2.ContextMenuRequested += (x, y) =>
                {
                    var menuItems = y.MenuItems;
                    var contextKind = y.ContextMenuTarget.Kind;
                    var inspectSeperatorFound = false;
                    if (contextKind == CoreWebView2ContextMenuTargetKind.SelectedText || contextKind == CoreWebView2ContextMenuTargetKind.Page)
                    {
                        // Walks from the end so RemoveAt does not shift items not yet visited.
                        // Items not in _allowedMenuItems are removed; once an allowed item has
                        // been kept, separators before it are kept too. Separators after the last
                        // allowed item are removed, so the menu does not end in a separator.
                        for (int i = menuItems.Count - 1; i >= 0; i--)
                        {
                            if (menuItems[i].Kind == CoreWebView2ContextMenuItemKind.Separator && inspectSeperatorFound)
                            {
                                continue;
                            }
                            else
                            {
                                if (!_allowedMenuItems.Contains(menuItems[i].Name))
                                {
                                    menuItems.RemoveAt(i);
                                }
                                else
                                {
                                    inspectSeperatorFound = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Links, images, media and other targets get no context menu at all.
                        menuItems.Clear();
                    }
                };
                // Ready subscribers run before the DevTools, zoom and status bar settings below
                // are applied.
                _coreInitializedCompleted?.Invoke(this, EventArgs.Empty);


                _webView.CoreWebView2.Settings.AreDevToolsEnabled = IsDevToolEnabled();
                _webView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
                _webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                _webView.CoreWebView2.Settings.IsZoomControlEnabled = false;

                // Console events must be enabled over the DevTools protocol before
                // Console.messageAdded delivers anything.
                _webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Console.Enable", StringResolver.GetString(-1710205021));
                _webView.CoreWebView2.GetDevToolsProtocolEventReceiver("Console.messageAdded").DevToolsProtocolEventReceived += ConsoleDevToolsProtocolEventReceived;

            }
        };


        _webView.KeyDown += ProcessKeyDown;
        _initializedTask = InitializeAsync();
    }

    /// <summary>
    /// Typed as IEnumerable, but Contains is served by the HashSet, so each lookup by menu item
    /// name is a hash lookup.
    /// </summary>
    private static IEnumerable<string> _allowedMenuItems = new HashSet<string>
    {
        StringResolver.GetString(-1710205030),
        StringResolver.GetString(-1710205043),
        StringResolver.GetString(-1710205049),
        StringResolver.GetString(-1710205072)
    };

    /// <summary>
    /// Console messages whose URL matches any of these patterns are not logged; see IsValidUri.
    /// </summary>
    private static Regex[] _traceUriRegex =
    [
        new Regex(StringResolver.GetString(-1710205076), RegexOptions.Compiled)
    ];

    /// <summary>
    /// Adds a handler raised once the core has finished initializing. A handler added after that
    /// point is not called for the earlier completion.
    /// </summary>
    public void AddViewReady(EventHandler completed)
    {
        _coreInitializedCompleted += completed;
    }

    public void RemoveViewReady(EventHandler completed)
    {
        _coreInitializedCompleted -= completed;
    }

    /// <summary>
    /// Adds a handler raised when the window's start address answers with 404; see
    /// Loaded404Workaround.
    /// </summary>
    public void AddNotFound(EventHandler signInFailed)
    {
        _signInFailed += signInFailed;
    }

    public void RemoveNotFound(EventHandler signInFailed)
    {
        _signInFailed -= signInFailed;
    }

    /// <summary>
    /// Navigates to about:blank at once, but disposes only after ten seconds at application-idle
    /// priority. The local copy lets the delayed dispose act on this view after the field is
    /// cleared. Any exception here is swallowed.
    /// </summary>
    private void Unloaded(object sender, RoutedEventArgs e)
    {
        try
        {
            if (_webView != null)
            {
                var webView = _webView;
                async Task UnloadAsync()
                {
                    //Wait before destroying webview2.
                    //Destroying causes webview2 to throw a native exception on unload when the webview2 has a popup and the application window is about to exit.
                    await Task.Delay(10000);
                    webView.Dispose();
                }

                _webView.Source = new Uri("about:blank");
                _ = webView.Dispatcher.InvokeAsync(UnloadAsync, DispatcherPriority.ApplicationIdle);
                // After this, the field is null for the rest of the host's life.
                _webView = null;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the task started in the constructor; NewWindow awaits a pop-up's task before taking
    /// its core.
    /// </summary>
    public Task GetInitializationTask()
    {
        return _initializedTask;
    }

    /// <summary>
    /// Uses the configured path as the user data folder, so every view built from the same
    /// configuration shares cookies and cache.
    /// </summary>
    private async Task InitializeAsync()
    {
        string cfgPath = MelveVoHolder.GetMelveVo().GetConfigPath();
        CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, cfgPath, null);

        await _webView.EnsureCoreWebView2Async(env);
        // These handlers attach only after EnsureCoreWebView2Async returns, when the core exists.
        _webView.CoreWebView2.WebResourceResponseReceived += Loaded404Workaround;
        _webView.CoreWebView2.NewWindowRequested += NewWindow;
        _webView.CoreWebView2.PermissionRequested += (a, e) =>
        {
            // Only camera, window management, clipboard read and file read/write requests are
            // granted automatically, and only when IsTrustedOrigin holds. Any other request stays
            // unhandled.
            if ((e.PermissionKind == CoreWebView2PermissionKind.Camera
            || e.PermissionKind == CoreWebView2PermissionKind.WindowManagement
            || e.PermissionKind == CoreWebView2PermissionKind.ClipboardRead
            || e.PermissionKind == CoreWebView2PermissionKind.FileReadWrite)
            && IsTrustedOrigin(e.Uri))
            {
                e.State = CoreWebView2PermissionState.Allow;
                e.Handled = true;
            }
        };

        // SourceURI is bound only after the core is ready, so no navigation starts on a default
        // environment. A pop-up's is not bound: its core goes unnavigated to e.NewWindow, which
        // loads the page's request in it.
        var binding = new System.Windows.Data.Binding("DataContext.SourceURI") { Source = _parentControl };
        if (_parentControl.DataContext is not BAFPopupModel)
        {
            _webView.SetBinding(WebView2.SourceProperty, binding);
        }

    }

    /// <summary>
    /// Returns the core of this view; a pop-up's core is handed to the opening page in NewWindow.
    /// </summary>
    internal CoreWebView2 GetCoreWebView2()
    {
        return _webView.CoreWebView2;
    }

    /// <summary>
    /// True only when the origin is on the same host as the start page of the hosting window.
    /// Other origins are left to the default permission prompt.
    /// </summary>
    private bool IsTrustedOrigin(string origin)
    {
        // A pop-up checks against its parent window's start address, so a pop-up opened on a
        // sub-page still matches the original host.
        var model = _parentControl.DataContext is BAFPopupModel popupModel ? popupModel.ParentModel : _parentControl.DataContext as BAFWindowModel;
        if (model == null
            || !Uri.TryCreate(model.SourceURI, UriKind.Absolute, out var startUri)
            || !Uri.TryCreate(origin, UriKind.Absolute, out var originUri))
        {
            return false;
        }
        return string.Equals(startUri.Host, originUri.Host, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// async void event handler; the deferral keeps WebView2 waiting until the pop-up's core is
    /// ready or the attempt has failed.
    /// </summary>
    private async void NewWindow(object sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        var deferral = e.GetDeferral();
        try
        {
            // Requests to another host are left unhandled, so WebView2 applies its default
            // new-window behavior to them.
            if (_webView.Source.Host.Equals(new Uri(e.Uri).Host, StringComparison.InvariantCultureIgnoreCase))//new target with subpage
            {

                // A pop-up opened from a pop-up is parented to the top window model, not to the
                // pop-up.
                BAFWindowModel parent = null;
                if (_webView.DataContext is BAFPopupModel bafPopupModel)
                {
                    parent = bafPopupModel.ParentModel;
                }
                else if (_webView.DataContext is BAFWindowModel bafWindowModel)
                {
                    parent = bafWindowModel;
                }


                if (parent != null)
                {
                    var popupWindow = new PositionAwareWebWindow(_connectionAddon);

                    var popupModel = new BAFPopupModel(_connectionAddon, parent, e.Uri, popupWindow);
                    popupWindow.DataContext = popupModel;



                    // Sizes from window.open features are applied before Show, so the window first
                    // appears at that size.
                    if (e.WindowFeatures.HasSize)
                    {
                        popupWindow.Width = e.WindowFeatures.Width;
                        popupWindow.Height = e.WindowFeatures.Height;
                    }
                    popupWindow.Show();


                    // The requested position is used only if the window's rectangle at that point
                    // overlaps some screen's working area by more than 100 pixels in both
                    // directions. For example, Left 3000 with an 800x600 window on a single
                    // 1920-wide screen overlaps by 0, so the default position stays.
                    if (e.WindowFeatures.HasPosition && System.Windows.Forms.Screen.AllScreens.Any(x =>
                    {
                        var area = new System.Drawing.Rectangle((int)e.WindowFeatures.Left, (int)e.WindowFeatures.Top, (int)popupWindow.Width, (int)popupWindow.Height);
                        area.Intersect(x.WorkingArea);
                        return area.Width > 100 && area.Height > 100;
                    }))
                    {
                        popupWindow.SetWindowPosition((int)e.WindowFeatures.Left, (int)e.WindowFeatures.Top);
                    }



                    // The pop-up's own host must finish initializing before its core can be
                    // assigned to NewWindow.
                    await popupWindow.GetWebViewManager().GetInitializationTask();
                    e.NewWindow = popupWindow.GetWebViewManager().GetCoreWebView2();
                    e.Handled = true;
                }
            }
        }
        catch (Exception ex)
        {
            // A failure is only logged; the request then continues unhandled.
            Logging.WriteException(ex);
        }
        finally
        {
            // Completed on every path, including failures, so the page's new-window request does
            // not stay pending.
            deferral.Complete();
        }
    }

    /// <summary>
    /// Reads a flag from an INI file beside the executable. A missing file, a missing key or any
    /// exception gives false.
    /// </summary>
    private bool IsDevToolEnabled()
    {
        try
        {
            var baw2TempDataConfigFilePath = UtilityFunctions.PathFileCombine(MelveVoHolder.GetMelveVo().GetExecutablePath(), StringResolver.GetString(-1710205716));
            if (File.Exists(baw2TempDataConfigFilePath))
            {
                var config = new IniConfig(baw2TempDataConfigFilePath);
                var section = config.Sections[StringResolver.GetString(-1710205743)];
                if (section.HasValue(StringResolver.GetString(-1710205749)))
                {
                    return UtilityFunctions.ToBool(section[StringResolver.GetString(-1710205749)].Value);
                }
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            return false;
        }
        return false;
    }

    /// <summary>
    /// Empty payloads are skipped; others are parsed and logged by DeserializeLogInformation.
    /// </summary>
    private void ConsoleDevToolsProtocolEventReceived(object sender, CoreWebView2DevToolsProtocolEventReceivedEventArgs e)
    {
        if (!string.IsNullOrEmpty(e.ParameterObjectAsJson))
        {
            DeserializeLogInformation(e.ParameterObjectAsJson);
        }
    }

    /// <summary>
    /// On a parse failure the exception and the raw JSON are both written to the log, so the
    /// message is not lost.
    /// </summary>
    private void DeserializeLogInformation(string parameterObjectAsJson)
    {
        try
        {
            var message = JsonSerializer.Deserialize<MessageEnvelope>(parameterObjectAsJson);

            ConsoleMessage(message);
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            Logging.WriteInfo(parameterObjectAsJson);
        }
    }

    /// <summary>
    /// Maps the console level to a log level: two level names go to debug, two to info, one to warn
    /// and one to error. Any other level is also logged as an error, so no message is dropped for
    /// an unknown level.
    /// </summary>
    private void ConsoleMessage(MessageEnvelope message)
    {
        if (message?.Message != null)
        {
            if (IsValidUri(message))
            {
                string level = message.Message.Level;
                string source = StringResolver.GetString(-1710209047);
                if (level == StringResolver.GetString(-1710205766) || level == StringResolver.GetString(-1710205784))
                {
                    Logging.WriteDebugWithSource(source, message.Message);
                }
                else if (level == StringResolver.GetString(-1710205788) || level == StringResolver.GetString(-1710205807))
                {
                    Logging.WriteInfoWithSource(source, message.Message);
                }
                else if (level == StringResolver.GetString(-1710205813))
                {
                    Logging.WriteWarnWithSource(source, message.Message);
                }
                else if (level == StringResolver.GetString(-1710205831))
                {
                    Logging.WriteErrorWithSource(source, message.Message);
                }
                else
                {
                    Logging.WriteErrorWithSource(source, message.Message);
                }
            }
        }
    }

    /// <summary>
    /// Messages with no URL are always logged; a URL matching any trace pattern is filtered out.
    /// </summary>
    private bool IsValidUri(MessageEnvelope message)
    {
        if (string.IsNullOrEmpty(message.Message.Url))
        {
            return true;
        }

        return !_traceUriRegex.Any(x => x.IsMatch(message.Message.Url));
    }

    private void Loaded404Workaround(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
    {
        if (e.Response.StatusCode == 404)
        {
            var currentModel = _parentControl.DataContext as BAFWindowModel;
            if (currentModel != null && e.Request.Uri == currentModel.SourceURI)
            {
                _signInFailed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Branches go from the most modifiers to the fewest, because Ctrl+Alt+Shift also satisfies the
    /// Ctrl+Shift test. Ctrl+Alt+Shift+F5 clears all browsing data and reloads. Ctrl+Shift+F5
    /// clears only the disk cache without reloading. F5 with Ctrl or Shift alone calls
    /// Network.setCacheDisabled.
    /// </summary>
    private async void ProcessKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.F5 && (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)))
        {
            try
            {
                // Reload runs only after the clear has finished, so the page loads without the old
                // data.
                await _webView.CoreWebView2.Profile.ClearBrowsingDataAsync();
                e.Handled = true;
                _webView.CoreWebView2.Reload();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
        else if (e.Key == Key.F5 && (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)))
        {
            try
            {
                await _webView.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.DiskCache);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
        else if (e.Key == Key.F5 && (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)))
        {
            try
            {
                await _webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.setCacheDisabled", StringResolver.GetString(-1710205021));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
    }
}

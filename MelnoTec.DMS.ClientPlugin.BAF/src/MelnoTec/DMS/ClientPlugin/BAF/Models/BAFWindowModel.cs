/*
 * Hosts an add-on web page in a parent window and exchanges request and reply messages with it
 * over the WebView2 web message channel. A static registry groups live models by add-on id plus
 * application id. DispatchLink uses that registry to ask each open window whether it takes a link,
 * and activates the first one that confirms. SendMessage posts a message tagged with this
 * instance's id and a fresh message id, then parks a callback. WebViewWebMessageReceived completes
 * that callback when a reply addressed to this instance arrives. ParentClosed and Destroy undo the
 * registration and subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF.Bridge;
using MelnoTec.DMS.ClientPlugin.BAF.Dialogs;

using Microsoft.Web.WebView2.Core;

using IMenuItem = MelnoTec.BAF.Connection.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.BAF.Models
{
  internal class BAFWindowModel : DevExpress.Mvvm.ViewModelBase, IHostedViewModel
  {
    private string m_uri;

    /// <summary>
    /// Pending replies keyed by message id. The WebMessageReceived handler stays attached only
    /// while this is non-empty, and every access locks on it.
    /// </summary>
    private Dictionary<string, Action<string>> m_messageCalls = new Dictionary<string, Action<string>>();
    /// <summary>
    /// A random id per model, sent as Source and required as Destination on replies, so a model
    /// accepts only replies addressed to it.
    /// </summary>
    private string m_instanceId = Guid.NewGuid().ToString();

    public BAFWindowModel(ConnectionAddon addon, IMenuItem item, AppWindows.RestorableAppWindow favWindow, IAppParentWindow pwin)
      : this(addon, item.ApplicationId, item.Url, favWindow, pwin)
    {
    }

    /// <summary>
    /// Shared by all models: lists of models that have a parent window, keyed by
    /// GetActiveWindowsKey. DispatchLink reads it, and every access locks on it.
    /// </summary>
    private static Dictionary<string, List<BAFWindowModel>> m_activeWindows = new Dictionary<string, List<BAFWindowModel>>();

    public BAFWindowModel(ConnectionAddon addon, string appId, string uri, AppWindows.RestorableAppWindow favWindow, IAppParentWindow pwin)
    {
      this.Addon = addon;

      this.Addon.SessionLost += this.SessionLost;
      this.Addon.AppStopped += this.OnAppStopped;
      this.Addon.AppStarted += this.OnAppStarted;

      this.AppWindow = favWindow;
      this.ParentWindow = pwin;

      this.m_uri = uri;

      ApplicationId = appId;

      // Only models with a parent window are registered, and ParentClosed is where they are
      // unregistered.
      if (this.ParentWindow != null)
      {
        this.ParentWindow.Closed += this.ParentClosed;

        lock (m_activeWindows)
        {
          if (!m_activeWindows.TryGetValue(GetActiveWindowsKey(addon, ApplicationId), out var windows))
            m_activeWindows[GetActiveWindowsKey(addon, ApplicationId)] = windows = new List<BAFWindowModel>();

          windows.Add(this);
        }
      }
    }


    public IWebViewService WebViewService => this.GetService<IWebViewService>();

    private static string GetActiveWindowsKey(ConnectionAddon addon, string appId)
    {
      // Plain concatenation, for example AddonId "crm" and appId "7" give "crm7".
      return addon.AddonId + appId;
    }

    private void ParentClosed(object sender, EventArgs e)
    {
      // A model without a parent window was never registered, so only Destroy runs. An emptied
      // list is dropped, so DispatchLink finds no key for it.
      if (ParentWindow != null)
      {
        this.ParentWindow.Closed -= this.ParentClosed;
        lock (m_activeWindows)
        {
          if (m_activeWindows.TryGetValue(GetActiveWindowsKey(this.Addon, ApplicationId), out var windows))
          {
            windows.Remove(this);

            if (windows.Count == 0)
              m_activeWindows.Remove(GetActiveWindowsKey(this.Addon, ApplicationId));
          }
        }
      }

      this.Destroy();
    }

    private async Task<T> SendMessage<T, U>(string message, U data)
    {
      // Without an initialized CoreWebView2 nothing is sent, and the caller gets default(T), such
      // as null or false.
      if (WebViewService?.WebView?.CoreWebView2 == null)
        return default(T);

      var result = new TaskCompletionSource<T>();
      BridgeMessage m;

      m = new BridgeMessage()
      {
        Type = "pm",
        Source = m_instanceId,
        MessageId = Guid.NewGuid().ToString(),
        Message = message,
        Data = JsonSerializer.Serialize(data)
      };
      // The callback is stored before posting, so a reply that arrives at once still finds it. The
      // first pending call attaches the shared handler.
      lock (m_messageCalls)
      {
        if (m_messageCalls.Count == 0)
          WebViewService.WebView.CoreWebView2.WebMessageReceived += WebViewWebMessageReceived;

        m_messageCalls[m.MessageId] = OnMessageResponse;
      }
      WebViewService.WebView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(m, JSBridge.JsonSerializerOptions));

      // Each call waits at most 1000 ms. On timeout its entry is removed, a late reply is dropped,
      // and the handler is detached if nothing else is pending. A failed deserialization makes
      // Result throw an AggregateException to the caller.
      if (await Task.WhenAny(result.Task, Task.Delay(1000)) == result.Task)
        return result.Task.Result;
      else
      {
        lock (m_messageCalls)
        {
          m_messageCalls.Remove(m.MessageId);
          if (m_messageCalls.Count == 0)
            WebViewService.WebView.CoreWebView2.WebMessageReceived -= WebViewWebMessageReceived;
        }
        return default(T);
      }

      void OnMessageResponse(string json)
      {
        // Destroy passes null to pending calls, so the awaiting SendMessage returns default(T)
        // without waiting for the timeout.
        if (json == null)
        {
          result.TrySetResult(default);
          return;
        }

        try
        {
          result.TrySetResult(JsonSerializer.Deserialize<T>(json, JSBridge.JsonSerializerOptions));
        }
        catch (Exception e)
        {
          result.TrySetException(e);
        }
      }
    }

    private void WebViewWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs args)
    {
      // Every web message from the page is parsed while any call is pending. Only "pm" messages
      // whose destination is this instance are matched against pending ids.
      var webMsg = JsonSerializer.Deserialize<BridgeMessage>(args.WebMessageAsJson, JSBridge.JsonSerializerOptions);

      if (webMsg.Type != "pm" || webMsg.Destination != this.m_instanceId)
        return;

      Action<string> callback;
      lock (m_messageCalls)
      {
        if (!m_messageCalls.TryGetValue(webMsg.MessageId, out callback))
          return;

        m_messageCalls.Remove(webMsg.MessageId);
        if (m_messageCalls.Count == 0)
          WebViewService.WebView.CoreWebView2.WebMessageReceived -= WebViewWebMessageReceived;
      }

      // The callback runs outside the lock, since completing the TaskCompletionSource may run the
      // awaiting continuation inline.
      callback(webMsg.Data);
    }

    /// <summary>
    /// Returns false at once when no window is registered for this add-on and application.
    /// Otherwise it asks every registered window in parallel to take uri, and returns true after
    /// the first one that also confirms activateIfDispatched. timeoutInMilisec bounds the whole
    /// search.
    /// </summary>
    public static async Task<bool> DispatchLink(ConnectionAddon addon, string appId, string uri, int timeoutInMilisec)
    {
      List<Task> tasks;
      BAFWindowModel[] taskArray;

      lock (m_activeWindows)
      {
        if (!m_activeWindows.TryGetValue(GetActiveWindowsKey(addon, appId), out var windows))
          return false;

        taskArray = windows.ToArray();
      }

      Task delay = Task.Delay(timeoutInMilisec);
      tasks = new List<Task>();
      // A window is a candidate only if its dispatchLink reply is a non-empty string. A null or
      // empty reply, including the null from a timeout, maps to null.
      foreach (var window in taskArray)
        tasks.Add(window.SendMessage<string, string>("dispatchLink", uri).ContinueWith<BAFWindowModel>(r => r.IsCompleted && !string.IsNullOrEmpty(r.Result) ? window : null));

      tasks.Add(delay);

      // Replies are handled in arrival order. For example, with two windows answering "" and "ok",
      // the first is skipped and the second is asked to activate. If every reply is skipped, only
      // the delay remains and the result is false.
      while (true)
      {
        var completedTask = await Task.WhenAny(tasks.ToArray());
        if (completedTask == delay || delay.IsCompleted)
          return false;
        else if (completedTask.IsCompleted)
        {
          tasks.Remove(completedTask);

          var activeWindow = ((Task<BAFWindowModel>)completedTask).Result;
          if (activeWindow == null)
            continue;

          if (await activeWindow.SendMessage<bool, string>("activateIfDispatched", uri))
          {
            // Brings the confirming window's parent to the front before reporting success.
            activeWindow.ParentWindow?.Activate();

            return true;
          }
          else
            activeWindow = null; 
        }
      }
    }

    private void OnAppStarted(object sender, AppChangedEventArgs e)
    {
      if (!string.IsNullOrEmpty(this.ApplicationId) && e.AppId == this.ApplicationId)
      {
        // Reloads the page when this window's application starts.
        this.WebViewService?.Reload();
      }
    }

    private void OnAppStopped(object sender, AppChangedEventArgs e)
    {
      // Unsubscribes only when the stop event is for this window's application.
      if (!string.IsNullOrEmpty(this.ApplicationId) && e.AppId == this.ApplicationId)
      {
        this.Addon.AppStopped -= this.OnAppStopped;
        this.CloseParentWindow();
      }
    }

    public ConnectionAddon Addon { get; }
    public AppWindows.RestorableAppWindow AppWindow { get; }
    public IAppParentWindow ParentWindow { get; protected set; }


    public string Icon
    {
      get { return Resources.AddonIcon; }
    }

    public string SourceURI
    {
      get
      {
        return this.Addon.RedirectURI + this.m_uri;
      }
    }

    public string ApplicationId { get; }

    private void SessionLost(object sender, EventArgs e)
    {
      try
      {
        // The handler detaches itself before closing; any exception is logged and not rethrown.
        this.Addon.SessionLost -= SessionLost;
        this.CloseParentWindow();
      }
      catch (Exception ex)
      {
        Common.Logging.WriteException(ex);
      }
    }

    /// <summary>
    /// Detaches all add-on handlers, then completes each pending SendMessage with null so its
    /// awaiter returns default. Exceptions from those callbacks are ignored, and any other
    /// exception is logged.
    /// </summary>
    public void Destroy()
    {
      try
      {
        this.Addon.SessionLost -= this.SessionLost;
        this.Addon.AppStarted -= this.OnAppStarted;
        this.Addon.AppStopped -= this.OnAppStopped;
        lock (m_messageCalls)
        {
          if (m_messageCalls.Count > 0)
          {
            // The message handler is attached only while calls are pending, so it is detached only
            // in that case and only if the web view still exists.
            if (WebViewService?.WebView?.CoreWebView2 != null)
              WebViewService.WebView.CoreWebView2.WebMessageReceived -= WebViewWebMessageReceived;
          }
          foreach (var callback in m_messageCalls.Values)
          {
            try
            {
              callback(null);
            }
            catch
            {
            }
          }
          m_messageCalls.Clear();
        }
      }
      catch (Exception ex)
      {
        Common.Logging.WriteException(ex);
      }
    }

    private void CloseParentWindow()
    {
      // Runs Close on the parent window's thread through Invoke when called from another thread.
      if (ParentWindow?.InvokeRequired == true)
      {
        ParentWindow.Invoke(() =>
        {
          ParentWindow.Close();
        });
      }
      else
      {
        ParentWindow?.Close();
      }

    }

    /// <summary>
    /// JSON envelope exchanged with the page, using lower camel case property names. Type is "pm"
    /// for request and reply traffic, and Data carries the serialized payload.
    /// </summary>
    private sealed class BridgeMessage
    {
      [JsonPropertyName("type")]
      public string Type { get; set; }

      [JsonPropertyName("source")]
      public string Source { get; set; }

      [JsonPropertyName("destination")]
      public string Destination { get; set; }

      [JsonPropertyName("messageId")]
      public string MessageId { get; set; }

      [JsonPropertyName("message")]
      public string Message { get; set; }

      [JsonPropertyName("data")]
      [JsonConverter(typeof(RawJsonConverter))]
      public string Data { get; set; }
    }
  }
}

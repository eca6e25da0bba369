/*
 * Gathers static helpers for the plugin: loading WPF pack resources, building a merged XML
 * configuration, small JSON edits on strings, value conversion and compiled evaluation of criteria
 * expressions, array comparison, phone dialing, color conversion, task timeouts and stopwatch
 * checkpoints. MelveVo must be set before Config is read or MakeCall runs, since both take paths
 * or the phone manager from it. Its setter also reads an INI file beside the assembly of the
 * assigned object. Two lock objects guard shared state: one serializes resource stream fetching,
 * the other guards config creation and is exposed to callers. A second static class suspends and
 * resumes data updates of grids and lookups on the helper service's dispatcher thread.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Connection.ServerREST;
using MelnoTec.SME.GUI;
using DevExpress.Data.Async.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.ExpressionEditor;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.RichEdit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
  internal static class Helper
  {
    /// <summary>
    /// Taken by LoadResource and GetResourceBytes only; LoadResourceImage and LoadResourceBytes
    /// fetch resources without it.
    /// </summary>
    private static readonly object lockObj = new object();
    private static object configLockObj = new object();
    private static IMelveVo melveVo;
    /// <summary>
    /// Reference day that RemoveDate moves values onto, so that only the time of day differs
    /// between normalized values.
    /// </summary>
    private static DateTime BaseDate = new DateTime(2000, 1, 1);

    /// <summary>
    /// Block size in bytes: 1024 * 512 = 524288.
    /// </summary>
    public const int FileIOBlockSize = 1024 * 512;

    public static IMelveVo MelveVo
    {
      get { return melveVo; }
      set
      {
        // Stored before the null check, so assigning null clears the instance without reading any
        // settings.
        melveVo = value;
        if (melveVo != null)
        {
          // CodeBase is a URI, and LocalPath turns it into a file path; a DLL at dir\X.dll makes
          // the settings file dir\X.ini.
          string pluginFile = new Uri(value.GetType().Assembly.CodeBase).LocalPath;
          string configDir = Path.GetDirectoryName(pluginFile);
          IniConfig conf = new IniConfig(configDir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(pluginFile) + ".ini");
          if (conf.Sections.HasSection("Settings"))
          {
            var sect = conf.Sections["Settings"];
            int iVal;
            // DataServiceMode changes only when the Settings section holds that key with an
            // integer value; otherwise the connection keeps its current mode.
            if (sect.HasValue("DataServiceMode") && int.TryParse(sect["DataServiceMode"].Value, out iVal))
              ERPServerRESTConnection.DataServiceMode = iVal;
          }
        }
      }
    }

    /// <summary>
    /// The returned stream is not disposed here, so the caller owns it; the lock covers only
    /// fetching it, not reading it.
    /// </summary>
    public static Stream LoadResource(string image)
    {
      lock (lockObj)
      {
        return Application.GetResourceStream(new Uri("pack://application:,,,/ERPClientPlugin;component/" + image, UriKind.RelativeOrAbsolute)).Stream;
      }
    }

    public static byte[] GetResourceBytes(string image)
    {
      lock (lockObj)
      {
        // Reads the whole resource in one call, sized from the stream's Length; disposing the
        // reader also disposes the stream.
        using (var reader = new BinaryReader(Application.GetResourceStream(new Uri("pack://application:,,,/ERPClientPlugin;component/" + image, UriKind.RelativeOrAbsolute)).Stream))
          return reader.ReadBytes((int)reader.BaseStream.Length);
      }
    }

    public static System.Windows.Media.ImageSource LoadResourceImage(string image)
    {
      return new BitmapImage(new Uri("pack://application:,,,/ERPClientPlugin;component/" + image, UriKind.RelativeOrAbsolute));
    }

    public static byte[] LoadResourceBytes(string file)
    {
      // Copying into a MemoryStream reads the resource to its end without relying on a known
      // length.
      var resourceInfo = Application.GetResourceStream(new Uri("pack://application:,,,/ERPClientPlugin;component/" + file, UriKind.RelativeOrAbsolute));
      using (var memoryStream = new System.IO.MemoryStream())
      {
        resourceInfo.Stream.CopyTo(memoryStream);
        return memoryStream.ToArray();
      }
    }

    public static object ConfigLockObj
    {
      get { return configLockObj; }
    }

    private static MergedConfig config;

    public static MergedConfig Config
    {
      get
      {
        // The merged config is built lazily, once, under configLockObj. MelveVo must already be
        // set, since both paths come from it. Files are searched first under the user config path,
        // then under the executable path.
        lock (configLockObj)
        {
          if (config == null)
          {
            string filenameUser = UtilityFunctions.PathFileCombine(MelveVo.GetConfigPath(), "ERPClientPlugin.config");
            string filenameInstall = UtilityFunctions.PathFileCombine(MelveVo.GetExecutablePath(), "ERPClientPlugin.config");
            // The install file is created first but passed second to MergedConfig, after the user
            // file.
            IConfig confInstall = new XmlConfig(filenameInstall, 30);
            IConfig confUser = new XmlConfig(filenameUser, 30);
            config = new MergedConfig(confUser, confInstall);
          }

          return config;
        }
      }
    }

    /// <summary>
    /// Keeps the time of day and moves it onto the base day; 14:30 on any other day becomes 14:30
    /// on the base day, and a value already on the base day is returned unchanged.
    /// </summary>
    public static DateTime RemoveDate(this DateTime date)
    {
      if (date.Date != BaseDate)
        return BaseDate.Add(date.TimeOfDay);
      return date;
    }

    private static DateTime Max(DateTime a, DateTime b)
    {
      return a > b ? a : b;
    }

    /// <summary>
    /// Unwraps rows handed over through the grid's thread-safe proxy, so callers get the underlying
    /// row. It returns null when neither the object nor the proxied row is a T, and also for null
    /// input.
    /// </summary>
    public static T ConvertObject<T>(object obj) where T : class
    {
      if (obj is ReadonlyThreadSafeProxyForObjectFromAnotherThread)
      {
        ReadonlyThreadSafeProxyForObjectFromAnotherThread sObj = obj as ReadonlyThreadSafeProxyForObjectFromAnotherThread;
        if (sObj.OriginalRow is T)
          return (T)sObj.OriginalRow;
        return null;
      }
      else if (obj is T)
        return (T)obj;
      return null;
    }

    /// <summary>
    /// Parses a numeric string and casts it to the enum; null, empty or non-integer text gives
    /// Default.
    /// </summary>
    public static ERPExpressionDisplayType ConvertDisplayType(string typeStr)
    {
      int iType;
      if (!string.IsNullOrEmpty(typeStr))
        if (int.TryParse(typeStr, out iType))
        {
          try
          {
            return (ERPExpressionDisplayType)iType;
          }
          catch (Exception ex)
          {
            Logging.WriteException(ex);
          }
        }
      return ERPExpressionDisplayType.Default;
    }

    /// <summary>
    /// Same scheme as ConvertDisplayType, but the fallback for null, empty or non-integer text is
    /// Date.
    /// </summary>
    public static ERPExpressionDateType ConvertDateType(string typeStr)
    {
      int iType;
      if (!string.IsNullOrEmpty(typeStr))
        if (int.TryParse(typeStr, out iType))
        {
          try
          {
            return (ERPExpressionDateType)iType;
          }
          catch (Exception ex)
          {
            Logging.WriteException(ex);
          }
        }
      return ERPExpressionDateType.Date;
    }

    #region JSON

    /// <summary>
    /// Blank input gives null without logging. Malformed text is logged and also gives null, as
    /// does valid JSON whose root is not an object, because JObject.Parse throws for that.
    /// </summary>
    public static JObject ToJObject(this string str)
    {
      if (string.IsNullOrWhiteSpace(str))
        return null;

      try
      {
        return JObject.Parse(str);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
      }
      return null;
    }

    /// <summary>
    /// Unlike ToJObject, accepts any JSON value at the root, such as an array or a number.
    /// </summary>
    public static JToken ToJToken(this string str)
    {
      if (string.IsNullOrWhiteSpace(str))
        return null;

      try { return JToken.Parse(str); } catch (Exception ex) { Logging.WriteException(ex); }
      return null;
    }

    /// <summary>
    /// A null value returns json unchanged. Otherwise the property is added or overwritten at the
    /// top level; empty json, or text that deserializes to null, starts from an empty object. The
    /// result is re-serialized indented, so {"a":1} with property "b" and value 2 becomes
    /// {"a":1,"b":2} over several lines.
    /// </summary>
    public static string AddPropertyToJson(string json, string property, object value)
    {
      if (value == null)
        return json;
      Dictionary<string, object> obj = null;
      var newObj = new Dictionary<string, object>();
      if (!string.IsNullOrEmpty(json))
        obj = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
      if (obj == null)
        obj = newObj;
      obj[property] = value;
      return JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
    }

    /// <summary>
    /// Like AddPropertyToJson, but value is JSON text that is parsed to a token, so it is embedded
    /// as structure and not as a quoted string. A blank value returns json unchanged; text that
    /// fails to parse is logged and stored as a null property.
    /// </summary>
    public static string AddJsonStringPropertyToJson(string json, string property, string value)
    {
      if (string.IsNullOrWhiteSpace(value))
        return json;
      Dictionary<string, object> obj = null;
      var newObj = new Dictionary<string, object>();
      if (!string.IsNullOrEmpty(json))
        obj = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
      if (obj == null)
        obj = newObj;
      obj[property] = value.ToJToken();
      return JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
    }

    /// <summary>
    /// Only when the property exists are its JSON text returned and json rewritten through ref;
    /// otherwise json stays as passed and null is returned. For property "x" and json
    /// {"x":{"y":1},"z":2}, the result is the text of {"y":1} and json becomes {"z":2}, indented.
    /// </summary>
    public static string RemovePropertyFromJson(string property, ref string json)
    {
      if (string.IsNullOrEmpty(json))
        return null;
      JObject obj = json.ToJObject();
      if (obj != null)
      {
        JToken token = obj?.SelectToken(property);
        if (token != null)
        {
          obj.Remove(property);
          json = obj.ToString(Newtonsoft.Json.Formatting.Indented);
          return token.ToString();
        }
      }
      return null;
    }

    /// <summary>
    /// True only when the extended configuration parses as an object holding a boolean isDashboard
    /// equal to true; a string "true", a missing key or unparsable configuration all give false.
    /// </summary>
    public static bool IsDashboardTable(this MgmtTable table)
    {
      var obj = (table.ExtendedConfiguration)?.ToJObject();
      var token = obj?.SelectToken("isDashboard");
      if (token is JValue tokenVal && tokenVal.Type == JTokenType.Boolean)
        return (tokenVal.Value)?.Equals(true) ?? false;
      return false;
    }

    #endregion

    #region ERP

    /// <summary>
    /// Resolves the application by name first and then the view by application id and name, so
    /// equal view names in different applications do not clash. On duplicate names the first match
    /// wins; empty names or an unknown application give null.
    /// </summary>
    public static ERPView GetView(this ERPViewStructure ctx, string appName, string viewName)
    {
      if (string.IsNullOrEmpty(appName) || string.IsNullOrEmpty(viewName))
        return null;

      var app = ctx.Applications.FirstOrDefault(a => a.Name == appName);
      if (app == null)
        return null;
      return ctx.Views.FirstOrDefault(a => a.ApplicationId == app.Id && a.Name == viewName);
    }

    #endregion

    #region Object Expression / Conversion

    /// <summary>
    /// Uses the invariant culture unless a provider is given, so "1.5" parses the same on every
    /// machine. A Nullable&lt;T&gt; target converts to T and returns it boxed, so "42" to int?
    /// yields 42. Null input gives the default for plain value types (0, false) and null for
    /// reference and nullable types.
    /// </summary>
    public static object ConvertToType(object value, Type type, IFormatProvider provider = null)
    {
      if (provider == null)
        provider = CultureInfo.InvariantCulture;

      object result;
      
      if (value != null)
      {
        // An exact type match is returned as is, without going through Convert.ChangeType, which
        // throws for values that do not implement IConvertible.
        if (type == value.GetType())
        {
          result = value;
        }
        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
          result = Convert.ChangeType(value, type.GetGenericArguments()[0], provider);
        }
        else
        {
          result = Convert.ChangeType(value, type, provider);
        }
      }
      else
      {
        result = type.IsValueType ? Activator.CreateInstance(type) : null;
      }
      return result;
    }

    /// <summary>
    /// A parse error is logged and gives null, the same result as an expression that evaluates to
    /// null.
    /// </summary>
    public static object EvaluateExpression(string expr, ExpandoObject obj, ConnectionAddon addon)
    {
      try
      {
        var criteria = CriteriaOperator.Parse(expr);
        return EvaluateExpression(criteria, obj, addon);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
      }
      return null;
    }

    /// <summary>
    /// Compiles the criteria against the expando descriptor with the addon's custom functions, then
    /// compiles the lambda and invokes it with obj as its single argument. Compile and invoke
    /// failures are caught separately, logged, and both give null. Nothing is cached, so each call
    /// compiles again.
    /// </summary>
    public static object EvaluateExpression(CriteriaOperator expr, ExpandoObject obj, ConnectionAddon addon)
    {
      LambdaExpression func = null;
      try
      {
        if(expr != null)
        {
          var operaterCompilerSettings = new CriteriaCompilerAuxSettings();
          operaterCompilerSettings.AdditionalFunctions = addon.CustomFunctions;
          func = CustomCriteriaCompilerCore.Compile(CriteriaCompilerDescriptor.GetExpando(), operaterCompilerSettings, expr);
        }
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
      }
      if (func != null)
        try
        {
          return func.Compile().DynamicInvoke(obj);
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
        }
      return null;
    }

    #endregion

    #region Byte Array Functions

    /// <summary>
    /// Compares 2 byte arrays
    /// </summary>
    /// <param name="a1">First array</param>
    /// <param name="a2">Second array</param>
    /// <returns>true if arrays are equal</returns>
    public static bool ArrayCompare(this byte[] a1, byte[] a2)
    {
      // Two nulls count as equal; null against any array, even an empty one, does not.
      if (a1 == null)
        return a2 == null;
      if (a2 == null)
        return false;

      if (a1.Length != a2.Length)
        return false;

      for (int i = 0; i < a1.Length; ++i)
      {
        if (a1[i] != a2[i])
          return false;
      }
      return true;
    }
    #endregion

    #region Filename Templates

    /// <summary>
    /// A null originalName or extension removes its placeholder, and a null template gives null.
    /// </summary>
    public static string PostprocessFilenameTemplate(this string filename, string originalName, string extension)
    {
      return filename?.Replace(ERPDataHelperBase.ATTACHMENT_NAME_PLACEHOLDER, originalName ?? string.Empty)?.Replace(ERPDataHelperBase.ATTACHMENT_EXT_PLACEHOLDER, extension ?? string.Empty);
    }

    #endregion

    #region DevExpress

    private static bool eventsInitialized = false;
    private static object s_eventLock = new object();

    /// <summary>
    /// Registers one class-wide Loaded handler for DevExpress window content holders. The flag
    /// checked under s_eventLock makes repeated calls do nothing, since WPF class handlers cannot
    /// be unregistered and would otherwise stack.
    /// </summary>
    public static void InitEvents()
    {
      lock (s_eventLock)
      {
        if (eventsInitialized)
          return;

        EventManager.RegisterClassHandler(typeof(DevExpress.Xpf.Core.WindowContentHolder), FrameworkElement.LoadedEvent, new RoutedEventHandler((s, e) =>
        {
          var holder = s as DevExpress.Xpf.Core.WindowContentHolder;
          if (holder != null)
          {
            // Lets a WPF window opened modelessly from a Windows Forms host receive keyboard input
            // through the WinForms message loop.
            ElementHost.EnableModelessKeyboardInterop(holder);
          }
        }));
        eventsInitialized = true;
      }
    }

    #endregion

    #region WinForms
    /// <summary>
    /// Wraps a raw window handle so that Windows Forms APIs taking an IWin32Window owner can use
    /// it.
    /// </summary>
    public class Win32Window : System.Windows.Forms.IWin32Window
    {
      private IntPtr _hwnd = IntPtr.Zero;

      public Win32Window(IntPtr handle)
      {
        _hwnd = handle;
      }

      public IntPtr Handle
      {
        get
        {
          return _hwnd;
        }
      }
    }
    #endregion

    #region Phone
    /// <summary>
    /// A blank number does nothing. With the phone manager enabled, the call goes through it and a
    /// wait window covers a 500 ms delay; a null call result shows an error. Otherwise a tel: URI
    /// is handed to the shell for its registered handler. Exceptions in either branch are logged
    /// and shown to the user, never rethrown.
    /// </summary>
    public static void MakeCall(System.Windows.Window parent, string number)
    {
      if (string.IsNullOrWhiteSpace(number))
        return;

      if (MelveVo.PhoneManager.IsEnabled)
      {
        try
        {
          // The call object is disposed when this block ends, after the wait window has been
          // shown.
          using (IPhoneCall ph = MelveVo.PhoneManager.MakeCall(number))
          {
            if (ph != null)
            {
              WaitWindow.Show(tr._("Bitte warten"), Task.Delay(500), parent != null ? new WpfParentWindow(parent) : null);
            }
            else
            {
              Message.ErrorBox(parent, tr._("Die Aktion konnte nicht ausgeführt werden"), tr._("Fehler"));
            }
          }
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
          Message.Warning(parent, tr._("Es konnte keine Verbindung zur Telefonanlage hergestellt werden! Bitte prüfen Sie Ihren Telefon-Client, sowie Ihre Netzwerkkonfiguration!"), tr._("Warnung"));
        }
      }
      else
      {
        string tellFull = "tel:" + number;
        try
        {
          Process.Start(tellFull);
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
          Message.ErrorBox(parent, tr._("Die Aktion konnte aufgrund des folgenden Fehlers nicht ausgeführt werden:" + "\r\n{0}", ex.Unwrap().Message), tr._("Fehler"));
        }
      }
    }
    #endregion


    #region Conversions
    /// <summary>
    /// Parses the expression and rewrites its operands with the converter visitor for dataInfo,
    /// fromEditor choosing the direction, then returns the legacy string form. Empty input or any
    /// failure returns the expression unchanged.
    /// </summary>
    public static string ConvertExpression(string expression, ERPDataInfo dataInfo, bool fromEditor, IEnumerable<ICustomFunctionOperator> customFunctions)
    {
      if (!string.IsNullOrEmpty(expression))
        try
        {
          var criteria = CriteriaOperator.Parse(expression);
          CriteriaOperaterOperandConverter visitor = new CriteriaOperaterOperandConverter(dataInfo, fromEditor, null, customFunctions);
          return criteria.Accept(visitor).LegacyToString();
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
        }
      return expression;
    }

    #endregion

    #region GUI
    /// <summary>
    /// Copies alpha and all three color channels, so transparency survives the conversion in both
    /// directions.
    /// </summary>
    public static SolidColorBrush ToBrush(this System.Drawing.Color col)
    {
      return new SolidColorBrush(System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B));
    }

    public static System.Drawing.Color ToColor(this SolidColorBrush brush)
    {
      return System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
    }

    #endregion

    #region Other functions
    /// <summary>
    /// The same reference, or two nulls, gives true. Elements are compared with Equals called on
    /// src, so src must not contain null elements.
    /// </summary>
    public static bool EqualArray<T>(this T[] src, T[] test)
    {
      if (src == test) // Same? Done, 'true'...
        return true;

      if (src == null || test == null) // Some is null but not both?
        return false;

      if (src.Length != test.Length)
        return false;

      for (int i = 0; i < src.Length; i += 1)
      {
        if (!src[i].Equals(test[i])) // One by one comparison...
          return false;
      }

      return true;
    }

    /// <summary>
    /// Waits for the task or for timeout milliseconds, whichever ends first. If the timeout wins,
    /// action receives the still-running task, and the method then keeps awaiting it, so callers
    /// always see its completion or exception. With timeout 500 and a two-second task, action runs
    /// after about 500 ms and the method ends after about two seconds.
    /// </summary>
    public static async Task OnTimeout(this Task task, int timeout, Action<Task> action)
    {
      if (task == await Task.WhenAny(task, Task.Delay(timeout)))
      {
        await task;
      }
      else
      {
        action(task);
        await task;
      }
    }

    /// <summary>
    /// Same scheme as the non-generic OnTimeout, returning the task's result once it completes.
    /// </summary>
    public static async Task<T> OnTimeout<T>(this Task<T> task, int timeout, Action<Task<T>> action)
    {
      if (task == await Task.WhenAny(task, Task.Delay(timeout)))
      {
        return await task;
      }
      else
      {
        action(task);
        return await task;
      }
    }
    #endregion

    #region Debugging

    /// <summary>
    /// Both watches are stopped while the message is built, so formatting time is not counted.
    /// Total time runs from ResetTimers and snapshot time from the previous checkpoint. The message
    /// is kept only while queueing is on; otherwise it is discarded.
    /// </summary>
    public static void Checkpoint(string msg = null, [System.Runtime.CompilerServices.CallerFilePath] string path = null
      , [System.Runtime.CompilerServices.CallerLineNumber] int? line = null, [System.Runtime.CompilerServices.CallerMemberName] string member = null)
    {
      timeTotal.Stop(); timeSnapshot.Stop();
      string currMsg = string.Format("[{0} {1}] {2} at {3} ms (snapshot {4} ms) in file {5} at line {6} member {7}",
        DateTime.Now.ToString("dd.MM.yyyy hh:mm:ss.fffffff"), Thread.CurrentThread.ManagedThreadId, msg ?? string.Empty, timeTotal.ElapsedMilliseconds, timeSnapshot.ElapsedMilliseconds
        , Path.GetFileName(path), line, member);
      if (msgBuilder != null)
        msgBuilder.AppendLine(currMsg);
      timeSnapshot.Restart(); timeTotal.Start();
    }

    /// <summary>
    /// Static and shared by every caller; the thread id in each message tells callers apart.
    /// </summary>
    private static Stopwatch timeTotal = new Stopwatch(), timeSnapshot = new Stopwatch();
    private static StringBuilder msgBuilder = null;

    /// <summary>
    /// Restarts both timers. queueMessages true starts a fresh buffer; false drops any queued
    /// messages.
    /// </summary>
    public static void ResetTimers(bool queueMessages = false)
    {
      if (queueMessages)
        msgBuilder = new StringBuilder();
      else
        msgBuilder = null;

      timeTotal.Restart(); timeSnapshot.Restart();
    }

    /// <summary>
    /// Writes all queued messages as one debug entry and stops queueing until the next
    /// ResetTimers(true).
    /// </summary>
    public static void LogMessageQueue()
    {
      if (msgBuilder != null)
        Logging.WriteDebug(msgBuilder.ToString());
      msgBuilder = null;
    }
    #endregion
  }

  /// <summary>
  /// Grid and lookup controls belong to the dispatcher thread, so every call goes through the
  /// helper service's ThreadDispatcher.
  /// </summary>
  internal static class HelperServiceExt
  {
    /// <summary>
    /// Must be paired with EndUpdate. Invoke is synchronous, so on return every GridDataControlBase
    /// and LookUpEdit under the current object is already suspended.
    /// </summary>
    public static void BeginUpdate(this ISMEHelperService hs)
    {
      hs.ThreadDispatcher.Invoke(() =>
      {
        foreach (var grid in hs.CurrentObject.GetChildrenOfType<GridDataControlBase>())
          grid.BeginDataUpdate();
        foreach (var grid in hs.CurrentObject.GetChildrenOfType<LookUpEdit>())
          grid.BeginDataUpdate();
      });
    }

    /// <summary>
    /// Resumes the same control types that BeginUpdate suspended; controls added in between get
    /// EndDataUpdate without a matching begin.
    /// </summary>
    public static void EndUpdate(this ISMEHelperService hs)
    {
      hs.ThreadDispatcher.Invoke(() =>
      {
        foreach (var grid in hs.CurrentObject.GetChildrenOfType<GridDataControlBase>())
          grid.EndDataUpdate();
        foreach (var grid in hs.CurrentObject.GetChildrenOfType<LookUpEdit>())
          grid.EndDataUpdate();
      });
    }
  }
}

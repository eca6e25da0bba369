// Stand-in for DevExpress: helpers behind DelayedExecutionExtension (debounced actions), the extended-data
// serializer of the OData instant feedback source, and the JavaScript method scanner behind JavaScriptParser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using DevExpress.CodeParser;

namespace DevExpress.Data
{
    // Runs an action once after the delay; a new request under the same key restarts the delay.
    internal static class DelayedExecutor
    {
        static readonly Dictionary<object, Timer> timers = new Dictionary<object, Timer>();

        public static void Execute(object key, int delayMilliseconds, Action action)
        {
            var context = SynchronizationContext.Current;
            lock (timers)
            {
                Remove(key);
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    lock (timers)
                    {
                        if (!timers.TryGetValue(key, out var current) || current != timer)
                            return;
                        timers.Remove(key);
                        timer.Dispose();
                    }
                    if (context != null)
                        context.Post(__ => action(), null);
                    else
                        action();
                }, null, Timeout.Infinite, Timeout.Infinite);
                timers[key] = timer;
                timer.Change(Math.Max(0, delayMilliseconds), Timeout.Infinite);
            }
        }

        public static void Remove(object key)
        {
            lock (timers)
            {
                if (timers.TryGetValue(key, out var timer))
                {
                    timers.Remove(key);
                    timer.Dispose();
                }
            }
        }
    }
}

namespace DevExpress.Data.ODataLinq
{
    internal static class ExtendedDataSerializer
    {
        public static string Serialize<T>(T value)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T Deserialize<T>(string text)
        {
            if (string.IsNullOrEmpty(text))
                return default(T);
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                return (T)serializer.ReadObject(stream);
        }
    }
}

namespace DevExpress.CodeParser.JavaScript
{
    // Finds the top-level function declarations of a script: "function name(a, b) { ... }".
    internal static class JavaScriptMethodScanner
    {
        /// <summary>
        /// Unlike the DevExpress JavaScript parser, which builds a full syntax tree, this returns
        /// only a NextSibling chain of top-level function declarations, each with a name and
        /// parameter count but no statements or children.
        /// </summary>
        public static LanguageElement Parse(SourceStringReader reader)
        {
            var source = reader?.Source ?? string.Empty;
            LanguageElement first = null, last = null;
            int depth = 0;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (c == '/' && i + 1 < source.Length && source[i + 1] == '/')
                {
                    i = SkipTo(source, i, "\n");
                    continue;
                }
                if (c == '/' && i + 1 < source.Length && source[i + 1] == '*')
                {
                    i = SkipTo(source, i + 2, "*/") + 1;
                    continue;
                }
                if (c == '"' || c == '\'' || c == '`')
                {
                    i = SkipString(source, i);
                    continue;
                }
                if (c == '{') { depth++; continue; }
                if (c == '}') { depth--; continue; }
                if (depth == 0 && IsWordAt(source, i, "function"))
                {
                    int pos = i + 8;
                    while (pos < source.Length && char.IsWhiteSpace(source[pos])) pos++;
                    int nameStart = pos;
                    while (pos < source.Length && (char.IsLetterOrDigit(source[pos]) || source[pos] == '_' || source[pos] == '$')) pos++;
                    var name = source.Substring(nameStart, pos - nameStart);
                    while (pos < source.Length && char.IsWhiteSpace(source[pos])) pos++;
                    if (name.Length == 0 || pos >= source.Length || source[pos] != '(')
                        continue;
                    int close = source.IndexOf(')', pos);
                    if (close < 0)
                        break;
                    var parameters = source.Substring(pos + 1, close - pos - 1).Trim();
                    var method = new Method { Name = name, ParameterCount = parameters.Length == 0 ? 0 : parameters.Split(',').Length };
                    if (first == null) first = method; else last.NextSibling = method;
                    last = method;
                    i = close;
                }
            }
            return first;
        }

        static bool IsWordAt(string s, int i, string word)
            => string.CompareOrdinal(s, i, word, 0, word.Length) == 0
               && (i == 0 || !(char.IsLetterOrDigit(s[i - 1]) || s[i - 1] == '_' || s[i - 1] == '$' || s[i - 1] == '.'))
               && (i + word.Length >= s.Length || !(char.IsLetterOrDigit(s[i + word.Length]) || s[i + word.Length] == '_'));

        static int SkipTo(string s, int i, string end)
        {
            int idx = s.IndexOf(end, i, StringComparison.Ordinal);
            return idx < 0 ? s.Length : idx;
        }

        static int SkipString(string s, int i)
        {
            char quote = s[i];
            for (i++; i < s.Length; i++)
            {
                if (s[i] == '\\') { i++; continue; }
                if (s[i] == quote) return i;
            }
            return s.Length;
        }
    }
}

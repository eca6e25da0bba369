/*
 * Turns each trace call into one or more semicolon-separated records and appends them to a log
 * file whose directory and name a subclass shapes. Trace and Write calls pass the optional Filter,
 * then go to WriteLogLine, which collects the fields with GetFields and builds the text, adding a
 * hash if WriteHash is set. writeToLogging then builds the path and either writes through
 * WriteToFile at once or queues the record for the background thread. Writers and that thread
 * share the queue, which is locked on itself and signalled through myLogEvent. myLock serializes
 * all file writes, and inLog counts active WriteLogLine calls for the recursion guard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace MelnoTec.Common
{
    public abstract class CKTraceListener : TraceListener
    {
        /// <summary>
        /// The order here is the column order of every record and of HeaderLine. The names must
        /// match the keys GetBaseFields fills.
        /// </summary>
        protected static string[] BaseFields = new string[] { "Date", "Time", "Machine", "User", "ProcessId", "ThreadId", "Type" };
        protected const string DefaultProductName = "MelveVo";
        /// <summary>
        /// Maps a character to a pair: whether it forces the value into quotes, and the text
        /// written in its place.
        /// </summary>
        private static Dictionary<char, KeyValuePair<bool, string>> CsvCharList;

        /// <summary>
        /// Exists only while background logging is on. Dispose and the BackgroundLogging setter
        /// stop it.
        /// </summary>
        private Thread thLog = null;
        /// <summary>
        /// Counts WriteLogLine calls in progress on all threads. A value above 1 triggers the stack
        /// check for re-entry.
        /// </summary>
        private long inLog = 0;
        /// <summary>
        /// Filled by writeToLogging and emptied by the background thread. Both sides take a lock on
        /// the queue object itself.
        /// </summary>
        private Queue<QueueEntry> myLogQueue = new Queue<QueueEntry>();
        /// <summary>
        /// Set whenever an entry is queued or the thread must stop. The thread resets it only while
        /// holding the queue lock.
        /// </summary>
        private ManualResetEvent myLogEvent = new ManualResetEvent(false);
        /// <summary>
        /// Held for a whole WriteToFile call, retries included, so records from different threads
        /// never interleave.
        /// </summary>
        private readonly object myLock = new object();
        private bool _WriteHash = false;
        private HashType _HashType = HashType.MD5;
        private string _Salt = null;
        private ErrorReporting _ReportWriteErrors = ErrorReporting.Always;
        /// <summary>
        /// Holds the property names already reported under ErrorReporting.Once.
        /// </summary>
        private HashSet<string> _ReportWriteErrorsDone = new HashSet<string>();
        private bool _BackgroundLogging = false;
        private string _ProductName = null;
        private string _SaveProductName = null;
        /// <summary>
        /// Feeds both the per-record tag and the retry delay in WriteToFile.
        /// </summary>
        private Random myRandom = new Random();

        /// <summary>
        /// When true and the record has a non-empty user name, writeToLogging adds a subdirectory
        /// for that user.
        /// </summary>
        protected abstract bool PerUserLogfile
        {
            get;
        }

        /// <summary>
        /// The base directory returned by the default GetLogFilePath.
        /// </summary>
        protected abstract string LogFilePath
        {
            get;
        }

        static CKTraceListener()
        {
            // Kodierung der Text-Kennzeichner für CSV-Dateien
            CsvCharList = new Dictionary<char, KeyValuePair<bool, string>>();
            // A double quote is doubled and forces quoting, so a value like say "hi" becomes "say
            // ""hi""".
            CsvCharList.Add('"', new KeyValuePair<bool, string>(true, "\"\""));
            CsvCharList.Add(' ', new KeyValuePair<bool, string>(true, " "));
            CsvCharList.Add(';', new KeyValuePair<bool, string>(true, ";"));
            // A lone CR becomes CRLF without forcing quotes on its own. WriteLogLine splits
            // messages on CR and LF first, so message text reaches this table without them.
            CsvCharList.Add('\r', new KeyValuePair<bool, string>(false, "\r\n"));
            CsvCharList.Add('\n', new KeyValuePair<bool, string>(true, "\r\n"));
        }

        public CKTraceListener()
        {
            // The default product name is the name of the assembly that called this constructor.
            // SaveProductName turns it into the file name part.
            _ProductName = Assembly.GetCallingAssembly().GetName().Name;
            WriteHash = false;
            this.HashType = HashType.MD5;
            // This default salt is mixed into each line's hash when WriteHash is on. Assigning
            // Salt replaces it.
            Salt = "f5d0e723b63ad36a6abe1fd1dda8f4de1b38a93e888a32f2ff46d5ed3ba8c1d2";
            ReportWriteErrors = ErrorReporting.Always;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && thLog != null)
            {
                // Clearing the flag before setting the event makes the woken thread return at its
                // flag check. Join then waits up to 5 seconds for it.
                _BackgroundLogging = false;
                myLogEvent.Set();
                thLog.Join(5000);
                thLog.Abort();
                thLog = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Indikator, ob eine Prüfsumme für Zeile gebildet soll
        /// </summary>
        public bool WriteHash
        {
            get { return _WriteHash; }
            set { _WriteHash = value; }
        }

        public HashType HashType
        {
            get { return _HashType; }
            set { _HashType = value; }
        }

        /// <summary>
        /// Ersetzung für Prüfsumme => wird die Datei um 90° gedreht, muss STX && ETX noch stimmen!
        /// </summary>
        public string Salt
        {
            get { return _Salt; }
            set { _Salt = value; }
        }

        /// <summary>
        /// Gibt an, ob Fehler beim Schreiben der Logdatei gemeldet werden sollen.
        /// </summary>
        public ErrorReporting ReportWriteErrors
        {
            get { return _ReportWriteErrors; }
            set { _ReportWriteErrors = value; }
        }

        /// <summary>
        /// Gibt an, ob der BackgroundLogModus aktiv sein soll.
        /// </summary>
        public bool BackgroundLogging
        {
            get { return _BackgroundLogging; }
            set
            {
                // Only a real change acts, so setting true twice starts just one thread.
                if (_BackgroundLogging != value)
                {
                    _BackgroundLogging = value;

                    if (_BackgroundLogging)
                    {
                        thLog = new Thread(() =>
                        {
                            while (true)
                            {
                                // The property is read on every pass, so clearing
                                // BackgroundLogging from the setter or from Dispose ends the loop
                                // at its next check.
                                if (!BackgroundLogging)
                                {
                                    return;
                                }

                                Monitor.Enter(myLogQueue);

                                // The reset happens under the queue lock, and writers enqueue and
                                // set under the same lock. A signal therefore cannot be lost
                                // between the empty check and the reset, and a set after
                                // Monitor.Exit still releases WaitOne.
                                if (myLogQueue.Count <= 0)
                                {
                                    myLogEvent.Reset();
                                    Monitor.Exit(myLogQueue);
                                    myLogEvent.WaitOne();
                                }
                                else
                                {
                                    QueueEntry e = myLogQueue.Dequeue();
                                    // Only the dequeue is locked. The slow file write runs outside
                                    // the lock, so producers are not held up.
                                    Monitor.Exit(myLogQueue);

                                    try
                                    {
                                        WriteToFile(e.TimeStamp, e.File, e.Message);
                                    }
                                    catch (Exception ex)
                                    {
                                        // The exception goes to TraceException, so one failed
                                        // write does not end the thread.
                                        TraceException(ex);
                                    }
                                }
                            }
                        });

                        thLog.IsBackground = true;
                        thLog.Start();
                    }
                    else if (!_BackgroundLogging)
                    {
                        if (thLog != null)
                        {
                            // Wakes the thread so it sees the cleared flag and returns. The
                            // reference is dropped without waiting for it.
                            myLogEvent.Set();
                            thLog = null;
                        }
                    }
                }
            }
        }

        public override bool IsThreadSafe
        {
            // Returns true. Shared state here is guarded by myLock, the queue lock and the
            // interlocked counter.
            get { return true; }
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            if ((Filter != null) && !Filter.ShouldTrace(eventCache, source, eventType, id, null, null, data, null))
            {
                return;
            }

            // A null object writes nothing, even when it passes the filter.
            if (data == null)
            {
                return;
            }

            WriteLogLine(eventType, data);
        }

        public override void TraceData(TraceEventCache eventCache, string source, System.Diagnostics.TraceEventType eventType, int id, params object[] data)
        {
            if ((Filter != null) && !Filter.ShouldTrace(eventCache, source, eventType, id, null, null, null, data))
            {
                return;
            }

            // A null or empty array writes nothing. Otherwise the elements are joined with "; ",
            // and a null element adds an empty part: {1, null, "x"} gives "1; ; x".
            if (data == null || data.Any() == false)
            {
                return;
            }

            WriteLogLine(eventType, String.Join("; ", data.Select(o => o?.ToString())));
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if ((Filter != null) && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                return;
            }

            WriteLogLine(eventType, message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, System.Diagnostics.TraceEventType eventType, int id, string format, params object[] args)
        {
            if ((Filter != null) && !Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
            {
                return;
            }

            WriteLogLine(eventType, String.Format(format, args));
        }

        public override void Write(string message)
        {
            // Write and WriteLine behave the same. Each call produces a complete Information
            // record, with no buffering of partial lines.
            WriteLogLine(System.Diagnostics.TraceEventType.Information, message);
        }

        public override void WriteLine(string message)
        {
            WriteLogLine(System.Diagnostics.TraceEventType.Information, message);
        }

        /// <summary>
        /// Lokaler Protokoll-Logger - Schreibt einen CSV-Datensatz anhand der Eingabedaten.
        /// </summary>
        /// <param name="type">Trace-Ereignistyp</param>
        /// <param name="data">Ein beliebiges Objekt als Eingabe.</param>
        public void WriteLogLine(System.Diagnostics.TraceEventType type, object data)
        {
            try
            {
                // Any other active call on any thread raises the count above 1. The stack
                // inspection below then decides whether this call is a true re-entry.
                if (Interlocked.Increment(ref inLog) > 1)
                {
                    // Anti rekursiv
                    var newTrace = new StackTrace(false);
                    var frames = newTrace.GetFrames();
                    // frames[1] is the method that called WriteLogLine. If that method also
                    // appears deeper in the stack, as in TraceEvent, then field code, then
                    // TraceEvent again, the inner call is dropped. The finally block still
                    // decrements the counter.
                    var thisMethod = frames[1].GetMethod();

                    if (frames.Skip(2).Any(f => thisMethod.Equals(f.GetMethod()))) return;
                }

                // pure message + human logfile suitable message
                Dictionary<string, string> fields = GetFields(type, data);
                StringBuilder BaseLine = new StringBuilder(1024);
                // This time picks the file name date and the queue timestamp. The Date and Time
                // columns take their own DateTime.Now in GetBaseFields, so the two can differ by
                // the time elapsed in between.
                DateTime now = DateTime.Now;

                // Kopf-Zeile (Basiszeile)
                foreach (string headerKey in BaseFields.Concat(AdditionalFieldNames ?? Array.Empty<string>()))
                {
                    // Every column is followed by ';'. A name with no value in fields gives an
                    // empty column, and values are written as they are, without CSV escaping.
                    BaseLine.AppendFormat("{0};", GetFieldValue(fields, headerKey));
                }

                // Opens the quoted Message field (closed after each message line below) with a
                // random value below 2^30 (1073741824). Every physical line of one message shares it.
                BaseLine.AppendFormat("\"R{0};", myRandom.Next(1 << 30));

                string sIndent = string.Empty;
                if (IndentLevel > 0)
                {
                    // The indent is IndentLevel times IndentSize spaces, for example 2 × 4 = 8. It
                    // sits inside the quoted message, after the tag.
                    sIndent = sIndent.PadRight(IndentLevel * IndentSize);
                }
                BaseLine.Append(sIndent);

                // This prefix, columns plus tag plus indent, is repeated at the start of every
                // physical line of the message.
                string realbase = BaseLine.ToString();

                // für die Zeit createCSVLine
                BaseLine = new StringBuilder(1024);

                bool first = true;
                // CRLF and lone CR become LF, and LFs at either end are trimmed before the split.
                // "a\r\nb\rc\n" gives the lines a, b and c, each written as its own record with
                // the same prefix. An empty message still gives one record with empty text.
                foreach (var messageline in GetFieldValue(fields, "Message").Replace(Environment.NewLine, "\n").Replace('\r', '\n').Trim('\n').Split('\n'))
                {
                    if (!first) BaseLine.AppendLine();
                    BaseLine.Append(realbase);
                    // The true flag stops createCSVLine from adding outer quotes, because the
                    // quote opened in the prefix is closed on the next line. Inner quotes are
                    // still doubled.
                    BaseLine.Append(createCSVLine(messageline, true));
                    BaseLine.Append('"');
                    first = false;
                }

                if (WriteHash)
                {
                    // Vor dem Anhängen der Prüfsumme den Halbwert bestimmen.
                    int halfLength = BaseLine.Length / 2;

                    // Links von Salt einen Teil, rechts vom Salt den anderen Teil der aktuellen Zeile als Prüfstring verwenden.
                    // Halber Wert als Mitte => wird 90° gedreht, ist die Prüfsumme weiterhin sicher (der erste Teil würde bei Drehung am Ende stehen).
                    byte[] hash = Hash.CalculateHash(BaseLine.ToString().Substring(0, halfLength) + Salt + BaseLine.ToString().Substring(halfLength), HashType);

                    // The hash is added once, as a last column after the final message line, and
                    // covers every line of the record.
                    BaseLine.Append(';');
                    BaseLine.Append(UtilityFunctions.ToHexString(hash));
                }

                // Critical, Error and Warning records give false and are always written
                // synchronously. Every other type may be queued.
                var isWrite = IsWriteLog(type);
                writeToLogging(now, isWrite, BaseLine.ToString(), fields);
            }
            finally
            {
                // The finally block runs on the early re-entry return too, so the counter always
                // drops back.
                Interlocked.Decrement(ref inLog);
            }
        }

        private string GetFieldValue(Dictionary<string, string> fields, string key)
        {
            // A missing key gives an empty string instead of throwing.
            if (fields.TryGetValue(key, out var value))
            {
                return value;
            }
            return string.Empty;
        }

        protected virtual string GetLogFilePath(DateTime timestamp, Dictionary<string, string> fields)
        {
            // Subclasses can override this to pick a directory from the timestamp or the record's
            // fields.
            return LogFilePath;
        }

        /// <summary>
        /// Gibt den Namen der Protokolldatei mit oder ohne Pfad zurück.
        /// </summary>
        /// <param name="timestamp">Datum für welches die Protokolldatei ermittelt werden soll.</param>
        /// <returns></returns>
        public virtual string GetLogFileName(DateTime timestamp)
        {
            // A null or empty name makes writeToLogging fall back to
            // "<yyyy-MM-dd>_<SaveProductName>.log".
            return null;
        }

        /// <summary>
        /// Gibt den Namen der Protokolldatei mit oder ohne Pfad zurück.
        /// </summary>
        /// <param name="timestamp">Datum für welches die Protokolldatei ermittelt werden soll.</param>
        /// <returns></returns>
        public virtual string GetLogFileName(DateTime timestamp, Dictionary<string, string> fields)
        {
            return GetLogFileName(timestamp);
        }

        protected virtual string UserName
        {
            // The default null leaves the User column empty and turns off the per-user
            // subdirectory.
            get { return null; }
        }

        protected virtual string ProductName
        {
            get { return _ProductName; }
        }

        protected virtual string[] AdditionalFields
        {
            // These values are matched by position to AdditionalFieldNames through
            // GetAdditionalFields.
            get { return null; }
        }

        /// <summary>
        /// Feldnamen der zusätzlichen Felder.
        /// </summary>
        protected virtual string[] AdditionalFieldNames
        {
            // Null means no extra columns, both in records and in HeaderLine.
            get { return null; }
        }

        /// <summary>
        /// The default ignores the exception. Errors from path building, synchronous writes and the
        /// background thread all end up here.
        /// </summary>
        protected virtual void TraceException(Exception ex)
        {
        }

        protected virtual Dictionary<string, string> GetBaseFields(TraceEventType type, object logInput)
        {
            var result = new Dictionary<string, string>();
            var now = DateTime.Now;

            // The date is year-month-day, and the time carries milliseconds after a comma.
            result["Date"] = now.ToString("yyyy-MM-dd");
            result["Time"] = now.ToString("HH:mm:ss,fff");
            result["Machine"] = Environment.MachineName;
            result["User"] = GetLineUserName(logInput);
            result["ProcessId"] = Process.GetCurrentProcess().Id.ToString();
            result["ThreadId"] = Thread.CurrentThread.ManagedThreadId.ToString();
            // The type is wrapped in double quotes, since column values are written as they are.
            result["Type"] = "\"" + TypeString(type) + "\"";

            return result;
        }

        /// <summary>
        /// Gibt die Felder des Logfile Datensatzes zurück.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="logInput"></param>
        /// <returns></returns>
        protected virtual Dictionary<string, string> GetFields(TraceEventType type, object logInput)
        {
            var result = GetBaseFields(type, logInput);

            if (AdditionalFieldNames != null)
            {
                // The returned array must have at least as many entries as AdditionalFieldNames,
                // because it is read by index.
                var addFields = GetAdditionalFields(logInput);

                for (int i = 0; i < AdditionalFieldNames.Length; i++)
                {
                    result[AdditionalFieldNames[i]] = addFields[i];
                }
            }

            // Message is set last, so it overwrites any additional field that is also named
            // "Message".
            result["Message"] = GetMessage(logInput);

            return result;
        }

        /// <summary>
        /// Gibt den generierte Zusatz-Log-Felder zurück.
        /// </summary>
        /// <param name="logInput"></param>
        /// <returns></returns>
        protected virtual string[] GetAdditionalFields(object logInput)
        {
            return AdditionalFields;
        }

        /// <summary>
        /// Gibt die zu loggende Message zurück.
        /// </summary>
        protected virtual string GetMessage(object logInput)
        {
            string text = logInput?.ToString();

            // A null input or a null ToString result becomes an empty message.
            if (text == null)
                text = string.Empty;

            return text;
        }

        /// <summary>
        /// Gibt den Benutzernamen für den logging Eintrag zurück.
        /// </summary>
        /// <param name="logInput"></param>
        /// <returns></returns>
        protected virtual string GetLineUserName(object logInput)
        {
            return UserName;
        }

        protected virtual void WriteToFile(DateTime timestamp, string filepath, string message)
        {
            lock (myLock)
            {
                try
                {
                    CreateDirectoryOfFilepath(filepath);
                }
                catch (Exception ex)
                {
                    // If the directory cannot be created, the same file name is written into the
                    // system temp directory instead.
                    if (ReportWriteError("ReportWriteErrors"))
                        Console.WriteLine("Could not create Folder '" + filepath + "': " + ex.Message);
                    filepath = UtilityFunctions.PathFileCombine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileName(filepath));
                }

                int retry = 0;
                const int retryCount = 5;

                // At most five attempts are made. After the fifth failure the text goes to the
                // same path plus ".error" and the process id, for example log.log.error1234. An
                // exception from that write leaves this method.
                while (retry < retryCount)
                {
                    retry++;
                    try
                    {
                        WriteToFileIntern(timestamp, filepath, message);
                        return;
                    }
                    catch (Exception ex)
                    {
                        if (ReportWriteError("ReportWriteErrors"))
                            Console.WriteLine("Could not write LogData: " + ex.Message);

                        if (retry == retryCount)
                        {
                            WriteToFileIntern(timestamp, filepath + ".error" + Process.GetCurrentProcess().Id.ToString(), message);
                        }

                        // The pause is a random 0 to 199 ms, applied after every failed attempt,
                        // the last one included.
                        Thread.Sleep(myRandom.Next(200));
                    }
                }
            }
        }

        private bool ReportWriteError(string type)
        {
            // The setting is looked up by property name on the runtime type. If the property is
            // missing or not an ErrorReporting value, the error is reported.
            var pi = GetType().GetProperty(type);
            if (pi != null)
            {
                var val = pi.GetValue(this);
                if (val != null && val is ErrorReporting error)
                {
                    switch (error)
                    {
                        case ErrorReporting.Once:
                            // With Once, only the first error is reported. Switching to Never or
                            // Always clears the mark, so a later Once reports again.
                            if (_ReportWriteErrorsDone.Contains(type))
                                return false;
                            _ReportWriteErrorsDone.Add(type);
                            break;
                        case ErrorReporting.Never:
                            _ReportWriteErrorsDone.Remove(type);
                            return false;
                        default:
                            _ReportWriteErrorsDone.Remove(type);
                            break;
                    }
                }
            }
            return true;
        }

        protected virtual void WriteToFileIntern(DateTime timestamp, string filepath, string message)
        {
            // Append mode creates a missing file. A position of 0 means the file is empty, so the
            // header line is written first.
            var f = new System.IO.FileStream(filepath, System.IO.FileMode.Append);
            var w = new System.IO.StreamWriter(f);
            if (f.Position == 0)
            {
                // new one
                w.WriteLine(this.HeaderLine);
            }
            w.WriteLine(message);
            w.Close();
            f.Close();
        }

        protected string SaveProductName
        {
            get
            {
                // The value is computed once and cached, so later changes to ProductName do not
                // affect file names.
                if (_SaveProductName == null)
                {
                    string s = ProductName;
                    // The name is cut to 128 characters, then invalid file and path characters,
                    // spaces, dots, tabs, CR and LF become '_'. For example, "My.App 2" becomes
                    // "My_App_2".
                    if (s.Length > 128)
                        s = s.Remove(128);
                    foreach (char c in Path.GetInvalidFileNameChars())
                        s = s.Replace(c, '_');
                    foreach (char c in Path.GetInvalidPathChars())
                        s = s.Replace(c, '_');

                    s = s.Replace(' ', '_');
                    s = s.Replace('.', '_');
                    s = s.Replace('\t', '_');
                    s = s.Replace('\r', '_');
                    s = s.Replace('\n', '_');

                    _SaveProductName = s;
                }
                return _SaveProductName;
            }
        }

        /// <summary>
        /// Kopfzeile: kommaseperatierte Liste der Spaltenbezeichnungen
        /// </summary>
        protected string HeaderLine
        {
            get
            {
                // The layout matches the records: base columns, additional names, Message, and
                // Hash only when WriteHash is on. The random tag sits inside the Message column.
                string line = string.Join(";", BaseFields) + ";";

                string[] fields = AdditionalFieldNames;
                if (fields?.Length > 0)
                {
                    foreach (var field in fields)
                    {
                        line += field + ";";
                    }
                }
                line += "Message";

                if (WriteHash)
                {
                    line += ";Hash";
                }

                return line;
            }
        }

        /// <summary>
        /// Hilfsfunktion, welche einen beliebigen Daten-Parameter per ToString zu einem String konvertiert und diesem per
        /// createCSVLine zur Verfügung stellt.
        /// </summary>
        private string createCSVLine(object data)
        {
            return createCSVLine(data.ToString());
        }

        /// <summary>
        /// wandelt die normale Textlänge für den logfileeintrag um
        /// </summary>
        /// <param name="sOriginal"></param>
        /// <returns></returns>
        private string createCSVLine(string sOriginal)
        {
            return createCSVLine(sOriginal, false);
        }

        private string createCSVLine(string sOriginal, bool isInQuotedString)
        {
            // Null or empty text gives an empty string.
            if (string.IsNullOrEmpty(sOriginal))
            {
                return string.Empty;
            }
            bool blToQuote = false;
            StringBuilder strB = new StringBuilder(sOriginal.Length * 2);

            for (int i = 0; i < sOriginal.Length; i++)
            {
                KeyValuePair<bool, string> c;
                if (CsvCharList.TryGetValue(sOriginal[i], out c))
                {
                    // One character with a true flag is enough to quote the whole value. "a;b"
                    // becomes "a;b" in quotes unless isInQuotedString is set.
                    blToQuote |= c.Key;
                    strB.Append(c.Value);
                }
                else
                {
                    strB.Append(sOriginal[i]);
                }
            }

            // kennzeichnen mit quote
            if (blToQuote && !isInQuotedString)
            {
                return "\"" + strB.ToString() + "\"";
            }
            return strB.ToString();
        }

        private string TypeString(TraceEventType type)
        {
            // Critical and Error both map to "Error", and Verbose maps to "Debug". Information and
            // every other type map to "Info".
            switch (type)
            {
                case TraceEventType.Critical:
                    return "Error";
                case TraceEventType.Error:
                    return "Error";
                case TraceEventType.Warning:
                    return "Warning";
                case TraceEventType.Verbose:
                    return "Debug";
                default:
                    return "Info";
            }
        }

        private bool IsWriteLog(TraceEventType type)
        {
            switch (type)
            {
                case TraceEventType.Critical:
                    return false;
                case TraceEventType.Error:
                    return false;
                case TraceEventType.Warning:
                    return false;
                case TraceEventType.Verbose:
                    return true;
                default:
                    return true;
            }
        }

        private void writeToLogging(DateTime dTime, bool isWriteLog, string sMessage, Dictionary<string, string> fields)
        {
            try
            {
                var userName = GetFieldValue(fields, "User");
                string logFilePath = GetLogFilePath(dTime, fields);
                // A null path becomes empty, so the file lands relative to the working directory.
                // A non-empty path gets a trailing separator, so the parts below can be appended.
                if (logFilePath == null)
                {
                    logFilePath = string.Empty;
                }
                else if (logFilePath.Length > 0)
                {
                    if (!logFilePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        logFilePath += Path.DirectorySeparatorChar.ToString();
                    }
                }

                if (PerUserLogfile && !string.IsNullOrEmpty(userName))
                {
                    logFilePath += UtilityFunctions.SaveUserFilename(userName) + Path.DirectorySeparatorChar.ToString();
                }

                string logFileName = GetLogFileName(dTime, fields);
                if (!string.IsNullOrEmpty(logFileName))
                {
                    logFilePath += logFileName;
                }
                else
                {
                    // This is the fallback name: the record date, an underscore, the cleaned
                    // product name and ".log".
                    logFilePath += dTime.ToString("yyyy-MM-dd") + "_" + SaveProductName + ".log";
                }

                // The record is queued only when it is not severe and background logging is on.
                // Otherwise it is written before this call returns.
                if (isWriteLog && BackgroundLogging)
                {
                    lock (myLogQueue)
                    {
                        myLogQueue.Enqueue(new QueueEntry { File = logFilePath, Message = sMessage, TimeStamp = dTime });
                        myLogEvent.Set();
                    }
                }
                else
                {
                    WriteToFile(dTime, logFilePath, sMessage);
                }
            }
            catch (Exception ex)
            {
                TraceException(ex);
            }
        }

        protected void CreateDirectoryOfFilepath(string filepath)
        {
            // The directory is the text before the last separator, with the alternate separator
            // tried only if the main one is absent. A bare file name creates nothing.
            int idx = filepath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            if (idx == -1) idx = filepath.LastIndexOf(System.IO.Path.AltDirectorySeparatorChar);
            if (idx == -1) return;

            var path = filepath.Substring(0, idx);

            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// A snapshot of one queued record: the target path, the finished text and its timestamp.
        /// </summary>
        public struct QueueEntry
        {
            public DateTime TimeStamp;
            public string File;
            public string Message;
        }
    }
}

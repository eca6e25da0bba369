/*
 * Holds one protocol entry with its time, text, context, file name and severity, built from a
 * DATEV entry, from plain values or from text alone. DatevEntriesToWrapper converts a DATEV array
 * entry by entry, and LogProtocolEntries writes entries under the DATEV source at a level chosen
 * from Type.
 */
using MelnoTec.Common;
using MelnoTec.DATEVconnect.DatevDataTypes;
using System;
using System.Collections.Generic;

namespace MelnoTec.DATEVconnect.TypeWrapper
{
    public class ProtocolEntryWrapper
    {
        /// <summary>
        /// The setters are internal, so outside this assembly entries can only be shaped through
        /// the constructors.
        /// </summary>
        public DateTime Time { get; internal set; }
        public string Text { get; internal set; }
        public string Context { get; internal set; }
        public Type Type { get; internal set; }
        public string FileName { get; internal set; }

        /// <summary>
        /// Stamps the local current time, unlike the DATEV constructor, which keeps the entry's own
        /// time.
        /// </summary>
        public ProtocolEntryWrapper(string text)
        {
            Time = DateTime.Now;
            Text = text;
        }

        public ProtocolEntryWrapper()
        {
            Time = DateTime.Now;
        }

        public ProtocolEntryWrapper(DatevProtocolEntry datevEntry)
        {
            Time = datevEntry.Time;
            Text = datevEntry.Text;
            Context = datevEntry.Context;
            FileName = datevEntry.FileName;
            // The match is exact and case-sensitive: 'Warning' or a null type becomes Unkown.
            switch (datevEntry.Type)
            {
                case "information": Type = Type.Information;
                    break;
                case "warning": Type = Type.Warning;
                    break;
                case "error": Type = Type.Error;
                    break;
                default: Type = Type.Unkown;
                    break;
            }
        }
        public ProtocolEntryWrapper(DateTime time, string text, string context, string fileName, Type type = Type.Unkown)
        {
            Time = time;
            Text = text;
            Context = context;
            Type = type;
            FileName = fileName;
        }

        /// <summary>
        /// An empty input yields an empty array; a null input throws when iterated.
        /// </summary>
        public static ProtocolEntryWrapper[] DatevEntriesToWrapper(DatevProtocolEntry[] datevEntries)
        {
            List <ProtocolEntryWrapper> entries = new List <ProtocolEntryWrapper> ();
            foreach (DatevProtocolEntry datevEntry in datevEntries)
            {
                entries.Add(new ProtocolEntryWrapper(datevEntry));
            }
            return entries.ToArray();
        }

        /// <summary>
        /// Unkown, Debug, Success and the unnamed value 0 left by the two text-only constructors
        /// all fall to the default and are logged as errors. Info and Exception equal Information
        /// and Error, so they take those cases.
        /// </summary>
        public static void LogProtocolEntries(params ProtocolEntryWrapper[] protocolEntries)
        {
            foreach (ProtocolEntryWrapper entry in protocolEntries)
            {
                switch (entry.Type)
                {
                    case Type.Information:
                        Logging.WriteInfoWithSource(DatevConstants.DATEV_SOURCE, entry.Text);
                        break;
                    case Type.Warning:
                        Logging.WriteWarnWithSource(DatevConstants.DATEV_SOURCE, entry.Text);
                        break;
                    case Type.Error:
                    default:
                        Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, entry.Text);
                        break;
                }
            }
        }
    }
}

/*
 * Decides for each trace event whether it passes, applying checks in a fixed order: the event-type
 * mask, then denied ids, allowed ids, denied sources and allowed sources. The first check that
 * fails rejects the event. The four lists are handed out by reference, so callers fill them after
 * construction, and any change applies to the next event.
 */
using System.Diagnostics;
using System.Collections.Generic;

namespace MelnoTec.Common
{
    public class CKTraceFilter : TraceFilter
    {
        private List<int> _AllowedIds = new List<int>();
        private List<int> _DeniedIds = new List<int>();
        private List<string> _AllowedSources = new List<string>();
        private List<string> _DeniedSources = new List<string>();
        /// <summary>
        /// All bits are set, so by default every event type passes the mask.
        /// </summary>
        private TraceEventType _EventMask = (TraceEventType)~0;

        public List<int> AllowedIds
        {
            get { return _AllowedIds; }
        }

        public List<int> DeniedIds
        {
            get { return _DeniedIds; }
        }

        public List<string> AllowedSources
        {
            get { return _AllowedSources; }
        }

        public List<string> DeniedSources
        {
            get { return _DeniedSources; }
        }

        public TraceEventType EventMask
        {
            get { return _EventMask; }
            set { _EventMask = value; }
        }

        /// <summary>
        /// SourceLevels values are cumulative bit sets, so assigning SourceLevels.Warning lets
        /// Critical, Error and Warning through.
        /// </summary>
        public SourceLevels AndAboveEventMask
        {
            set { _EventMask = (TraceEventType)value; }
        }

        public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType,
          int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            // This is a bitwise test. With mask Critical|Error (3), a Warning event (4) gives 0
            // and is rejected.
            if ((_EventMask & eventType) == 0)
            {
                return false;
            }

            // DenyIds
            foreach (int i in _DeniedIds)
            {
                if (i == id)
                    return false;
            }

            // AllowIds
            if (_AllowedIds.Count > 0)
            {
                bool allowed = false;

                foreach (int i in _AllowedIds)
                {
                    if (i == id)
                    {
                        allowed = true;
                        break;
                    }
                }

                if (!allowed)
                    return false;
            }

            // DenySource
            foreach (string s in _DeniedSources)
            {
                // The string comparison is ordinal and case-sensitive.
                if (s == source)
                    return false;
            }

            // AllowSources
            if (_AllowedSources.Count > 0)
            {
                bool allowedSource = false;

                foreach (string s in _AllowedSources)
                {
                    if (s == source)
                    {
                        allowedSource = true;
                        break;
                    }
                }

                if (!allowedSource)
                    return false;
            }

            return true;
        }
    }
}

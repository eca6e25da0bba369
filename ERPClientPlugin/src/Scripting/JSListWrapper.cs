/*
 * Gives scripts a read-only snapshot of a sequence. Scripts get a length, the first element, an
 * indexer with bounds checks, enumeration, and a forEach that calls a script function for each
 * element, plus string conversion for display. The IList members the host needs are present but
 * hidden from scripts. Add, Clear, Insert, Remove and RemoveAt throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ClearScript;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    [NoDefaultScriptAccess]
    public class JSListWrapper<T> : IList
    {
        private List<T> m_list;

        public JSListWrapper(IEnumerable<T> elements)
        {
            // The elements are copied into a new list, so later changes to the source sequence do
            // not show here.
            m_list = new List<T>(elements);
        }

        /// <summary>
        /// Static in a generic class, so one HostFunctions instance is shared by every list with
        /// the same type argument.
        /// </summary>
        private static HostFunctions m_hostFunc = new HostFunctions();

        [NoScriptAccess]
        public List<T> List
        {
            get { return m_list; }
        }

        [ScriptMember("length", ScriptAccess.ReadOnly)]
        public int Count
        {
            [ScriptMember]
            get { return m_list.Count; }
        }


        [ScriptMember("first")]
        public T First()
        {
            // An empty list gives default(T), for example null for a reference type.
            return m_list.FirstOrDefault();
        }

        public object this[int index]
        {
            get { 
                // Only the upper bound is checked here. A negative index reaches List<T>, which
                // throws ArgumentOutOfRangeException.
                if (index >= m_list.Count)
                    throw new System.IndexOutOfRangeException();
                return m_list[index];
            }
            set {}
        }

        [NoScriptAccess]
        public bool IsFixedSize
        {
            get { return true; }
        }

        [NoScriptAccess]
        public bool IsReadOnly
        {
            get { return true; }
        }

        [NoScriptAccess]
        public bool IsSynchronized
        {
            get { return false; }
        }

        [NoScriptAccess]
        public object SyncRoot
        {
            get { return m_list; }
        }

        [NoScriptAccess]
        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        [NoScriptAccess]
        public void Clear()
        {
            throw new NotSupportedException();
        }

        [NoScriptAccess]
        public bool Contains(object value)
        {
            return IndexOf(value) >= 0;
        }

        [NoScriptAccess]
        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        [NoScriptAccess]
        public int IndexOf(object value)
        {
            return -1;
        }

        [NoScriptAccess]
        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        [NoScriptAccess]
        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        [NoScriptAccess]
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        [ScriptMember("valueOf")]
        public virtual object ValueOf()
        {
            return this.ToString();
        }

        [ScriptMember("toString")]
        public override string ToString()
        {
            // An empty list converts to null, and three elements give "Collection[3]"; valueOf
            // returns the same string.
            if (this.Count == 0)
                return null;
            return $"Collection[{Count}]";
        }

        [ScriptMember("forEach")]
        public void ForEach(object scriptFunc)
        {
            // Returns before the script function is converted, so an empty list never touches the
            // argument.
            if (this.Count == 0)
                return;
            // Converts the script function into a delegate taking the element, its zero-based
            // index and this list. This is the same argument order as JavaScript's Array.forEach.
            var func = m_hostFunc.del<Action<T, int, JSListWrapper<T>>>(scriptFunc);
            int i = 0;
            foreach (var elem in m_list)
            {
                func(elem, i++, this);
            }
        }

        public new Type GetType()
        {
            return base.GetType();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
    }
}

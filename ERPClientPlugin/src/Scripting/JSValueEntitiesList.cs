/*
 * Presents the edit model's field values to scripts as a read-only, array-like list. Indexing and
 * forEach wrap each stored value in a fresh JSEntityContainerWrapper built from the shared script
 * context and model. Count is published to scripts as length. The IList members that change or
 * search the list are hidden from scripts. toString and valueOf give a short element-count
 * summary.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using System;
using System.Collections;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    public class JSValueEntitiesList : IList
    {
        private readonly EntityEditModel m_model;
        private readonly ScriptContext m_scriptContext;

        private ScriptContext GetScriptContext() => m_scriptContext;
        internal JSValueEntitiesList(ScriptContext ctx, EntityEditModel model)
        {
            m_scriptContext = ctx;
            m_model = model;
        }
        /// <summary>
        /// Shared by all instances and used only to turn script functions into .NET delegates in
        /// ForEach.
        /// </summary>
        private static Microsoft.ClearScript.HostFunctions host = new Microsoft.ClearScript.HostFunctions();

        public object this[int index]
        {
            get
            {
                // Only the upper bound is checked here; an index equal to or above length throws
                // IndexOutOfRangeException.
                if(index >= m_model.FieldList.Values.Length)
                    throw new IndexOutOfRangeException();
                // A new wrapper is built on every read, so two reads of the same index return
                // different objects.
                return new JSEntityContainerWrapper(GetScriptContext(),m_model,m_model.FieldList.Values[index]);
            }
            set
            {

            }
        }

        public new Type GetType() => base.GetType();

        [Microsoft.ClearScript.ScriptMember("length", Microsoft.ClearScript.ScriptAccess.ReadOnly)]
        public int Count
        {
            [Microsoft.ClearScript.ScriptMember]
            get => m_model.FieldList.Values.Length;
        }

        [Microsoft.ClearScript.NoScriptAccess]
        public bool IsFixedSize => true;

        [Microsoft.ClearScript.NoScriptAccess]
        public bool IsReadOnly => true;

        [Microsoft.ClearScript.NoScriptAccess]
        public bool IsSynchronized => false;

        [Microsoft.ClearScript.NoScriptAccess]
        public object SyncRoot => m_model.FieldList.Values;

        [Microsoft.ClearScript.NoScriptAccess]
        public int Add(object value)
        {
            throw new NotImplementedException();
        }

        [Microsoft.ClearScript.NoScriptAccess]
        public void Clear()
        {
            throw new NotImplementedException();
        }

        [Microsoft.ClearScript.NoScriptAccess]
        public bool Contains(object value)
        {
            return IndexOf(value) >= 0;
        }

        [Microsoft.ClearScript.NoScriptAccess]
        public void CopyTo(Array array, int index)
        {
            throw new NotImplementedException();
        }

        [Microsoft.ClearScript.NoScriptAccess]
        public IEnumerator GetEnumerator()
        {
            // Enumerates the raw stored values, whereas the indexer and ForEach hand out wrappers.
            return m_model.FieldList.Values.GetEnumerator();
        }

        [Microsoft.ClearScript.NoScriptAccess]
        public int IndexOf(object value)
        {
            return -1;
        }

        [Microsoft.ClearScript.NoScriptAccess]
        public void Insert(int index, object value)
        {
            throw new NotImplementedException();
        }

        [Microsoft.ClearScript.NoScriptAccess]
        public void Remove(object value)
        {
            throw new NotImplementedException();
        }

        [Microsoft.ClearScript.NoScriptAccess]
        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }

        [Microsoft.ClearScript.ScriptMember("valueOf")]
        public virtual object ValueOf() => ToString();

        [Microsoft.ClearScript.ScriptMember("toString")]
        public override string ToString()
        {
            // An empty list converts to null rather than to a string; with 3 values the result is
            // "[3 Elements]".
            if (this.Count == 0)
                return null;
            return string.Format("[{0} Elements]", this.Count);
        }

        [Microsoft.ClearScript.ScriptMember("forEach")]
        public void ForEach(object scriptFunc)
        {
            // Returns before converting scriptFunc, so an empty list never touches the callback.
            if (this.Count == 0)
                return;
            // The delegate's signature follows JavaScript's Array.prototype.forEach callback:
            // element, index and the list itself.
            var action = host.del<Action<JSEntityContainerWrapper, int, JSValueEntitiesList>>(scriptFunc);
            int index = 0;
            foreach (var entityValueContainer in m_model.FieldList.Values)
            {
                // index++ passes 0, 1, 2 and so on, in the order the values are enumerated.
                action(new JSEntityContainerWrapper(GetScriptContext(), this.m_model, entityValueContainer), index++, this);
            }
        }

        public override int GetHashCode() => base.GetHashCode();

        public override bool Equals(object obj) => base.Equals(obj);
    }
}

/*
 * Exposes the objects held by an external reference field to scripts as an indexable list, filled
 * from the field model when the wrapper is built. The index-based methods check bounds, ask the
 * field model for an edit or view model of the chosen entity, register it for disposal with the
 * owning model's script context, and wrap it in a JSEntityWrapper; createEntity does the same with
 * a create model. deleteEntity removes an entry through the field's view actions. valueOf reduces
 * the items to their ID values, and the deprecated capitalized methods warn before forwarding.
 */
using Microsoft.ClearScript;
using Newtonsoft.Json;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    [NoDefaultScriptAccess]
    public class JSExtRefEntityWrapper : JSListWrapper<JSEntityExpandoWrapper>
    {
        IExtReferenceValueModel m_model;

        internal JSExtRefEntityWrapper(ScriptContext ctx, IExtReferenceValueModel model) :
            base(model.GetReferencedObjects(false))
        {
            ScriptContext = ctx;
            m_model = model;
        }

        ScriptContext ScriptContext { get; }

        [ScriptMember("length")]
        public int length
        {
            [ScriptMember]
            get { return Count; }
        }
        [Obsolete]
        [ScriptMember("Edit")]
        public JSEntityWrapper Edit(int idx, string action=null)
        {
            ScriptContext.WarnDeprecatedNewName("Edit", "editEntity");
            return EditEntity(idx, action);
        }
        [ScriptMember("editEntity")]
        public JSEntityWrapper EditEntity(int idx, string action = null)
        {
            // Valid indexes are 0 to Count-1; with three items, index 3 throws.
            if (idx < 0 || idx >= Count)
                throw new Exception("Invalid index used");

            var listItem = List[idx];
            var temp = listItem.Entity;
            var model = m_model.GetJSEditModel(action, temp);
            // The sub-model is handed to the parent model's script context for disposal, which
            // requires ChangesContainer.Parent.Model to be non-null.
            AddToDispose(model);
            return new JSEntityWrapper(ScriptContext, model);
        }

        [ScriptMember("current")]
        public JSEntityWrapper Current
        {
            [ScriptMember]
            get
            {
                // Returns null when any link in the chain, or the child model for this field, is
                // missing.
                var model = m_model?.ChangesContainer?.Parent?.Model?.GetChildModel(m_model.Field.FieldName);
                if (model == null)
                {
                    return null;
                }
                return new JSEntityWrapper(ScriptContext, model);
            }
        }

        private void AddToDispose(EntityEditModel subModel)
        {
            m_model.ChangesContainer.Parent.Model.ScriptContext.DisposeContextObject(subModel);
        }

        [Obsolete]
        [ScriptMember("Load")]
        public JSEntityWrapper Load(int idx, string action = null)
        {
            ScriptContext.WarnDeprecatedNewName("Load", "loadEntity");
            return LoadEntity(idx, action);
        }
        [ScriptMember("loadEntity")]
        public JSEntityWrapper LoadEntity(int idx, string action = null)
        {
            if (idx < 0 || idx >= Count)
                throw new Exception("Invalid index used");

            var temp = List[idx].Entity;
            var model = m_model.GetJSViewModel(action, temp);
            AddToDispose(model);
            return new JSEntityWrapper(ScriptContext, model);
        }

        [Obsolete]
        [ScriptMember("Delete")]
        public void Delete(int idx)
        {
            ScriptContext.WarnDeprecatedNewName("Delete", "deleteEntity");
            DeleteEntity(idx);
        }
        [ScriptMember("deleteEntity")]
        public void DeleteEntity(int idx)
        {
            if (idx < 0 || idx >= Count)
                throw new Exception("Invalid index used");

            var entity = List[idx].Entity;

            // Prefers the remove-reference action and uses the delete action only when that is
            // null.
            var action = m_model.ViewActions.GetRemoveReferenceAction() ??
                m_model.ViewActions.GetDeleteAction();
            m_model.DoDelete(action, entity);
        }

        [Obsolete]
        [ScriptMember("Create")]
        public JSEntityWrapper Create(string action = null)
        {
            ScriptContext.WarnDeprecatedNewName("Create", "createEntity");
            return CreateEntity(action);
        }

        [ScriptMember("createEntity")]
        public JSEntityWrapper CreateEntity(string action = null)
        {
            var model = m_model.GetJSCreateModel(action);
            var entity = new JSEntityWrapper(ScriptContext, model);
            AddToDispose(model);
            return entity;
        }

        [ScriptMember("valueOf")] 
        public override object ValueOf()
        {
            // Items without an "ID" key map to 0. For example, items {ID:5} and {} give [5, 0].
            return List.Select(a => 
            {
                IDictionary<string, object> obj = a.Entity;
                if (obj.ContainsKey("ID"))
                    return obj["ID"];
                return 0;
            }).ToArray();
        }

        [ScriptMember("toString")]
        public override string ToString()
        {
            // An empty list returns null rather than a string.
            if (Count == 0)
                return null;

            return "JSExtRefEntityWrapper: " + JsonConvert.SerializeObject(List.ToArray(), Formatting.Indented);
        }
    }
}

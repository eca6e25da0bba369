/*
 * Exposes one entity edit model to ClearScript scripts as a dynamic object whose properties are
 * the model's fields. The constructor indexes the fields by name, ignoring case, and registers one
 * property-bag entry for each recognized field kind. Each entry has a getter that wraps or
 * converts the value for JavaScript; document, directory and primitive fields also get a setter
 * that converts script values back. Name-based queries and toString rebuild the name index when
 * the field list's Id changes. Saving is routed onto the model's dispatcher thread when called
 * from another thread, and the capitalized deprecated members warn before forwarding to their
 * camelCase counterparts.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.Reporting;
using Microsoft.ClearScript;
using Microsoft.ClearScript.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting.DMS;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    [NoDefaultScriptAccess]
    public class JSEntityWrapper : JSDynamicObject
    {
        /// <summary>
        /// Field models keyed by FieldName, ignoring case; UpdateCache rebuilds it whenever the
        /// field list's Id differs from m_cacheId.
        /// </summary>
        Dictionary<string, EntityPropertyModelBase> m_dict = new Dictionary<string, EntityPropertyModelBase>();
        /// <summary>
        /// Id of the field list that m_dict was last built from. The constructor leaves it null, so
        /// the first UpdateCache rebuilds m_dict unless the list's Id is also null.
        /// </summary>
        string m_cacheId;

        private EntityEditModel m_model;
        /// <summary>
        /// Chooses the save path in SaveInternal: CanSaveEntity/DoSave for the current entity,
        /// HasChanged/PerformSave otherwise.
        /// </summary>
        private bool m_isCurrentEntity;
        private JSValueEntitiesList m_valueList;

        internal JSEntityWrapper(ScriptContext ctx, EntityEditModel model, bool isCurrentEntity = false)
        {
            ScriptContext = ctx;
            m_model = model;
            m_isCurrentEntity = isCurrentEntity;
            // ToDictionary throws if two fields share a name that differs only by case.
            m_dict = model.FieldList.ToDictionary(a => a.FieldName, StringComparer.InvariantCultureIgnoreCase);
            m_valueList = new JSValueEntitiesList(ctx, m_model);

            // Must run after m_dict is filled, because property registration iterates it.
            InitDynamicObject();
        }

        private void UpdateCache()
        {
            if (m_cacheId != m_model.FieldList.Id)
            {
                m_dict = m_model.FieldList.ToDictionary(a => a.FieldName, StringComparer.InvariantCultureIgnoreCase);
                m_cacheId = m_model.FieldList.Id;
            }
        }

        [NoScriptAccess]
        internal ScriptContext ScriptContext { get; }

        [NoScriptAccess]
        public ERPConnection Connection
        {
            get { return m_model.Addon.ERPConnection; }
        }

        [NoScriptAccess]
        internal EntityEditModel Model
        {
            get { return m_model; }
        }

        [NoScriptAccess]
        public ERPEntity[] Entities
        {
            get { return m_model.GetCurrentEntities(false); }
        }

        [NoScriptAccess]
        public int Reference
        {
            get { return m_model.RefPath; }
        }

        [ScriptMember("__Id")]
        public int ID
        {
            get { return Entities.FirstOrDefault().Id; }
        }

        [Obsolete]
        [ScriptMember("ExtendedInfo")]
        public string ExtendedInfoDep
        {
            [ScriptMember]
            get 
            {
                ScriptContext.WarnDeprecated("ExtendedInfo", tr._("The 'ExtendedInfo' is deprecated, please use 'extendedInfo' instead."));
                return ExtendedInfo; 
            }
            [ScriptMember]
            set
            {
                ScriptContext.WarnDeprecated("ExtendedInfo", tr._("The 'ExtendedInfo' is deprecated, please use 'extendedInfo' instead."));
                ExtendedInfo = value;
            }
        }

        [ScriptMember("extendedInfo")]
        public string ExtendedInfo
        {
            [ScriptMember]
            get
            {
                // Returns the shared value only when every field holds the same one. For example,
                // "A","A" gives "A", while "A","B" gives an empty string; an empty field list also
                // gives an empty string.
                var info = m_model.FieldList.Values.FirstOrDefault()?.ExtendedInfo;
                if (!m_model.FieldList.Values.All(a => a.ExtendedInfo == info))
                {
                    info = string.Empty;
                }

                return info ?? string.Empty;
            }
            [ScriptMember]
            set
            {
                // Writes the same value to every field, so a later read returns it unless a field
                // is changed individually.
                foreach (var info in m_model.FieldList.Values)
                {
                    info.ExtendedInfo = value;
                }
            }

        }

        [Obsolete]
        [ScriptMember("Save")]
        public void SaveDep()
        {
            ScriptContext.WarnDeprecated("save", tr._("The 'Save' method is deprecated, please use 'save' instead."));
            Save();
        }
        [ScriptMember("save")]
        public void Save()
        {
            // When called from a thread without dispatcher access, the save runs synchronously on
            // the dispatcher and then queued script actions are processed. A null model or
            // dispatcher makes the comparison false, so the save runs directly.
            if (m_model?.Dispatcher?.CheckAccess() == false)
            {
                m_model.Dispatcher.Invoke(SaveInternal);
                m_model.ScriptContext.ProcessPendingActions();
            }
            else
                SaveInternal();
        }

        void SaveInternal()
        {
            var model = m_model;

            // Read-only models fail before any save logic runs.
            if (model.IsReadOnly)
                throw new Exception(tr._("This entity is read only and can't be saved."));

            if (m_isCurrentEntity)
            {
                // The current entity is saved only after CanSaveEntity approves it; other entities
                // are saved only when HasChanged reports changes, so an unchanged one is a no-op.
                if (model.CanSaveEntity())
                {
                    model.DoSave(false);
                }
            }
            else
            {
                if (model.HasChanged())
                    model.PerformSave(true);
            }
        }

        /// <summary>
        /// The type tests run in order and the first match wins; a field that matches none of them
        /// gets no script property. Reference and external-reference fields supply only a getter
        /// factory.
        /// </summary>
        void InitDynamicObject()
        {
            foreach (var kv in m_dict)
            {
                var field = kv.Value;

                IPropertyBagObject obj = null;

                if (field is EntityReferencePropertyModel refModel)
                {
                    obj = new PropertyBagObject<EntityReferencePropertyModel>(refModel, model =>
                    {
                        return new JSRefEntityWrapper(this.ScriptContext, this.Model, model);
                    });
                }
                else
                if (field is EntityExtReferencePropertyModel extRefModel)
                {
                    obj = new PropertyBagObject<EntityExtReferencePropertyModel>(extRefModel, model =>
                    {
                        return new JSExtRefEntityWrapper(this.ScriptContext, model);
                    });
                }
                else
                if (field is EntityDocumentPropertymodel docModel)
                {
                    obj = new PropertyBagObject<EntityDocumentPropertymodel>(docModel, model =>
                    {
                        return new JSDocumentValueWrapper(this.ScriptContext, this.Model, model);
                    }, (model, value) =>
                    {
                        // Each assignment builds a fresh wrapper around the field model and
                        // assigns through it. It accepts another document wrapper, a FileObject,
                        // or anything else in its string form, with null passed on as null.
                        var wrapper = new JSDocumentValueWrapper(this.ScriptContext, this.Model, model);
                        if (value is JSDocumentValueWrapper)
                        {
                            wrapper.Assign(value as JSDocumentValueWrapper);
                        }
                        else if (value is FileObject)
                        {
                            wrapper.Assign((FileObject)value);
                        }
                        else
                        {
                            wrapper.Assign(value?.ToString());
                        }
                    });
                }
                else
                if (field is EntityDirectoryPropertyModel dirModel)
                {
                    obj = new PropertyBagObject<EntityDirectoryPropertyModel>(dirModel, model =>
                    {
                        return new JSDirectoryValueWrapper(this.ScriptContext, this.Model, model);
                    }, (model, value) =>
                    {
                        // Same pattern as for documents: a directory wrapper, a DirectoryObject,
                        // or otherwise the value's string form.
                        var wrapper = new JSDirectoryValueWrapper(this.ScriptContext, this.Model, model);
                        if (value is JSDirectoryValueWrapper)
                        {
                            wrapper.Assign((JSDirectoryValueWrapper)value);
                        }
                        else if (value is DirectoryObject)
                        {
                            wrapper.Assign(value as DirectoryObject);
                        }
                        else
                        {
                            wrapper.Assign(value?.ToString());
                        }
                    });
                }
                else
                if (field is IPrimitiveProperty prop)
                {
                    obj = new PropertyBagObject<IPrimitiveProperty>(prop, model =>
                    {
                        var value = model.GetPropertyValue();

                        // A boxed DateTime? is boxed as a plain DateTime, so both checks match the
                        // same values. The conversion to a JS date happens only when the model has
                        // a script context; otherwise the raw DateTime is returned.
                        if (value is DateTime || value is DateTime?)
                        {
                            if (m_model.ScriptContext != null)
                                value = m_model.ScriptContext.ConvertToJSDate(value as DateTime?);
                        }

                        return value;
                    }, (model, value) =>
                    {
                        var propType = model.ValueType;

                        if (value != null && (propType == typeof(DateTime) || propType == typeof(DateTime?)))
                        {
                            // A JS Date object is first turned into ticks by calling the engine's
                            // jsDateToTicks function, then parsed as UTC ticks. If parsing yields
                            // null, the value goes on unchanged to ConvertToType.
                            if (value is ScriptObject)
                            {
                                var jsDate = value as ScriptObject;
                                value = jsDate.Engine.Invoke("jsDateToTicks", jsDate);
                            }
                            var parsedDate = JSModelContext.DateTimeFromUTCTicks(value);
                            if (parsedDate != null)
                                value = parsedDate.Value;
                        }

                        // Converts to the field's declared ValueType before storing, for example a
                        // script number to the field's numeric type.
                        var objValue = Helper.ConvertToType(value, propType);

                        model.SetPropertyValue(objValue);
                    });
                }

                // Registered under the dictionary key, which is the field name as held in the
                // field list.
                if (obj != null)
                    AddProperty(kv.Key, obj);
            }
        }

        [ScriptMember("toString")]
        public override string ToString()
        {
            // Builds a name-to-value map from the current property values and serializes it as
            // indented JSON; fields that TryGetValue cannot read are omitted.
            UpdateCache();

            dynamic tmp = new ExpandoObject();
            IDictionary<string, object> tmpProps = tmp;

            foreach (var kv in m_dict)
            {
                if (TryGetValue(kv.Key, out object result))
                {
                    tmpProps[kv.Key] = result;
                }
            }

            return JsonConvert.SerializeObject(tmp, Formatting.Indented);
        }

        [Obsolete]
        [ScriptMember("IsValueSet")]
        public bool IsValueSetDep(string property)
        {
            ScriptContext.WarnDeprecatedNewName("IsValueSet", "isValueSet");
            return IsValueSet(property);
        }
        [ScriptMember("isValueSet")]
        public bool IsValueSet(string property)
        {
            UpdateCache();

            // Unknown names report false rather than throwing.
            if (!m_dict.ContainsKey(property))
                return false;
            return m_dict[property].IsSet;
        }

        [Obsolete]
        [ScriptMember("IsValueReadOnly")]
        public bool IsValueReadOnlyDep(string property)
        {
            ScriptContext.WarnDeprecatedNewName("IsValueReadOnly", "isValueReadOnly");
            return IsValueReadOnly(property);
        }

        [ScriptMember("isValueReadOnly")]
        public bool IsValueReadOnly(string property)
        {
            UpdateCache();

            // Unknown names count as read-only. A known field is read-only when the server flags
            // it or when the whole model is read-only.
            if (!m_dict.ContainsKey(property))
                return true;

            return m_dict[property].IsReadOnlyServer || m_model.IsReadOnly;
        }

        [Obsolete]
        [ScriptMember("IndividualEntities")]
        public JSValueEntitiesList IndividualEntitiesDep
        {
            [ScriptMember]
            get
            {
                ScriptContext.WarnDeprecatedNewName("IndividualEntities", "individualEntities");
                // Returns the single list instance created in the constructor, shared with
                // individualEntities.
                return m_valueList;
            }
        }

        [ScriptMember("individualEntities")]
        public JSValueEntitiesList IndividualEntities
        {
            [ScriptMember]
            get { return m_valueList; }
        }

        [Obsolete]
        [ScriptMember("IsReadOnly")]
        public bool IsReadOnlyDep
        {
            [ScriptMember]
            get
            {
                ScriptContext.WarnDeprecatedNewName("IsReadOnly", "isReadOnly");
                return IsReadOnlyEntity;
            }
        }

        [ScriptMember("isReadOnly")]
        public bool IsReadOnlyEntity
        {
            [ScriptMember]
            get { return m_model.IsReadOnly; }
        }
    }
}

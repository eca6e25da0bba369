/*
 * Exposes ERP entity data to ClearScript scripts as dynamic objects whose properties are
 * registered through the inherited AddProperty. JSEntityContainerWrapper wraps an editable
 * EntityValueContainer. It turns each field value into a property-bag entry that builds a script
 * wrapper on read and, for most value kinds, converts and writes back on assignment.
 * JSEntityExpandoWrapper wraps a read-only ExpandoObject row and maps script-visible names to data
 * field names. Both convert DateTime values to JS dates on read when a script context is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.Data;
using System.Data.Common;
using System.Collections;
using Microsoft.ClearScript;

using MelnoTec.Common;
using MelnoTec.ERP.Connection;

using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting.DMS;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    /// <summary>
    /// With NoDefaultScriptAccess, scripts see only the members marked with ScriptMember here; the
    /// other public members stay hidden.
    /// </summary>
    [NoDefaultScriptAccess]
    public class JSEntityContainerWrapper : JSDynamicObject
    {
        #region Data

        string m_cacheId;

        EntityEditModel m_model;
        EntityValueContainer m_entity;

        #endregion

        #region Constructor

        /// <summary>
        /// Init must run after m_entity is assigned, because it immediately walks Entity.Values to
        /// build the script properties.
        /// </summary>
        internal JSEntityContainerWrapper(ScriptContext ctx, EntityEditModel model, EntityValueContainer entity)
        {
            ScriptContext = ctx;
            m_model = model;
            m_entity = entity;

            Init();
        }

        #endregion

        #region Properties

        ScriptContext ScriptContext { get; }

        #endregion

        #region Utilities

        void UpdateCache()
        {
            if (m_cacheId != m_model.FieldList.Id)
            {
                m_cacheId = m_model.FieldList.Id;
            }
        }

        #endregion

        //----------------------------------------------------------------------

        #region JS properties

        [NoScriptAccess]
        public MelnoTec.ERP.Connection.ERPConnection Connection => m_model.Addon.ERPConnection;

        [NoScriptAccess]
        internal EntityEditModel Model => m_model;

        [NoScriptAccess]
        internal EntityValueContainer Entity => m_entity;

        /// <summary>
        /// Exposed to scripts under the name __Id, taken from the wrapped entity's id.
        /// </summary>
        [ScriptMember("__Id")]
        public int ID => m_entity.Entity.Id;

        [NoScriptAccess]
        public int Reference => m_model.RefPath;

        [Obsolete]
        [ScriptMember("ExtendedInfo")]
        public string ExtendedInfoDep
        {
            // Deprecated alias: each get or set logs a deprecation warning and then forwards to
            // ExtendedInfo.
            get { ScriptContext.WarnDeprecated("ExtendedInfo", tr._("Use property extendedInfo instead.")); return ExtendedInfo; }
            set { ScriptContext.WarnDeprecated("ExtendedInfo", tr._("Use property extendedInfo instead.")); ExtendedInfo = value; }
        }

        [ScriptMember("extendedInfo")]
        public string ExtendedInfo
        {
            get { return Entity.ExtendedInfo; }
            set { Entity.ExtendedInfo = value; }
        }

        #endregion

        //----------------------------------------------------------------------

        #region Methods

        void Init()
        {
            // Each entity value is registered as a script property under its dictionary key. The
            // first matching branch decides how it is wrapped, and values matching none of these
            // types get no property.
            foreach (var pair in Entity.Values)
            {
                var propertyValue = pair.Value;

                IPropertyBagObject jsField = null;

                if (propertyValue is EntityReferenceValueModel reference)
                {
                    // Reference values get a getter that wraps them in JSRefEntityWrapper; no
                    // setter delegate is passed.
                    jsField = new PropertyBagObject<EntityReferenceValueModel>(reference, p => new JSRefEntityWrapper(ScriptContext, Model, p), null);
                }
                else if (propertyValue is EntityExtReferenceValueModel extReference)
                {
                    jsField = new PropertyBagObject<EntityExtReferenceValueModel>(extReference, p => new JSExtRefEntityWrapper(ScriptContext, p), null);
                }
                else if (propertyValue is EntityDocumentValueModel document)
                {
                    // On read the document value is wrapped fresh. On write a new wrapper around
                    // the same model value is built, and Assign chooses its overload from the
                    // script value: another document wrapper, a FileObject, or else the value's
                    // string form (null stays null).
                    jsField = new PropertyBagObject<EntityDocumentValueModel>(document, p => new JSDocumentValueWrapper(ScriptContext, Model, p),
                        (p, value) =>
                        {
                            JSDocumentValueWrapper newDoc = new JSDocumentValueWrapper(ScriptContext, Model, p);
                            if (value is JSDocumentValueWrapper)
                                newDoc.Assign(value as JSDocumentValueWrapper);
                            else if (value is FileObject)
                                newDoc.Assign(value as FileObject);
                            else 
                                newDoc.Assign(value?.ToString());
                        });
                }
                else if (propertyValue is EntityDirectoryValueModel dir)
                {
                    // Same pattern as documents: a directory wrapper, a DirectoryObject, or the
                    // value's string form is assigned through a new JSDirectoryValueWrapper.
                    jsField = new PropertyBagObject<EntityDirectoryValueModel>(dir, p => new JSDirectoryValueWrapper(ScriptContext, Model, p),
                        (p, value) =>
                        {
                            JSDirectoryValueWrapper newDir = new JSDirectoryValueWrapper(ScriptContext, Model, p);
                            if (value is JSDirectoryValueWrapper)
                                newDir.Assign(value as JSDirectoryValueWrapper);
                            else if (value is DirectoryObject)
                                newDir.Assign(value as DirectoryObject);
                            else
                                newDir.Assign(value?.ToString());
                        });
                }
                else if (propertyValue is IPrimitiveValue primitive)
                {
                    jsField = new PropertyBagObject<IPrimitiveValue>(primitive, p =>
                    {
                        // DateTime reads become JS Date objects only when the model carries a
                        // script context; otherwise the raw .NET value is returned.
                        object fieldValue = p.GetPropertyValue();

                        // converts DateTime and DateTime? to JS Date if necessary
                        if ((fieldValue is DateTime || fieldValue is DateTime?) && m_model.ScriptContext != null)
                            fieldValue = m_model.ScriptContext.ConvertToJSDate(fieldValue as DateTime?);

                        return fieldValue;
                    },
                    (a, b) =>
                    {
                        // The target type of the field drives conversion, so a script string such
                        // as "5" assigned to an int field goes through Helper.ConvertToType.
                        var propertyType = a.ValueType;

                        if (b != null)
                        {
                            if (propertyType == typeof(DateTime) || propertyType == typeof(DateTime?))
                            {
                                // A JS Date arrives as a ScriptObject. It is first passed to the
                                // script function named by kDateTimeFromUTCTicks, and
                                // DateTimeFromUTCTicks then turns that result into a DateTime.
                                if (b is ScriptObject)
                                {
                                    var so = b as ScriptObject;
                                    b = so.Engine.Invoke(JSModelContext.kDateTimeFromUTCTicks, so);
                                }

                                DateTime? utcTicks = JSModelContext.DateTimeFromUTCTicks(b);
                                // If no DateTime can be derived, b keeps its value and
                                // ConvertToType gets the unconverted input.
                                if (utcTicks.HasValue)
                                    b = utcTicks.Value;
                            }
                        }

                        // A null assignment skips the date handling and is handed straight to
                        // ConvertToType.
                        var value = Helper.ConvertToType(b, propertyType);
                        a.SetPropertyValue(value);
                    });
                }

                if (jsField != null)
                    AddProperty(pair.Key, jsField);
            }
        }

        [ScriptMember("toString")]
        public override string ToString()
        {
            // Builds a JSON snapshot of the current script-visible values. Keys whose lookup
            // through TryGetValue fails are left out of the output.
            UpdateCache();

            dynamic jsonObject = new ExpandoObject();

            var fieldValues = (IDictionary<string, object>)jsonObject;
            foreach (var pair in Entity.Values)
            {
                object value;
                if (TryGetValue(pair.Key, out value))
                    fieldValues[pair.Key] = value;
            }

            // Serialized as indented JSON, so values appear as the property getters return them.
            return JsonConvert.SerializeObject(jsonObject, Formatting.Indented);
        }

        [Obsolete]
        [ScriptMember("IsValueSet")]
        public bool IsValueSetDep(string property)
        {
            ScriptContext.WarnDeprecatedNewName("IsValueSet", nameof(IsValueSet));
            return IsValueSet(property);
        }

        [ScriptMember("isValueSet")]
        public bool IsValueSet(string property)
        {
            UpdateCache();

            // An unknown field name yields false instead of throwing.
            if (!Entity.Values.ContainsKey(property))
                return false;

            return Entity.Values[property].IsSet;
        }

        #endregion
    }

    //--------------------------------------------------------------------------------
    // ENTITY EXPANDO WRAPPER
    //--------------------------------------------------------------------------------

    public class JSEntityExpandoWrapper : JSDynamicObject
    {
        #region Data

        /// <summary>
        /// Maps the name scripts use to the data field name in the expando. In extendable mode the
        /// key is the configured entity field; otherwise key and value are the same.
        /// </summary>
        Dictionary<string, string> m_properties;
        /// <summary>
        /// Names for which script properties are created; in legacy mode this can also hold data
        /// field names that are not keys of m_properties.
        /// </summary>
        List<string> m_propertiesList;
        ExpandoObject m_entity;
        JSModelContext m_ctx;
        bool m_legacyMode;

        #endregion

        //----------------------------------------------------------------------

        #region Constructor

        internal JSEntityExpandoWrapper(IReferenceValueModelBase model, ExpandoObject entity, bool legacyMode = false)
        {
            InitEntity(entity, legacyMode, model.ScriptContext);

            // In extendable mode, only view columns with a non-empty entity-field setting are
            // mapped. ToDictionary throws if two columns configure the same entity field.
            if (model.Field.Config.GetBoolValue(CKJSModelContext.pPropertyCanBeExtendable, false))
            {
                // for ERP2DMSArchive
                m_properties = model.Field.ViewInfo.ViewColumns
                    .Where(a => !string.IsNullOrEmpty(a.Configuration.GetStringValue(CKJSModelContext.pEntityField, null)))
                    .ToDictionary(a => a.Configuration.GetStringValue(CKJSModelContext.pEntityField, null), a => a.FieldName);
            }
            else
            {
                // for ERP2DMSShell
                m_properties = model.Field.ViewInfo.ViewColumns.ToDictionary(a => a.FieldName, a => a.FieldName) ?? new Dictionary<string, string>();
            }

            m_propertiesList = m_properties.Keys.ToList();

            // - 18.09.2019 - when legacy mode then also fields are accessible that are not part of the field list
            if (legacyMode && model.Field.Config.GetBoolValue(CKJSModelContext.pPropertyCanBeExtendable, false))
            {
                foreach (var p in m_properties.Values)
                {
                    if (!m_propertiesList.Contains(p))
                        m_propertiesList.Add(p);
                }
            }

            InitProperties();
        }

        /// <summary>
        /// Maps every EntityDialogPropertyModelBase field by its own FieldName and appends the
        /// entity-id key to the property list.
        /// </summary>
        internal JSEntityExpandoWrapper(EntityEditModel model, ExpandoObject entity, JSModelContext ctx)
        {
            InitEntity(entity, false, ctx);

            // key = EntityField, value = FieldName
            m_properties = model.Fields.Values.Where(a => a is EntityDialogPropertyModelBase)
                .ToDictionary(a => a.FieldName, a => a.FieldName);

            m_propertiesList = m_properties.Keys.Concat(new string[] { CKJSModelContext.pEntityId }).ToList();

            InitProperties();
        }

        void InitEntity(ExpandoObject entity, bool legacyMode, JSModelContext ctx)
        {
            m_legacyMode = legacyMode;
            m_ctx = ctx;
            m_entity = entity;
        }

        #endregion

        //----------------------------------------------------------------------

        #region Public

        /// <summary>
        /// Resolves a the entity field name to the corresponding data field.
        /// </summary>
        public string GetFieldName(string name)
        {
            // Lookup uses the script-side key. An unmapped name throws with a message that the
            // column is not in the view.
            if (m_properties.ContainsKey(name))
                return m_properties[name];

            throw new Exception(tr._("Column [{0}] is not in the view.", name));
        }

        #endregion

        //----------------------------------------------------------------------

        #region JS properties

        [NoScriptAccess]
        public ExpandoObject Entity => m_entity;

        [ScriptMember("__Id")]
        public int ID
        {
            get
            {
                // ExpandoObject implements IDictionary<string, object>, which allows key lookups
                // without dynamic dispatch.
                IDictionary<string, object> dict = m_entity;
                if (dict != null && dict.ContainsKey(CKJSModelContext.pEntityId))
                    return (dict[CKJSModelContext.pEntityId] as int?).GetValueOrDefault(); // default to 0
                return 0;
            }
        }

        /// <summary>
        /// Returns the raw stored id object, 0 when the entity has no id key, and null when there
        /// is no entity.
        /// </summary>
        public object valueOf() // this is needed for MultiItemSelecton, in order to resolve the id properly
        {
            if (m_entity == null)
                return null;

            IDictionary<string, object> dict = m_entity;
            if (dict.ContainsKey(CKJSModelContext.pEntityId))
                return dict[CKJSModelContext.pEntityId];

            return 0;
        }

        public object toString()
        {
            if (m_entity == null)
                return null;

            // The whole expando is serialized, including fields that have no script property.
            string json = JsonConvert.SerializeObject(m_entity, Formatting.Indented);
            return "Entity:\n" + json + "\n";
        }

        #endregion

        //----------------------------------------------------------------------

        #region Methods

        void InitProperties()
        {
            // Names found as keys read the expando through their mapped field name. Other names
            // get a property only in legacy mode, through the reverse lookup below.
            foreach (string item in m_propertiesList)
            {
                IPropertyBagObject jsField = null;

                string propertyName;
                if (m_properties.TryGetValue(item, out propertyName))
                {
                    jsField = new PropertyBagObject<string>(propertyName, x => GetValue(x), null);
                }
                else if (m_legacyMode)
                {
                    // - 18.09.2019 - in legacyMode if by some reason the FieldName is not in the fieldlist (maybe because it is a dynamic one)
                    // then still allow access. Get the propertyName by comparing the viewcolumn list and then accessing it
                    var name = m_properties.FirstOrDefault(a => a.Value == item).Key;
                    if (!string.IsNullOrEmpty(name))
                    {
                        jsField = new PropertyBagObject<string>(name, x =>
                        {
                            // Each legacy read logs a warning naming the script-side key as the
                            // replacement, then reads the expando directly under the data field
                            // name.
                            m_ctx.ScriptContext.WarnDeprecatedNewName(item, x);
                            return GetValue(item);
                        }, null);
                    }
                }


                // Names that produced no property-bag object are skipped, so scripts see them as
                // undefined members.
                if (jsField != null)
                    AddProperty(item, jsField);
            }
        }

        object GetValue(string property)
        {
            // Returns null when there is no entity or the key is missing. A DateTime is converted
            // to a JS date only when a model context exists.
            IDictionary<string, object> dict = m_entity;
            if (dict != null && dict.ContainsKey(property))
            {
                var result = dict[property];
                // converts DateTime and DateTime? to JS Date if necessary
                if ((result is DateTime || result is DateTime?) && m_ctx != null)
                    result = m_ctx.ConvertToJSDate(result as DateTime?);

                return result;
            }

            return null;
        }

        #endregion
    }


}

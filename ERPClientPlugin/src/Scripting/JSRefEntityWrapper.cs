using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using Microsoft.ClearScript;
using System;
using System.Dynamic;
using System.Linq;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting {
    /// <summary>
    /// Die JSRefEntityWrapper Klasse kapselt ein Entity für JS
    /// wenn es über eine Referenz geholt wird.
    /// <see cref="JSEntityWrapper"/>
    /// </summary>
    [NoDefaultScriptAccess]
    public class JSRefEntityWrapper : JSEntityExpandoWrapper {

        private EntityEditModel m_editModel;
        private IReferenceValueModel m_model;

        internal JSRefEntityWrapper(ScriptContext ctx, EntityEditModel editModel, IReferenceValueModel model)
            : base(model, model.ValueObject, false) {
            ScriptContext = ctx;
            m_editModel = editModel;
            m_model = model;
            // The factory methods are added as bag properties because they are marked
            // NoScriptAccess and script can reach them only through these entries.
            InitOptionalMethods();
        }

        /// <summary>
        /// The delegate type gives the bag a callable with an optional action argument, so script
        /// may call these with or without an action.
        /// </summary>
        private delegate JSEntityWrapper EntityFactory(string action = null);

        private void InitOptionalMethods() {
            // The deprecated names and the new names are both registered; the old ones log a
            // warning and forward.
            AddProperty("edit", new SimplePropertyBagObject(new EntityFactory(Edit), true));
            AddProperty("editEntity", new SimplePropertyBagObject(new EntityFactory(EditEntity), true));
            AddProperty("load", new SimplePropertyBagObject(new EntityFactory(Load), true));
            AddProperty("loadEntity", new SimplePropertyBagObject(new EntityFactory(LoadEntity), true));
            AddProperty("create", new SimplePropertyBagObject(new EntityFactory(Create), true));
            AddProperty("createEntity", new SimplePropertyBagObject(new EntityFactory(CreateEntity), true));

        }

        private ScriptContext ScriptContext { get; }

        /// <summary>
        /// Adds model to script context objects that is automatically disposed when the script context is destroyed.
        /// </summary>
        /// <param name="subModel"></param>
        private void AddToDispose(EntityEditModel subModel) {
            // Sub models are registered with the edit model's script context so they are disposed
            // when that context is destroyed, not by the script.
            m_editModel.ScriptContext.DisposeContextObject(subModel);
        }

        /// <summary>
        /// Liefert ein Edit Element für das Entity, das per aktion bearbeitet werden kann.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        [Obsolete, NoScriptAccess]
        public JSEntityWrapper Edit(string action = null) {
            ScriptContext.WarnDeprecatedNewName("edit", "editEntity");
            return EditEntity(action);
        }
        /// <summary>
        /// Liefert ein Edit Element für das Entity, das per aktion bearbeitet werden kann.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        [NoScriptAccess]
        public JSEntityWrapper EditEntity(string action = null) {
            // The edit model is built for this wrapper's current entity only.
            var model = m_model.GetJSEditModel(action, new[] { Entity });
            AddToDispose(model);
            return new JSEntityWrapper(ScriptContext, model, false);
        }
        /// <summary>
        /// Liefert eine Preview Element für das Entity, das per aktion bearbeitet werden kann.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        [Obsolete, NoScriptAccess]
        public JSEntityWrapper Load(string action = null) {
            ScriptContext.WarnDeprecatedNewName("load", "loadEntity");
            return LoadEntity(action);
        }
        /// <summary>
        /// Liefert eine Preview Element für das Entity, das per aktion bearbeitet werden kann.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        [NoScriptAccess]
        public JSEntityWrapper LoadEntity(string action = null) {
            var model = m_model.GetJSViewModel(action, new[] { Entity });
            AddToDispose(model);
            return new JSEntityWrapper(ScriptContext, model, false);
        }
        /// <summary>
        /// Liefert ein Create Element für das Entity, das per aktion bearbeitet werden kann.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        [Obsolete, NoScriptAccess]
        public JSEntityWrapper Create(string action = null) {
            ScriptContext.WarnDeprecatedNewName("create", "createEntity");
            return CreateEntity(action);
        }
        /// <summary>
        /// Liefert ein Create Element für das Entity, das per aktion bearbeitet werden kann.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        [NoScriptAccess]
        public JSEntityWrapper CreateEntity(string action = null) {
            // The create model gets no entity, unlike edit and load, because it starts a new
            // record.
            var model = m_model.GetJSCreateModel(action);
            AddToDispose(model);
            return new JSEntityWrapper(ScriptContext, model, false);
        }

        /// <summary>
        /// Weist der Referenz(Child) ein Feld zu.
        /// </summary>
        /// <param name="keyField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [Obsolete, ScriptMember("Assign")]
        public bool Assign(string keyField, object value) {
            ScriptContext.WarnDeprecatedNewName("Assign", "assignEntity");
            return AssignEntity(keyField, value);
        }
        /// <summary>
        /// Weist der Referenz(Child) ein Feld zu.
        /// </summary>
        /// <param name="keyField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [ScriptMember("assignEntity")]
        public bool AssignEntity(string keyField, object value) {
            // A missing or empty key field throws instead of returning false.
            var name = keyField;
            if (string.IsNullOrEmpty(name))
                throw new Exception(MelnoTec.Common.tr._("ReferenceJSModel, SetFieldValue called without a property!"));

            // "_model" is passed to SetFieldValue unchanged and skips the key check and the field
            // name mapping; every other name must be one of the wrapper's keys.
            if (name != "_model") {
                if (!Keys.Any(a => a == name)) {
                    throw new Exception(MelnoTec.Common.tr._("ReferenceJSModel, SetFieldValue called with unkown property {0}!", name));
                }
                // The script-facing key is mapped to the underlying field name before the value is
                // set.
                name = GetFieldName(name);
            }
            return m_model.SetFieldValue(name, value);
        }

        /// <summary>
        /// Löscht die Referenz(Child).
        /// </summary>
        [Obsolete, ScriptMember("Clear")]
        public void ClearRef() {
            ScriptContext.WarnDeprecatedNewName("Clear", "clearValue");
            ClearValue();
        }
        /// <summary>
        /// Löscht die Referenz(Child).
        /// </summary>
        [ScriptMember("clearValue")]
        public void ClearValue() {
            // This clears the reference value held by the model.
            m_model.Clear();
        }
    }
}

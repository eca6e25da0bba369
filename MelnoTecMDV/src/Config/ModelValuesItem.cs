/*
 * A configuration tree item whose settings are ModelValue objects found by reflection. A derived
 * class assigns its public ModelValue properties and ModelValue collections, then calls
 * InitModelValues, which reads their current contents once. Change detection, save, rollback and
 * revert-to-default then each apply to every collected value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using TorroNix.HomeView;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Xpf.Core;

namespace TorroNix.Config
{
    class ModelValuesItem : ConfigTreeItemBase
    {
        private readonly List<ModelValue> m_values = new List<ModelValue>();

        public ModelValuesItem(ConfigTreeItemBase parent, string id, string name) : base(parent, id, name) { }
        public ModelValuesItem(ConfigModel model, string id, string name) : base(model, id, name) { }

        protected void InitModelValues()
        {
            // Only public instance properties are searched; each call appends, so calling it twice
            // lists the values twice.
            var type = GetType();
            Values.AddRange(
                type
                    .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                    .Where(a => typeof(ModelValue).IsAssignableFrom(a.PropertyType))
                    .Select(a => (ModelValue)a.GetValue(this))
                );

            foreach (var collection in
                type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                .Where(a => a.PropertyType.GetInterfaces().Contains(typeof(System.Collections.IEnumerable))))
            {
                // Any IEnumerable property is considered, but only one that is an
                // IEnumerable<ModelValue> adds entries; others, such as strings, are skipped.
                var colEntries = collection.GetValue(this) as System.Collections.Generic.IEnumerable<ModelValue>;

                if (colEntries != null)
                    Values.AddRange(colEntries.Where(a => typeof(ModelValue).IsAssignableFrom(a.GetType())));
            }
        }

        protected List<ModelValue> Values => m_values;

        public override bool HasChanged
        {
            get => Values.Any(a => a.HasChanged) || base.HasChanged;
        }

        public virtual bool IsEditable => true;

        public override void PerformSave(bool allowException)
        {
            try
            {
                // The base save runs first, then every value is applied, then the configuration
                // manager persists everything in one call.
                base.PerformSave(allowException);
                Values.ForEach(a => a.Apply());
                Singleton<ConfigManager, ConfigManager>.Instance.Save();
            }
            catch (Exception ex)
            {
                // When allowException is false, a failure at any step is reported instead of
                // thrown, and the values already applied stay applied.
                if (allowException) throw;
                ShowSaveError(ex.Message);
            }
        }

        public override void PerformRollback()
        {
            base.PerformRollback();
            Values.ForEach(a => a.Revert());
        }

        public override void PerformRevertToDefault()
        {
            base.PerformRevertToDefault();
            Values.ForEach(a => a.RevertToDefault());
        }

        /// <summary>
        /// Only the collected values decide this; the base implementation is not asked.
        /// </summary>
        public override bool CanRevertToDefault
        {
            get => Values.Any(a => a.CanRevertToDefault);
        }
    }
}

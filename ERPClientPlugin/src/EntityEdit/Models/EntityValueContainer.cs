/*
 * Holds the editable values of one ERP entity: one value model per supported dialog field, keyed
 * by field name, plus the entity's extended info. While they are being built, models read the
 * entity, CommonData and dispatcher back through this container. GetModifiedEntity lets every
 * model write its changes onto a clone of the entity. ResolveEntity builds a script-facing expando
 * from the same models, and Dispose releases them.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.XtraRichEdit.Model.History;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal class EntityValueContainer : ViewModelBase, IDisposable
    {
        private EntityPropertyList m_parent = null;
        private string m_initExtendedInfo = null;
        private string m_extendedInfo = null;

        public EntityValueContainer(EntityPropertyList parent, ERPDialogField[] fields, ERPEntity entity, Dictionary<ERPDialogField, object> commonData, int refPath)
        {
            m_parent = parent;
            Entity = entity;
            CommonData = commonData;
            Values = new Dictionary<string, EntityValueModelBase>();

            // The chained assignment gives m_initExtendedInfo the raw value, which may be null,
            // while the setter stores an empty string instead; HasExtendedInfoChanged therefore
            // treats null and empty as equal.
            m_initExtendedInfo = ExtendedInfo = entity.ExtendedInfo;

            // Entity and CommonData must be set before this loop, because models such as the
            // reference model reload from the parent inside their constructors. Fields whose type
            // Create does not handle get no model, and a repeated field name keeps the last model.
            foreach (var item in fields)
            {
                var mod = EntityValueModelBase.Create(this, item, refPath);
                if (mod != null)
                {
                    Values[item.FieldName] = mod;
                }
            }
        }

        public bool HasExtendedInfoChanged => ((m_initExtendedInfo ?? string.Empty) != (m_extendedInfo ?? string.Empty));

        public string ExtendedInfo
        {
            get => m_extendedInfo;
            set
            {
                m_extendedInfo = value ?? string.Empty;
            }
        }

        public ConnectionAddon Addon => m_parent.Addon;

        public Dispatcher Dispatcher
        {
            get
            {
                // The helper service's thread dispatcher is preferred, with the model's own
                // dispatcher as fallback; the result is null when there is no model.
                return Model?.HelperService?.ThreadDispatcher ?? Model?.Dispatcher;
            }
        }

        public EntityEditModel Model => m_parent.Model;

        public Dictionary<ERPDialogField, object> CommonData
        {
            get;
            private set;
        }

        public ERPEntity Entity
        {
            get;
            private set;
        }

        public Dictionary<string, EntityValueModelBase> Values
        {
            get;
            private set;
        }

        public bool HasChanges => HasExtendedInfoChanged || Values.Any(a => a.Value.HasChanges);

        public ERPEntity GetModifiedEntity(bool isFirst)
        {
            // Models write onto a clone, so Entity keeps the loaded state; isFirst is passed
            // through because reference models add their other pending entity changes only when it
            // is true.
            var ent = Entity.Clone();
            foreach (var item in Values.Values)
            {
                item.Apply(ent, isFirst);
            }

            ent.ExtendedInfo = ExtendedInfo;

            return ent;
        }

        public ExpandoObject ResolveEntity()
        {
            ExpandoObject dst = new ExpandoObject();
            // Each model adds its own entry, and the __EntityId entry written afterwards overrides
            // any model entry of that name.
            foreach (var item in Values.Values)
            {
                item.SetEntityValue(dst);
            }

            ((IDictionary<string, object>)dst)["__EntityId"] = Entity.Id;
            return dst;
        }

        public void Dispose()
        {
            foreach (var pair in Values.Values)
            {
                pair.Dispose();
            }

            // Cleared after disposal so the disposed models can no longer be reached through
            // Values.
            Values.Clear();
        }

        public FileDataInfo GetFileFromDMSLink(string link) => m_parent.GetFileFromDMSLink(link);
    }
}

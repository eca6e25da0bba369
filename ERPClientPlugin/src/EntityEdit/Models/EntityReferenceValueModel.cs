/*
 * Edits a single-entity reference field of an ERP entity. The selection is held both as an id
 * (Value) and as an ERPEntity, and each setter keeps the other in step. Entity-level edits for
 * this field live in an EntityChangesContainer shared through the parent's CommonData, so every
 * value model built for the same field with the same CommonData dictionary sees the same changes.
 * Reload reads the current reference from the entity, and Apply writes the selection and pending
 * entity changes onto a cloned entity. SetFieldValue resolves a script-supplied field value to an
 * id through the container.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using DevExpress.XtraRichEdit.Layout;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.ConstrainedExecution;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal class EntityReferenceValueModel : EntityReferenceValueModelBase, IReferenceValueModel, IReferenceValueModelBase
    {
        /// <summary>
        /// Cached expando view of the referenced entity; it is cleared whenever Value or Entity
        /// changes and rebuilt lazily by ValueObject.
        /// </summary>
        private ExpandoObject m_valueObject = null;

        public EntityReferenceValueModel(EntityValueContainer parent, ERPDialogField field) : base(parent, field)
        {
            // Reusing the container stored under this field lets all value models for the same
            // field share one set of entity changes; the first model to be built creates it.
            if (!parent.CommonData.ContainsKey(field))
            {
                parent.CommonData[field] = ChangesContainer = new EntityChangesContainer(this);
            }
            else
            {
                ChangesContainer = parent.CommonData[field] as EntityChangesContainer;
            }

            // Runs only after ChangesContainer is assigned, because ReloadInt may convert the
            // loaded entity through it.
            Reload();
        }

        public override bool HasChanges
        {
            get
            {
                if (Property == null || IsReadOnly)
                {
                    return false;
                }

                if (ChangesContainer?.HasEntityChanges == true)
                {
                    return true;
                }

                // Otherwise compares the first referenced id with the current selection, so an
                // empty reference against a null Value counts as unchanged.
                return Property.Entities?.FirstOrDefault()?.Id != Value;
            }
        }

        public override void ReloadInt()
        {
            m_valueObject = null;
            if (Property != null)
            {
                // Only the first referenced entity is used, and the Entity setter also copies its
                // id into Value.
                Entity = Property.Entities?.FirstOrDefault();
                if (ContainsRefEntities)
                {
                    m_valueObject = ChangesContainer.ConvertToExpando(Entity);
                }
            }
        }

        public int? Value
        {
            get => GetValue<int?>();
            set
            {
                if (SetValue(value))
                {
                    m_valueObject = null;
                    // Stores null straight into the backing value rather than through the Entity
                    // setter, so that setter's side effects do not run; after an id is set, Entity
                    // stays null until the next reload.
                    SetValue<ERPEntity>(null, nameof(Entity));
                }
            }
        }

        public ERPEntity Entity
        {
            get => GetValue<ERPEntity>();
            set
            {
                if (SetValue(value))
                {
                    m_valueObject = null;
                    SetValue(Entity?.Id, nameof(Value));
                }
            }
        }

        public bool ContainsRefEntities => Property.ContainsRefEntities;

        public override EntityChangesContainer ChangesContainer
        {
            get;
            protected set;
        }

        public ExpandoObject ValueObject
        {
            get
            {
                if (m_valueObject == null)
                {
                    // When there is no selection or no container, the cache stays null and is
                    // looked up again on the next read.
                    if (Value.HasValue && ChangesContainer != null)
                    {
                        m_valueObject = ChangesContainer.GetObjectById(Value.Value);
                    }
                }
                return m_valueObject;
            }
        }

        public override void Apply(ERPEntity entity, bool isFirst)
        {
            // Nothing is written unless the field exists, is shown, is editable and differs from
            // what was loaded.
            if (IsValid && IsVisible && !IsReadOnly && HasChanges)
            {
                // First throws if the target entity has no property with this field name.
                var enProp = entity.GetProperties<ERPEntityEntityProperty>(Field.FieldName).First();
                var entities = new List<ERPEntity>();
                var actions = ChangesContainer?.EntityActions ?? new List<ERPEntity>();
                if (!Value.HasValue && actions.Count > 0)
                {
                    // With no selection but pending entity changes, an entity with id 0 stands for
                    // the empty reference so the changes can still be carried.
                    entities.Add(new ERPEntity { Id = 0, State = EntityState.Unedited });
                }
                else if (Value.HasValue)
                {
                    if (actions.Any(ea => ea.Id == Value.Value))
                    {
                        var ent = actions.First(ea => ea.Id == Value.Value);
                        // As evaluated, the condition is: Archived, or Edited and not the first
                        // entity; in those cases an unedited clone is sent, leaving the shared
                        // action entity untouched.
                        if (!isFirst && ent.State == EntityState.Edited || ent.State == EntityState.Archived)
                        {
                            ent = ent.Clone();
                            ent.State = EntityState.Unedited;
                        }

                        entities.Add(ent);
                    }
                    else
                    {
                        entities.Add(new ERPEntity { Id = Value.Value, State = EntityState.Unedited });
                    }
                }

                if (isFirst)
                {
                    // Only the first entity carries the other pending entity changes. Example:
                    // Value 5 and actions with ids 5 and 7 give [5, 7] when isFirst is true, and
                    // only [5] otherwise.
                    entities.AddRange(actions.Where(ea => Value == null || ea.Id != Value));
                }

                enProp.Entities = new System.Collections.ObjectModel.ObservableCollection<ERPEntity>(entities);

                // Only Unedited is promoted to Edited; any other state is left as it is.
                if (entity.State == EntityState.Unedited)
                {
                    entity.State = EntityState.Edited;
                }
            }
        }

        public override void SetEntityValue(ExpandoObject dst)
        {
            ((IDictionary<string, object>)dst)[Field.FieldName] = new JSEntityExpandoWrapper(this, ValueObject, true);
        }

        private bool CompareValues(ExpandoObject exp, string field, object value, Type valueType)
        {
            var val = exp.GetValue<object>(field);
            if (val == null)
            {
                return false;
            }

            // The stored value is converted to the type of the searched value before comparing, so
            // a stored string "3" matches the int 3; a value that cannot be converted makes
            // Convert.ChangeType throw.
            return Convert.ChangeType(val, valueType).Equals(value);
        }

        public bool SetFieldValue(string field, object value)
        {
            if (value == null)
            {
                Value = null;
                return true;
            }

            if (ChangesContainer.IsLocalMode)
            {
                var valueType = value.GetType();
                // The first local item whose field matches wins, and its id is read from the
                // item's __EntityId entry.
                var matchingItem = ChangesContainer.ItemList.FirstOrDefault(a => CompareValues(a, field, value, valueType));
                if (matchingItem != null)
                {
                    Value = matchingItem.GetValue<int>("__EntityId");
                    return true;
                }
            }
            else
            {
                // In remote mode the query result is scanned for the first ERPViewEntity, and
                // other result types are skipped.
                foreach (var item in ChangesContainer.Queryable.Where(field, value))
                {
                    if (item is ERPViewEntity viewEntity)
                    {
                        Value = viewEntity.__Id;
                        return true;
                    }
                }
            }

            // When nothing matches, Value keeps its previous selection and false is returned.
            MelnoTec.Common.Logging.WriteWarn($"Reference value resolution of '{Field.FieldName}' failed for field '{field}' and value '{value}'");

            return false;
        }

        public void Clear()
        {
            Value = null;
        }

        public override bool IsSet => Value != null;
    }
}

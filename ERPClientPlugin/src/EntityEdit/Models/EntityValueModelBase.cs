/*
 * Defines the common contract of a single field's value model: change detection, validity and
 * visibility, reloading, writing back onto an entity, and exposing the value to scripts. It also
 * provides a factory that picks the concrete model from the field's ERP data type. String-like
 * types share one string model whose comparer treats null and empty as equal. Numeric, date-like
 * and boolean types get nullable primitive models with no custom comparer. Document, e-mail
 * document, directory and the two reference kinds have dedicated models.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using DevExpress.CodeParser;
using DevExpress.Office;
using System;
using System.Dynamic;
using System.Runtime.CompilerServices;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal abstract class EntityValueModelBase : DevExpress.Mvvm.ViewModelBase, IDisposable
    {
        public abstract bool HasChanges
        {
            get;
        }

        public abstract bool IsValid { get; }

        public abstract bool IsVisible { get; }

        public abstract bool IsReadOnly { get; }

        public abstract bool IsSet { get; }

        public abstract void Reload();

        /// <summary>
        /// Called by EntityValueContainer.GetModifiedEntity on a clone of the parent entity; the
        /// reference model uses isFirst to decide whether pending entity changes are added.
        /// </summary>
        public abstract void Apply(ERPEntity entity, bool isFirst);

        /// <summary>
        /// Adds this field's entry to the expando built by EntityValueContainer.ResolveEntity.
        /// </summary>
        public abstract void SetEntityValue(ExpandoObject dst);

        public EntityValueModelBase(EntityValueContainer parent, ERPDialogField field)
        {
            Parent = parent;
            Field = field;
        }

        protected EntityValueContainer Parent
        {
            get;
            private set;
        }

        public ERPDialogField Field
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns null for any data type not listed below, and EntityValueContainer then leaves
        /// the field without a model.
        /// </summary>
        public static EntityValueModelBase Create(EntityValueContainer parent, ERPDialogField field, int refPath)
        {
            EntityValueModelBase ret = null;
            switch (field.DataType)
            {
                case ERPDataType.String:
                case ERPDataType.Email:
                case ERPDataType.IP:
                case ERPDataType.URL:
                case ERPDataType.Phone:
                case ERPDataType.Color:
                case ERPDataType.Text:
                case ERPDataType.Enum:
                case ERPDataType.Expression:
                case ERPDataType.Counter:
                    ret = new EntityPrimitiveValue<ERPEntityStringProperty, string>(parent, field,
                        (a, b) => string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b) ? true : a == b);
                    break;
                case ERPDataType.Document:
                    // refPath is handed only to the document, mail document and directory models.
                    ret = new EntityDocumentValueModel(parent, field, refPath);
                    break;
                case ERPDataType.EMailDocument:
                    ret = new EntityMailDocumentValueModel(parent, field, refPath);
                    break;
                case ERPDataType.Directory:
                    ret = new EntityDirectoryValueModel(parent, field, refPath);
                    break;
                case ERPDataType.Integer:
                    ret = new EntityPrimitiveValue<ERPEntityIntegerProperty, int?>(parent, field, null);
                    break;
                case ERPDataType.Date:
                case ERPDataType.Zip:
                case ERPDataType.NZip:
                case ERPDataType.DateTime:
                case ERPDataType.Time:
                    // Zip, NZip, DateTime and Time are stored as date values, like Date (their
                    // field models and editors are the date ones).
                    ret = new EntityPrimitiveValue<ERPEntityDateTimeProperty, DateTime?>(parent, field, null);
                    break;
                case ERPDataType.Decimal:
                    ret = new EntityPrimitiveValue<ERPEntityDecimalProperty, decimal?>(parent, field, null);
                    break;
                case ERPDataType.Boolean:
                    ret = new EntityPrimitiveValue<ERPEntityBooleanProperty, bool?>(parent, field, null);
                    break;
                case ERPDataType.Reference:
                    ret = new EntityReferenceValueModel(parent, field);
                    break;
                case ERPDataType.ExtReference:
                    ret = new EntityExtReferenceValueModel(parent, field);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Only records that disposal happened, and a second call does nothing; subclasses can
        /// override this to release their own state.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private bool disposedValue;
    }
}

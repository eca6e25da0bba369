/*
 * Provides the shared plumbing for reference value models. It finds the ERPEntityEntityProperty
 * matching the field on the parent entity and derives validity, visibility and read-only state
 * from it. Context such as the edit model, script context, addon and dispatcher is forwarded from
 * the parent container. Subclasses supply the changes container and ReloadInt, which Reload calls
 * after refreshing Property.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using DevExpress.XtraPrinting.Shape.Native;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Base model for ERPEntityEntityProperty reference values
    /// </summary>
    internal abstract class EntityReferenceValueModelBase : EntityValueModelBase, IChangesContainerParent, IReferenceValueModelBase
    {
        /// <summary>
        /// Set while Reload runs, so a reload triggered from inside ReloadInt returns at once
        /// instead of recursing.
        /// </summary>
        private bool m_inUpdate = false;

        public EntityReferenceValueModelBase(EntityValueContainer parent, ERPDialogField field)
            : base(parent, field)
        {
        }

        public EntityEditModel Model => Parent.Model;

        public JSModelContext ScriptContext => Parent?.Model?.ScriptContext;

        public ERPTranslationInfo TranslationInfo => Field.ViewInfo.TranslationInfo;

        public ConnectionAddon Addon => Parent.Addon;

        public Dispatcher Dispatcher => Parent.Dispatcher;

        public ERPEntityEntityProperty Property
        {
            get;
            private set;
        }

        /// <summary>
        /// Without a property on the entity the model is invalid, read-only and hidden, so the
        /// reference model's Apply and HasChanges do nothing for it.
        /// </summary>
        public override bool IsValid => Property != null;

        public override bool IsReadOnly => Property?.IsReadOnly ?? true;

        /// <summary>
        /// Compared with false so that a missing property counts as hidden rather than visible.
        /// </summary>
        public override bool IsVisible => Property?.IsHidden == false;

        public abstract EntityChangesContainer ChangesContainer { get; protected set; }

        public override void Apply(ERPEntity entity, bool isFirst)
        {
        }

        public override void Reload()
        {
            if (m_inUpdate)
            {
                return;
            }

            try
            {
                m_inUpdate = true;
                // Null when the parent has no entity or the entity lacks a property with this
                // field name.
                Property = Parent.Entity?.GetProperties<ERPEntityEntityProperty>(Field.FieldName)?.FirstOrDefault();
                ReloadInt();
            }
            finally
            {
                // Cleared in finally so an exception in ReloadInt does not block later reloads.
                m_inUpdate = false;
            }
        }

        public Task<bool> RefreshLocalData(int[] toSelect = null)
        {
            // toSelect is not passed on; only the changes container's data is refreshed.
            return ChangesContainer.RefreshLocalData();
        }

        public void ReloadDataSource(object[] toSelect)
        {

        }

        public ERPViewActions ViewActions => Property?.ViewActions;

        public EditReferenceModel GridModel => null;

        public IViewEntityContainer EntityContainer => null;

        public bool UseInlineMode => false;

        public int[] SelectedItemIds => new int[0];

        public bool AllowReadOnlyEdit => Property?.Options?.GetBoolValue(ERPConstants.Common.AttributeValues.AllowEditOnReadOnly) ?? false;

        public bool? AdditionalTagsAvailable =>
            Property?.Options?.GetBoolOptValue(ERPConstants.Common.AttributeValues.AdditionalTags);

        public bool UpdatingItems { get => GetValue<bool>(); set => SetValue(value); }

        public abstract void ReloadInt();
    }
}

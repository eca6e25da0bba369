using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// A record dialog's model as its layout control and scripts see it.
    /// </summary>
    internal interface IDialogModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Controls is a concrete Dictionary, so holders can add and remove entries; Fields is
        /// exposed only as IDictionary.
        /// </summary>
        Dictionary<string, IJSControlWrapper> Controls { get; }
        IDictionary<string, IEntityPropertyFieldInfo> Fields { get; }
        DialogLayoutConfig DialogLayoutConfig { get; }
        bool SurpressChangeNotifications { get; }
        bool DisplayOnly { get; }
        event EventHandler ContentUpdated;
    }

    /// <summary>
    /// What supplies a record dialog with records: creates, reads, saves and steps through them.
    /// </summary>
    internal interface IEntityContainer
    {
        bool IsChildContainer { get; }
        ERPScanProfile[] ScanProfiles { get; }
        ERPTranslationInfo TranslationInfo { get; }
        bool CanCreateEntities { get; }
        bool HasPrevEntity { get; }
        bool HasNextEntity { get; }
        IParentWindow ParentWindow { get; }
        int SourceId { get; }
        string SourceName { get; }
        string PathElement { get; }
        int? GetActionRef(ERPEntity entity);
        bool HasValidValues(EntityPropertyList fields);
        ERPEntity[] SaveEntities(int refId, ERPEntity[] entities, MelnoTec.Common.IProgressStatus progState);
        bool CanEditEntities(ERPEntity[] entities);
        ERPEntity CreateNewEntity();
        int? GetPrevEntityId();
        int? GetNextEntityId();
        bool IsCurrentEntity(ERPEntity entity);
        ERPEntity MoveToNextEntity();
        ERPEntity MoveToPrevEntity();
    }

    /// <summary>
    /// A field value that is a script-readable primitive.
    /// </summary>
    internal interface IPrimitiveProperty
    {
        Type ValueType { get; }
        object GetPropertyValue();
        void SetPropertyValue(object obj);
    }

    /// <summary>
    /// Same members as IPrimitiveProperty but not related to it. A value of one type is not the
    /// other unless a class implements both.
    /// </summary>
    internal interface IPrimitiveValue
    {
        Type ValueType { get; }
        object GetPropertyValue();
        void SetPropertyValue(object obj);
    }

    /// <summary>
    /// What a changes container of a reference field works with.
    /// </summary>
    internal interface IChangesContainerParent
    {
        ERPDialogField Field { get; }
        EntityEditModel Model { get; }
        Dispatcher Dispatcher { get; }
        ConnectionAddon Addon { get; }
        ERPViewActions ViewActions { get; }
        /// <summary>
        /// UpdatingItems is the only member a changes container can set through this interface.
        /// </summary>
        bool UpdatingItems { get; set; }
    }

    /// <summary>
    /// A reference field (property or value model) with its grid and pending changes.
    /// </summary>
    internal interface IReferenceValueModelBase
    {
        ERPDialogField Field { get; }
        EntityChangesContainer ChangesContainer { get; }
        ERPViewActions ViewActions { get; }
        EditReferenceModel GridModel { get; }
        ERPTranslationInfo TranslationInfo { get; }
        int[] SelectedItemIds { get; }
        JSModelContext ScriptContext { get; }
        /// <summary>
        /// Takes record ids and can be awaited. ReloadDataSource below takes objects and has no
        /// default for toSelect.
        /// </summary>
        Task<bool> RefreshLocalData(int[] toSelect = null);
        void ReloadDataSource(object[] toSelect);
    }

    internal interface IReferenceValueModel : IReferenceValueModelBase
    {
        ExpandoObject ValueObject { get; }
        bool SetFieldValue(string field, object value);
        void Clear();
    }

    internal interface IExtReferenceValueModel : IReferenceValueModelBase
    {
        /// <summary>
        /// Because of params, a call without items passes an empty array, not null.
        /// </summary>
        void DoDelete(ERPViewAction action, params ExpandoObject[] items);
        IEnumerable<JSEntityExpandoWrapper> GetReferencedObjects(bool legacyMode);
    }
}

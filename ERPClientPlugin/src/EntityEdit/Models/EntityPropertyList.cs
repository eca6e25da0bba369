/*
 * Holds the field models of an entity edit dialog that edits one or more ERP entities at once. The
 * constructor and Update follow the same sequence. They acquire locks for the entities, prefetch
 * DMS file info into a short-lived cache, and build one EntityValueContainer per entity. They then
 * create or reload the property models while m_updateLock suppresses PropertyValueChanged, and
 * finish with a single PropertyValueChanged(null) pass. ApplyChanges commits pending edits and
 * collects the modified entities. Event handlers are added and removed through one static
 * ThreadDispatcher shared by all instances.
 */
using System;
using System.CodeDom;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.ERP.Connection;
using EntryLock = MelnoTec.ERP.Connection.EntryLock;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
/// <summary>
/// Entity edit dialog fields
/// </summary>
internal class EntityPropertyList : ObservableCollection<EntityPropertyModelBase>, IDisposable
{
    #region Private members
    private bool m_hasValidationErrors = false;

    /// <summary>
    /// While true, PropertyValueChanged returns at once, so bulk creation or reload does not
    /// refresh read-only states or notify the model once per property.
    /// </summary>
    private bool m_updateLock;

    /// <summary>
    /// Explicit change flag set through the HasChanges setter. Update, Reset and ApplyChanges clear
    /// it; the HasChanges getter also asks the properties and the containers.
    /// </summary>
    private bool m_hasChanges;

    /// <summary>
    /// Field definitions kept from the constructor; Update reuses them for the new value
    /// containers, the lock scan and the file cache scan.
    /// </summary>
    private ERPDialogField[] m_fields;

    /// <summary>
    /// Combined lock returned by UpdateMultiLocks, or null when nothing was acquired. Update
    /// replaces it and disposes the previous one only after the new one exists.
    /// </summary>
    private EntryLock m_multiLocks;

    /// <summary>
    /// DMS file info keyed by file Id. It is filled by UpdateFileCache and set back to null at the
    /// end of the constructor and Update, so GetFileFromDMSLink only hits it during those passes.
    /// </summary>
    private Dictionary<string, FileDataInfo> m_fileCache;
    #endregion

    #region ctor
    /// <summary>
    /// Model must not be null, since its Addon and LockDict are read straight away. Locks and the
    /// file cache are set up before the value containers and properties are built, so the cache is
    /// available while they are created.
    /// </summary>
    public EntityPropertyList(EntityEditModel model, ERPDialogField[] fields, ERPEntity[] entities, int refPath)
    {
        var id = Guid.NewGuid();
        Id = id.ToString();
        RefPath = refPath;
        Model = model;
        Addon = Model.Addon;
        LockDict = Model.LockDict;
        m_fields = fields;

        // One resolve dictionary is shared by all containers of this pass; Update creates a fresh
        // one each time.
        var tempResolveObj = new Dictionary<ERPDialogField, object>();

        Helper.Checkpoint("Update multi locks", "MelnoTec.Diamant.ERP.EntityEdit.Models.EntityPropertyList.cs", 46, "EntityPropertyList");
        m_multiLocks = UpdateMultiLocks(entities);
        Helper.Checkpoint("Update file cache", "MelnoTec.Diamant.ERP.EntityEdit.Models.EntityPropertyList.cs", 48, "EntityPropertyList");
        UpdateFileCache(entities);

        Helper.Checkpoint("Create value containers", "MelnoTec.Diamant.ERP.EntityEdit.Models.EntityPropertyList.cs", 50, "EntityPropertyList");
        // One container per entity, in the same order as the entities array, so Values[0] belongs
        // to the first entity.
        Values = entities.Select(a => new EntityValueContainer(this, m_fields, a, tempResolveObj, RefPath)).ToArray();

        Helper.Checkpoint("Create properties", "MelnoTec.Diamant.ERP.EntityEdit.Models.EntityPropertyList.cs", 53, "EntityPropertyList");
        try
        {
            // The flag is set inside the try, so the finally block always clears it and runs one
            // refresh, even if creating a property throws.
            m_updateLock = true;
            foreach (var field in fields)
            {
                // Create may return null for a field; that field then gets no property model in
                // this list.
                var prop = EntityDialogPropertyModelBase.Create(this, field, RefPath);
                if (prop is not null)
                    base.Add(prop);
            }
            Helper.Checkpoint("Properties created", "MelnoTec.Diamant.ERP.EntityEdit.Models.EntityPropertyList.cs", 63, "EntityPropertyList");
        }
        finally
        {
            m_updateLock = false;
            // Passing null refreshes the read-only state of every property but skips
            // Model.OnPropertyChanged.
            PropertyValueChanged(null);
        }

        // Runs after the properties exist, because the translation model is built from this list.
        InitTranslationModel();

        // From here on, GetFileFromDMSLink always asks DMSHelper directly.
        m_fileCache = null;
        Helper.Checkpoint("Done", "MelnoTec.Diamant.ERP.EntityEdit.Models.EntityPropertyList.cs", 72, "EntityPropertyList");
    }
    #endregion

    #region Private fields
    /// <summary>
    /// Static, so one dispatcher thread serves the handler registrations of every instance.
    /// </summary>
    private static ThreadDispatcher m_dispatcher = new ThreadDispatcher("EntityPropertyList Event Dispatcher");

    public string Id { get; }
    #endregion

    #region Methods

    /// <summary>
    /// Evaluates expr against the resolved entity only when exactly one entity is edited. With
    /// several entities, the expression sees an empty object that holds only Parent, if one was
    /// given. An empty or null expr assigns null.
    /// </summary>
    public void AssignExpression(string expr, IPrimitiveProperty primProperty, ExpandoObject parentObject = null, bool resetChanges = false)
    {
        dynamic obj = new ExpandoObject();
        if (Values.Length == 1)
            obj = Values[0].ResolveEntity();
        if (parentObject is not null)
            obj.Parent = parentObject;
        // Holds the property's value type, which is used as the conversion target for the
        // evaluated result.
        var oldValue = primProperty.ValueType;
        object res = null;
        if (!string.IsNullOrEmpty(expr))
            res = Helper.ConvertToType(Helper.EvaluateExpression(expr, obj, Addon), oldValue);

        primProperty.SetPropertyValue(res);
    }

    public EntityEditTranslationsModel TranslationModel { get; private set; }

    /// <summary>
    /// Update this list of properties by new entities
    /// </summary>
    /// <param name="entities">New entities</param>
    public void Update(ERPEntity[] entities)
    {
        // The old lock is kept so the finally block can release it after the new one is acquired,
        // even if the reload throws.
        var oldMultiLocks = m_multiLocks;
        try
        {
            m_hasChanges = false;
            m_updateLock = true;
            m_multiLocks = UpdateMultiLocks(entities);
            UpdateFileCache(entities);

            // Create new property value container instances
            var oldValues = Values;
            var tempResolveObj = new Dictionary<ERPDialogField, object>();
            // New containers are created before the old ones are disposed, so Values never points
            // to disposed containers.
            Values = entities.Select(a => new EntityValueContainer(this, m_fields, a, tempResolveObj, RefPath)).ToArray();
            foreach (var value in oldValues)
                value.Dispose();

            // Update all property models with new values
            foreach (var prop in this)
                prop.Reload();

            // Reuses the existing translation model if there is one, otherwise creates it.
            InitTranslationModel();
            m_fileCache = null;
        }
        finally
        {
            oldMultiLocks?.Dispose();
            m_updateLock = false;
            PropertyValueChanged(null);
        }
    }

    /// <summary>
    /// TranslationModel stays null whenever the edit model has no translations. Otherwise it is
    /// created once, and later calls update the same instance.
    /// </summary>
    private void InitTranslationModel()
    {
        if (!Model.HasTranslations)
        {
            TranslationModel = null;
            return;
        }
        if (TranslationModel is null)
            TranslationModel = new EntityEditTranslationsModel(this);
        else
            TranslationModel.Update();
    }

    /// <summary>
    /// A link is looked up in the cache by its split-off id part. If splitting throws or the id is
    /// not cached, the call falls back to a DMSHelper lookup over the connection.
    /// </summary>
    public FileDataInfo GetFileFromDMSLink(string link)
    {
        if (m_fileCache is not null)
        {
            try
            {
                string value, bc;
                DMSHelper.SplitDMSLink(Addon.Connection, link, out bc, out value);
                if (m_fileCache?.ContainsKey(bc) ?? false)
                {
                    return m_fileCache[bc];
                }
            }
            catch { }
        }
        return DMSHelper.GetFileFromDMSLink(Addon.Connection, link);
    }

    /// <summary>
    /// Collects two kinds of locks. View notifications cover memo and HTML fields and are read from
    /// the first entity only, using the ViewRef plus the CacheRefId for memos with cache info; all
    /// refs go into one request. Unless NoEntityLock is set, DMS locks cover the non-empty,
    /// writable blob and DMS link values of every entity. Each failure is swallowed, so that lock
    /// is simply missing.
    /// </summary>
    private EntryLock UpdateMultiLocks(ERPEntity[] entities)
    {
        var locks = new List<IDisposable>();

        if (entities.Length > 0)
        {
            // The HashSet removes duplicate refs, so each view is requested once even if several
            // fields share it.
            var viewRefs = new HashSet<int>();
            foreach (var field in m_fields.Where(a => a.DataType == ERPDataType.ERPMemo || a.DataType == ERPDataType.ERPHTML))
            {
                var prop = entities[0].GetProperties<ERPEntityEntityProperty>(field.FieldName).FirstOrDefault();
                var va = prop?.ViewActions;
                if (va is not null)
                {
                    if (field.DataType == ERPDataType.ERPMemo && va.CacheInfo is not null)
                        viewRefs.Add(va.CacheInfo.CacheRefId);
                    viewRefs.Add(va.ViewRef);
                }
            }

            if (viewRefs.Count > 0)
            {
                try
                {
                    locks.Add(Addon.ERPConnection.RequestViewNotifications(viewRefs.ToArray()));
                }
                catch { }
            }
        }

        if (!Model.NoEntityLock)
        {
            var dmsIds = new HashSet<string>();
            foreach (var e in entities)
            {
                foreach (var field in m_fields.Where(a => a.DataType == ERPDataType.ERPBlob || a.DataType == ERPDataType.ERPDMSLink))
                {
                    var val = e.GetProperties<ERPEntityProperty<string>>(field.FieldName).FirstOrDefault();
                    // Read-only or empty values are skipped, so they get no DMS lock.
                    if (val is not null && !val.IsReadOnly && !string.IsNullOrEmpty(val.Value))
                    {
                        string vals = DMSHelper.GetLinkLink(Addon.Connection, val.Value);
                        if (vals is not null)
                        {
                            try
                            {
                                string value;
                                string bc;
                                DMSHelper.SplitDMSLink(Addon.Connection, vals, out bc, out value);
                                dmsIds.Add(bc);
                            }
                            catch { }
                        }
                    }
                }
            }

            if (dmsIds.Count > 0)
            {
                try
                {
                    locks.Add(Addon.Connection.AcquireLock(dmsIds.ToArray(), true));
                }
                catch { }
            }
        }

        // Returning null lets callers use ?.Dispose without a special case.
        if (locks.Count == 0)
            return null;

        // Disposes every collected lock and ignores errors, so one failing release does not keep
        // the others held.
        return new EntryLock(() =>
        {
            foreach (var l in locks)
            {
                try
                {
                    l?.Dispose();
                }
                catch { }
            }
        });
    }

    /// <summary>
    /// Gathers DMS ids from each blob or DMS link field's "DMSLink" config and from every entity's
    /// value of that field, including read-only values. It then fetches all of them in one GetFiles
    /// call.
    /// </summary>
    private void UpdateFileCache(ERPEntity[] entities)
    {
        // Cleared first, so an empty scan or a failed fetch leaves no stale entries from an
        // earlier pass.
        m_fileCache = null;
        var dmsIds = new HashSet<string>();
        foreach (var field in m_fields.Where(a => a.DataType == ERPDataType.ERPBlob || a.DataType == ERPDataType.ERPDMSLink))
        {
            if (field.Config.ContainsKey("DMSLink"))
            {
                try
                {
                    string value;
                    string bc;
                    DMSHelper.SplitDMSLink(Addon.Connection, field.Config["DMSLink"], out bc, out value);
                    if (!string.IsNullOrEmpty(bc))
                    {
                        dmsIds.Add(bc);
                    }
                }
                catch { }
            }

            foreach (var e in entities)
            {
                var val = e.GetProperties<ERPEntityProperty<string>>(field.FieldName).FirstOrDefault();
                if (val is not null && !string.IsNullOrEmpty(val.Value))
                {
                    string vals = DMSHelper.GetLinkLink(Addon.Connection, val.Value);
                    if (vals is not null)
                    {
                        try
                        {
                            string value;
                            string bc;
                            DMSHelper.SplitDMSLink(Addon.Connection, vals, out bc, out value);
                            if(!string.IsNullOrEmpty(bc))
                            {
                                dmsIds.Add(bc);
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        if (dmsIds.Count > 0)
        {
            try
            {
                // Any exception here leaves the cache null, and lookups then fall back to
                // DMSHelper.
                m_fileCache = Addon.Connection.GetFiles(dmsIds.ToArray())?.ToDictionary(a => a.Id);
            }
            catch { }
        }
    }

    /// <summary>
    /// Update properties readOnly state
    /// </summary>
    public void UpdateReadOnly()
    {
        // Uses the parameterless overload, which only raises a change notification for IsReadOnly.
        foreach (var prop in this)
            prop.UpdateReadOnly();
    }

    /// <summary>
    /// Reset this properties
    /// </summary>
    public void Reset()
    {
        // The final PropertyValueChanged(null) runs even if a property's Reset throws.
        try
        {
            m_hasChanges = false;
            foreach (var prop in this)
                prop.Reset();
        }
        finally
        {
            PropertyValueChanged(null);
        }
    }
    #endregion

    #region Properties
    /// <summary>
    /// The constructor always overwrites this value.
    /// </summary>
    public int RefPath { get; private set; } = -1;

    /// <summary>
    /// Edit model that created this property collection
    /// </summary>
    public EntityEditModel Model { get; private set; }

    public ConnectionAddon Addon { get; private set; }

    /// <summary>
    /// Erp entity values (one for each entity)
    /// </summary>
    public EntityValueContainer[] Values { get; private set; }

    /// <summary>
    /// True if any entity container reports changed extended info; ApplyChanges uses this to mark
    /// unchanged entities as modified.
    /// </summary>
    private bool HasExtendedInfoChanged => Values.Any(a => a.HasExtendedInfoChanged);

    public DMSLockDictionary LockDict { get; private set; }

    /// <summary>
    /// The getter returns true if the flag is set, if any property has changes, or if extended info
    /// changed. The setter raises the notification even when the value is the same.
    /// </summary>
    public bool HasChanges
    {
        get
        {
            if (!m_hasChanges)
            {
                if (!this.Any(a => a.HasChanges))
                    return HasExtendedInfoChanged;
            }
            return true;
        }
        set
        {
            m_hasChanges = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasChanges)));
        }
    }
    /// <summary>
    /// Raises a notification only when the value actually changes.
    /// </summary>
    public bool HasValidationErrors
    {
        get => m_hasValidationErrors;
        set
        {
            if (m_hasValidationErrors != value)
            {
                m_hasValidationErrors = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasValidationErrors)));
            }
        }
    }

    /// <summary>
    /// Only EntityDialogPropertyModelBase items are checked, so an empty list or a list without
    /// such items counts as valid.
    /// </summary>
    public bool IsValid => this.OfType<EntityDialogPropertyModelBase>().All(a => a.IsValid);
    #endregion

    #region Internal stuff
    /// <summary>
    /// Refreshes the read-only state of every property. Then, for a real property, it forwards the
    /// change to the model, passing the negation of PreviewSwitchOnUpdate.
    /// </summary>
    internal void PropertyValueChanged(EntityPropertyModelBase property)
    {
        if (m_updateLock)
            return;

        // Stays null here, so every property receives null instead of resolved entities.
        ExpandoObject[] resolvedEntities = null;
        foreach (var p in this)
            p.UpdateReadOnly(resolvedEntities);

        if (!m_updateLock && property is not null)
        {
            Model?.OnPropertyChanged(property, !property.PreviewSwitchOnUpdate, 1000);
        }
    }

    /// <summary>
    /// Pending edits are committed over a copy of the list, so the loop is not broken if a commit
    /// changes the collection.
    /// </summary>
    public ERPEntity[] ApplyChanges(bool commit = true)
    {
        m_hasChanges = false;
        if (commit)
        {
            foreach (var prop in this.ToArray())
                prop.CommitPending();
        }

        // Only the first container is called with true.
        var array = Values.Select((a, i) => a.GetModifiedEntity(i == 0)).ToArray();
        // A read-only model forces every entity to Unchanged. Otherwise, extended info or
        // translation changes turn Unchanged entities into Modified and leave other states as they
        // are.
        if (Model?.IsReadOnly == true)
        {
            foreach (var e in array)
                e.State = EntityState.Unchanged;
        }
        else if (HasExtendedInfoChanged || (TranslationModel?.HasChanges ?? false))
        {
            foreach (var e in array)
            {
                if (e.State == EntityState.Unchanged)
                    e.State = EntityState.Modified;
            }
        }
        return array;
    }

    private static ThreadDispatcher EventDispatcher => m_dispatcher;

    /// <summary>
    /// Registration goes through WeakEventManager, so the source does not keep the handler's target
    /// alive.
    /// </summary>
    internal static void AddHandler<TEventSource, TEventArgs>(TEventSource source, string eventName, EventHandler<TEventArgs> handler) where TEventArgs : EventArgs
    {
        EventDispatcher.Invoke(() => WeakEventManager<TEventSource, TEventArgs>.AddHandler(source, eventName, handler));
    }

    internal static void RemoveHandler<TEventSource, TEventArgs>(TEventSource source, string eventName, EventHandler<TEventArgs> handler) where TEventArgs : EventArgs
    {
        EventDispatcher.Invoke(() => WeakEventManager<TEventSource, TEventArgs>.RemoveHandler(source, eventName, handler));
    }
    #endregion

    #region IDisposable
    private bool disposedValue;

    /// <summary>
    /// Properties and values are disposed one by one; each exception is logged so the remaining
    /// items are still disposed. The list is then cleared and the locks are released.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // Dispose all property models
                foreach (var prop in this)
                {
                    try
                    {
                        prop.Dispose();
                    }
                    catch(Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }

                // Dispose all values
                foreach (var value in Values)
                {
                    try
                    {
                        value.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }

                Clear();
                m_multiLocks?.Dispose();
                m_multiLocks = null;
            }
            // Set even when disposing is false, so later calls do nothing.
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
    }
    #endregion
}

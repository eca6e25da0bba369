using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelnoTec.Common;
using si = MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.ServerREST
{
    /// <summary>
    /// The calls of ERPConnection, each one request to the server. The synchronous forms wait for
    /// the asynchronous ones and throw the server's exception itself, not an AggregateException.
    /// </summary>
    public partial class ERPServerRESTConnection
    {
        /// <summary>
        /// Task.Run starts the call on a pool thread with no synchronization context. Its awaits
        /// then never need to resume on the thread blocked here, which could hang if the caller
        /// were a UI thread waiting directly on the request.
        /// </summary>
        private static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        /// <summary>
        /// This is the same as the generic form for calls with no result. The calling thread stays
        /// blocked until the request ends or fails.
        /// </summary>
        private static void Run(Func<Task> call) => Task.Run(call).GetAwaiter().GetResult();

        #region configuration

        internal override ConfigurationElements GetConfigurationElementsInternal()
        {
            // This is a GET with no request body; the three lists arrive together and are mapped
            // one by one.
            var res = Run(async () => await PerformRequest<si::GetConfigurationElementsResult>(HttpMethod.Get, "sme/Config/GetConfigurationElements").Throw());
            return new ConfigurationElements
            {
                Applications = MapArray<si::ConfApplication, ConfApplication>(res.Applications),
                Configurations = MapArray<si::ConfApplicationConfiguration, ConfApplicationConfiguration>(res.Configurations),
                Permissions = MapArray<si::ConfApplicationPermissions, ConfApplicationPermissions>(res.Permissions)
            };
        }

        internal override ConfApplicationConfiguration[] SaveApplicationConfigurationsInternal(ConfApplicationConfiguration[] configurations)
        {
            var req = new si::SaveApplicationConfigurationsRequest { Configurations = MapArray<ConfApplicationConfiguration, si::ConfApplicationConfiguration>(configurations) };
            var res = Run(async () => await PerformRequest<si::SaveApplicationConfigurationsRequest, si::SaveApplicationConfigurationsResult>(HttpMethod.Post, "sme/Config/SaveApplicationConfigurations", req).Throw());
            // The array returned is the server's answer, not the one passed in.
            return MapArray<si::ConfApplicationConfiguration, ConfApplicationConfiguration>(res.Configurations);
        }

        internal override ConfApplicationPermissions[] GetApplicationPermissionsInternal(int[] applicationIds = null)
        {
            var req = new si::GetApplicationPermissionsRequest { ApplicationIds = applicationIds };
            var res = Run(async () => await PerformRequest<si::GetApplicationPermissionsRequest, si::GetApplicationPermissionsResult>(HttpMethod.Post, "sme/Config/GetApplicationPermissions", req).Throw());
            return MapArray<si::ConfApplicationPermissions, ConfApplicationPermissions>(res.Permissions);
        }

        internal override ConfApplicationPermissions[] SaveApplicationPermissionsInternal(ConfApplicationPermissions[] permissions)
        {
            var req = new si::SaveApplicationPermissionsRequest { Permissions = MapArray<ConfApplicationPermissions, si::ConfApplicationPermissions>(permissions) };
            var res = Run(async () => await PerformRequest<si::SaveApplicationPermissionsRequest, si::SaveApplicationPermissionsResult>(HttpMethod.Post, "sme/Config/SaveApplicationPermissions", req).Throw());
            // As with configurations, the saved permissions come back from the server and are
            // returned in place of the input.
            return MapArray<si::ConfApplicationPermissions, ConfApplicationPermissions>(res.Permissions);
        }

        /// <summary>
        /// The server checks the key; a key it refuses comes back as InvalidExtendedServiceKey.
        /// </summary>
        internal override bool UnlockExtendedServiceInternal(int applicationId, string serviceKey)
        {
            var req = new si::UnlockExtendedServiceRequest { ApplicationId = applicationId, ServiceUnlockKey = serviceKey };
            Run(async () => await PerformRequest(HttpMethod.Post, "sme/Config/UnlockExtendedService", req).Throw());
            // Run returns only after a successful request, so this is always true. A refused key
            // surfaces as an exception, never as false.
            return true;
        }

        #endregion

        #region navigation and metadata

        internal override Task<ERPApplication[]> GetApplicationsInternalAsync(string filter, int[] ids)
        {
            var req = new si::GetApplicationsRequest { Filter = filter, Ids = ids };
            // ContinueWith runs the mapping once the request task has finished, so t.Result does
            // not block here. The response is passed through Throw before its list is read.
            return PerformRequest<si::GetApplicationsRequest, si::GetApplicationsResult>(HttpMethod.Post, "sme/Core/GetApplications", req)
                .ContinueWith(t => MapArray<si::ERPApplication, ERPApplication>(t.Result.Throw().Applications));
        }

        /// <summary>
        /// The synchronous form is the asynchronous one run through Run, so both send exactly the
        /// same request.
        /// </summary>
        internal override ERPApplication[] GetApplicationsInternal(string filter, int[] ids) => Run(() => GetApplicationsInternalAsync(filter, ids));

        internal override Task<ERPViewGroup[]> GetViewGroupsInternalAsync(int[] ids)
        {
            var req = new si::GetViewGroupsRequest { Ids = ids };
            return PerformRequest<si::GetViewGroupsRequest, si::GetViewGroupsResult>(HttpMethod.Post, "sme/Core/GetViewGroups", req)
                .ContinueWith(t => MapArray<si::ERPViewGroup, ERPViewGroup>(t.Result.Throw().ViewGroups));
        }

        internal override ERPViewGroup[] GetViewGroupsInternal(int[] ids) => Run(() => GetViewGroupsInternalAsync(ids));

        internal override Task<ERPViewGroup[]> GetChildViewGroupsInternalAsync(int parentId, string filter)
        {
            var req = new si::GetChildViewGroupsRequest { ParentId = parentId, Filter = filter };
            return PerformRequest<si::GetChildViewGroupsRequest, si::GetChildViewGroupsResult>(HttpMethod.Post, "sme/Core/GetChildViewGroups", req)
                .ContinueWith(t => MapArray<si::ERPViewGroup, ERPViewGroup>(t.Result.Throw().ViewGroups));
        }

        internal override ERPViewGroup[] GetChildViewGroupsInternal(int parentId, string filter) => Run(() => GetChildViewGroupsInternalAsync(parentId, filter));

        internal override Task<ERPView[]> GetViewsInternalAsync(int[] ids, string filter = null)
        {
            var req = new si::GetViewsRequest { Ids = ids, Filter = filter };
            return PerformRequest<si::GetViewsRequest, si::GetViewsResult>(HttpMethod.Post, "sme/Core/GetViews", req)
                .ContinueWith(t => MapArray<si::ERPView, ERPView>(t.Result.Throw().Views));
        }

        internal override ERPView[] GetViewsInternal(int[] ids, string filter = null) => Run(() => GetViewsInternalAsync(ids, filter));

        internal override Task<Tuple<ERPViewGroup[], ERPApplication>> GetViewGroupPathInternalAsync(int viewId)
        {
            var req = new si::GetViewGroupPathRequest { ViewId = viewId };
            return PerformRequest<si::GetViewGroupPathRequest, si::GetViewGroupPathResult>(HttpMethod.Post, "sme/Core/GetViewGroupPath", req)
                .ContinueWith(t =>
                {
                    var res = t.Result.Throw();
                    // Path and application come from one response, so they always belong to the
                    // same view.
                    return Tuple.Create(MapArray<si::ERPViewGroup, ERPViewGroup>(res.ViewGroups), MapTo<si::ERPApplication, ERPApplication>(res.Application));
                });
        }

        internal override Tuple<ERPViewGroup[], ERPApplication> GetViewGroupPathInternal(int viewId) => Run(() => GetViewGroupPathInternalAsync(viewId));

        internal override Task<ERPRootProperties> GetRootPropertiesInternalAsync()
        {
            // This is a GET with no body; only the RootProps part of the response is used.
            return PerformRequest<si::GetRootPropertiesResult>(HttpMethod.Get, "sme/Core/GetRootProperties")
                .ContinueWith(t => MapTo<si::ERPRootProperties, ERPRootProperties>(t.Result.Throw().RootProps));
        }

        internal override ERPRootProperties GetRootPropertiesInternal() => Run(() => GetRootPropertiesInternalAsync());

        internal override Task<ERPViewStructure> GetViewStructureInternalAsync()
        {
            return PerformRequest<si::GetViewStructureResult>(HttpMethod.Get, "sme/Core/GetViewStructure")
                .ContinueWith(t =>
                {
                    var res = t.Result.Throw();
                    // The three lists come from a single GET, so they describe the same moment on
                    // the server.
                    return new ERPViewStructure
                    {
                        Applications = MapArray<si::ERPApplication, ERPApplication>(res.Applications),
                        ViewGroups = MapArray<si::ERPViewGroup, ERPViewGroup>(res.ViewGroups),
                        Views = MapArray<si::ERPView, ERPView>(res.Views)
                    };
                });
        }

        internal override ERPViewStructure GetViewStructureInternal() => Run(() => GetViewStructureInternalAsync());

        internal override Task<Tuple<ERPViewActions, ERPEntity>> GetFilteredViewActionsInternalAsync(int viewRef, Dictionary<string, string> filterValues)
        {
            var req = new si::GetFilteredViewActionsRequest { ViewRef = viewRef, FilterValues = filterValues };
            return PerformRequest<si::GetFilteredViewActionsRequest, si::GetFilteredViewActionsResult>(HttpMethod.Post, "sme/Core/GetFilteredViewActions", req)
                .ContinueWith(t =>
                {
                    var res = t.Result.Throw();
                    // Actions and entity come from one response, for the same view and filter
                    // values.
                    return Tuple.Create(MapTo<si::ERPViewActions, ERPViewActions>(res.Actions), MapTo<si::ERPEntity, ERPEntity>(res.Entity));
                });
        }

        internal override Tuple<ERPViewActions, ERPEntity> GetFilteredViewActionsInternal(int viewRef, Dictionary<string, string> filterValues) => Run(() => GetFilteredViewActionsInternalAsync(viewRef, filterValues));

        internal override Task<ServerInformationValue[]> GetServerInformationInternalAsync()
        {
            // This is a GET with no body; only Values is taken from the response.
            return PerformRequest<si::GetServerInformationResult>(HttpMethod.Get, "sme/Core/GetServerInformation")
                .ContinueWith(t => MapArray<si::ServerInformationValue, ServerInformationValue>(t.Result.Throw().Values));
        }

        internal override ServerInformationValue[] GetServerInformationInternal() => Run(() => GetServerInformationInternalAsync());

        internal override bool IsExportModuleSupportedInternal(string id)
        {
            var req = new si::IsExportModuleSupportedRequest { Id = id };
            // Supported is read only from a successful response. A server error throws instead of
            // yielding false.
            return Run(async () => await PerformRequest<si::IsExportModuleSupportedRequest, si::IsExportModuleSupportedResult>(HttpMethod.Post, "sme/Core/IsExportModuleSupported", req).Throw()).Supported;
        }

        internal override Task SaveUserConfigurationInternalAsync(UserConfigurationType type, int? elementId, string configuration)
        {
            // The enum is mapped to the server's own type before sending, so the two must keep
            // matching members.
            var req = new si::SaveUserConfigRequest { Type = MapTo<UserConfigurationType, si::UserConfigurationType>(type), ElementId = elementId, Configuration = configuration };
            // The response carries no data. The continuation exists only to call Throw on it, so a
            // server error still faults the returned task.
            return PerformRequest(HttpMethod.Post, "sme/Core/SaveUserConfiguration", req).ContinueWith(t => t.Result.Throw());
        }

        internal override void SaveUserConfigurationInternal(UserConfigurationType type, int? elementId, string configuration) => Run(() => SaveUserConfigurationInternalAsync(type, elementId, configuration));

        /// <summary>
        /// Because permissions is a params array, calling with no permissions sends an empty array,
        /// not null.
        /// </summary>
        internal override Task<ERPCredRule[]> GetCredRulesInternalAsync(string resource, params string[] permissions)
        {
            var req = new si::GetCredRulesRequest { Resource = resource, Permissions = permissions };
            return PerformRequest<si::GetCredRulesRequest, si::GetCredRulesResult>(HttpMethod.Post, "sme/Core/GetCredRules", req)
                .ContinueWith(t => MapArray<si::ERPCredRule, ERPCredRule>(t.Result.Throw().Rules));
        }

        internal override ERPCredRule[] GetCredRulesInternal(string resource, params string[] permissions) => Run(() => GetCredRulesInternalAsync(resource, permissions));

        internal override Task SetCredRulesInternalAsync(string resource, string[] permissions, ERPCredRule[] rules)
        {
            var req = new si::SetCredRulesRequest { Resource = resource, Permissions = permissions, Rules = MapArray<ERPCredRule, si::ERPCredRule>(rules) };
            // As with SaveUserConfiguration, the continuation only applies Throw, so the task
            // faults on a server error.
            return PerformRequest(HttpMethod.Post, "sme/Core/SetCredRules", req).ContinueWith(t => t.Result.Throw());
        }

        internal override void SetCredRulesInternal(string resource, string[] permissions, ERPCredRule[] rules) => Run(() => SetCredRulesInternalAsync(resource, permissions, rules));

        #endregion

        #region dialogs and entities

        internal override Task<ERPDialogConfig> GetDialogInternalAsync(int refId)
        {
            var req = new si::GetDialogRequest { Reference = refId };
            return PerformRequest<si::GetDialogRequest, si::GetDialogResult>(HttpMethod.Post, "sme/Core/GetDialog", req)
                .ContinueWith(t => MapTo<si::ERPDialogConfig, ERPDialogConfig>(t.Result.Throw().Dialog));
        }

        internal override ERPDialogConfig GetDialogInternal(int refId) => Run(() => GetDialogInternalAsync(refId));

        internal override Dictionary<string, string> UpdateDialogFieldConfigInternal(int refId, string fieldName, ERPEntity entity)
        {
            var req = new si::UpdateDialogFieldConfigRequest { Reference = refId, FieldName = fieldName, Entity = MapTo<ERPEntity, si::ERPEntity>(entity) };
            return Run(async () => await PerformRequest<si::UpdateDialogFieldConfigRequest, si::UpdateDialogFieldConfigResult>(HttpMethod.Post, "sme/Core/UpdateDialogFieldConfig", req).Throw()).Config;
        }

        internal override Dictionary<string, string> GetMetadataInternal(int refId, string fieldName, ERPEntity entity, string folderId)
        {
            var req = new si::GetMetadataRequest { Reference = refId, FieldName = fieldName, Entity = MapTo<ERPEntity, si::ERPEntity>(entity), FolderId = folderId };
            return Run(async () => await PerformRequest<si::GetMetadataRequest, si::GetMetadataResult>(HttpMethod.Post, "sme/Core/GetMetadata", req).Throw()).Metadata;
        }

        internal override ERPEntity[] GetEntitiesInternal(int refId, int[] ids)
        {
            var req = new si::GetEntitiesRequest { Reference = refId, Ids = ids };
            var res = Run(async () => await PerformRequest<si::GetEntitiesRequest, si::GetEntitiesResult>(HttpMethod.Post, "sme/Core/GetEntities", req).Throw());
            return MapArray<si::ERPEntity, ERPEntity>(res.Entities);
        }

        internal override ERPEntity GetNewEntityInternal(int refId)
        {
            var req = new si::GetNewEntityRequest { Reference = refId };
            var res = Run(async () => await PerformRequest<si::GetNewEntityRequest, si::GetNewEntityResult>(HttpMethod.Post, "sme/Core/GetNewEntity", req).Throw());
            return MapTo<si::ERPEntity, ERPEntity>(res.Entity);
        }

        /// <summary>
        /// The server gives the entities as the view shows them; they are turned into rows of the
        /// view's row type, as the grid queryable gives them.
        /// </summary>
        internal override ERPViewEntity[] GetViewPreviewEntitiesInternal(ERPViewInfo info, int refId, ERPEntity[] entities)
        {
            var req = new si::GetViewPreviewEntitiesRequest { Reference = refId, Entities = MapArray<ERPEntity, si::ERPEntity>(entities) };
            var res = Run(async () => await PerformRequest<si::GetViewPreviewEntitiesRequest, si::GetViewPreviewEntitiesResult>(HttpMethod.Post, "sme/Core/GetViewPreviewEntities", req).Throw());
            // The row type is built once from the view's columns, as field name and storage type
            // pairs, before any entity is converted. When ViewColumns is null, null is passed on.
            var rowType = GetViewEntityType(info.ViewColumns?.Select(c => Tuple.Create(c.FieldName, c.StorageType)));
            // If the response has no entities, the result is null rather than an empty array.
            return res.Entities?.Select(e => CreateViewEntity(rowType, MapTo<si::ERPEntity, ERPEntity>(e))).ToArray();
        }

        internal override bool ResolveBarcodeInternal(int refId, string barcode, string type, int left, int top, int right, int bottom, BarcodeDirection direction, bool throwEx, out int? entityId, out int refPath, out bool addToExiting, out ERPScanConfig scnConfig, out ERPScanProfile scnProfile)
        {
            var req = new si::ResolveBarcodeRequest
            {
                Reference = refId,
                Barcode = barcode,
                Type = type,
                Left = left,
                Top = top,
                Right = right,
                Bottom = bottom,
                Direction = MapTo<BarcodeDirection, si::BarcodeDirection>(direction)
            };
            var res = Run(async () => await PerformRequest<si::ResolveBarcodeRequest, si::ResolveBarcodeResult>(HttpMethod.Post, "sme/Core/ResolveBarcode", req).Throw());
            // With throwEx false, an invalid barcode is not an error. The out values are still
            // filled from the response and false is returned.
            if (!res.IsValid && throwEx)
                throw new ERPException(RequestResultType.InvalidReferenceValue, 0, barcode);
            // The out values are assigned only after the check, because the throw above leaves the
            // method before any of them is needed.
            entityId = res.EntityId;
            refPath = res.Reference;
            addToExiting = res.AddToExiting;
            scnConfig = MapTo<si::ERPScanConfig, ERPScanConfig>(res.ScanConfig);
            scnProfile = MapTo<si::ERPScanProfile, ERPScanProfile>(res.ScanProfile);
            return res.IsValid;
        }

        internal override async Task<ERPEntity[]> SaveEntitiesInternal(int refId, ERPEntity[] entities, IProgressStatus progStatus)
        {
            var req = new si::SaveEntitiesRequest { Reference = refId, Entities = MapArray<ERPEntity, si::ERPEntity>(entities) };
            // The request runs as a server job whose progress goes to progStatus. Every call here
            // that reads the job's result passes true; every one typed object passes false.
            var res = await PerformBackgroundRequest<si::SaveEntitiesRequest, si::SaveEntitiesResult>(HttpMethod.Post, "sme/Core/SaveEntities", req, progStatus, true);
            // res may be null, so null is handed to MapArray instead of a list from the response.
            return MapArray<si::ERPEntity, ERPEntity>(res?.Entities);
        }

        internal override async Task<string> CallScriptInternal(int refId, string scriptName, ERPEntity[] entities, string para, IProgressStatus progStatus)
        {
            var req = new si::CallScriptRequest { Reference = refId, ScriptName = scriptName, Entitities = MapArray<ERPEntity, si::ERPEntity>(entities), Param = para };
            // This is null when the job gave no result.
            var res = await PerformBackgroundRequest<si::CallScriptRequest, si::CallScriptResult>(HttpMethod.Post, "sme/Core/CallScript", req, progStatus, true);
            return res?.Result;
        }

        internal override async Task<ERPEntity[]> ProcessOCRInternal(int refId, ERPEntity[] entities, string fieldName, IProgressStatus progStatus)
        {
            var req = new si::ProcessOCRRequest { Reference = refId, FieldName = fieldName, Entities = MapArray<ERPEntity, si::ERPEntity>(entities) };
            var res = await PerformBackgroundRequest<si::ProcessOCRRequest, si::ProcessOCRResult>(HttpMethod.Post, "sme/Core/ProcessOCR", req, progStatus, true);
            // res may be null; its entities are then mapped from null.
            return MapArray<si::ERPEntity, ERPEntity>(res?.Entities);
        }

        internal override async Task<ExportEntitiesSets> GetExtendedExportEntitiesInternal(int refId, int[] ids)
        {
            var req = new si::GetExtendedExportEntitiesRequest { Reference = refId, Ids = ids };
            // This method is already asynchronous, so the request is awaited directly instead of
            // going through Run.
            var res = await PerformRequest<si::GetExtendedExportEntitiesRequest, si::ExtendedExportEntitiesResult>(HttpMethod.Post, "sme/Core/GetExtendedExportEntities", req).Throw();
            return new ExportEntitiesSets
            {
                MainSet = MapTo<si::ExportEntitiesMainSet, ExportEntitiesMainSet>(res.MainSet),
                SubSets = MapArray<si::ExportEntitiesSubSet, ExportEntitiesSubSet>(res.SubSets)
            };
        }

        #endregion

        #region locks and notifications

        internal override async Task<EntryLock> AcquireEntityLockInternalAsync(int refId, bool noExceptions, int[] ids)
        {
            // RequireAll makes the server refuse the whole lock when one id is locked elsewhere.
            var req = new si::AcquireEntityLockRequest { Reference = refId, Ids = ids, RequireAll = !noExceptions };
            var res = await PerformRequest<si::AcquireEntityLockRequest, si::AcquireEntityLockResult>(HttpMethod.Post, "sme/Core/AcquireEntityLock", req).Throw();
            // The server lists the ids it actually locked, and a null list counts as none. With
            // noExceptions set, this may be only part of ids.
            var locked = res.Success ?? Array.Empty<int>();
            // Only the ids in locked are released later, so ids that were not locked are never
            // sent to ReleaseEntityLock. The action captures refId and that array, not the
            // request.
            return new EntryLock(new Action(() => ReleaseInBackground("sme/Core/ReleaseEntityLock", new si::ReleaseEntityLockRequest { Reference = refId, Ids = locked })));
        }

        /// <summary>
        /// This waits on the asynchronous form through Run, so the lock exists on the server before
        /// it returns.
        /// </summary>
        internal override EntryLock AcquireEntityLockInternal(int refId, bool noExceptions, int[] ids) => Run(() => AcquireEntityLockInternalAsync(refId, noExceptions, ids));

        internal override async Task<EntryLock> RequestViewNotificationsInternalAsync(int[] refIds)
        {
            var req = new si::RequestViewNotificationsRequest { References = refIds };
            // Notifications are requested before the EntryLock exists, so a failed request leaves
            // nothing to dismiss.
            await PerformRequest(HttpMethod.Post, "sme/Core/RequestViewNotifications", req).Throw();
            // Dismissal reuses the refIds array by reference, so changing its contents after this
            // call changes what is dismissed.
            return new EntryLock(new Action(() => ReleaseInBackground("sme/Core/DismissViewNotifications", new si::DismissViewNotificationsRequest { References = refIds })));
        }

        internal override EntryLock RequestViewNotificationsInternal(int[] refIds) => Run(() => RequestViewNotificationsInternalAsync(refIds));

        internal override async Task<EntryLock> AcquireNamedLockInternalAsync(string name, bool exclusive)
        {
            var req = new si::AcquireNamedLockRequest { Name = name, Exclusive = exclusive };
            // The EntryLock is made only after the server granted the lock. The release sends just
            // the name, not whether the lock was exclusive.
            await PerformRequest(HttpMethod.Post, "sme/Core/AcquireNamedLock", req).Throw();
            return new EntryLock(new Action(() => ReleaseInBackground("sme/Core/ReleaseNamedLock", new si::ReleaseNamedLockRequest { Name = name })));
        }

        internal override EntryLock AcquireNamedLockInternal(string name, bool exclusive) => Run(() => AcquireNamedLockInternalAsync(name, exclusive));

        /// <summary>
        /// Releasing a lock returns at once; a failed release is only logged.
        /// </summary>
        private void ReleaseInBackground<T>(string path, T req) where T : class
        {
            // The task is discarded, so the caller never waits for the release. The catch below
            // keeps this task from ending faulted with nobody observing it.
            _ = Task.Run(async () =>
            {
                try
                {
                    (await PerformRequest(HttpMethod.Post, path, req)).Throw();
                }
                catch (Exception ex)
                {
                    // Nothing is rethrown or retried; a release the server refused is visible only
                    // in the log.
                    Logging.WriteException(ex);
                }
            });
        }

        internal override Notification[] GetJobNotificationsInternal(int[] jobIds)
        {
            var req = new si::GetJobNotificationsRequest { JobIds = jobIds };
            var res = Run(async () => await PerformRequest<si::GetJobNotificationsRequest, si::GetJobNotificationsResult>(HttpMethod.Post, "sme/Core/GetJobNotifications", req).Throw());
            return MapArray<si::Notification, Notification>(res.Notifications);
        }

        internal override void CancelBackgroundJobInternal(int jobId)
        {
            var req = new si::CancelBackgroundJobRequest { JobId = jobId };
            Run(async () => await PerformRequest(HttpMethod.Post, "sme/Core/CancelBackgroundJob", req).Throw());
        }

        internal override void ResumeBackgroundJobInternal(int jobId, Dictionary<string, string> args)
        {
            var req = new si::ResumeBackgroundJobRequest { JobId = jobId, Arguments = args };
            Run(async () => await PerformRequest(HttpMethod.Post, "sme/Core/ResumeBackgroundJob", req).Throw());
        }

        #endregion

        #region management

        internal override MgmtTable[] GetApplicationTablesInternal(int id)
        {
            var req = new si::GetApplicationTablesRequest { ApplicationId = id };
            var res = Run(async () => await PerformRequest<si::GetApplicationTablesRequest, si::GetApplicationTablesResult>(HttpMethod.Post, "sme/Mgmt/GetApplicationTables", req).Throw());
            return MapArray<si::MgmtTable, MgmtTable>(res.Tables);
        }

        internal override MgmtInterface[] GetApplicationInterfacesInternal(int id)
        {
            var req = new si::GetApplicationInterfacesRequest { ApplicationId = id };
            var res = Run(async () => await PerformRequest<si::GetApplicationInterfacesRequest, si::GetApplicationInterfacesResult>(HttpMethod.Post, "sme/Mgmt/GetApplicationInterfaces", req).Throw());
            return MapArray<si::MgmtInterface, MgmtInterface>(res.Interfaces);
        }

        internal override MgmtTable[] GetTablesInternal(int[] ids)
        {
            var req = new si::GetTablesRequest { Ids = ids };
            var res = Run(async () => await PerformRequest<si::GetTablesRequest, si::GetTablesResult>(HttpMethod.Post, "sme/Mgmt/GetTables", req).Throw());
            return MapArray<si::MgmtTable, MgmtTable>(res.Tables);
        }

        internal override MgmtInterface[] GetInterfacesInternal(int[] ids)
        {
            var req = new si::GetInterfacesRequest { Ids = ids };
            var res = Run(async () => await PerformRequest<si::GetInterfacesRequest, si::GetInterfacesResult>(HttpMethod.Post, "sme/Mgmt/GetInterfaces", req).Throw());
            return MapArray<si::MgmtInterface, MgmtInterface>(res.Interfaces);
        }

        internal override async Task<MgmtTable> SaveTableInternal(MgmtTable table, IProgressStatus progStatus)
        {
            var req = new si::SaveTableRequest { Table = MapTo<MgmtTable, si::MgmtTable>(table) };
            var res = await PerformBackgroundRequest<si::SaveTableRequest, si::SaveTableResult>(HttpMethod.Post, "sme/Mgmt/SaveTable", req, progStatus, true);
            // res may be null, and MapTo then receives null.
            return MapTo<si::MgmtTable, MgmtTable>(res?.Table);
        }

        internal override async Task<MgmtInterface[]> SaveInterfacesInternal(MgmtInterface[] ifaces, IProgressStatus progStatus)
        {
            var req = new si::SaveInterfacesRequest { Interfaces = MapArray<MgmtInterface, si::MgmtInterface>(ifaces) };
            var res = await PerformBackgroundRequest<si::SaveInterfacesRequest, si::SaveInterfacesResult>(HttpMethod.Post, "sme/Mgmt/SaveInterfaces", req, progStatus, true);
            return MapArray<si::MgmtInterface, MgmtInterface>(res?.Interfaces);
        }

        internal override MgmtApplication[] GetDependentApplicationsInternal(int id)
        {
            var req = new si::GetDependentApplicationsRequest { Id = id };
            var res = Run(async () => await PerformRequest<si::GetDependentApplicationsRequest, si::GetDependentApplicationsResult>(HttpMethod.Post, "sme/Mgmt/GetDependentApplications", req).Throw());
            return MapArray<si::MgmtApplication, MgmtApplication>(res.Applications);
        }

        internal override async Task PerformExportInternal(int applicationId, bool withData, bool lockPackage, bool lockServer, string rootDir, IProgressStatus progStatus)
        {
            var req = new si::PerformExportRequest { AppId = applicationId, WithData = withData, LockPackage = lockPackage, LockServer = lockServer, RootDir = rootDir };
            // The job's result is typed object and never read.
            await PerformBackgroundRequest<si::PerformExportRequest, object>(HttpMethod.Post, "sme/Mgmt/PerformExport", req, progStatus, false);
        }

        internal override MgmtApplication[] GetMgmtApplicationsInternal(int[] ids)
        {
            var req = new si::GetMgmtApplicationsRequest { Ids = ids };
            var res = Run(async () => await PerformRequest<si::GetMgmtApplicationsRequest, si::GetMgmtApplicationsResult>(HttpMethod.Post, "sme/Mgmt/GetApplications", req).Throw());
            return MapArray<si::MgmtApplication, MgmtApplication>(res.Applications);
        }

        internal override async Task<MgmtApplication> SaveApplicationInternal(MgmtApplication application, IProgressStatus progStatus)
        {
            var req = new si::SaveApplicationRequest { Application = MapTo<MgmtApplication, si::MgmtApplication>(application) };
            var res = await PerformBackgroundRequest<si::SaveApplicationRequest, si::SaveApplicationResult>(HttpMethod.Post, "sme/Mgmt/SaveApplication", req, progStatus, true);
            return MapTo<si::MgmtApplication, MgmtApplication>(res?.Application);
        }

        internal override MgmtApplication ResetImportInformationInternal(int id)
        {
            var req = new si::ResetImportInformationRequest { Id = id };
            var res = Run(async () => await PerformRequest<si::ResetImportInformationRequest, si::ResetImportInformationResult>(HttpMethod.Post, "sme/Mgmt/ResetImportInformation", req).Throw());
            return MapTo<si::MgmtApplication, MgmtApplication>(res.Application);
        }

        internal override MgmtDialog[] GetApplicationDialogsInternal(int appId)
        {
            var req = new si::GetApplicationDialogsRequest { AppId = appId };
            var res = Run(async () => await PerformRequest<si::GetApplicationDialogsRequest, si::GetApplicationDialogsResult>(HttpMethod.Post, "sme/Mgmt/GetApplicationDialogs", req).Throw());
            return MapArray<si::MgmtDialog, MgmtDialog>(res.Dialogs);
        }

        internal override MgmtDialog[] GetTableDialogsInternal(int tableId)
        {
            var req = new si::GetTableDialogsRequest { TableId = tableId };
            var res = Run(async () => await PerformRequest<si::GetTableDialogsRequest, si::GetTableDialogsResult>(HttpMethod.Post, "sme/Mgmt/GetTableDialogs", req).Throw());
            return MapArray<si::MgmtDialog, MgmtDialog>(res.Dialogs);
        }

        internal override MgmtDialog[] GetDialogsInternal(int[] ids)
        {
            var req = new si::GetDialogsRequest { Ids = ids };
            var res = Run(async () => await PerformRequest<si::GetDialogsRequest, si::GetDialogsResult>(HttpMethod.Post, "sme/Mgmt/GetDialogs", req).Throw());
            return MapArray<si::MgmtDialog, MgmtDialog>(res.Dialogs);
        }

        internal override async Task<MgmtDialog> SaveDialogInternal(MgmtDialog dlg, IProgressStatus progStatus)
        {
            var req = new si::SaveDialogRequest { Dialog = MapTo<MgmtDialog, si::MgmtDialog>(dlg) };
            var res = await PerformBackgroundRequest<si::SaveDialogRequest, si::SaveDialogResult>(HttpMethod.Post, "sme/Mgmt/SaveDialog", req, progStatus, true);
            return MapTo<si::MgmtDialog, MgmtDialog>(res?.Dialog);
        }

        internal override MgmtViewGroup[] GetMgmtViewGroupsByParentInternal(int parentId)
        {
            var req = new si::GetMgmtViewGroupsByParentRequest { ParentId = parentId };
            var res = Run(async () => await PerformRequest<si::GetMgmtViewGroupsByParentRequest, si::GetMgmtViewGroupsByParentResult>(HttpMethod.Post, "sme/Mgmt/GetViewGroupsByParent", req).Throw());
            return MapArray<si::MgmtViewGroup, MgmtViewGroup>(res.Groups);
        }

        internal override MgmtViewGroup[] GetMgmtViewGroupsInternal(int[] ids)
        {
            var req = new si::GetMgmtViewGroupsRequest { Ids = ids };
            var res = Run(async () => await PerformRequest<si::GetMgmtViewGroupsRequest, si::GetMgmtViewGroupsResult>(HttpMethod.Post, "sme/Mgmt/GetViewGroups", req).Throw());
            return MapArray<si::MgmtViewGroup, MgmtViewGroup>(res.Groups);
        }

        internal override async Task<MgmtViewGroup> SaveMgmtViewGroupInternal(MgmtViewGroup group, IProgressStatus progStatus)
        {
            var req = new si::SaveMgmtViewGroupRequest { Group = MapTo<MgmtViewGroup, si::MgmtViewGroup>(group) };
            var res = await PerformBackgroundRequest<si::SaveMgmtViewGroupRequest, si::SaveMgmtViewGroupResult>(HttpMethod.Post, "sme/Mgmt/SaveViewGroup", req, progStatus, true);
            return MapTo<si::MgmtViewGroup, MgmtViewGroup>(res?.Group);
        }

        internal override MgmtView GetViewInternal(int parentId)
        {
            var req = new si::GetViewRequest { GroupId = parentId };
            var res = Run(async () => await PerformRequest<si::GetViewRequest, si::GetViewResult>(HttpMethod.Post, "sme/Mgmt/GetView", req).Throw());
            return MapTo<si::MgmtView, MgmtView>(res.View);
        }

        internal override async Task<MgmtView> SaveViewInternal(MgmtView view, IProgressStatus progStatus)
        {
            var req = new si::SaveViewRequest { View = MapTo<MgmtView, si::MgmtView>(view) };
            var res = await PerformBackgroundRequest<si::SaveViewRequest, si::SaveViewResult>(HttpMethod.Post, "sme/Mgmt/SaveView", req, progStatus, true);
            return MapTo<si::MgmtView, MgmtView>(res?.View);
        }

        internal override MgmtTableColumnWithTable[] GetReferenceColumnsInternal(int tableId)
        {
            var req = new si::GetReferenceColumnsRequest { TableId = tableId };
            var res = Run(async () => await PerformRequest<si::GetReferenceColumnsRequest, si::GetReferenceColumnsResult>(HttpMethod.Post, "sme/Mgmt/GetReferenceColumns", req).Throw());
            return MapArray<si::MgmtTableColumnWithTable, MgmtTableColumnWithTable>(res.Columns);
        }

        internal override MgmtCounter[] GetApplicationCounterInternal(int applicationId)
        {
            var req = new si::GetApplicationCounterRequest { ApplicationId = applicationId };
            var res = Run(async () => await PerformRequest<si::GetApplicationCounterRequest, si::GetApplicationCounterResult>(HttpMethod.Post, "sme/Mgmt/GetApplicationCounter", req).Throw());
            return MapArray<si::MgmtCounter, MgmtCounter>(res.Counter);
        }

        internal override MgmtRootProperties SaveMgmtRootPropertiesInternal(MgmtRootProperties props)
        {
            var req = new si::SaveMgmtRootPropertiesRequest { RootProps = MapTo<MgmtRootProperties, si::MgmtRootProperties>(props) };
            var res = Run(async () => await PerformRequest<si::SaveMgmtRootPropertiesRequest, si::SaveMgmtRootPropertiesResult>(HttpMethod.Post, "sme/Mgmt/SaveRootProperties", req).Throw());
            return MapTo<si::MgmtRootProperties, MgmtRootProperties>(res.RootProps);
        }

        internal override MgmtRootProperties GetMgmtRootPropertiesInternal()
        {
            // This is a GET with no body; only RootProps is taken from the response.
            var res = Run(async () => await PerformRequest<si::GetMgmtRootPropertiesResult>(HttpMethod.Get, "sme/Mgmt/GetRootProperties").Throw());
            return MapTo<si::MgmtRootProperties, MgmtRootProperties>(res.RootProps);
        }

        internal override MgmtElements GetMgmtElementsInternal(MgmtElementTypes types, int[] appIds)
        {
            var req = new si::GetMgmtElementsRequest { RequestTypes = MapTo<MgmtElementTypes, si::MgmtElementTypes>(types), ApplicationIds = appIds };
            var res = Run(async () => await PerformRequest<si::GetMgmtElementsRequest, si::GetMgmtElementsResult>(HttpMethod.Post, "sme/Mgmt/GetElements", req).Throw());
            // Every part is mapped whatever types requested, so parts the server left out are
            // mapped from what it sent for them.
            return new MgmtElements
            {
                RootProps = MapTo<si::MgmtRootProperties, MgmtRootProperties>(res.RootProps),
                Applications = MapArray<si::MgmtApplication, MgmtApplication>(res.Applications),
                Tables = MapArray<si::MgmtTable, MgmtTable>(res.Tables),
                Interfaces = MapArray<si::MgmtInterface, MgmtInterface>(res.Interfaces),
                Dialogs = MapArray<si::MgmtDialog, MgmtDialog>(res.Dialogs),
                ViewGroups = MapArray<si::MgmtViewGroup, MgmtViewGroup>(res.ViewGroups),
                Views = MapArray<si::MgmtView, MgmtView>(res.Views)
            };
        }

        internal override MgmtScheduledAction[] GetMgmtScheduledActionsInternal(int[] appIds)
        {
            var req = new si::GetMgmtAppScheduledActionsRequest { ApplicationIds = appIds };
            var res = Run(async () => await PerformRequest<si::GetMgmtAppScheduledActionsRequest, si::GetMgmtAppScheduledActionsResult>(HttpMethod.Post, "sme/Mgmt/GetScheduledActions", req).Throw());
            return MapArray<si::MgmtScheduledAction, MgmtScheduledAction>(res.Actions);
        }

        internal override IERPDebugConnection CreateDebugConnectionInternal()
        {
            // The debug connection is built on this connection and does not open a new one.
            return new ERPServerRESTDebugConnection(this);
        }

        internal override MgmtApplication ProtectApplicationInternal(int id, ref string protectInfo)
        {
            var req = new si::ProtectApplicationRequest { ApplicationId = id, ProtectionInfo = protectInfo };
            var res = Run(async () => await PerformRequest<si::ProtectApplicationRequest, si::ProtectApplicationResult>(HttpMethod.Post, "sme/Mgmt/ProtectApplication", req).Throw());
            // The ref argument is overwritten with the protection info the server returns,
            // replacing what the caller passed in.
            protectInfo = res.ProtectionInfo;
            return MapTo<si::MgmtApplication, MgmtApplication>(res.Application);
        }

        internal override MgmtApplication UnprotectApplicationInternal(int id)
        {
            var req = new si::UnprotectApplicationRequest { ApplicationId = id };
            var res = Run(async () => await PerformRequest<si::UnprotectApplicationRequest, si::UnprotectApplicationResult>(HttpMethod.Post, "sme/Mgmt/UnprotectApplication", req).Throw());
            return MapTo<si::MgmtApplication, MgmtApplication>(res.Application);
        }

        internal override string GetProtectionInfoInternal(int id)
        {
            var req = new si::GetProtectionInfoRequest { ApplicationId = id };
            return Run(async () => await PerformRequest<si::GetProtectionInfoRequest, si::GetProtectionInfoResult>(HttpMethod.Post, "sme/Mgmt/GetProtectionInfo", req).Throw()).ProtectionInfo;
        }

        #endregion

        #region files, reports and imports

        internal override Stream GetMailTemplateInternal(int refId, string fieldName, ERPEntity entity)
        {
            var req = new si::GetMailTemplateRequest { Reference = refId, FieldName = fieldName, Entity = MapTo<ERPEntity, si::ERPEntity>(entity) };
            return Run(async () => await PerformRequest<si::GetMailTemplateRequest, si::StreamResult>(HttpMethod.Post, "sme/Core/GetMailTemplate", req).Throw()).Data;
        }

        /// <summary>
        /// The legacy form prints the same number of labels for every scan reference.
        /// </summary>
        internal override Stream CreateBarcodeReportLegacyInternal(int count, int[] scanRefs, ERPEntity entity, int reference)
        {
            // Every scan reference gets the same number of labels. For example, count 3 with
            // scanRefs [7, 9] gives counts [3, 3]. A null scanRefs gives null counts, so the two
            // arrays always have equal length.
            return CreateBarcodeReportInternal(scanRefs?.Select(s => count).ToArray(), scanRefs, entity, reference);
        }

        internal override Stream CreateBarcodeReportInternal(int[] counts, int[] scanRefs, ERPEntity entity, int reference)
        {
            var req = new si::CreateBarcodeReportRequest { Reference = reference, ScanRefs = scanRefs, Counts = counts, Entity = MapTo<ERPEntity, si::ERPEntity>(entity) };
            return Run(async () => await PerformRequest<si::CreateBarcodeReportRequest, si::StreamResult>(HttpMethod.Post, "sme/Core/CreateBarcodeReport", req).Throw()).Data;
        }

        internal override Stream GetExportDataInternal(int appId)
        {
            var req = new si::GetExportDataRequest { AppId = appId };
            return Run(async () => await PerformRequest<si::GetExportDataRequest, si::StreamResult>(HttpMethod.Post, "sme/Mgmt/GetExportData", req).Throw()).Data;
        }

        internal override Stream GetTranslationFileInternal(string translationId, out string hash)
        {
            var req = new si::GetTranslationFileRequest { TranslationId = translationId };
            var res = Run(async () => await PerformRequest<si::GetTranslationFileRequest, si::GetTranslationFileResult>(HttpMethod.Post, "sme/Core/GetTranslationFile", req).Throw());
            // The hash and the data come from the same response, so they always describe the same
            // file.
            hash = res.Hash;
            return res.Data;
        }

        internal override CheckImportResult[] CheckImportPackageInternal(string exportID, int minVersion, int maxVersion, Stream package)
        {
            var req = new si::CheckImportPackageRequest { ExportID = exportID, MinVersion = minVersion, MaxVersion = maxVersion, Data = package };
            var res = Run(async () => await PerformRequest<si::CheckImportPackageRequest, si::CheckImportPackageResult>(HttpMethod.Post, "sme/Mgmt/CheckImportPackage", req).Throw());
            // The results are copied field by field rather than through MapTo. A null list gives
            // null, not an empty array.
            return res.Results?.Select(r => new CheckImportResult
            {
                Version = r.Version,
                CanImport = r.CanImport,
                Message = r.Message,
                ApplicationId = r.ApplicationId,
                NeedsRootDir = r.NeedsRootDir
            }).ToArray();
        }

        internal override ValidateImportResult ValidateImportPackageInternal(string fileId, Stream package)
        {
            var req = new si::ValidateImportPackageRequest { FileId = fileId, Data = package };
            var res = Run(async () => await PerformRequest<si::ValidateImportPackageRequest, si::ValidateImportResult>(HttpMethod.Post, "sme/Mgmt/ValidateImportPackage", req).Throw());
            // The whole response is the validation result and is mapped as one object.
            return MapTo<si::ValidateImportResult, ValidateImportResult>(res);
        }

        internal override void ImportPackagesInternal(string exportID, int version, bool withData, Stream[] packages)
        {
            // All packages travel as one combined stream in a single request, and one Throw covers
            // all of them.
            var req = new si::ImportPackagesRequest { ExportID = exportID, Version = version, WithData = withData, Data = StreamHelper.CombineStreams(packages) };
            Run(async () => await PerformRequest(HttpMethod.Post, "sme/Mgmt/ImportPackages", req).Throw());
        }

        internal override async Task ImportPackageInternal(int version, bool withData, bool autoMapping, string rootDir, string fileId, Stream package, IProgressStatus progStatus)
        {
            var req = new si::ImportPackageRequest { Version = version, WithData = withData, AutoMapping = autoMapping, RootDir = rootDir, FileId = fileId, Data = package };
            // As with the export, the job's result is typed object and never read.
            await PerformBackgroundRequest<si::ImportPackageRequest, object>(HttpMethod.Post, "sme/Mgmt/ImportPackage", req, progStatus, false);
        }

        /// <summary>
        /// Rows go to the import configuration of the table; the server runs the import as a job
        /// and the task ends when the job has finished.
        /// </summary>
        internal override async Task ImportDataInternal(string name, int tableId, string[] header, string[][] data, IProgressStatus progStatus)
        {
            var req = new si::ImportCSVDataRequest { ImportName = name, ImportRef = tableId, Header = header, Data = data };
            // The task completes only when the background job has finished, not when the rows have
            // been sent.
            await PerformBackgroundRequest<si::ImportCSVDataRequest, object>(HttpMethod.Post, "sme/Core/ImportData", req, progStatus, false);
        }

        /// <summary>
        /// A ResX import package is sent as it is; the job's result gives one entry per
        /// transaction in it.
        /// </summary>
        internal override async Task<ResXImportResult[]> ImportEntitiesInternal(Stream stream, IProgressStatus progStatus)
        {
            var req = new si::ImportEntitiesRequest { Data = stream };
            // The job's result is read here, so true is passed, as in the other calls that use
            // theirs.
            var res = await PerformBackgroundRequest<si::ImportEntitiesRequest, si::ImportEntitiesRequestResult>(HttpMethod.Post, "sme/Core/ImportEntities", req, progStatus, true);
            // A null job result or a null list gives null. An entry with result type Ok gets no
            // exception. Any other entry gets one built from its type, code and message. The check
            // uses the server's enum, before mapping.
            return res?.ImportResult?.Select(r => new ResXImportResult
            {
                TransactionId = r.TransactionId,
                Type = MapTo<si::RequestResultType, RequestResultType>(r.ResultType),
                ErrorCode = r.ResultCode,
                Exception = r.ResultType == si::RequestResultType.Ok ? null : GetException(r.ResultType, r.ResultCode, r.ResultMessage)
            }).ToArray();
        }

        #endregion
    }
}

/*
 * Provides an ERPConnection that never contacts a server and answers every overridden member with
 * a neutral result. Collection lookups mostly return zero-length arrays, single-object lookups
 * return null, stream lookups return Stream.Null, and save, import and command methods do nothing
 * and hand back completed tasks. The asynchronous overrides generally wrap their synchronous
 * counterparts with Task.FromResult, so changing a synchronous body also changes what the matching
 * async method yields. A few methods echo their input back, so callers see the data they passed in
 * as if it had been processed or stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MelnoTec.Common;
using Newtonsoft.Json;
using Remote.Linq.Async;
using Remote.Linq.Newtonsoft.Json;

namespace MelnoTec.ERP.Connection
{
	/// <summary>
	/// Because every result is empty, null or echoed, code using this connection must cope with
	/// missing data: collection getters can usually be iterated without a null check, but
	/// single-object getters need one.
	/// </summary>
	public class ERPDummyConnection : ERPConnection
	{
		/// <summary>
		/// The configuration is set to an empty dictionary so code reading it finds no keys instead
		/// of a null map.
		/// </summary>
		public ERPDummyConnection()
		{
			ServerConfiguration = new Dictionary<string, string>();
		}

		/// <summary>
		/// There is no server clock, so callers get null and must treat the server time as unknown.
		/// </summary>
		public override DateTime? ServerTimestamp
		{
			get { return null; }
		}

		/// <summary>
		/// No session state is built, so nothing depends on calling this before the other members.
		/// </summary>
		public override void InitializeSession() { }

		/// <summary>
		/// No lock is taken and no lock object is returned, whatever the ids or noExceptions flag.
		/// </summary>
		internal override EntryLock AcquireEntityLockInternal(int refId, bool noExceptions, int[] ids)
		{
			return null;
		}

		internal override EntryLock AcquireNamedLockInternal(string name, bool exclusive)
		{
			return null;
		}

		/// <summary>
		/// Stream.Null reads as zero bytes and discards writes, so report consumers get an empty
		/// document rather than a null stream.
		/// </summary>
		internal override Stream CreateBarcodeReportLegacyInternal(int count, int[] scanRefs, ERPEntity entity, int reference)
		{
			return Stream.Null;
		}

		internal override Stream CreateBarcodeReportInternal(int[] counts, int[] scanRefs, ERPEntity entity, int reference)
		{
			return Stream.Null;
		}

		/// <summary>
		/// An empty array means no notifications for any job id, including unknown ones.
		/// </summary>
		internal override Notification[] GetJobNotificationsInternal(int[] jobIds)
		{
			return new Notification[0];
		}

		/// <summary>
		/// Cancelling and resuming are no-ops because no background jobs exist here.
		/// </summary>
		internal override void CancelBackgroundJobInternal(int jobId) { }

		internal override void ResumeBackgroundJobInternal(int jobId, Dictionary<string, string> args) { }

		/// <summary>
		/// Task.FromResult&lt;object&gt;(null) yields an already completed task, so awaiting the
		/// export returns at once; rootDir and progStatus are never used.
		/// </summary>
		internal override Task PerformExportInternal(int applicationId, bool withData, bool lockPackage, bool lockServer, string rootDir, IProgressStatus progStatus)
		{
			return Task.FromResult<object>(null);
		}

		internal override ERPApplication[] GetApplicationsInternal(string filter, int[] ids)
		{
			return new ERPApplication[0];
		}

		internal override MgmtTable[] GetApplicationTablesInternal(int id)
		{
			return new MgmtTable[0];
		}

		internal override MgmtInterface[] GetApplicationInterfacesInternal(int id)
		{
			return new MgmtInterface[0];
		}

		internal override ERPViewGroup[] GetChildViewGroupsInternal(int parentId, string filter)
		{
			return new ERPViewGroup[0];
		}

		/// <summary>
		/// The params array is ignored, so no rules come back for any resource or permission set.
		/// </summary>
		internal override ERPCredRule[] GetCredRulesInternal(string resource, params string[] permissions)
		{
			return new ERPCredRule[0];
		}

		/// <summary>
		/// False for every id, so no export module ever counts as supported.
		/// </summary>
		internal override bool IsExportModuleSupportedInternal(string id)
		{
			return false;
		}

		internal override MgmtApplication[] GetDependentApplicationsInternal(int id)
		{
			return new MgmtApplication[0];
		}

		internal override ERPDialogConfig GetDialogInternal(int refId)
		{
			return null;
		}

		internal override ERPEntity[] GetEntitiesInternal(int refId, int[] ids)
		{
			return new ERPEntity[0];
		}

		internal override Stream GetExportDataInternal(int appId)
		{
			return Stream.Null;
		}

		internal override Stream GetMailTemplateInternal(int refId, string fieldName, ERPEntity entity)
		{
			return Stream.Null;
		}

		/// <summary>
		/// The out hash must be assigned before returning, so it is set to null next to an empty
		/// stream.
		/// </summary>
		internal override Stream GetTranslationFileInternal(string translationId, out string hash)
		{
			hash = null;
			return Stream.Null;
		}

		internal override ERPEntity GetNewEntityInternal(int refId)
		{
			return null;
		}

		internal override MgmtTable[] GetTablesInternal(int[] ids)
		{
			return new MgmtTable[0];
		}

		internal override MgmtInterface[] GetInterfacesInternal(int[] ids)
		{
			return new MgmtInterface[0];
		}

		internal override ERPViewGroup[] GetViewGroupsInternal(int[] ids)
		{
			return new ERPViewGroup[0];
		}

		internal override ERPViewEntity[] GetViewPreviewEntitiesInternal(ERPViewInfo info, int refId, ERPEntity[] entities)
		{
			return new ERPViewEntity[0];
		}

		internal override ERPView[] GetViewsInternal(int[] ids, string filter)
		{
			return new ERPView[0];
		}

		internal override EntryLock RequestViewNotificationsInternal(int[] refIds)
		{
			return null;
		}

		/// <summary>
		/// Every out parameter gets a default, as C# requires: entityId null, refPath 0 and the
		/// config and profile null. The method returns false even when throwEx is true, so an
		/// unresolved barcode never raises an exception here.
		/// </summary>
		internal override bool ResolveBarcodeInternal(int refId, string barcode, string type, int left, int top, int right, int bottom, BarcodeDirection direction, bool throwEx, out int? entityId, out int refPath, out bool addToExiting, out ERPScanConfig scnConfig, out ERPScanProfile scnProfile)
		{
			entityId = null;
			addToExiting = false;
			scnConfig = null;
			refPath = 0;
			scnProfile = null;
			return false;
		}

		/// <summary>
		/// The result is a fresh empty array, not the entities passed in, so callers expecting
		/// saved copies get none back.
		/// </summary>
		internal override Task<ERPEntity[]> SaveEntitiesInternal(int refId, ERPEntity[] entities, IProgressStatus progStatus)
		{
			return Task.FromResult(new ERPEntity[0]);
		}

		internal override Task<string> CallScriptInternal(int refId, string scriptName, ERPEntity[] entities, string para, IProgressStatus progStatus)
		{
			// The script result is an empty string, not null, so string handling on the result can
			// run without a null check.
			return Task.FromResult("");
		}

		internal override Task<MgmtTable> SaveTableInternal(MgmtTable table, IProgressStatus progStatus)
		{
			return Task.FromResult<MgmtTable>(null);
		}

		internal override Task<MgmtInterface[]> SaveInterfacesInternal(MgmtInterface[] iface, IProgressStatus progStatus)
		{
			return Task.FromResult(new MgmtInterface[0]);
		}

		internal override void SetCredRulesInternal(string resource, string[] permissions, ERPCredRule[] rules) { }

		internal override Dictionary<string, string> UpdateDialogFieldConfigInternal(int refId, string fieldName, ERPEntity entity)
		{
			return null;
		}

		internal override Dictionary<string, string> GetMetadataInternal(int refId, string fieldName, ERPEntity entity, string folderId)
		{
			return null;
		}

		internal override MgmtApplication[] GetMgmtApplicationsInternal(int[] ids)
		{
			return new MgmtApplication[0];
		}

		internal override Task<MgmtApplication> SaveApplicationInternal(MgmtApplication application, IProgressStatus progStatus)
		{
			return Task.FromResult<MgmtApplication>(null);
		}

		internal override MgmtApplication ResetImportInformationInternal(int id)
		{
			return null;
		}

		internal override MgmtDialog[] GetApplicationDialogsInternal(int appId)
		{
			return new MgmtDialog[0];
		}

		internal override MgmtDialog[] GetTableDialogsInternal(int tableId)
		{
			return new MgmtDialog[0];
		}

		internal override MgmtDialog[] GetDialogsInternal(int[] ids)
		{
			return new MgmtDialog[0];
		}

		internal override Task<MgmtDialog> SaveDialogInternal(MgmtDialog dlg, IProgressStatus progStatus)
		{
			return Task.FromResult<MgmtDialog>(null);
		}

		internal override MgmtViewGroup[] GetMgmtViewGroupsByParentInternal(int parentId)
		{
			return new MgmtViewGroup[0];
		}

		internal override MgmtViewGroup[] GetMgmtViewGroupsInternal(int[] ids)
		{
			return new MgmtViewGroup[0];
		}

		internal override Task<MgmtViewGroup> SaveMgmtViewGroupInternal(MgmtViewGroup group, IProgressStatus progStatus)
		{
			return Task.FromResult<MgmtViewGroup>(null);
		}

		internal override MgmtView GetViewInternal(int parentId)
		{
			return null;
		}

		internal override Task<MgmtView> SaveViewInternal(MgmtView view, IProgressStatus progStatus)
		{
			return Task.FromResult<MgmtView>(null);
		}

		internal override MgmtViewPreview GetViewPreviewInternal(int tableId, MgmtViewColumn[] columns, string databaseFilter, bool oData)
		{
			return null;
		}

		/// <summary>
		/// Both queryable getters return null, so callers must check before building a query on the
		/// result.
		/// </summary>
		internal override QueryableResult GetViewQueryableInternal(ERPViewInfo info, int refId, string datasetFilter, bool oData)
		{
			return null;
		}

		internal override QueryableResult GetSelectViewQueryableInternal(ERPViewInfo info, int refId, int[] entityIds, string datasetFilter, bool oData)
		{
			return null;
		}

		internal override MgmtTableColumnWithTable[] GetReferenceColumnsInternal(int tableId)
		{
			return new MgmtTableColumnWithTable[0];
		}

		internal override MgmtCounter[] GetApplicationCounterInternal(int applicationId)
		{
			return new MgmtCounter[0];
		}

		/// <summary>
		/// No check results come back for any package, and the stream is never read.
		/// </summary>
		internal override CheckImportResult[] CheckImportPackageInternal(string exportID, int minVersion, int maxVersion, Stream package)
		{
			return new CheckImportResult[0];
		}

		internal override void ImportPackagesInternal(string exportID, int version, bool withData, Stream[] packages)
		{
		}

		internal override Task ImportPackageInternal(int version, bool withData, bool autoMapping, string baseDir, string fileId, Stream package, IProgressStatus progStatus)
		{
			return Task.FromResult<object>(null);
		}

		internal override Task ImportDataInternal(string name, int importRef, string[] header, string[][] data, IProgressStatus progStatus)
		{
			return Task.FromResult<object>(null);
		}

		/// <summary>
		/// Unlike most collection results, this task completes with null rather than an empty
		/// array.
		/// </summary>
		internal override Task<ResXImportResult[]> ImportEntitiesInternal(Stream stream, IProgressStatus progStatus)
		{
			return Task.FromResult<ResXImportResult[]>(null);
		}

		internal override ServerInformationValue[] GetServerInformationInternal()
		{
			return new ServerInformationValue[0];
		}

		internal override MgmtRootProperties GetMgmtRootPropertiesInternal()
		{
			return null;
		}

		internal override MgmtRootProperties SaveMgmtRootPropertiesInternal(MgmtRootProperties props)
		{
			return null;
		}

		internal override ERPRootProperties GetRootPropertiesInternal()
		{
			return null;
		}

		/// <summary>
		/// The task is already complete and carries whatever the synchronous GetDialogInternal
		/// returns, here null.
		/// </summary>
		internal override Task<ERPDialogConfig> GetDialogInternalAsync(int refId)
		{
			return Task.FromResult(GetDialogInternal(refId));
		}

		internal override Tuple<ERPViewGroup[], ERPApplication> GetViewGroupPathInternal(int viewId)
		{
			// The path holds an empty group array and a null application, so callers can walk the
			// groups but must check the application.
			return new Tuple<ERPViewGroup[], ERPApplication>(new ERPViewGroup[0], null);
		}

		internal override Task<ERPApplication[]> GetApplicationsInternalAsync(string filter, int[] ids)
		{
			return Task.FromResult(GetApplicationsInternal(filter, ids));
		}

		internal override Task<ERPViewGroup[]> GetViewGroupsInternalAsync(int[] ids)
		{
			return Task.FromResult(GetViewGroupsInternal(ids));
		}

		internal override Task<ERPViewGroup[]> GetChildViewGroupsInternalAsync(int parentId, string filter)
		{
			return Task.FromResult(GetChildViewGroupsInternal(parentId, filter));
		}

		internal override Task<ERPView[]> GetViewsInternalAsync(int[] ids, string filter = null)
		{
			return Task.FromResult(GetViewsInternal(ids, filter));
		}

		internal override Task<EntryLock> AcquireEntityLockInternalAsync(int refId, bool noExceptions, int[] ids)
		{
			return Task.FromResult(AcquireEntityLockInternal(refId, noExceptions, ids));
		}

		internal override Task<EntryLock> RequestViewNotificationsInternalAsync(int[] refIds)
		{
			return Task.FromResult(RequestViewNotificationsInternal(refIds));
		}

		internal override Task<EntryLock> AcquireNamedLockInternalAsync(string name, bool exclusive)
		{
			return Task.FromResult(AcquireNamedLockInternal(name, exclusive));
		}

		internal override Task<ERPCredRule[]> GetCredRulesInternalAsync(string resource, params string[] permissions)
		{
			return Task.FromResult(GetCredRulesInternal(resource, permissions));
		}

		/// <summary>
		/// Task.FromResult(false) gives a completed Task&lt;bool&gt;, which is returned as a plain
		/// Task; the rules are discarded.
		/// </summary>
		internal override Task SetCredRulesInternalAsync(string resource, string[] permissions, ERPCredRule[] rules)
		{
			return Task.FromResult(false);
		}

		internal override Task<ServerInformationValue[]> GetServerInformationInternalAsync()
		{
			return Task.FromResult(GetServerInformationInternal());
		}

		internal override Task<Tuple<ERPViewGroup[], ERPApplication>> GetViewGroupPathInternalAsync(int viewId)
		{
			return Task.FromResult(GetViewGroupPathInternal(viewId));
		}

		/// <summary>
		/// The root properties task completes with null because the synchronous getter returns
		/// null.
		/// </summary>
		internal override Task<ERPRootProperties> GetRootPropertiesInternalAsync()
		{
			return Task.FromResult(GetRootPropertiesInternal());
		}

		internal override MgmtElements GetMgmtElementsInternal(MgmtElementTypes types, int[] appIds)
		{
			return null;
		}

		internal override ERPViewStructure GetViewStructureInternal()
		{
			return null;
		}
		internal override Task<ERPViewStructure> GetViewStructureInternalAsync()
		{
			return Task.FromResult(GetViewStructureInternal());
		}

		/// <summary>
		/// Both parts of the tuple are null, so the tuple itself is non-null but carries no actions
		/// and no entity.
		/// </summary>
		internal override Tuple<ERPViewActions, ERPEntity> GetFilteredViewActionsInternal(int viewRef, Dictionary<string, string> filterValues)
		{
			return new Tuple<ERPViewActions, ERPEntity>(null, null);
		}
		internal override Task<Tuple<ERPViewActions, ERPEntity>> GetFilteredViewActionsInternalAsync(int viewRef, Dictionary<string, string> filterValues)
		{
			return Task.FromResult(GetFilteredViewActionsInternal(viewRef, filterValues));
		}

		/// <summary>
		/// No debug connection is created, so callers must handle a null result.
		/// </summary>
		internal override IERPDebugConnection CreateDebugConnectionInternal()
		{
			return null;
		}

		/// <summary>
		/// The same array is returned unchanged, so fieldName is never filled from any recognition
		/// step.
		/// </summary>
		internal override Task<ERPEntity[]> ProcessOCRInternal(int refId, ERPEntity[] entities, string fieldName, IProgressStatus progStatus)
		{
			return Task.FromResult(entities);
		}

		/// <summary>
		/// Each of the three lists is a zero-length array, so code enumerating applications,
		/// configurations or permissions finds them empty instead of null.
		/// </summary>
		internal override ConfigurationElements GetConfigurationElementsInternal()
		{
			return new ConfigurationElements()
			{
				Applications = new ConfApplication[0],
				Configurations = new ConfApplicationConfiguration[0],
				Permissions = new ConfApplicationPermissions[0]
			};
		}

		/// <summary>
		/// The input array is returned as given, so callers see their configurations as if stored
		/// unchanged; the permissions save below behaves the same way.
		/// </summary>
		internal override ConfApplicationConfiguration[] SaveApplicationConfigurationsInternal(ConfApplicationConfiguration[] configurations)
		{
			return configurations;
		}

		/// <summary>
		/// applicationIds defaults to null and is ignored either way; the result is always empty.
		/// </summary>
		internal override ConfApplicationPermissions[] GetApplicationPermissionsInternal(int[] applicationIds = null)
		{
			return new ConfApplicationPermissions[0];
		}

		internal override ConfApplicationPermissions[] SaveApplicationPermissionsInternal(ConfApplicationPermissions[] permissions)
		{
			return permissions;
		}

		/// <summary>
		/// False for every application and key, so no extended service is ever unlocked.
		/// </summary>
		internal override bool UnlockExtendedServiceInternal(int applicationId, string serviceKey)
		{
			return false;
		}
		internal override string GetProtectionInfoInternal(int id)
		{
			return null;
		}
		/// <summary>
		/// Unlike the other collection getters this returns null, not an empty array, so callers
		/// must check for null.
		/// </summary>
		internal override MgmtScheduledAction[] GetMgmtScheduledActionsInternal(int[] appIds)
		{
			return null;
		}

		/// <summary>
		/// The ref protectInfo is left as passed and the result is null, so no application is
		/// protected.
		/// </summary>
		internal override MgmtApplication ProtectApplicationInternal(int id, ref string protectInfo)
		{
			return null;
		}

		internal override MgmtApplication UnprotectApplicationInternal(int id)
		{
			return null;
		}
		/// <summary>
		/// Validation yields null instead of a result object for any file id or package.
		/// </summary>
		internal override ValidateImportResult ValidateImportPackageInternal(string fileId, Stream package)
		{
			return null;
		}

		/// <summary>
		/// The completed task carries null, so callers get no export sets for any id.
		/// </summary>
		internal override Task<ExportEntitiesSets> GetExtendedExportEntitiesInternal(int refId, int[] ids)
		{
			return Task.FromResult<ExportEntitiesSets>(null);
		}

        internal override void SaveUserConfigurationInternal(UserConfigurationType type, int? elementId, string configuration)
        {
        }
        /// <summary>
        /// Task.CompletedTask makes the async save finish at once; like its synchronous
        /// counterpart, it stores nothing.
        /// </summary>
        internal override Task SaveUserConfigurationInternalAsync(UserConfigurationType type, int? elementId, string configuration)
		{
			return Task.CompletedTask;
        }
    }
}

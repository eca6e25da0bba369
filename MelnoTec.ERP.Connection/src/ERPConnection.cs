using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.ERP.Connection.Mappers;
using MelnoTec.Mapping;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection
{
	/// <summary>
	/// Information for EntityChanged event of a ERPConnection.
	/// </summary>
	public class NotificationEventArgs : EventArgs
	{
		/// <summary>
		/// Array of notifications
		/// </summary>
		public Notification[] Notifications { get; private set; }

		/// <summary>
		/// Creates a new <see cref="NotificationEventArgs"/> instance.
		/// </summary>
		/// <param name="ns">Array of notifications.</param>
		public NotificationEventArgs(Notification[] ns)
		{
			// The array is stored as passed; handlers see the caller's array instance.
			Notifications = ns;
		}
	}

	/// <summary>
	/// Base class for connections to the CKX server, must be implemented for the underlying communication channel.
	/// </summary>
	public abstract class ERPConnection : IDisposable
	{
		#region internal API methods, must be implemented
		/// <summary>
		/// Internal members form the transport contract; each public wrapper below forwards to one
		/// of them and converts server errors.
		/// </summary>
		internal abstract ConfigurationElements GetConfigurationElementsInternal();
		internal abstract ConfApplicationConfiguration[] SaveApplicationConfigurationsInternal(ConfApplicationConfiguration[] configurations);
		internal abstract ConfApplicationPermissions[] GetApplicationPermissionsInternal(int[] applicationIds = null);
		internal abstract ConfApplicationPermissions[] SaveApplicationPermissionsInternal(ConfApplicationPermissions[] permissions);
		internal abstract bool UnlockExtendedServiceInternal(int applicationId, string serviceKey);

		/// <summary>
		/// Initializes the session. Must be called from the constructor of derived classes to guarantee proper disposal of any used resources
		/// in case that the implementation of this method fails.
		/// </summary>
		public abstract void InitializeSession();

		/// <summary>
		/// Get the server timestamp
		/// </summary>
		public abstract DateTime? ServerTimestamp { get; }

		internal abstract QueryableResult GetViewQueryableInternal(ERPViewInfo info, int refId, string datasetFilter, bool oData = true);
		internal abstract QueryableResult GetSelectViewQueryableInternal(ERPViewInfo info, int refId, int[] entityIds, string datasetFilter, bool oData = true);
		internal abstract Task<ERPDialogConfig> GetDialogInternalAsync(int refId);
		internal abstract ERPDialogConfig GetDialogInternal(int refId);
		internal abstract Dictionary<string, string> UpdateDialogFieldConfigInternal(int refId, string fieldName, ERPEntity entity);
		internal abstract Dictionary<string, string> GetMetadataInternal(int refId, string fieldName, ERPEntity entity, string folderId);
		internal abstract ERPEntity[] GetEntitiesInternal(int refId, int[] ids);
		internal abstract ERPEntity GetNewEntityInternal(int refId);
		internal abstract ERPViewEntity[] GetViewPreviewEntitiesInternal(ERPViewInfo info, int refId, ERPEntity[] entities);
		internal abstract bool ResolveBarcodeInternal(int refId, string barcode, string type, int left, int top, int right, int bottom, BarcodeDirection direction, bool throwEx, out int? entityId, out int refPath, out bool addToExiting, out ERPScanConfig scnConfig, out ERPScanProfile scnProfile);
		internal abstract Task<ERPEntity[]> SaveEntitiesInternal(int refId, ERPEntity[] entities, IProgressStatus progStatus);
		internal abstract Task<string> CallScriptInternal(int refId, string scriptName, ERPEntity[] entities, string para, IProgressStatus progStatus);
		internal abstract Task<ERPEntity[]> ProcessOCRInternal(int refId, ERPEntity[] entities, string fieldName, IProgressStatus progStatus);
		internal abstract ERPApplication[] GetApplicationsInternal(string filter, int[] ids);
		internal abstract ERPViewGroup[] GetViewGroupsInternal(int[] ids);
		internal abstract ERPViewGroup[] GetChildViewGroupsInternal(int parentId, string filter);
		internal abstract ERPView[] GetViewsInternal(int[] ids, string filter = null);
		internal abstract EntryLock AcquireEntityLockInternal(int refId, bool noExceptions, int[] ids);
		internal abstract EntryLock RequestViewNotificationsInternal(int[] refIds);
		internal abstract EntryLock AcquireNamedLockInternal(string name, bool exclusive);
		internal abstract ERPCredRule[] GetCredRulesInternal(string resource, params string[] permissions);
		internal abstract void SetCredRulesInternal(string resource, string[] permissions, ERPCredRule[] rules);
		internal abstract ServerInformationValue[] GetServerInformationInternal();
		internal abstract bool IsExportModuleSupportedInternal(string id);
		internal abstract Tuple<ERPViewGroup[], ERPApplication> GetViewGroupPathInternal(int viewId);
		internal abstract ERPRootProperties GetRootPropertiesInternal();
		internal abstract ERPViewStructure GetViewStructureInternal();
		internal abstract Tuple<ERPViewActions, ERPEntity> GetFilteredViewActionsInternal(int viewRef, Dictionary<string, string> filterValues);
		internal abstract Task<ERPApplication[]> GetApplicationsInternalAsync(string filter, int[] ids);
		internal abstract Task<ERPViewGroup[]> GetViewGroupsInternalAsync(int[] ids);
		internal abstract Task<ERPViewGroup[]> GetChildViewGroupsInternalAsync(int parentId, string filter);
		internal abstract Task<ERPView[]> GetViewsInternalAsync(int[] ids, string filter = null);
		internal abstract Task<EntryLock> AcquireEntityLockInternalAsync(int refId, bool noExceptions, int[] ids);
		internal abstract Task<EntryLock> RequestViewNotificationsInternalAsync(int[] refIds);
		internal abstract Task<EntryLock> AcquireNamedLockInternalAsync(string name, bool exclusive);
		internal abstract Task<ERPCredRule[]> GetCredRulesInternalAsync(string resource, params string[] permissions);
		internal abstract Task SetCredRulesInternalAsync(string resource, string[] permissions, ERPCredRule[] rules);
		internal abstract Task<ServerInformationValue[]> GetServerInformationInternalAsync();
		internal abstract Task<Tuple<ERPViewGroup[], ERPApplication>> GetViewGroupPathInternalAsync(int viewId);
		internal abstract Task<ERPRootProperties> GetRootPropertiesInternalAsync();
		internal abstract Task<ERPViewStructure> GetViewStructureInternalAsync();
		internal abstract Task<Tuple<ERPViewActions, ERPEntity>> GetFilteredViewActionsInternalAsync(int viewRef, Dictionary<string, string> filterValues);
		internal abstract Notification[] GetJobNotificationsInternal(int[] jobIds);
		internal abstract void CancelBackgroundJobInternal(int jobId);
		internal abstract void ResumeBackgroundJobInternal(int jobId, Dictionary<string, string> args);
		internal abstract void SaveUserConfigurationInternal(UserConfigurationType type, int? elementId, string configuration);
		internal abstract Task SaveUserConfigurationInternalAsync(UserConfigurationType type, int? elementId, string configuration);
		internal abstract MgmtTable[] GetApplicationTablesInternal(int id);
		internal abstract MgmtInterface[] GetApplicationInterfacesInternal(int id);
		internal abstract MgmtTable[] GetTablesInternal(int[] ids);
		internal abstract MgmtInterface[] GetInterfacesInternal(int[] ids);
		internal abstract Task<MgmtTable> SaveTableInternal(MgmtTable table, IProgressStatus progStatus);
		internal abstract Task<MgmtInterface[]> SaveInterfacesInternal(MgmtInterface[] ifaces, IProgressStatus progStatus);
		internal abstract MgmtApplication[] GetDependentApplicationsInternal(int id);
		internal abstract Task PerformExportInternal(int applicationId, bool withData, bool lockPackage, bool lockServer, string rootDir, IProgressStatus progStatus);
		internal abstract MgmtApplication[] GetMgmtApplicationsInternal(int[] ids);
		internal abstract Task<MgmtApplication> SaveApplicationInternal(MgmtApplication application, IProgressStatus progStatus);
		internal abstract MgmtApplication ResetImportInformationInternal(int id);
		internal abstract MgmtDialog[] GetApplicationDialogsInternal(int appId);
		internal abstract MgmtDialog[] GetTableDialogsInternal(int tableId);
		internal abstract MgmtDialog[] GetDialogsInternal(int[] ids);
		internal abstract Task<MgmtDialog> SaveDialogInternal(MgmtDialog dlg, IProgressStatus progStatus);
		internal abstract MgmtViewGroup[] GetMgmtViewGroupsByParentInternal(int parentId);
		internal abstract MgmtViewGroup[] GetMgmtViewGroupsInternal(int[] ids);
		internal abstract Task<MgmtViewGroup> SaveMgmtViewGroupInternal(MgmtViewGroup group, IProgressStatus progStatus);
		internal abstract MgmtView GetViewInternal(int parentId);
		internal abstract Task<MgmtView> SaveViewInternal(MgmtView view, IProgressStatus progStatus);
		internal abstract MgmtViewPreview GetViewPreviewInternal(int tableId, MgmtViewColumn[] columns, string databaseFilter, bool oData);
		internal abstract MgmtTableColumnWithTable[] GetReferenceColumnsInternal(int tableId);
		internal abstract MgmtCounter[] GetApplicationCounterInternal(int applicationId);
		internal abstract MgmtRootProperties SaveMgmtRootPropertiesInternal(MgmtRootProperties props);
		internal abstract MgmtRootProperties GetMgmtRootPropertiesInternal();
		internal abstract MgmtElements GetMgmtElementsInternal(MgmtElementTypes types, int[] appIds);
		internal abstract MgmtScheduledAction[] GetMgmtScheduledActionsInternal(int[] appIds);
		internal abstract IERPDebugConnection CreateDebugConnectionInternal();
		internal abstract MgmtApplication ProtectApplicationInternal(int id, ref string protectInfo);
		internal abstract MgmtApplication UnprotectApplicationInternal(int id);
		internal abstract string GetProtectionInfoInternal(int id);
		internal abstract System.IO.Stream GetMailTemplateInternal(int refId, string fieldName, ERPEntity entity);
		internal abstract System.IO.Stream CreateBarcodeReportLegacyInternal(int count, int[] scanRefs, ERPEntity entity, int reference);
		internal abstract System.IO.Stream CreateBarcodeReportInternal(int[] counts, int[] scanRefs, ERPEntity entity, int reference);
		internal abstract System.IO.Stream GetExportDataInternal(int appId);
		internal abstract CheckImportResult[] CheckImportPackageInternal(string exportID, int minVersion, int maxVersion, System.IO.Stream package);
		internal abstract ValidateImportResult ValidateImportPackageInternal(string fileId, System.IO.Stream package);
		internal abstract void ImportPackagesInternal(string exportID, int version, bool withData, System.IO.Stream[] packages);
		internal abstract Task ImportPackageInternal(int version, bool withData, bool autoMapping, string rootDir, string fileId, System.IO.Stream package, IProgressStatus progStatus);
		internal abstract Task ImportDataInternal(string name, int tableId, string[] header, string[][] data, IProgressStatus progStatus);
		internal abstract Task<ResXImportResult[]> ImportEntitiesInternal(System.IO.Stream stream, IProgressStatus progStatus);
		internal abstract System.IO.Stream GetTranslationFileInternal(string translationId, out string hash);
		internal abstract Task<ExportEntitiesSets> GetExtendedExportEntitiesInternal(int refId, int[] ids);
		#endregion

		#region API methods

		/// <summary>
		/// Retrieves various parameters that are used to configure the CKX Server from the CKX Refrences server
		/// </summary>
		/// <returns>Configuration elements</returns>
		public ConfigurationElements GetConfigurationElements()
		{
			try
			{
				return GetConfigurationElementsInternal();
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves application configurations on the CKX Server.
		/// </summary>
		/// <param name="configurations">Configurations to save.</param>
		/// <returns>The saved configurations.</returns>
		/// <exception cref="Exception">If any of the applications in the given collection are not locked for the current user.</exception>
		public ConfApplicationConfiguration[] SaveApplicationConfigurations(ConfApplicationConfiguration[] configurations)
		{
			try
			{
				// This catch must stay ahead of the general one, otherwise a NotLocked error would
				// be turned into the generic transformed exception.
				return SaveApplicationConfigurationsInternal(configurations);
			}
			catch (ERPException x) when (x.Type == RequestResultType.NotLocked)
			{
				// A null array counts as 0, which selects the plural message; a single
				// configuration gets the singular one.
				var count = configurations?.Length ?? 0;
				throw new Exception(tr.P_("Die Anwendung wurde vor dem Speichern nicht gesperrt.", "Die Anwendungen wurden vor dem Speichern nicht gesperrt.", count), x);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Retrieves client permissions for applications that are defined on the CKX Server.
		/// If applicationIds is null, client permissions for all defined applications are returned.
		/// </summary>
		/// <param name="applicationIds">The ids of the applications to retrieve the permissions for.</param>
		/// <returns>Array of conf application permissions.</returns>
		public ConfApplicationPermissions[] GetApplicationPermissions(int[] applicationIds = null)
		{
			try
			{
				return GetApplicationPermissionsInternal(applicationIds);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves the given application permissions.
		/// </summary>
		/// <param name="permissions">Permissions to save.</param>
		/// <returns>The saved permission.</returns>
		/// <exception cref="Exception">If any of the applications in the given collection are not locked for the current user.</exception>
		public ConfApplicationPermissions[] SaveApplicationPermissions(ConfApplicationPermissions[] permissions)
		{
			try
			{
				return SaveApplicationPermissionsInternal(permissions);
			}
			catch (ERPException x) when (x.Type == RequestResultType.NotLocked)
			{
				// Same count rule as for configurations: null gives 0 and the plural text.
				var count = permissions?.Length ?? 0;
				throw new Exception(tr.P_("Die Anwendung wurde vor dem Speichern nicht gesperrt.", "Die Anwendungen wurden vor dem Speichern nicht gesperrt.", count), x);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Unlocks an extended service
		/// </summary>
		/// <param name="appId">Application id</param>
		/// <param name="serviceKey">Service key</param>
		/// <returns>true if the service was successfully unlocked</returns>
		public bool UnlockExtendedService(int appId, string serviceKey)
		{
			try
			{
				return UnlockExtendedServiceInternal(appId, serviceKey);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		#endregion

		#region internal API

		/// <summary>
		/// Name of the external configuration field
		/// </summary>
		public const string EXTCONFIG_FIELDNAME = "__ext_configuration";

		/// <summary>
		/// Name of the uncloneable field
		/// </summary>
		public const string UNCLONEABLE_FIELDNAME = "__uncloneable";

		/// <summary>
		/// Name of the direct edit field
		/// </summary>
		public const string DIRECT_EDIT_FIELDNAME = "__direct_edit";

		/// <summary>
		/// Name of the mandatory field
		/// </summary>
		public const string MANDATORY_FIELDNAME = "__mandatory";

		/// <summary>
		/// Name of the no external template scripts field
		/// </summary>
		public const string NO_EXTERNAL_TEMPLATE_SCRIPTS = "no_external_template_scripts";

		/// <summary>
		/// Id for a new interface to be saved, used when saving an interface.
		/// </summary>
		public const int CreateNewInterfaceId = -1;

		// Map class to use for all communication between inner and outer api
		// This class only handles conversion from outer representation to inner
		// one, conversion from inner to outer representation is done via explicit
		// casts.
		static IMapper m_mapper;

		/// <summary>
		/// Initialize mapper.
		/// </summary>
		/// <returns>The mapper.</returns>
		public static IMapper InitMapper()
		{
			// All connections share one mapper; the lock ensures that concurrent first calls
			// create it only once.
			lock (m_mapperLock)
			{
				if (m_mapperStatic is null)
				{
					m_mapperStatic = MapperConfiguration.CreateMapper();
				}
				return m_mapperStatic;
			}
		}

		/// <summary>
		/// Lazily caches the shared mapper so later calls skip the lock taken in InitMapper.
		/// </summary>
		IMapper Mapper
		{
			get
			{
				// No lock is taken here: a race can only make two threads call InitMapper, and
				// both get the same shared instance back.
				if (m_mapper is null)
				{
					m_mapper = InitMapper();
				}
				return m_mapper;
			}
		}

		/// <summary>
		/// Maps via mapper
		/// </summary>
		/// <typeparam name="TSource">Source</typeparam>
		/// <typeparam name="T">Target</typeparam>
		/// <param name="obj">Object to map</param>
		/// <param name="logIfNull">Log if null</param>
		/// <returns>Mapped object</returns>
		public T MapTo<TSource, T>(TSource obj, bool logIfNull = false)
		{
			// A null input is still passed to the mapper; logIfNull only adds a log entry so a
			// missing object can be traced.
			if (logIfNull && obj == null)
			{
				Logging.WriteError($"Null passed for {typeof(T).FullName}");
			}

			try
			{
				return Mapper.Map<TSource, T>(obj);
			} catch (Exception x)
			{
				Logging.WriteException(x);
				return default(T);
			}
		}

		/// <summary>
		/// Sets the API key used to build the API ident
		/// </summary>
		/// <param name="apiKey">API key</param>
		public static void InitializeAPI(string apiKey)
		{
			// A null key is stored as empty, so APIIdent never concatenates null; the key is
			// static and applies to every connection.
			m_apiKey = apiKey ?? "";
			// Lowercasing makes the key case-insensitive for the hash below.
			m_apiKey = m_apiKey.ToLower();
		}

		/// <summary>
		/// API key
		/// </summary>
		protected string APIIdent
		{
			get
			{
				// A fresh GUID is taken on every read, so no two reads of APIIdent return the same
				// value.
				var guid = Guid.NewGuid();
				// The GUID is 16 bytes; its hex form is the visible half of the ident.
				var apiStr = UtilityFunctions.ToHexString(guid.ToByteArray());
				// The check part is a SHA-256 digest (32 bytes) over the GUID hex plus the key, so
				// the receiver can recompute it from the first part.
				var checkStr = UtilityFunctions.ToHexString(Hash.CalculateHash(apiStr + m_apiKey, HashType.SHA2_256));
				// The GUID hex comes first and the hash follows, so the receiver can split the
				// ident by the known length of each part.
				return apiStr + checkStr;
			}
		}

		/// <summary>
		/// Configuration of the server
		/// </summary>
		public Dictionary<string, string> ServerConfiguration { get; protected set; }

		/// <summary>
		/// Minimal export version supported by server
		/// </summary>
		public UInt32 MinExportApiVersion { get; protected set; }

		/// <summary>
		/// Maximal export version supported by server
		/// </summary>
		public UInt32 MaxExportApiVersion { get; protected set; }

		/// <summary>
		/// Event that is raised when an entity has changed
		/// </summary>
		public event EventHandler<NotificationEventArgs> Notifications;

		/// <summary>
		/// Dispatched a notification event
		/// </summary>
		/// <param name="ns">Notification to dispatch</param>
		protected void DispatchNotifications(Notification[] ns)
		{
			// The null check keeps this from throwing when nothing is subscribed; handlers run on
			// the caller's thread.
			Notifications?.Invoke(this, new NotificationEventArgs(ns));
		}

		/// <summary>
		/// Occours when a second operator is required for an action to take place.
		/// A Dialog needs to be shown so the operator can log in or enter a TAN.
		/// </summary>
		public event EventHandler<TwoFactorEventArgs> TwoFactorAuthRequired;

		/// <summary>
		/// This is called when a second operator is required.
		/// A dialog needs to be shown so the operator can log in or enter a TAN.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The argument to be given along.</param>
		protected void DoTwoFactorAuthRequired(object sender, TwoFactorEventArgs args)
		{
			TwoFactorAuthRequired.Raise(sender, args);
		}

		/// <summary>
		/// Is set on event or error, after that event loop should exit
		/// </summary>
		protected bool Disconnected { get; private set; }

		/// <summary>
		/// Called on channel state change
		/// </summary>
		public virtual void ConnectionDisconnected()
		{
			// Disconnected is only ever set to true here; nothing in this class resets it, so one
			// disconnect is final for the event loop.
			Disconnected = true;
		}

		#region helper fields / methods

		static readonly object m_mapperLock = new object();
		static IMapper m_mapperStatic = null;
		static string m_apiKey = "";

		#endregion

		#endregion

		#region implementation

		/// <summary>
		/// True on disposed
		/// </summary>
		protected bool disposedValue = false;

		/// <summary>
		/// Disposes all ressources and closes the connection
		/// </summary>
		/// <param name="disposing">if set to <c>true</c> [disposing].</param>
		protected virtual void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Disposes all ressources and closes the connection
		/// </summary>
		public void Dispose()
		{
			// Only the disposing path exists; derived classes release their channel in an override
			// of Dispose(bool).
			Dispose(true);
		}

		#endregion

		/// <summary> 
		/// Call GetViewQuerable to retrieve a <see cref="QueryableResult"/> instance. This instance will contain a select expression
		/// as defined in the given queryable view info instance.
		/// Additional filtering can be done via DehydrateViewQueryable as demonstrated below:
		/// <code>
		/// var query = connection.DehydrateViewQueryable(ERPToolKit.BaseDesigner.GetViewQuerable(viewInfo), x => x.__id == 10);
		/// var dyn = connection.ExecuteDynamicQuery(query);
		/// // dyn.Type contains all the fields to display
		/// // dyn.Value contains data
		/// // dyn.ElementAt(0)["__state"] contains state of first entity
		/// </code>
		/// </summary>
		/// <param name="info">Info containing view configuration</param>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="datasetFilter">Dataset domain filter</param>
		/// <param name="oData">Mark result as odata</param>
		/// <returns>Queryable result</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public QueryableResult GetViewQuerable(ERPViewInfo info, int refId, string datasetFilter = null, bool oData = true)
		{
			try
			{
				return GetViewQueryableInternal(info, refId, datasetFilter, oData);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary> 
		/// Call GetViewQuerable to retrieve a <see cref="QueryableResult"/> instance. This instance will contain a select expression
		/// as defined in the given queryable view info instance.
		/// Additional filtering can be done via DehydrateViewQueryable as demonstrated below:
		/// <code>
		/// var query = connection.DehydrateViewQueryable(ERPToolKit.BaseDesigner.GetViewQuerable(viewInfo), x => x.__id == 10);
		/// var dyn = connection.ExecuteDynamicQuery(query);
		/// // dyn.Type contains all the fields to display
		/// // dyn.Value contains data
		/// // dyn.ElementAt(0)["__state"] contains state of first entity
		/// </code>
		/// </summary>
		/// <param name="info">Info containing view configuration</param>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="entityIds">Ids that are to be displayed</param>
		/// <param name="datasetFilter">Dataset domain filter</param>
		/// <param name="oData">Mark result as odata</param>
		/// <returns>Queryable result</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public QueryableResult GetSelectViewQueryable(ERPViewInfo info, int refId, int[] entityIds, string datasetFilter = null, bool oData = true)
		{
			try
			{
				return GetSelectViewQueryableInternal(info, refId, entityIds, datasetFilter, oData);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get Dialog
		/// </summary>
		/// <param name="refId">Ref id</param>
		/// <returns>ERP dialog config</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPDialogConfig GetDialog(int refId)
		{
			try
			{
				return GetDialogInternal(refId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get Dialog
		/// </summary>
		/// <param name="refId">Ref id</param>
		/// <returns>ERP dialog config</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<ERPDialogConfig> GetDialogAsync(int refId)
		{
			try
			{
				// Awaiting inside the try means faults of the internal task are transformed too,
				// unlike the methods that hand the task back directly.
				return await GetDialogInternalAsync(refId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Returns a dictionary of fieldname => fielderror based on a fieldnames
		/// Fielderror is non-empty if problems occured when working with the respective field,
		/// e.g. permission denied
		/// </summary>
		/// <param name="refId">Reference id</param>
		/// <param name="fieldName">field name to process</param>
		/// <param name="entity">entity to process</param>
		/// <returns>Updated dialog config</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Dictionary<string, string> UpdateDialogFieldConfig(int refId, string fieldName, ERPEntity entity)
		{
			try
			{
				return UpdateDialogFieldConfigInternal(refId, fieldName, entity);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Read metadata of a library of a file
		/// </summary>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="fieldName">Name of field containing the file</param>
		/// <param name="entity">Entity</param>
		/// <param name="folderId">Empty string for root, or folder id</param>
		/// <returns>Dictionary of meta info</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Dictionary<string, string> GetMetadata(int refId, string fieldName, ERPEntity entity, string folderId)
		{
			try
			{
				return GetMetadataInternal(refId, fieldName, entity, folderId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Call ERP script with given name
		/// </summary>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="scriptName">Name of script to execute, e.g. ERP_SCRIPT_PRINT</param>
		/// <param name="entities">Entities to pass to script</param>
		/// <param name="para">Additional parameter passed to script</param>
		/// <param name="progStatus">Progress state</param>
		/// <returns>Return value of the script</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<string> CallScript(int refId, string scriptName, ERPEntity[] entities, string para, IProgressStatus progStatus = null)
		{
			// No await here: only exceptions thrown synchronously while starting the script are
			// transformed; faults of the returned task pass through as they are.
			try
			{
				return CallScriptInternal(refId, scriptName, entities, para, progStatus);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Call OCR processing for given refId, entities and fieldname
		/// </summary>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="entities">Entities to pass for OCR</param>
		/// <param name="fieldName">Fieldname to process</param>
		/// <param name="progState">Progess state</param>
		/// <returns>OCR result</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<ERPEntity[]> ProcessOCR(int refId, ERPEntity[] entities, string fieldName, IProgressStatus progState = null)
		{
			try
			{
				return ProcessOCRInternal(refId, entities, fieldName, progState);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get new entity from server
		/// </summary>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <returns>New entity</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPEntity GetNewEntity(int refId)
		{
			try
			{
				return GetNewEntityInternal(refId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Ressolves entities from other server
		/// </summary>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="ids">Ids to resolve, e.g.</param>
		/// <returns>Resolved entities</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPEntity[] GetEntities(int refId, params int[] ids)
		{
			try
			{
				return GetEntitiesInternal(refId, ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Save or create entities
		/// </summary>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="entities">Entities to process</param>
		/// <returns>Save task</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<ERPEntity[]> SaveEntities(int refId, params ERPEntity[] entities)
		{
			try
			{
				// Same rule as CallScript: a fault inside the returned save task is not
				// transformed here.
				return SaveEntitiesInternal(refId, entities, null);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Save or create entities
		/// </summary>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="progStatus">Progress state</param>
		/// <param name="entities">Entities to process</param>
		/// <returns>Save task</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<ERPEntity[]> SaveEntities(int refId, IProgressStatus progStatus, params ERPEntity[] entities)
		{
			try
			{
				// Only synchronous failures are transformed; the caller has to handle faults of
				// the awaited task itself.
				return SaveEntitiesInternal(refId, entities, progStatus);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Resolve barcode of entity in refId
		/// </summary>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="barcode">Barcode to process</param>
		/// <param name="type">Type of barcode</param>
		/// <param name="left">Left position of barcode in pdf</param>
		/// <param name="top">Top position of barcode in pdf</param>
		/// <param name="right">Right position of barcode in pdf</param>
		/// <param name="bottom">Bottom position of barcode in pdf</param>
		/// <param name="direction">Direction of barcode</param>
		/// <param name="throwException">Throw an exception if barcode is not valid</param>
		/// <param name="entityId">entity id that fits the barcode</param>
		/// <param name="refPath">Path to import if entity should be imported</param>
		/// <param name="addToExiting">Add to existing configuration if already scan configuration is available</param>
		/// <param name="scnConfig">OUT: Return Scan Config if possible</param>
		/// <param name="scnProfile">OUT: Return Scan Profile if possible</param>
		/// <returns>true if info are correct and access granted</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public bool ResolveBarcode(int refId, string barcode, string type, int left, int top, int right, int bottom, BarcodeDirection direction, bool throwException, out int? entityId, out int refPath, out bool addToExiting, out ERPScanConfig scnConfig, out ERPScanProfile scnProfile)
		{
			try
			{
				// All out values come from the transport; on an exception the caller never sees
				// them.
				return ResolveBarcodeInternal(refId, barcode, type, left, top, right, bottom, direction, throwException, out entityId, out refPath, out addToExiting, out scnConfig, out scnProfile);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get view info about given entities and reference
		/// </summary>
		/// <param name="info">Info about the query</param>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="entities">Entities to process</param>
		/// <returns>Viewinfo about the entity</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPViewEntity[] GetViewPreviewEntities(ERPViewInfo info, int refId, params ERPEntity[] entities)
		{
			try
			{
				return GetViewPreviewEntitiesInternal(info, refId, entities);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get applications that match a given filter
		/// </summary>
		/// <param name="filter">Filter for the query</param>
		/// <param name="ids">Ids to process, e.g. 1,2</param>
		/// <returns>List of applications</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPApplication[] GetApplications(string filter, params int[] ids)
		{
			try
			{
				return GetApplicationsInternal(filter, ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get applications that match a given filter
		/// </summary>
		/// <param name="filter">Filter for the query</param>
		/// <param name="ids">Ids to process, e.g. 1,2</param>
		/// <returns>List of applications</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<ERPApplication[]> GetApplicationsAsync(string filter, params int[] ids)
		{
			try
			{
				// Awaited so that asynchronous server errors go through the same transformation as
				// synchronous ones.
				return await GetApplicationsInternalAsync(filter, ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get view groups with given ids
		/// </summary>
		/// <param name="ids">Ids that should be returned</param>
		/// <returns>Viewgroups, notice that the results are not in the same order as the ids given as parameters. Also viewgroups are returned that includes a simple view without dynamic type</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPViewGroup[] GetViewGroups(params int[] ids)
		{
			try
			{
				return GetViewGroupsInternal(ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get view groups with given ids
		/// </summary>
		/// <param name="ids">Ids that should be returned</param>
		/// <returns>Viewgroups, notice that the results are not in the same order as the ids given as parameters. Also viewgroups are returned that includes a simple view without dynamic type</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<ERPViewGroup[]> GetViewGroupsAsync(params int[] ids)
		{
			try
			{
				return await GetViewGroupsInternalAsync(ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get view group path for viewgroup
		/// Its recommended to cache the paths
		/// </summary>
		/// <param name="viewId">View id, e.g. 10</param>
		/// <param name="app">Associate App</param>
		/// <returns>Path to root, including application, excluding view itself</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPViewGroup[] GetViewGroupPath(int viewId, out ERPApplication app)
		{
			try
			{
				// The transport returns path and application together; they are split here into
				// the return value and the out parameter.
				var res = GetViewGroupPathInternal(viewId);
				// The out value is only assigned on success; on an exception the caller never
				// observes it.
				app = res.Item2;
				return res.Item1;
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get view group path for viewgroup
		/// Its recommended to cache the paths
		/// </summary>
		/// <param name="viewId">View id, e.g. 10</param>
		/// <returns>Path to root, including application, excluding view itself</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<Tuple<ERPViewGroup[], ERPApplication>> GetViewGroupPathAsync(int viewId)
		{
			try
			{
				return await GetViewGroupPathInternalAsync(viewId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get all child viewgroups that match to the given filter
		/// </summary>
		/// <param name="parentId">Id of view group that should be used, should usually 0</param>
		/// <param name="filter">Filter to apply, usually source = ''</param>
		/// <returns>Viewgroups matching to the filter</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPViewGroup[] GetChildViewGroups(int parentId, string filter = null)
		{
			try
			{
				return GetChildViewGroupsInternal(parentId, filter);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get all child viewgroups that match to the given filter
		/// </summary>
		/// <param name="parentId">Id of view group that should be used, should usually 0</param>
		/// <param name="filter">Filter to apply, usually source = ''</param>
		/// <returns>Viewgroups matching to the filter</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<ERPViewGroup[]> GetChildViewGroupsAsync(int parentId, string filter)
		{
			try
			{
				return await GetChildViewGroupsInternalAsync(parentId, filter);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get views with given ids
		/// </summary>
		/// <param name="ids">Ids that should be returned</param>
		/// <returns>Views, notice that the results are not in the same order as the ids given as parameters. Also elements of type file are missing</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPView[] GetViews(params int[] ids)
		{
			// Forwards with no filter; per the documentation, an empty ids array returns all
			// views.
			return GetViews(ids, null);
		}

		/// <summary>
		/// Get views with given ids
		/// </summary>
		/// <param name="ids">Ids that should be returned, use empty array to get all</param>
		/// <param name="filter">Filter to apply</param>
		/// <returns>Views, notice that the results are not in the same order as the ids given as parameters. Also elements of type file are missing</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPView[] GetViews(int[] ids, string filter)
		{ 
			try
			{
				return GetViewsInternal(ids, filter);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get views with given ids
		/// </summary>
		/// <param name="ids">Ids that should be returned</param>
		/// <returns>Views, notice that the results are not in the same order as the ids given as parameters. Also elements of type file are missing</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<ERPView[]> GetViewsAsync(params int[] ids)
		{
			// Forwards with no filter, mirroring the synchronous overload.
			return GetViewsAsync(ids, null);
		}

		/// <summary>
		/// Get views with given ids
		/// </summary>
		/// <param name="ids">Ids that should be returned, use empty array to get all</param>
		/// <param name="filter">Filter to apply</param>
		/// <returns>Views, notice that the results are not in the same order as the ids given as parameters. Also elements of type file are missing</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<ERPView[]> GetViewsAsync(int[] ids, string filter)
		{
			try
			{
				return await GetViewsInternalAsync(ids, filter);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Callback to check if export module is supported by the server
		/// </summary>
		/// <param name="id">Id of the module e.g. datev-brutto</param>
		/// <returns>true if supported</returns>
		public bool IsExportModuleSupported(string id)
		{
			try
			{
				return IsExportModuleSupportedInternal(id);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Acquire lock for the entity
		/// </summary>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="noExceptions">Do not throw exceptions when acquiring lock fails</param>
		/// <param name="ids">Ids that should be locked, e.g. 1,2,3</param>
		/// <returns>Entry lock containing all entities that can be locked</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public EntryLock AcquireEntityLock(int refId, bool noExceptions, params int[] ids)
		{
			try
			{
				// With noExceptions set, the returned lock may cover only the ids that could be
				// locked, so the caller must check which ones it holds.
				return AcquireEntityLockInternal(refId, noExceptions, ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Acquire lock for the entity
		/// </summary>
		/// <param name="refId">Reference id, e.g. 100</param>
		/// <param name="noExceptions">Do not throw exceptions when acquiring lock fails</param>
		/// <param name="ids">Ids that should be locked, e.g. 1,2,3</param>
		/// <returns>Entry lock containing all entities that can be locked</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<EntryLock> AcquireEntityLockAsync(int refId, bool noExceptions, params int[] ids)
		{
			try
			{
				return await AcquireEntityLockInternalAsync(refId, noExceptions, ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get notifications for given refIds
		/// </summary>
		/// <param name="refIds">References to monitor, e.g. 10, 20</param>
		/// <returns>Entry lock containing monitor id</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public EntryLock RequestViewNotifications(params int[] refIds)
		{
			try
			{
				return RequestViewNotificationsInternal(refIds);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Request job notifications
		/// </summary>
		/// <param name="jobIds">Ids of jobs to get Notification for</param>
		/// <returns>Notifications for the given job</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Notification[] GetJobNotifications(int[] jobIds)
		{
			try
			{
				return GetJobNotificationsInternal(jobIds);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Cancels a background job.
		/// </summary>
		/// <param name="jobId">Job to cancel, if jobId = 0, cancel all</param>
		/// <exception cref="Exception">If retrieval fails</exception>
		public void CancelBackgroundJob(int jobId)
		{
			try
			{
				// A jobId of 0 cancels all jobs, so passing an unset id cancels everything.
				CancelBackgroundJobInternal(jobId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Resumes a background job with the given arguments.
		/// </summary>
		/// <param name="jobId">Job to resume</param>
		/// <param name="args">Argumentes to pass</param>
		/// <exception cref="Exception">If retrieval fails</exception>
		public void ResumeBackgroundJob(int jobId, Dictionary<string, string> args)
		{
			try
			{
				ResumeBackgroundJobInternal(jobId, args);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get notifications for given refIds
		/// </summary>
		/// <param name="refIds">References to monitor, e.g. 10, 20</param>
		/// <returns>Entry lock containing monitor id</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<EntryLock> RequestViewNotificationsAsync(params int[] refIds)
		{
			try
			{
				return await RequestViewNotificationsInternalAsync(refIds);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Acquires a named lock that can be for example used to manage concurrent dialog opens or server exports.
		/// </summary>
		/// <param name="name">Name of the lock to acquire</param>
		/// <param name="exclusive">If true, no other locks with the same name can be acquired, otherwise multiple locks with the same name are allowed.</param>
		/// <returns>Entry lock containing monitor id</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public EntryLock AcquireNamedLock(string name, bool exclusive = false)
		{
			try
			{
				// A non-exclusive lock lets several holders share the same name.
				return AcquireNamedLockInternal(name, exclusive);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Acquires a named lock that can be for example used to manage concurrent dialog opens or server exports.
		/// </summary>
		/// <param name="name">Name of the lock to acquire</param>
		/// <param name="exclusive">If true, no other locks with the same name can be acquired, otherwise multiple locks with the same name are allowed.</param>
		/// <returns>Entry lock containing monitor id</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<EntryLock> AcquireNamedLockAsync(string name, bool exclusive = false)
		{
			try
			{
				return await AcquireNamedLockInternalAsync(name, exclusive);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get credential rules for resource
		/// </summary>
		/// <param name="resource">resource to get credentials for</param>
		/// <param name="permissions">permissions to retrieve</param>
		/// <returns>Credential rules, order is guaranteed to be the same as the order of permissions</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPCredRule[] GetCredRules(string resource, params string[] permissions)
		{
			try
			{
				return GetCredRulesInternal(resource, permissions);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get credential rules for resource
		/// </summary>
		/// <param name="resource">resource to get credentials for</param>
		/// <param name="permissions">permissions to retrieve</param>
		/// <returns>Credential rules, order is guaranteed to be the same as the order of permissions</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<ERPCredRule[]> GetCredRulesAsync(string resource, params string[] permissions)
		{
			try
			{
				return await GetCredRulesInternalAsync(resource, permissions);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Set credential rules for the given permissions and resource.
		/// Order of the retrieved permissions must be the same as the order
		/// of the rules.
		/// </summary>
		/// <param name="resource">Name of the resource</param>
		/// <param name="permissions">Name of the permissions</param>
		/// <param name="rules">Credentials to apply, must have the same length as the permissions</param>
		/// <returns>Set task</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task SetCredRulesAsync(string resource, string[] permissions, ERPCredRule[] rules)
		{
			try
			{
				// Awaited so that a fault while setting rules is transformed; the rule and
				// permission arrays must have the same length and order.
				await SetCredRulesInternalAsync(resource, permissions, rules);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Set credential rules for the given permissions and resource.
		/// Order of the retrieved permissions must be the same as the order
		/// of the rules.
		/// </summary>
		/// <param name="resource">Name of the resource</param>
		/// <param name="permissions">Name of the permissions</param>
		/// <param name="rules">Credentials to apply, must have the same length as the permissions</param>
		/// <exception cref="Exception">If retrieval fails</exception>
		public void SetCredRules(string resource, string[] permissions, ERPCredRule[] rules)
		{
			try
			{
				// The rules are matched to the permissions by position, so both arrays must be in
				// the same order.
				SetCredRulesInternal(resource, permissions, rules);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get values that identify the server
		/// </summary>
		/// <returns>Server information</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ServerInformationValue[] GetServerInformation()
		{
			try
			{
				return GetServerInformationInternal();
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get values that identify the server
		/// </summary>
		/// <returns>Server information</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<ServerInformationValue[]> GetServerInformationAsync()
		{
			try
			{
				return await GetServerInformationInternalAsync();
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get root properties
		/// </summary>
		/// <returns>Root properties</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPRootProperties GetRootProperties()
		{
			try
			{
				return GetRootPropertiesInternal();
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get root properties
		/// </summary>
		/// <returns>Root properties</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<ERPRootProperties> GetRootPropertiesAsync()
		{
			try
			{
				return await GetRootPropertiesInternalAsync();
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get view structure
		/// Use this overload when you want to reparse the view structure and also have dynamic fields included in viewgroups
		/// </summary>
		/// <returns>View structure</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ERPViewStructure GetViewStructure()
		{
			try
			{
				return GetViewStructureInternal();
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get view structure
		/// Use this overload when you want to reparse the view structure and also have dynamic fields included in viewgroups
		/// </summary>
		/// <returns>View structure</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<ERPViewStructure> GetViewStructureAsync()
		{
			try
			{
				return await GetViewStructureInternalAsync();
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get the view actions for the filtered view.
		/// </summary>
		/// <param name="viewRef">Internal id of the view</param>
		/// <param name="filterValues">Filter values for a dynamic view</param>
		/// <returns>The view actions for filtered view</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Tuple<ERPViewActions, ERPEntity> GetFilteredViewActions(int viewRef, Dictionary<string, string> filterValues)
		{
			try
			{
				return GetFilteredViewActionsInternal(viewRef, filterValues);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get the view actions for the filtered view.
		/// </summary>
		/// <param name="viewRef">Internal id of the view</param>
		/// <param name="filterValues">Filter values for a dynamic view</param>
		/// <returns>The view actions for filtered view</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task<Tuple<ERPViewActions, ERPEntity>> GetFilteredViewActionsAsync(int viewRef, Dictionary<string, string> filterValues)
		{
			try
			{
				return await GetFilteredViewActionsInternalAsync(viewRef, filterValues);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves the given user configuration
		/// </summary>
		/// <param name="type">Configuration type</param>
		/// <param name="elementId">Element id</param>
		/// <param name="configuration">Configuration</param>
		/// <exception cref="Exception">If retrieval fails</exception>
		public void SaveUserConfiguration(UserConfigurationType type, int? elementId, string configuration)
		{
			try
			{
				SaveUserConfigurationInternal(type, elementId, configuration);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves the given user configuration
		/// </summary>
		/// <param name="type">Configuration type</param>
		/// <param name="elementId">Element id</param>
		/// <param name="configuration">Configuration</param>
		/// <returns>Save task</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public async Task SaveUserConfigurationAsync(UserConfigurationType type, int? elementId, string configuration)
		{
			try
			{
				await SaveUserConfigurationInternalAsync(type, elementId, configuration);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get application tables
		/// </summary>
		/// <param name="id">application id</param>
		/// <returns>Requested application tables</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtTable[] GetApplicationTables(int id)
		{
			try
			{
				return GetApplicationTablesInternal(id);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get application interfaces
		/// </summary>
		/// <param name="id">application id</param>
		/// <returns>Requested application interfaces</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtInterface[] GetApplicationInterfaces(int id)
		{
			try
			{
				return GetApplicationInterfacesInternal(id);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get tables
		/// </summary>
		/// <param name="ids">table ids</param>
		/// <returns>Requested application tables</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtTable[] GetTables(params int[] ids)
		{
			try
			{
				return GetTablesInternal(ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get interfaces
		/// </summary>
		/// <param name="ids">ids</param>
		/// <returns>Requested application interfaces</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtInterface[] GetInterfaces(params int[] ids)
		{
			try
			{
				return GetInterfacesInternal(ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves the given table and locks the application
		/// </summary>
		/// <param name="table">table to save. If table.Id = 0 a new table will be created, otherwise the existing table is replaced.</param>
		/// <param name="progState">Progress status</param>
		/// <returns>Saved table. On create, the returned table has the Id set correctly</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<MgmtTable> SaveTable(MgmtTable table, IProgressStatus progState = null)
		{
			try
			{
				// An Id of 0 creates a new table; the returned table carries the assigned Id. Only
				// synchronous errors are transformed here.
				return SaveTableInternal(table, progState);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves the given interfaces and locks the application. All interfaces must belong to the same application. 
		/// </summary>
		/// <param name="ifaces">Interfaces to save. If iface.Id = 0 a new table will be created, otherwise the existing table is replaced.</param>
		/// <param name="progState">Progress status</param>
		/// <returns>Saved interfaces. On create, the returned interface has the Id set correctly</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<MgmtInterface[]> SaveInterfaces(MgmtInterface[] ifaces, IProgressStatus progState = null)
		{
			try
			{
				// All interfaces must belong to one application; only synchronous errors are
				// transformed before the task is returned.
				return SaveInterfacesInternal(ifaces, progState);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get dependent applications
		/// </summary>
		/// <param name="id">application id</param>
		/// <returns>Requested application</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtApplication[] GetDependentApplications(int id)
		{
			try
			{
				return GetDependentApplicationsInternal(id);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Creates an export package of the given application and saves it to the given directory
		/// </summary>
		/// <param name="applicationId">Application id</param>
		/// <param name="withData">Whether to export data</param>
		/// <param name="lockPackage">Keep application locked after export</param>
		/// <param name="lockServer">Preserves application lock on server if not already locked</param>
		/// <param name="rootDir">Directory to save package to</param>
		/// <param name="progStatus">ProgressState</param>
		/// <returns>Task</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task PerformExport(int applicationId, bool withData, bool lockPackage, bool lockServer, string rootDir, IProgressStatus progStatus)
		{
			try
			{
				// Only errors raised before the export task is returned are transformed; failures
				// during the export surface through the task.
				return PerformExportInternal(applicationId, withData, lockPackage, lockServer, rootDir, progStatus);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get management applications
		/// </summary>
		/// <param name="ids">application id</param>
		/// <returns>Requested application</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtApplication[] GetMgmtApplications(params int[] ids)
		{
			try
			{
				return GetMgmtApplicationsInternal(ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves the given application and locks the the owner package
		/// </summary>
		/// <param name="application">Application to save. The package must be locked by the current operator.</param>
		/// <param name="progState">Progress status</param>
		/// <returns>Saved application</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<MgmtApplication> SaveApplication(MgmtApplication application, IProgressStatus progState = null)
		{
			try
			{
				// This call returns the task without awaiting it, so the NotLocked catch only sees
				// errors thrown before the task is returned; a fault inside the task reaches the
				// caller untransformed.
				return SaveApplicationInternal(application, progState);
			}
			catch (ERPException x) when (x.Type == RequestResultType.NotLocked)
			{
				// Unlike the plural variants, this message is fixed to the singular because only
				// one application is saved.
				throw new Exception(tr._("Die Anwendung wurde vor dem Speichern nicht gesperrt."), x);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Reset import information
		/// </summary>
		/// <param name="id">application id</param>
		/// <returns>Requested application</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtApplication ResetImportInformation(int id)
		{
			try
			{
				return ResetImportInformationInternal(id);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get dialogs for the given application id
		/// </summary>
		/// <param name="appId">Application id</param>
		/// <returns>Dialogs in the given application</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtDialog[] GetApplicationDialogs(int appId)
		{
			try
			{
				return GetApplicationDialogsInternal(appId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get dialogs for the given table
		/// </summary>
		/// <param name="tableId">Table</param>
		/// <returns>Dialogs in the given table</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtDialog[] GetTableDialogs(int tableId)
		{
			try
			{
				return GetTableDialogsInternal(tableId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get dialogs with the given ids
		/// </summary>
		/// <param name="ids">Ids</param>
		/// <returns>Dialogs with the given ids</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtDialog[] GetDialogs(params int[] ids)
		{
			try
			{
				return GetDialogsInternal(ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves the given dialog and locks the application
		/// </summary>
		/// <param name="dlg">Dialog to save. If dlg.Id = 0 a new dialog will be created, otherwise the existing dialog is replaced.</param>
		/// <param name="progState">Progress status</param>
		/// <returns>Saved dialog. On create, the returned dialog has the Id set correctly</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<MgmtDialog> SaveDialog(MgmtDialog dlg, IProgressStatus progState)
		{
			try
			{
				// An Id of 0 creates a new dialog; faults of the returned task are not
				// transformed.
				return SaveDialogInternal(dlg, progState);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get management viewgroups with given parents
		/// </summary>
		/// <param name="parentId">Parent id of a view group</param>
		/// <returns>Viewgroups</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtViewGroup[] GetMgmtViewGroupsByParent(int parentId)
		{
			try
			{
				return GetMgmtViewGroupsByParentInternal(parentId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get management viewgroups with given ids
		/// </summary>
		/// <param name="ids">Ids of viewgroup</param>
		/// <returns>Viewgroups</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtViewGroup[] GetMgmtViewGroups(params int[] ids)
		{
			try
			{
				return GetMgmtViewGroupsInternal(ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves the given view group and locks the application
		/// </summary>
		/// <param name="group">Viewgroup to save. If group.Id = 0 a new viewgroup will be created, otherwise the existing viewgroup is replaced.</param>
		/// <param name="progState">Progress state</param>
		/// <returns>Saved viewgroup. On create, the returned viewgroup has the Id set correctly</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<MgmtViewGroup> SaveMgmtViewGroup(MgmtViewGroup group, IProgressStatus progState = null)
		{
			try
			{
				// An Id of 0 creates a new view group; faults of the returned task are not
				// transformed.
				return SaveMgmtViewGroupInternal(group, progState);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get management view
		/// </summary>
		/// <param name="parentId">Id of the viewgroup</param>
		/// <returns>The view of the viewgroup</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtView GetView(int parentId)
		{
			try
			{
				return GetViewInternal(parentId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves the given view and locks the application
		/// </summary>
		/// <param name="view">view to save. If view.Id = 0 a new view will be created, otherwise the existing view is replaced. view.ParentId is the Id of the viewgroup.</param>
		/// <param name="progState">Progress status</param>
		/// <returns>Saved view. On create the ParentItem are not saved. </returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<MgmtView> SaveView(MgmtView view, IProgressStatus progState = null)
		{
			try
			{
				// view.ParentId names the owning view group; faults of the returned task are not
				// transformed.
				return SaveViewInternal(view, progState);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Retrieves a list for a dynchain element in the preview of an MgmtView
		/// </summary>
		/// <param name="tableId">table to retrieve the data from</param>
		/// <param name="columns">columns to process</param>
		/// <param name="databaseFilter">Database filter to apply</param>
		/// <param name="oData">Mark result as oData</param>
		/// <returns>List that can be used as a source of a ERP dynamic chain</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtViewPreview GetViewPreview(int tableId, MgmtViewColumn[] columns, string databaseFilter = null, bool oData = true)
		{
			try
			{
				return GetViewPreviewInternal(tableId, columns, databaseFilter, oData);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get a list of simple columns in application that can be referenced by another application
		/// </summary>
		/// <param name="tableId">table id of the application</param>
		/// <returns>List of columns</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtTableColumnWithTable[] GetReferenceColumns(int tableId)
		{
			try
			{
				return GetReferenceColumnsInternal(tableId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get a list of all counters that are used in a given application
		/// </summary>
		/// <param name="applicationId">application id of the application</param>
		/// <returns>List of counters</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtCounter[] GetApplicationCounter(int applicationId)
		{
			try
			{
				return GetApplicationCounterInternal(applicationId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get management root view group and all applications
		/// </summary>
		/// <returns>The root view group</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtRootProperties GetMgmtRootProperties()
		{
			try
			{
				return GetMgmtRootPropertiesInternal();
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Saves the given root properties
		/// </summary>
		/// <param name="props">properties to save</param>
		/// <returns>saved properties</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtRootProperties SaveMgmtRootProperties(MgmtRootProperties props)
		{
			try
			{
				return SaveMgmtRootPropertiesInternal(props);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get management elements e.g. tables, dialogs  for the given application ids
		/// </summary>
		/// <param name="types">Types of elements</param>
		/// <param name="appIds">Ids of applications</param>
		/// <returns>Management elements of the given application</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtElements GetMgmtElements(MgmtElementTypes types, params int[] appIds)
		{
			try
			{
				return GetMgmtElementsInternal(types, appIds);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get scheduled actions
		/// </summary>
		/// <param name="appIds">Ids of applications</param>
		/// <returns>Scheduled actions of the given application</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtScheduledAction[] GetMgmtScheduledActions(params int[] appIds)
		{
			try
			{
				return GetMgmtScheduledActionsInternal(appIds);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Create new debug connection as a copy of the original connection
		/// </summary>
		/// <returns>New debug connection</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public IERPDebugConnection CreateDebugConnection()
		{
			try
			{
				return CreateDebugConnectionInternal();
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Protects the given application, the user must be member of group /files/application_protector
		/// </summary>
		/// <param name="id">Application id</param>
		/// <param name="protectInfo">Info on how to unprotect the application</param>
		/// <returns>The updated application</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtApplication ProtectApplication(int id, ref string protectInfo)
		{
			try
			{
				// protectInfo is passed by reference so the transport can return the information
				// needed to unprotect the application.
				return ProtectApplicationInternal(id, ref protectInfo);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Unprotects the given application, the user must be member of group /files/application_protector
		/// </summary>
		/// <param name="id">Application id</param>
		/// <returns>The new application</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public MgmtApplication UnprotectApplication(int id)
		{
			try
			{
				return UnprotectApplicationInternal(id);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get protection information of a protected application, the user must be a developer in order to call this command.
		/// </summary>
		/// <param name="id">Application id</param>
		/// <returns>Protection info or null if the application is unprotected or the user is not a developer.</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public string GetProtectionInfo(int id)
		{
			try
			{
				// A null result means the application is unprotected or the user is not a
				// developer, not that the call failed.
				return GetProtectionInfoInternal(id);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get mail template for given entity
		/// </summary>
		/// <param name="refId">Ref to entity</param>
		/// <param name="fieldName">Name of field containing the mail template</param>
		/// <param name="entity">Entity itself</param>
		/// <returns>Generated template</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public System.IO.Stream GetMailTemplate(int refId, string fieldName, ERPEntity entity)
		{
			try
			{
				return GetMailTemplateInternal(refId, fieldName, entity);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get translation file
		/// </summary>
		/// <param name="translationId">Translation dynamic field id</param>
		/// <param name="hash">Hash of file</param>
		/// <returns>Stream</returns>
		public System.IO.Stream GetTranslationFile(string translationId, out string hash)
		{
			try
			{
				// The hash is an out value from the transport and is only meaningful when the call
				// succeeds.
				return GetTranslationFileInternal(translationId, out hash);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Create barcode report based on given entity
		/// </summary>
		/// <param name="count">Copies to print</param>
		/// <param name="scanRefs">ScanRefs for code, each entry corresponds to a letter</param>
		/// <param name="entity">Entity to print</param>
		/// <param name="reference">Reference id the entity is part of (deprecated parameter)</param>
		/// <returns>File</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public System.IO.Stream CreateBarcodeReportLegacy(int count, int[] scanRefs, ERPEntity entity, int reference)
		{
			try
			{
				// One count applies to all scanRefs; CreateBarcodeReport takes one count per
				// scanRef instead.
				return CreateBarcodeReportLegacyInternal(count, scanRefs, entity, reference);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Create barcode report based on given entity
		/// </summary>
		/// <param name="counts">Copies to print for each scanRef</param>
		/// <param name="scanRefs">ScanRefs for code, each entry corresponds to a letter</param>
		/// <param name="entity">Entity to print</param>
		/// <param name="reference">Reference id the entity is part of (deprecated parameter)</param>
		/// <returns>File</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public System.IO.Stream CreateBarcodeReport(int[] counts, int[] scanRefs, ERPEntity entity, int reference)
		{
			try
			{
				// counts and scanRefs are paired by position.
				return CreateBarcodeReportInternal(counts, scanRefs, entity, reference);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Get export data for given application
		/// </summary>
		/// <param name="appId">Application to export</param>
		/// <returns>Stream containing Export data</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public System.IO.Stream GetExportData(int appId)
		{
			try
			{
				return GetExportDataInternal(appId);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Check if import package pertains to this system, if yes, check if we can import the application.
		/// </summary>
		/// <param name="exportID">ExportId of application, e.g "ERP.CKX_V5"</param>
		/// <param name="minVersion">minimal supported version</param>
		/// <param name="maxVersion">maximal supported version</param>
		/// <param name="package">package to examine</param>
		/// <returns>Information about the process</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public CheckImportResult[] CheckImportPackage(string exportID, int minVersion, int maxVersion, System.IO.Stream package)
		{
			try
			{
				// The server checks the package against the given version range and export id.
				return CheckImportPackageInternal(exportID, minVersion, maxVersion, package);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Check if package is valid and compute endpoint protection information
		/// </summary>
		/// <param name="fileId">Id of the file, used for validation</param>
		/// <param name="package">package to examine</param>
		/// <returns>Validation result</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public ValidateImportResult ValidateImportPackage(string fileId, System.IO.Stream package)
		{
			try
			{
				return ValidateImportPackageInternal(fileId, package);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Imports multiple packages to the CKX Server
		/// </summary>
		/// <param name="exportID">Export ID necessary for the server to identify the import-protocol to be used</param>
		/// <param name="version">Version of the given packages</param>
		/// <param name="withData">Include Data when importing</param>
		/// <param name="packages">Packages in the correct order
		///    (e.g. Table before Tablecolumn, View before ViewColumn, Dependent apps before their dependents)
		/// </param>
		/// <exception cref="Exception">If retrieval fails</exception>
		public void ImportPackages(string exportID, int version, bool withData, System.IO.Stream[] packages)
		{ 
			try
			{
				// Packages are imported in array order; dependencies must come before what depends
				// on them.
				ImportPackagesInternal(exportID, version, withData, packages);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Import package from other CKX Server
		/// </summary>
		/// <param name="version">Version used to export package</param>
		/// <param name="withData">Data to export</param>
		/// <param name="autoMapping">Try to automap entities</param>
		/// <param name="rootDir">Name of rootdir, not emtpy if under application as path to give enough information on how to remove fields etc.</param>
		/// <param name="fileId">Id of the file that must match the validated value</param>
		/// <param name="package">Package to include</param>
		/// <param name="progStatus">Progress status</param>
		/// <returns>Import task</returns>
		/// <exception cref="Exception">If import fails</exception>
		public Task ImportPackage(int version, bool withData, bool autoMapping, string rootDir, string fileId, System.IO.Stream package, IProgressStatus progStatus = null)
		{
			try
			{
				// The fileId must match the value returned from ValidateImportPackage for the same
				// package.
				return ImportPackageInternal(version, withData, autoMapping, rootDir, fileId, package, progStatus);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Import CSV like data into given table
		/// </summary>
		/// <param name="name">Name of the file</param>
		/// <param name="importRef">Id of the table to import into</param>
		/// <param name="header">Header to import</param>
		/// <param name="data">Content of file</param>
		/// <param name="progStatus">Progress of import job</param>
		/// <returns>Import task</returns>
		/// <exception cref="Exception">If import fails</exception>
		public Task ImportData(string name, int importRef, string[] header, string[][] data, IProgressStatus progStatus = null)
		{
			try
			{
				// Each row in data is expected to line up with the header columns; only
				// synchronous errors are transformed.
				return ImportDataInternal(name, importRef, header, data, progStatus);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Imports package from stream
		/// </summary>
		/// <param name="stream">Input stream</param>
		/// <param name="progStatus">Progress of import job</param>
		/// <returns>Import task</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<ResXImportResult[]> ImportEntities(System.IO.Stream stream, IProgressStatus progStatus = null)
		{
			try
			{
				// Only synchronous errors are transformed; import failures inside the task reach
				// the caller unchanged.
				return ImportEntitiesInternal(stream, progStatus);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}

		/// <summary>
		/// Gets the extended export entities for the given ids, thereby collecting all dependent entities in the database and on server refs as well
		/// </summary>
		/// <param name="refId">External reference</param>
		/// <param name="ids">Ids to process</param>
		/// <returns>Containing all extended entities that need to be exported along with overview information</returns>
		/// <exception cref="Exception">If retrieval fails</exception>
		public Task<ExportEntitiesSets> GetExtendedExportEntities(int refId, int[] ids)
		{
			try
			{
				// Only synchronous errors are transformed; faults of the collecting task are
				// passed through.
				return GetExtendedExportEntitiesInternal(refId, ids);
			}
			catch (Exception x) when (ExceptionHandling.NeedsExceptionTransform(x))
			{
				throw ExceptionHandling.TransformException(x);
			}
		}
	}

}

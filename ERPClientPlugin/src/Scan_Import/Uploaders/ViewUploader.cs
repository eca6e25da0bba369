using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

using MelnoTec.Common;

using MelnoTec.Common.ResXImport;
using MelnoTec.Common.WPF;

using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;

using MelnoTec.Scanning.ScanGui;
namespace MelnoTec.DMS.ClientPlugin.ERP.Scan_Import.Uploaders
{
	/// <summary>
	/// Provides scan export to a visualized ERP directory entry.
	/// </summary>
	internal class ViewUploader : IScanDataProvider, IDisposable
	{
		#region fields
		private ConnectionAddon m_addon;
		private IHostingWindow m_parentWindow;
		private DocumentImportHelper m_helper;
		private int m_viewId;
		private ERPViewAction m_action;
		private ERPViewEntity m_entity;
		private List<ERPScanProfile> m_profiles;
		private List<IScanDataDefinition> m_definitions;
		private List<ResXImportEntityCollection> m_importData;
		#endregion

		#region constructors
		private ViewUploader(ConnectionAddon addon, DocumentImportHelper helper, IHostingWindow parentWindow = null)
		{
			this.m_addon = addon ?? throw new ArgumentNullException();
			this.m_helper = helper ?? throw new ArgumentNullException();
            this.m_parentWindow = parentWindow;
            this.m_definitions = [];
			this.m_importData = [];
		}

		/// <summary>
		/// Creates an instance of 'ScanToDirEntryHelperERP' configured to export scanned data to an existing 
		/// directory entry (either dialog or dynamic query) using all available scan configurations for
		/// the specified view. Optionally, a specific entry can be specified. This is mandatory for dynamic queries.
		/// </summary>
		/// <param name="viewId">The ID of the ERP directory view that is used for determining scan configurations.</param>
		/// <param name="action">The directory action the entry is opened with. Only relevant for dialogs that are not readonly or events with a single dialog provider.</param>
		/// <param name="entity">The item as referenced in the selected view.</param>
        internal ViewUploader(ConnectionAddon addon, DocumentImportHelper helper, int viewId, ERPViewAction action = null, ERPViewEntity entity = null, IHostingWindow parentWindow = null)
			: this(addon, helper, parentWindow)
		{
			this.m_viewId = viewId;
			this.m_action = action;
			this.m_entity = entity;
			this.m_definitions = this.CalculateDefinitions();

			// CalculateDefinitions returns null when no direct profile matches, and an empty list
			// when every matching profile has no subdefinitions, so both cases are rejected.
			if (this.m_definitions is null || !this.m_definitions.Any())
			{
				throw new ArgumentException(tr._(@"No scanning profiles are configured for this directory view."));
			}
		}

		/// <summary>
		/// Initializes an instanc 'ScanToDirEntryHelperERP' that uses the specified profiles to upload scanned pages.
		/// The profiles must be either mixed-use or use the 'AddToExistingEntry' flag.
		/// </summary>
		/// <param name="profiles">The scanning profile to use when sending out scanned pages.</param>
		internal ViewUploader(ConnectionAddon addon, DocumentImportHelper helper, IEnumerable<ERPScanProfile> profiles, IHostingWindow parentWindow = null)
			: this(addon, helper, parentWindow)
		{
			// The list is copied once here so that later calls to CalculateDefinitions see a fixed
			// set of profiles; a null argument throws from ToList before the null check is
			// reached.
			this.m_profiles = profiles.ToList() ?? throw new ArgumentNullException();
			// Unlike the view constructor, an empty but non-null definition list is accepted here;
			// only a null result from CalculateDefinitions is rejected.
			this.m_definitions = this.CalculateDefinitions() ?? throw new ArgumentException(tr._(@"No scanning profiles are configured for this directory view."));
		}
		#endregion

		#region public events
		/// <inheritdoc/>
		public event EventHandler ImportStarted;

		/// <inheritdoc/>
		public event EventHandler ImportFinished;
		#endregion

		#region public properties
		/// <inheritdoc/>
		public bool UserSuppliesInstanceNames { get; private set; }

		/// <inheritdoc/>
		public bool OfferCreateVersion => false;

		/// <inheritdoc/>
		public bool OfferOcr => false;

		/// <inheritdoc/>
		public bool VersionReadOnly => false;

		/// <inheritdoc/>
		public bool OcrReadOnly => false;

		/// <inheritdoc/>
		public bool SingleDocumentOnly => false;

		/// <inheritdoc/>
		public Dictionary<string, string> NamePatternElements => [];

		/// <inheritdoc/>
		public IEnumerable<IScanDataDefinition> DataDefinitions => this.m_definitions;
		#endregion

		#region public methods
		/// <inheritdoc/>
		/// <outputsection>
		/// <boolvalue defaultTrue="Export to ERP directory entry completed successfully."
		/// defaultFalse="Export to ERP directory entry was not successful." />
		/// </outputsection>
		/// <remarks>This method is the last call in the export process before resetting the scanning add-on.
		/// It calls the <see cref="ImportFinished"/> event after calling the actual export method.</remarks>
		public bool PerformImport()
		{
			// The handler is copied into a local so that a subscriber removed between the null
			// check and the call cannot cause a null reference.
			EventHandler importStarted = this.ImportStarted;
			importStarted?.Invoke(this, EventArgs.Empty);
			try
			{
				return this.ExportScannedData();
			}
			finally
			{
				// ImportFinished is raised in a finally block, so listeners are told the import
				// has ended even when the export throws.
				EventHandler importFinished = this.ImportFinished;
				importFinished?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <inheritdoc/>
		public bool AbortImport()
		{
			try
			{
				// abort import by clearing all cached scanned pages
				this.m_importData = [];

				return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region private methods

		private bool ExportScannedData()
		{
			// With nothing collected the export counts as successful and no temporary file or
			// upload is started.
			if (this.m_importData?.Any() is not true)
			{
				return true;
			}

			string binary_file = Path.GetTempFileName();
			bool success = false;

			try
			{
				// create cookbook entities - 1 per exported 'ERPScanProfile'
				using (ResXImportFile resx_import = new())
				{
					foreach (ResXImportEntityCollection data_item in this.m_importData)
					{
						// Each collection gets its own fresh resource id, so two collections from
						// the same profile never collide inside one ResX file.
						string resid = Guid.NewGuid().ToString();
						resx_import.AddEntities(resid, [.. data_item.Entities], data_item.Data);
					}

					// provide everything to the ERP storing code
					resx_import.SaveTo(binary_file);
				}

				// The upload runs on the thread pool so that WaitWindow can keep the UI responsive
				// while it blocks until the task completes.
				Task<bool> task = Task.Run(async () =>
				{
					try
					{
						using FileStream resx_stream = new(@binary_file, FileMode.Open);
						Task<ResXImportResult[]> xresult_task = this.m_addon.ERPConnection.ImportEntities(resx_stream);
						ResXImportResult[] results = await xresult_task;
						bool suc = true;
						foreach (ResXImportResult result in results)
						{
							// The overall result is true only if every returned result is Success;
							// an empty result array counts as success.
							suc &= result.Type == RequestResultType.Success;
						}

						return suc;
					}
					catch (Exception e)
					{
						// uploading the ResX file failed - log exception and signal failed status
						Logging.WriteError(@"Uploading scan data to ERP failed.", ex: e);
						return false;
					}
				});

				WaitWindow.Show(tr._(@"Sending Pages"), task, this.m_parentWindow);
				// The task catches its own exceptions and returns false, so reading Result here
				// does not rethrow upload failures.
				success = task.Result;
			}
			finally
			{
				try
				{
					// The temporary file is deleted on every path, including failures, and a
					// failed delete never hides the export outcome.
					File.Delete(@binary_file);
				}
				catch
				{
					// Ignore exceptions during deletion of temp file
				}
			}

			// Collected pages are dropped after each attempt, successful or not, so a later
			// PerformImport never sends them twice.
			this.m_importData.Clear();

			return success;
		}

		/// <inheritdoc/>
		public bool GetTypedDataFromStream(IScanDataType entry)
		{
			// obtain export profile data dictionary
			ERPScanProfile scan_profile = null;
			List<IScanDataType> exported_items = this.m_helper?.GetExportedTypes(entry, out scan_profile)?.ToList();

			// early out: no data
			if (exported_items is null || scan_profile is null)
			{
				Logging.WriteError(@"Failed to fetch export data structure from profile!");
				return false;
			}

			// convert scanned data into binary PDF stream
			Dictionary<IScanDataType, byte[]> processed_items = [];
			try
			{
				foreach (IScanDataType item in exported_items)
				{
					// A single item without images rejects the whole entry; no partial ResX
					// collection is recorded.
					if (item.Images?.Any() is not true)
					{
						Logging.WriteError(@"Attempt to create PDF entry from data without images.");
						return false;
					}

					byte[] pdf_data = this.m_helper?.PdfCreator?.CreatePdf(item.Images);
					if (pdf_data is null)
					{
						Logging.WriteError(@"Failed to create PDF data.");
						return false;
					}

					// Add throws on a duplicate key, which the surrounding catch turns into a
					// false return.
					processed_items.Add(item, pdf_data);
				}
			}
			catch (Exception ex)
			{
				Logging.WriteError(@"Failed to process scan data for export.", ex:ex);
				return false;
			}

			// prepare .ResX import data
			ResXImportEntityCollection res_entry = new();
			ResXImportEntity main_record = null;
			ResXImportAction pdf_action = null;
			foreach (IScanDataType to_import_item in processed_items.Keys)
			{
				DirectScanConfig scan_info = to_import_item.AssignedType as DirectScanConfig;

				// create shared resx entity if needed
				if (main_record is null)
				{
					// All exported items of one scan share a single entity, so their PDFs end up
					// as actions on the same directory entry.
					main_record = new();

					// existing directory entry case
					if (this.m_entity is not null)
					{
						// copy action data into ResX structure
						main_record.CreateNewEntity = false;
						// When an action is present its dialog reference wins; otherwise the
						// profile's own reference is used.
						main_record.RefId = this.m_action?.DialogRef ?? scan_info.ScanConfig.ScanRef; // use explicitly defined 'ScanRef' for dynamic queries
						main_record.EntityId = this.m_entity.__Id;
					}
					else
					{
						// add missing general information to the resx entity
						main_record.RefId = scan_info.ScanConfig.ScanRef;
						main_record.CreateNewEntity = true;
					}

					res_entry.Entities.Add(main_record);
				}

				// create directory action as needed
				if (scan_info.ScanConfig.Field.DataType == ERPDataType.Document)
				{
					pdf_action = new ResXImportAssignDocumentAction()
					{
						FieldName = scan_info.ScanConfig.Field.FieldName,
						DefaultFileName = scan_info.ScanConfig.Field.DisplayName,
						DefaultFileNameExtension = this.m_helper?.DefaultExtension,
						DoOcR = scan_info.ScanConfig.DoOCR,
					};
				}
				else if (scan_info.ScanConfig.Field.DataType == ERPDataType.Directory)
				{
					pdf_action = new ResXImportAddDocumentToDirectoryAction()
					{
						FieldName = scan_info.ScanConfig.Field.FieldName,
						DefaultFileName = $@"{scan_info.ScanConfig.Field.DisplayName}{this.m_helper?.DefaultExtension}",
						DoOCR = scan_info.ScanConfig.DoOCR,
					};
				}

				// If the field type is neither Document nor Directory, the action from the
				// previous item, or null, is added again.
				main_record.Actions.Add(pdf_action);
				res_entry.Data.Add(pdf_action, processed_items[to_import_item]);
			}

			// run autofill block
			if (scan_profile.FieldAssignment?.Any() is true)
			{
				Dictionary<string, string> style_dictionary = null;
				// The style dictionary is always passed as null here.
				this.m_helper?.PdfExtractor?.ProcessFieldAssignments(main_record, scan_profile.FieldAssignment, style_dictionary);
			}

			// seal cookbook entry
			this.m_importData.Add(res_entry);

			return true;
		}

		/// <summary>
		/// Calculates the scanning profiles of this view scan helper instance.
		/// </summary>
		private List<IScanDataDefinition> CalculateDefinitions()
		{
			// get valid scan profiles
			IEnumerable<ERPScanProfile> profiles = null;

			// Explicitly supplied profiles bypass the view lookup and the AddToExistingEntry
			// filter; only the IsDirectProfile filter below still applies.
			if (this.m_profiles?.Any() is true)
			{
				profiles = this.m_profiles;
			}
			else if (this.m_viewId >= 0)
			{
				profiles = this.m_addon?.RootItem?.GetScanProfiles(this.m_viewId)
						.Where(a => a.AddToExistingEntry == (this.m_entity is not null));

			}
			else
			{
				profiles = this.m_addon?.RootItem?.GetAllScanProfiles
						.Where(a => a.AddToExistingEntry == (this.m_entity is not null));
			}

			profiles = profiles?.Where(a => a.IsDirectProfile);

			if (profiles is null || !profiles.Any())
			{
				return null;
			}

			// create to-ERP profiles
			List<IScanDataDefinition> profile_list = [];
			foreach (ERPScanProfile direct_profile in profiles)
			{
				DirectScanProfile scanProfile = new(direct_profile, true);
				// Profiles that add to an existing entry allow neither siblings nor single export,
				// because all pages go into the one entry.
				scanProfile.NoSameSibling = direct_profile.AddToExistingEntry;
				scanProfile.NoSiblings = direct_profile.AddToExistingEntry;
				scanProfile.AllowSingleExport = !direct_profile.AddToExistingEntry;

				// add sub-profile as needed
				if (scanProfile.Subdefinitions.Count() is 1)
				{
					IScanDataDefinition single = scanProfile.Subdefinitions.First();
					(single as DirectScanConfig)?.SetParamsToParent();
					profile_list.Add(single);
				}
				else if (scanProfile.Subdefinitions.Count() > 1)
				{
					profile_list.Add(scanProfile);
				}
			}

			return profile_list;
		}

		
		#endregion

		#region IDisposable

		/// <summary>
		/// Releases all resources allocated by this helper instance.
		/// </summary>
		public void Dispose()
		{
		}
		#endregion
	}
}

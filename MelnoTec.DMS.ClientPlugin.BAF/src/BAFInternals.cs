/*
 * Groups internal helpers for a client plugin. One reads a local ZIP export: it loads an XML index
 * and parses each ledger XML file it names into invoice IDs, and passes other metadata through
 * from a wrapped connect archive. A WPF presenter builds a configuration control and holds a
 * server entry lock while editing. There is also a lock-guarded batch base class, a static holder
 * for an IMelveVo plus an INI-based feature switch, a shell32 known-folder lookup, and an
 * HttpContent that streams a value as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF.Configuration;
using MelnoTec.DMS.ClientPlugin.BAF.DatevConnect;

/// <summary>
/// Puts the upload models under a "documents" JSON property; the setter accepts any list, null
/// included.
/// </summary>
internal sealed class DocumentContainer
{
	private List<DocumentUploadModel> documents = new List<DocumentUploadModel>();

	[JsonPropertyName("documents")]
	public List<DocumentUploadModel> Documents
	{
		get
		{
			return documents;
		}
		set
		{
			documents = value;
		}
	}
}
/// <summary>
/// Metadata comes from connectArchive and file contents from the ZIP. Ledger stays empty until Load
/// runs, and entry streams only work while the archive is undisposed.
/// </summary>
internal sealed class DatevArchive : IDatevExportArchive, IDisposable
{
	private ZipArchive archive;

	private DatevConnectArchive connectArchive;

	private List<LedgerEntry> ledger = new List<LedgerEntry>();

	public DatevArchive(DatevConnectArchive datevConnectArchive, string filePath)
	{
		connectArchive = datevConnectArchive;
		// OpenRead keeps the file open until Dispose and throws if the path is missing or is not a
		// ZIP.
		archive = ZipFile.OpenRead(filePath);
	}

	public string GetArchiveId()
	{
		return connectArchive.Id;
	}

	public void Dispose()
	{
		archive?.Dispose();
	}

	/// <summary>
	/// First throws InvalidOperationException if the index entry or any ledger entry it names is
	/// absent. A second Load call appends duplicate entries, because ledger is never cleared.
	/// </summary>
	public void Load()
	{
		ZipArchiveEntry indexEntry = archive.Entries.First((ZipArchiveEntry e) => e.Name == StringResolver.GetString(-1710208775));
		XmlDocument indexDocument = new XmlDocument();
		// A null resolver keeps loading from fetching external DTDs or entities named inside
		// archive content.
		indexDocument.XmlResolver = null;
		using (Stream indexStream = indexEntry.Open())
		{
			indexDocument.Load(indexStream);
		}
		XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(indexDocument.NameTable);
		// The index root's own namespace is bound to a prefix, so the XPath query matches whatever
		// default namespace the index declares.
		xmlNamespaceManager.AddNamespace(StringResolver.GetString(-1710208790), indexDocument.DocumentElement.NamespaceURI);
		xmlNamespaceManager.AddNamespace(StringResolver.GetString(-1710208931), StringResolver.GetString(-1710208937));
		foreach (XmlNode item in indexDocument.SelectNodes(StringResolver.GetString(-1710208985), xmlNamespaceManager))
		{
			// Entries match by Name, which excludes directories, so among same-named files in
			// different folders the first one wins.
			ZipArchiveEntry ledgerFileEntry = archive.Entries.First((ZipArchiveEntry e) => e.Name == item.InnerText);
			XmlDocument ledgerDocument = new XmlDocument();
			ledgerDocument.XmlResolver = null;
			using (Stream ledgerStream = ledgerFileEntry.Open())
			{
				ledgerDocument.Load(ledgerStream);
			}
			ledger.Add(LedgerEntry.Parse(ledgerDocument));
		}
	}

	public int ClientId => connectArchive.ClientId;

	public int ConsultantId => connectArchive.ConsultantId;

	public string BookingPeriod => connectArchive.BookingPeriod;

	public int LedgerAccountLength => connectArchive.LedgerAccountLength;

	public string Folder => connectArchive.Folder;

	public bool IsIncomingInvoice => connectArchive.IsIncomingInvoice;

	public IEnumerable<IExportLedger> Ledger => ledger;

	/// <summary>
	/// The query is deferred, so each enumeration yields fresh wrappers for every entry, including
	/// the index and ledger files.
	/// </summary>
	public IEnumerable<IDatevImportFile> GetFiles()
	{
		return from a in archive.Entries
			select new ImportFile(a);
	}

	/// <summary>
	/// The stream opens on first access and is then reused, so repeated reads share one position
	/// until Dispose closes it.
	/// </summary>
	private sealed class ImportFile : IDatevImportFile, IDisposable
	{
		private ZipArchiveEntry entry;

		private Stream content;

		public ImportFile(ZipArchiveEntry existing)
		{
			entry = existing;
		}

		public void Dispose()
		{
			content?.Dispose();
			entry = null;
		}

		public Stream FileContent
		{
			get
			{
				if (content == null)
				{
					content = entry.Open();
				}
				return content;
			}
		}

		public string FileName => entry.Name;

		public long FileSize => entry.Length;
	}

	private sealed class LedgerEntry : IExportLedger
	{
		private string internalInvoiceId;

		private string invoiceId;

		public string InternalInvoiceID => internalInvoiceId;

		public void SetInternalInvoiceId(string value)
		{
			internalInvoiceId = value;
		}

		public string InvoiceId => invoiceId;

		public void SetInvoiceId(string value)
		{
			invoiceId = value;
		}

		/// <summary>
		/// A missing node gives a null ID through the null-conditional access rather than throwing.
		/// </summary>
		public static LedgerEntry Parse(XmlDocument xml)
		{
			XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xml.NameTable);
			xmlNamespaceManager.AddNamespace(StringResolver.GetString(-1710208790), xml.DocumentElement.NamespaceURI);
			LedgerEntry entry = new LedgerEntry();
			entry.SetInvoiceId(xml.SelectSingleNode(StringResolver.GetString(-1710208798), xmlNamespaceManager)?.InnerText);
			entry.SetInternalInvoiceId(xml.SelectSingleNode(StringResolver.GetString(-1710208852), xmlNamespaceManager)?.InnerText);
			return entry;
		}
	}
}
/// <summary>
/// The lock ID is the application's Id. The acquire and release commands map to the private
/// methods, which keep at most one lock at a time.
/// </summary>
internal sealed class ConfigurationPresenter : ControlWrapperBase, IDisposable
{
	private ConfigTree configTree;

	private ConfApplication application;

	private ApplicationControlModel controlModel;

	private WeakReference<Control> controlReference;

	private EntryLock entryLock;

	public ConfigurationPresenter(ConfigTree tree, ConfApplication confApplication) : base(tree.GetConnectionAddon().BAFConnection)
	{
		configTree = tree;
		application = confApplication;
		LockId = confApplication.Id.ToString();
		SetAcquireLockCommand(new Action(AcquireLock));
		SetReleaseLockCommand(new Action(ReleaseLock));
	}

	/// <summary>
	/// Any earlier control is detached first. The new control is held only weakly, so the presenter
	/// does not keep it alive.
	/// </summary>
	public override FrameworkElement CreateControl()
	{
		DetachControl();
		controlModel = new ApplicationControlModel(configTree, application);
		controlModel.IsEditable = IsEditable;
		Control control = new ApplicationControl();
		control.DataContext = controlModel;
		controlReference = new WeakReference<Control>(control);
		return control;
	}

	/// <summary>
	/// The control loses its DataContext before the model detaches, so bindings stop reading a
	/// model that is being torn down.
	/// </summary>
	public override void DisposeControl()
	{
		DetachControl();
		controlModel?.Detach();
		base.DisposeControl();
	}

	private void DetachControl()
	{
		Control target = null;
		// The reference is cleared only when the control is still alive.
		if ((controlReference?.TryGetTarget(out target)).GetValueOrDefault())
		{
			target.DataContext = null;
			controlReference = null;
		}
	}

	public override bool IsEditable
	{
		set
		{
			base.IsEditable = value;
			if (controlModel != null)
			{
				// Reads the value back through the base getter, so the model mirrors whatever the
				// base stored.
				controlModel.IsEditable = IsEditable;
			}
		}
	}

	public override void Update()
	{
		if (application != null)
		{
			// Reloads the application by Id from the cache. If the cache no longer holds it, the
			// current object stays, so Update never sets application to null.
			application = configTree.GetConfCache().Applications.FirstOrDefault((ConfApplication a) => a.Id == application.Id) ?? application;
		}
		if (controlModel != null && application != null)
		{
			controlModel.Update(application);
		}
	}

	private void AcquireLock()
	{
		ReleaseLock();
		// ReleaseLock runs first, so repeated acquire calls never leave an older lock held.
		if (!string.IsNullOrEmpty(LockId))
		{
			entryLock = BAFConnection.CallSync(configTree.GetConnectionAddon().BAFConnection.AcquireLock, LockId, true);
		}
	}

	private void ReleaseLock()
	{
		if (entryLock != null)
		{
			entryLock.Release();
			entryLock = null;
		}
	}

	/// <summary>
	/// Only the lock is released here; the control's teardown goes through DisposeControl.
	/// </summary>
	public void Dispose()
	{
		ReleaseLock();
	}
}
/// <summary>
/// Subclasses choose batching in ProcessBatch, usually calling ProcessItems, which converts each
/// source item and passes it to HandleItem. Submit holds syncLock, so concurrent batches run one
/// after another.
/// </summary>
internal abstract class BatchProcessor<TSource, TItem> where TSource : class
{
	protected Func<TSource, TItem> converter;

	protected object syncLock = new object();

	public BatchProcessor(Func<TSource, TItem> itemConverter)
	{
		converter = itemConverter;
	}

	protected abstract void HandleItem(TItem item);

	protected abstract void ProcessBatch(IEnumerable<TSource> items);

	protected void ProcessItems(IEnumerable<TSource> source)
	{
		foreach (TSource item in source)
		{
			HandleItem(converter(item));
		}
	}

	public void Submit(IEnumerable<TSource> source)
	{
		lock (syncLock)
		{
			ProcessBatch(source);
		}
	}
}
/// <summary>
/// SetMelveVo must run before IsFeatureEnabled. Otherwise GetMelveVo returns null, and the
/// resulting exception is logged and read as false.
/// </summary>
internal static class MelveVoHolder
{
	private static IMelveVo melveVo;

	public static IMelveVo GetMelveVo()
	{
		return melveVo;
	}

	public static void SetMelveVo(IMelveVo value)
	{
		melveVo = value;
	}

	/// <summary>
	/// The resource under which the server keeps the add-on's own permission rules and lock.
	/// </summary>
	public static string AddonInstallId => MelnoTec.BAF.BAFGlobals.BAFRootResource;

	/// <summary>
	/// Returns true only if the INI file exists beside the executable path, has the section and
	/// key, and the value converts to true. Any exception along the way, such as a missing section,
	/// is logged and gives false.
	/// </summary>
	internal static bool IsFeatureEnabled()
	{
		try
		{
			string path = UtilityFunctions.PathFileCombine(GetMelveVo().GetExecutablePath(), StringResolver.GetString(-1710205716));
			if (File.Exists(path))
			{
				IniConfig iniConfig = new IniConfig(path);
				IniConfig.ConfigSection configSection = iniConfig.Sections[StringResolver.GetString(-1710205743)];
				if (configSection.HasValue(StringResolver.GetString(-1710206073)))
				{
					return UtilityFunctions.ToBool(configSection[StringResolver.GetString(-1710206073)].Value);
				}
			}
		}
		catch (Exception message)
		{
			Logging.WriteException(message);
			return false;
		}
		return false;
	}
}
internal sealed partial class KnownFolders
{
	/// <summary>
	/// PreserveSig false turns a failing HRESULT into a thrown exception. The LPWStr return is
	/// marshalled to a managed string.
	/// </summary>
	[DllImport("shell32", EntryPoint = "SHGetKnownFolderPath", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
	[return: MarshalAs(UnmanagedType.LPWStr)]
	private static extern string SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, int hToken);

	/// <summary>
	/// Kinds not listed here make GetFolderPath throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<SpecialFolderKind, Guid> folderIds = new Dictionary<SpecialFolderKind, Guid>
	{
		[SpecialFolderKind.Downloads] = new Guid(StringResolver.GetString(-1710204422)),
		[SpecialFolderKind.Documents] = new Guid(StringResolver.GetString(-1710204457)),
		[SpecialFolderKind.Desktop] = new Guid(StringResolver.GetString(-1710204512)),
		[SpecialFolderKind.Pictures] = new Guid(StringResolver.GetString(-1710204547)),
		[SpecialFolderKind.Music] = new Guid(StringResolver.GetString(-1710204586)),
		[SpecialFolderKind.Videos] = new Guid(StringResolver.GetString(-1710204637))
	};

	public static string GetFolderPath(SpecialFolderKind kind)
	{
		// Flags 0 and token 0 request the current user's folder with default behaviour.
		return SHGetKnownFolderPath(folderIds[kind], 0u, 0);
	}
}
/// <summary>
/// Serialises the value straight into the request stream instead of building an intermediate
/// string.
/// </summary>
internal sealed class JsonContent<T> : HttpContent
{
	private readonly T value;

	private JsonSerializerOptions options;

	public JsonContent(T value, JsonSerializerOptions options)
	{
		this.value = value;
		this.options = options;
		base.Headers.ContentType = new MediaTypeHeaderValue(StringResolver.GetString(-1710201602));
	}

	protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
	{
		return JsonSerializer.SerializeAsync(stream, value, options);
	}

	/// <summary>
	/// Reporting no known length leaves HttpClient to send the body without a precomputed
	/// Content-Length.
	/// </summary>
	protected override bool TryComputeLength(out long length)
	{
		length = -1L;
		return false;
	}
}

/*
 * View model for a dialog that prints barcodes for one scan profile on a chosen Windows printer,
 * followed by a pass-through column descriptor and a reference-column config model. The
 * constructors set the entity and an optional field name before calling Init, which filters the
 * profiles, selects the first one and fills the printer list. Selecting a profile rebuilds
 * ScanConfigs, the rows whose counts CanPrint checks and DoPrint sends to the printer. One
 * PrinterSettings instance is shared by SelectedPrinter, the native properties dialog and the
 * print call, so changes made in the dialog reach the print.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class PrintBarcodeModel : ViewModelBase
	{
		/// <summary>
		/// With fMode 0, DocumentPropertiesW returns the DEVMODE buffer size; with the buffer and
		/// prompt flags, it shows the driver dialog and writes the result to the output buffer.
		/// </summary>
		[DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesW", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, [MarshalAs(UnmanagedType.LPWStr)] string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

		/// <summary>
		/// GlobalLock, GlobalUnlock and GlobalFree manage the movable memory handle that
		/// PrinterSettings.GetHdevmode returns.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalLock(IntPtr hMem);

		[DllImport("kernel32.dll")]
		private static extern bool GlobalUnlock(IntPtr hMem);

		[DllImport("kernel32.dll")]
		private static extern bool GlobalFree(IntPtr hMem);

		/// <summary>
		/// Builds an Unchanged entity stub from the grid row, and the action's DialogRef serves
		/// both as ActionReference and as refId. No field filter applies, so FieldName stays null.
		/// </summary>
		public PrintBarcodeModel(ConnectionAddon addon,
			IEnumerable<ERPScanProfile> scanProfiles,
			ERPViewAction action,
			bool canEditCount,
			ERPViewEntity selectedObject)
		{
			if (selectedObject != null)
			{
				Entity = new ERPEntity()
				{
					ActionReference = action.DialogRef,
					Id = selectedObject.__Id,
					State = EntityState.Unchanged,
				};
			}

			Init(addon, scanProfiles, action.DialogRef, canEditCount);

		}

		/// <summary>
		/// Uses the given entity as it is. A non-empty fieldName narrows the profiles to those with
		/// an active config for that field, and it also limits the rows in UpdateScanConfigs.
		/// </summary>
		public PrintBarcodeModel(ConnectionAddon addon,
			IEnumerable<ERPScanProfile> scanProfiles,
			int refId,
			bool canEditCount,
			ERPEntity selectedObject,
			string fieldName)
		{
			if (selectedObject != null)
			{
				Entity = selectedObject;
			}

			this.FieldName = fieldName;

			// Wenn FieldName nicht leer ist, sollen nur ScanProfiles angezeigt werden, die für das Feld bestimmt sind
			if (!string.IsNullOrEmpty(this.FieldName))
			{
				// This Where is lazy and runs in Init's foreach, after FieldName has been
				// assigned.
				scanProfiles = scanProfiles.Where(sp => sp.Configs != null && sp.Configs.Any(c => c.Field.FieldName == this.FieldName && c.IsActive));
			}

			Init(addon, scanProfiles, refId, canEditCount);
		}

		private void Init(ConnectionAddon addon,
			IEnumerable<ERPScanProfile> scanProfiles,
			int refId,
			bool canEditCount)
		{
			Addon = addon;

			ScanProfiles = new ObservableCollection<ERPScanProfile>();

			this.CanEditCount = canEditCount;

			foreach (ERPScanProfile profile in scanProfiles)
			{
				// Relies on both constructors setting Entity before they call Init.
				if (profile.AddToExistingEntry && Entity == null)
				{
					// "Auf Datensatz buchen" nur anzeigen, wenn Datensatz gegeben
					continue;
				}

				// A profile with null Configs falls through to ?? true and is skipped. Example:
				// configs [active with regex, inactive without regex] make All true, so the
				// profile is skipped as well.
				if (profile.Configs?.All(a => !a.IsActive || !string.IsNullOrEmpty(a.BarcodeRegex)) ?? true)
				{
					// Nur Profile mit mindestens einer aktiven Scan Config ohne Regex anzeigen
					continue;
				}

				ScanProfiles.Add(profile);
			}
			
			Count = 1;

			// The setter calls UpdateScanConfigs, which reads FieldName. With no profiles this
			// stays null, ScanConfigs stays empty and CanPrint is false.
			SelectedProfile = ScanProfiles.FirstOrDefault();

			PrintCommand = new DelegateCommand(DoPrint, CanPrint);

			OpenPrinterSettingsCommand = new DelegateCommand(DoOpenPrinterSettings, CanOpenPrinterSettings);

			RefId = refId;

			SelectedPrinter = null;

			// Printers are sorted by name. The first one that reports IsDefaultPrinter is
			// selected; if none does, the first in sorted order is used. With no printers,
			// SelectedPrinter stays null and the settings command is disabled.
			foreach (string str in PrinterSettings.InstalledPrinters.OfType<string>().OrderBy(_ => _))
			{
				InstalledPrinters.Add(str);
				if (SelectedPrinter != null)
					continue;

				if (new PrinterSettings() { PrinterName = str }.IsDefaultPrinter)
					SelectedPrinter = str;
			}

			if (SelectedPrinter == null)
				SelectedPrinter = InstalledPrinters.FirstOrDefault<string>();
		}

		ConnectionAddon Addon { get; set; }

		string FieldName { get; set; }

		public ObservableCollection<ERPScanProfile> ScanProfiles { get; private set; }

		ERPEntity Entity { get; set; }

		int RefId { get; set; }

		public ObservableCollection<ScanConfigWithCount> ScanConfigs { get; } = new ObservableCollection<ScanConfigWithCount>();

		public DelegateCommand PrintCommand { get; private set; }

		public ERPScanProfile SelectedProfile
		{
			get { return GetValue<ERPScanProfile>(); }
			set
			{
				// The rows are rebuilt only when SetValue reports a changed value, so setting the
				// same profile again keeps any edited counts.
				if (SetValue(value))
					UpdateScanConfigs();
			}
		}

		/// <summary>
		/// Each active config of the selected profile that has no regex becomes a row with Count 1.
		/// When FieldName is set, only configs for that field are kept.
		/// </summary>
		private void UpdateScanConfigs()
		{
			ScanConfigs.Clear();

			if (SelectedProfile != null)
			{
				foreach(ERPScanConfig config in SelectedProfile.Configs.Where(a => a.IsActive && string.IsNullOrEmpty(a.BarcodeRegex)))
				{
					if ((!string.IsNullOrEmpty(FieldName)) && (config.Field.FieldName != FieldName))
						continue;

					this.ScanConfigs.Add(new ScanConfigWithCount()
					{
						Config = config,
						Count = 1,
					});
				}
			}
		}

		public decimal Count
		{
			get { return GetValue<decimal>(); }
			set { SetValue(value); }
		}

		public bool CanEditCount
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		public void DoPrint()
		{
			try
			{
				var waitStatus = new WaitWindowStatus();
				waitStatus.WaitMessage = tr._("Bitte warten Sie während die Barcodes gedruckt werden");

				var workerTask = Task.Run(() =>
				{
					IEnumerable<ScanConfigWithCount> scanConfigs;
					if(string.IsNullOrEmpty(this.FieldName))
					{
						// Without a field, the rows are copied to an array; with a field, the lazy
						// filter is enumerated again by the count reset and by Print.
						scanConfigs = ScanConfigs.ToArray();
					}
					else
					{
						scanConfigs = ScanConfigs.Where(sc => sc.Config.Field.FieldName == this.FieldName);
					}

					// Wird die Anzahl nicht editiert, soll Zahl 1 für jeden Barcode mitgegeben werden
					if (!CanEditCount)
					{
						foreach (var sc in scanConfigs)
						{
							sc.Count = 1;
						}
					}

					// m_printerSettings carries the selected printer name and any changes made in
					// the properties dialog.
					ScanProfileEx.Print(scanConfigs, SelectedProfile.AddToExistingEntry, RefId, m_printerSettings, waitStatus, Addon.ERPConnection, Entity);
				});

				WaitWindow.Show(waitStatus, workerTask, this.HelperService);

				CurrentWindowService.Close();
			}
			catch (Exception ex)
			{
				// Errors thrown before or by WaitWindow.Show are logged and shown, and the window
				// stays open because Close is skipped.
				Logging.WriteException(ex);
				HelperService.ShowMessage(tr._("Fehler beim Drucken: {0}", ex.Message));
			}
		}

		ISMEHelperService HelperService
		{
			get { return this.GetService<ISMEHelperService>(); }
		}

		ICurrentWindowService CurrentWindowService
		{
			get { return this.GetService<ICurrentWindowService>(); }
		}

		/// <summary>
		/// Needs a profile and at least one row with a positive count. Example: counts 0 and 2 give
		/// true, while all zeros give false.
		/// </summary>
		public bool CanPrint()
		{
			if (SelectedProfile == null)
				return false;

			return ScanConfigs.Any(a => a.Count > 0);
		}

		public bool ShowSingleCount => CanEditCount;

		public ObservableCollection<string> InstalledPrinters { get; } = new ObservableCollection<string>();

		/// <summary>
		/// Created by the field initializer before the constructor runs, so SelectedPrinter can
		/// write to it during Init.
		/// </summary>
		private PrinterSettings m_printerSettings = new PrinterSettings();

		public string SelectedPrinter
		{
			get { return GetValue<string>(); }
			set
			{
				// The printer name is copied only on a real change. Setting null in Init is not a
				// change, because the initial value is already null.
				if (SetValue(value))
				{
					m_printerSettings.PrinterName = value;
				}
			}
		}

		public DelegateCommand OpenPrinterSettingsCommand
		{
			get;
			private set;
		}

		private bool CanOpenPrinterSettings()
		{
			return !string.IsNullOrEmpty(SelectedPrinter);
		}

		private void DoOpenPrinterSettings()
		{
			try
			{
				// Passes the host window handle as the owner of the driver dialog. The settings
				// object is changed in place.
				ShowPrinterProperties(HelperService.Handle, ref m_printerSettings);
			}
			catch (Exception e)
			{
				Logging.WriteException(e);
				HelperService.ShowMessage(tr._("Fehler beim Anzeigen der Drucker Einstellungen: {0}", e.Message));
			}
		}

		/// <summary>
		/// Locks the current DEVMODE, asks for the required size, allocates an output buffer, then
		/// shows the driver dialog seeded from the input buffer. On confirmation the output is
		/// applied to both the printer settings and the default page settings. Both buffers are
		/// freed in finally whether the dialog was confirmed or not.
		/// </summary>
		private bool ShowPrinterProperties(IntPtr mainWindowPtr, ref PrinterSettings sett)
		{
			// These are the Win32 DM_ mode flags: input buffer given, output buffer wanted, and a
			// prompt for the user.
			const int DM_IN_BUFFER = (8);
			const int DM_OUT_BUFFER = (2);
			const int DM_IN_PROMPT = (4);
			int iFlg = DM_IN_BUFFER | DM_OUT_BUFFER | DM_IN_PROMPT;
			IntPtr hDev = default(IntPtr);
			IntPtr pDevOut = default(IntPtr);
			string prntType = sett.PrinterName;

			try
			{
				hDev = sett.GetHdevmode(sett.DefaultPageSettings);
				IntPtr pDevIn = GlobalLock(hDev);
				int bufferSize = DocumentProperties(mainWindowPtr, IntPtr.Zero, prntType, IntPtr.Zero, pDevIn, 0);
				pDevOut = Marshal.AllocHGlobal(bufferSize);
				int iRet = DocumentProperties(mainWindowPtr, IntPtr.Zero, prntType, pDevOut, pDevIn, iFlg);
				GlobalUnlock(hDev);
				// A return of 1 is IDOK; cancelling returns a different value, so the settings
				// stay unchanged.
				if (iRet == 1)
				{
					byte[] bufData = new byte[bufferSize];
					Marshal.Copy(pDevOut, bufData, 0, bufferSize);
					sett.SetHdevmode(pDevOut);
					// Page settings get the same DEVMODE, so paper and orientation choices also
					// apply to the default page settings.
					sett.DefaultPageSettings.SetHdevmode(pDevOut);

					return true;
				}
			}
			finally
			{
				GlobalFree(hDev);
				Marshal.FreeHGlobal(pDevOut);
			}
			return false;
		}
	}

	/// <summary>
	/// Immutable key, value and type triple, set only by the constructor.
	/// </summary>
	internal class PropertyInformation
	{
		public PropertyInformation(string key, string value, ERPConfigType type)
		{
			Key = key;
			Value = value;
			Type = type;
		}

		public string Key { get; private set; }
		public string Value { get; private set; }
		public ERPConfigType Type { get; private set; }
	}

	/// <summary>
	/// Forwards every IColumnInfo member to the wrapped column, except DataType and DisplayName,
	/// which can be overridden locally without changing the parent. VisibleColumn writes through to
	/// the parent.
	/// </summary>
	internal class ProxyColumnInfo : IColumnInfo
	{
		IColumnInfo parent;
		ERPDataType? dataType;
		string displayName;

		public ProxyColumnInfo(IColumnInfo parent)
		{
			this.parent = parent;
		}

		public bool AllowAutoFilter => this.parent.AllowAutoFilter;

		public Dictionary<string, string> Config => this.parent.Config;

		public DevExpress.Xpf.Grid.ColumnFilterMode ColumnFilterMode => this.parent.ColumnFilterMode;

		public bool AllowFindBySearchPanel => this.parent.AllowFindBySearchPanel;

		public bool IsInternal => this.parent.IsInternal;

		public string ColumnName => this.parent.ColumnName;

		public string Description => this.parent.Description;

		public ViewColumnState ColumnState => this.parent.ColumnState;

		public ERPDataType DataType
		{
			// The setter takes a non-nullable value, so once DataType is set it cannot fall back
			// to the parent again. DisplayName can fall back by being set to null.
			get => this.dataType ?? this.parent.DataType;
			set => this.dataType = value;
		}

		public string DisplayName
		{
			get => this.displayName ?? this.parent.DisplayName;
			set => this.displayName = value;
		}

		public ERPExpressionDateType ExpressionDateType => this.parent.ExpressionDateType;

		public ERPExpressionDisplayType ExpressionDisplayType => this.parent.ExpressionDisplayType;

		public string FieldName => this.parent.FieldName;

		public DevExpress.Xpf.Grid.FilterPopupMode FilterPopupMode => this.parent.FilterPopupMode;

		public string Mask => this.parent.Mask;

		public ERPStorageType StorageType => this.parent.StorageType;

		public bool VisibleColumn
		{
			get => this.parent.VisibleColumn;
			set => this.parent.VisibleColumn = value;
		}

		public bool IsAvailable => this.parent.IsAvailable;
	}

	/// <summary>
	/// Each attribute declares a config dialog entry with a label, a number and the property it
	/// binds.
	/// </summary>
	[SimpleConfigDialog(SettingsType.Boolean, "Pflichtfeld", 738, PropertyNames = new[] { nameof(Mandatory) })]
	[SimpleConfigDialog(SettingsType.Boolean, "Nicht duplizieren", 739, PropertyNames = new[] { nameof(Uncloneable) })]
	[SimpleConfigDialog(SettingsType.Boolean, "In eigener Datensatztransaktion bearbeiten", 737, PropertyNames = new[] { nameof(DirectEdit) })]
	[SimpleConfigDialog(SettingsType.TableRefExpression, "Standardwert", 736, PropertyNames = new[] { nameof(DefaultValueExpression) })]
	internal class RefColColumnConfigModel : ConfigModelBase
	{

		// Attribute arguments must be compile-time constants, so tr._ cannot run there; this array
		// passes the same labels through tr._.
		static readonly string[] _attributeTranslationMarking = new[]
		{
			tr._("Pflichtfeld"),
			tr._("Nicht duplizieren"),
			tr._("In eigener Datensatztransaktion bearbeiten"),
			tr._("Standardwert")
		};

		public RefColColumnConfigModel()
		{
			// Matches the default value true declared in DirectEdit's ConfigValue attribute.
			this.DirectEdit = true;
		}

		// A column counts as regular when it has no referenced interface id.
		public bool IsRegularColumn => !this.Column.ReferencedInterfaceId.HasValue;

		[ConfigValue("default_value_expression", ERPConfigType.String)]
		public string DefaultValueExpression
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		[ConfigValue("__direct_edit", ERPConfigType.Boolean, true)]
		public bool DirectEdit
		{
			get { return GetValue<bool>(); }
			set { SetValue(value); }
		}

		// Null when Parent is not a MgmtEditTableColumnModel.
		public ERPDataInfo ReferenceDataInfo => (this.Parent as MgmtEditTableColumnModel)?.ReferenceDataInfo;
	}
}

/*
 * View model for a chart window. It builds the toolbar the first time Buttons is read and keeps
 * the "All" and "Selected data" toggles in step with HasSelection and ShowSelection. It exports
 * the chart held in ChartControl to a JPEG or PDF file or to the clipboard. ChartControl is
 * assigned from outside when the window's data context changes, so exporting and copying do
 * nothing until a view has attached it. Any failure during an export is logged and shown as an
 * error message through HelperService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using MelnoTec.Common;
using MelnoTec.Common.WPF.Toolbar;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.Charts;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart.Models
	{
	/// <summary>
	/// Logik für <see cref="ChartWindowModel"/>
	/// </summary>
	internal class ChartWindowModel : ViewModelBase
		{
		#region field

		/// <summary>
		/// The toggle buttons are created inside Buttons and stay null until the toolbar is first
		/// read, which is why HasSelection and ShowSelection check them before use.
		/// </summary>
		private ButtonModel m_allData;
		private ButtonModel m_selectedData;
		private ObservableCollection<IToolbarItem> m_buttons;

		#endregion

		#region ctor

		public ChartWindowModel()
			{
			}

		#endregion

		#region Property

		/// <summary>
		/// Das Model
		/// </summary>
		public IChartModel Model
			{
			get { return GetValue<IChartModel>(); }
			set { SetValue(value); }
			}

		/// <summary>
		/// Der Helfer-Service
		/// </summary>
		public ISMEHelperService HelperService
			{
			get { return GetService<ISMEHelperService>(); }
			}

		public DevExpress.Xpf.Charts.ChartControl ChartControl { get; set; }

		/// <summary>
		/// Setting this enables or disables the "Selected data" button, but only when the value
		/// really changed and the toolbar already exists.
		/// </summary>
		public bool HasSelection
			{
			get { return GetValue<bool>(); }
			set
				{
				if (SetValue(value) && m_selectedData != null)
					{
					m_selectedData.IsEnabled = value;
					}
				}
			}

		/// <summary>
		/// While a selection exists, a changed value is mirrored onto both toggles as a pair, so
		/// one is checked and the other unchecked; with no selection the buttons are left as they
		/// are.
		/// </summary>
		public bool ShowSelection
			{
			get { return GetValue<bool>(); }
			set
				{
				if (SetValue(value) && HasSelection)
					{
					if (m_selectedData != null)
						{
						m_selectedData.IsChecked = value;
						}
					if (m_allData != null)
						{
						m_allData.IsChecked = !value;
						}
					}
				}
			}

		/// <summary>
		/// Die Buttons in der obere Leiste
		/// </summary>
		public ObservableCollection<IToolbarItem> Buttons
			{
			get
				{
				// The lock turns the null check and the build into one step, so concurrent readers
				// get a single set of buttons.
				lock (this)
					{
					if (m_buttons == null)
						{
						m_buttons = [];
						// Set while a handler pushes a value into ShowSelection. Example: clicking
						// "Selected data" sets the flag and ShowSelection to true, which unchecks
						// "All". The All handler sees the flag and passes the uncheck through
						// instead of reverting it, and its own ShowSelection = true is then no
						// change.
						bool defActitve = false;

						// Checked when there is no selection or the selection view is off.
						m_allData = new ButtonModel
							{
							Mode = DisplayMode.TextAndImage | DisplayMode.Vertical,
							Name = tr._("All"),
							IconName = "Showall",
							IsChecked = !HasSelection || !ShowSelection
							};
						m_allData.PropertyChanged += (_, e) =>
							{
							if (e.PropertyName == nameof(m_allData.IsChecked))
								{
								// Without a selection every toggle resets ShowSelection to false;
								// the buttons are not mirrored then, because the ShowSelection
								// setter requires HasSelection.
								if (!HasSelection)
									{
									ShowSelection = false;
									}
								else
									{
									// A user unchecking the active toggle directly is undone by
									// re-checking it; only an uncheck caused by ShowSelection
									// (flag set) is kept.
									if (m_allData.IsChecked == false && !defActitve)
										{
										m_allData.IsChecked = true;
										}
									else
										{
										defActitve = true;
										ShowSelection = !m_allData.IsChecked;
										defActitve = false;
										}
									}
								}
							};
						m_buttons.Add(m_allData);

						m_selectedData = new ButtonModel
							{
							Mode = DisplayMode.TextAndImage | DisplayMode.Vertical,
							Name = tr._("Selected data"),
							IconName = "Show",
							IsEnabled = HasSelection,
							IsChecked = HasSelection && ShowSelection
							};
						m_selectedData.PropertyChanged += (_, e) =>
							{
							if (e.PropertyName == nameof(m_selectedData.IsChecked))
								{
								if (!HasSelection)
									{
									ShowSelection = false;
									}
								else
									{
									if (m_selectedData.IsChecked == false && !defActitve)
										{
										m_selectedData.IsChecked = true;
										}
									else
										{
										defActitve = true;
										ShowSelection = m_selectedData.IsChecked;
										defActitve = false;
										}
									}
								}
							};
						m_buttons.Add(m_selectedData);

						m_buttons.Add(new ToolbarItemModel
							{
							IsSeparator = true,
							IsPermanent = true,
							IsVisible = true
							});

						// Both export entries ask for a target file and do not open it afterwards.
						List<ToolbarItemModel> subitems =
						[
							new ToolbarItemModel
							{
							Name = tr._("Image (*.jpeg)"),
							IsPermanent = true,
							IsVisible = true,
							Command = new DelegateCommand(() => PerformDiagramExport(DiagramExportType.JPG, true, false))
							},
							new ToolbarItemModel
							{
							Name = tr._("PDF document (*.pdf)"),
							IsPermanent = true,
							IsVisible = true,
							Command = new DelegateCommand(() => PerformDiagramExport(DiagramExportType.PDF, true, false))
							}
						];
						m_buttons.Add(new ToolbarItemModel
							{
							Name = tr._("Save as..."),
							IconName = "ActionSaveAs",
							IsPermanent = true,
							SubItems = subitems,
							IsVisible = true
							});
						m_buttons.Add(new ToolbarItemModel
							{
							Name = tr._("Copy to clipboard"),
							IconName = "ActionCopy",
							IsPermanent = true,
							IsVisible = true,
							Command = new DelegateCommand(CopyToClipboard)
							});

						ButtonModel btn;
						// If HelperService is null, the Close command does nothing.
						btn = GetFAButton(tr._("Close"),
							"ActionClose",
							() => HelperService?.CloseWindow());
						btn.AlignRight = true;
						m_buttons.Add(btn);
						}
					}
				return m_buttons;
				}
			}

		/// <summary>
		/// Builds a visible button whose command runs execute, optionally guarded by canExecute.
		/// </summary>
		private ButtonModel GetFAButton(string text, string image, Action execute, Func<bool>? canExecute = null)
			{
			return new ButtonModel
				{
				IntName = null,
				Name = text,
				IconName = image,
				IsVisible = true,
				Command = new DelegateCommand(execute, canExecute)
				};
			}

		#endregion

		#region method

		/// <summary>
		/// Methode zum Exportieren des Diagramms.
		/// </summary>
		/// <param name="type">Typ des Diagramms</param>
		/// <param name="askForFile">True, wenn ein Dateipfad via Speichern-Dialog abgefragt werden soll</param>
		/// <param name="openFile">True, wenn das Dokument angezeigt werden soll, nachdem es erstellt wurde (nur wenn <paramref name="askForFile"/> false ist)</param>
		private void PerformDiagramExport(DiagramExportType type, bool askForFile, bool openFile)
			{
			// Without an attached chart there is nothing to export.
			if (ChartControl == null)
				{
				return;
				}

			try
				{
				string filePath;
				if (askForFile)
					{
					// The file filter depends on the export type; any other type gets an empty
					// filter.
					var saveFileDialog = new Microsoft.Win32.SaveFileDialog
						{
						Filter = type switch
							{
							DiagramExportType.JPG => tr._("Image") + "|*.jpg;*.jpeg",
							DiagramExportType.PDF => tr._("PDF document (*.pdf)") + "|*.pdf",
							_ => string.Empty,
							},
						};

					// Cancelling or closing the dialog (false or null) ends the export without
					// writing anything.
					if (saveFileDialog.ShowDialog() != true)
						{
						return;
						}

					filePath = saveFileDialog.FileName;
					}
				else
					{
					string fileFormat = type switch
						{
						DiagramExportType.JPG => ".jpg",
						DiagramExportType.PDF => ".pdf",
						_ => ".jpg",
						};

					// create temp file path
					string tempFilename; int tries = 0; // tries just to safeguard against the infinite loop
					// Builds a name from a random number padded to five digits, e.g. 42 gives
					// erp_temp_00042.jpg, and retries while such a file exists. After 10000 tries
					// the last name is used even if that file exists.
					do
						{
						tempFilename = "erp_temp_" + string.Format("{0:D5}", new Random().Next(0, 65535)) + fileFormat;
						++tries;
						}
					while (File.Exists(Path.GetTempPath() + tempFilename) && (tries < 10000)); // don't overwrite existing files
					filePath = Path.GetTempPath() + tempFilename;
					// ask dms to delete the image after it's closed
					Helper.MelveVo.AddTempFile(filePath);
					}

				// For a type other than JPG or PDF nothing is written, although a temp path may
				// already have been registered.
				switch (type)
					{
					case DiagramExportType.JPG:
						ImageExportOptions imageOptions = new ImageExportOptions();
						imageOptions.Format = DevExpress.Drawing.DXImageFormat.Jpeg;
						ChartControl.ExportToImage(filePath, imageOptions);
						break;
					case DiagramExportType.PDF:
						ChartControl.ExportToPdf(filePath);
						break;
					}

				if (openFile)
					{
					Process.Start(filePath);
					}
				}
			catch (Exception ex)
				{
				// Failures in the dialog, the export or opening the file are logged and shown in a
				// message box instead of being passed on.
				Logging.WriteException(ex);
				HelperService.ShowMessage(ex.Message, tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
				}
			}

		/// <summary>
		/// Methode zum Exportieren des Diagramms in die Zwischenablage.
		/// </summary>
		private void CopyToClipboard()
			{
			if (ChartControl == null)
				{
				return;
				}

			// The stream holds the exported image only for this call and is closed in finally,
			// whether the copy worked or not.
			System.IO.MemoryStream stream = new();

			try
				{
				// export to Image
				ChartControl.ExportToImage(stream);
				// Rewind so that Image.FromStream reads from the start of what ExportToImage
				// wrote.
				stream.Position = 0;
				// set image in clipboard
				System.Windows.Forms.Clipboard.SetImage(System.Drawing.Image.FromStream(stream));
				}
			catch (Exception ex)
				{
				Logging.WriteException(ex);
				HelperService.ShowMessage(ex.Message, tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
				}
			finally
				{
				// dispose stream
				stream.Close();
				stream.Dispose();
				}
			}

		#endregion
		}
	}

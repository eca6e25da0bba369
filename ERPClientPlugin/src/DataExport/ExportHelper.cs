/*
 * Runs configured data exports for ERP view entities and reads or writes entity field values for
 * exporters. DoExport starts RunExport on a background task while a wait window shows its status.
 * RunExport locks the entities, loads their export sets, builds the exporter from the action's
 * export type and wraps the entities in an edit model. When the exporter asks for it, SaveEntities
 * writes the results back and the view's data source is reloaded. The extension methods look up
 * entity properties by field name, and GetValue converts stored text into typed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using MelnoTec.SME.GUI;
using System.Globalization;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport
{
	internal static class ExportHelper
	{
		#region Fields

		/// <summary>
		/// The DMS field an export writes its export date to.
		/// </summary>
		public const string EXPORTED_AT_FIELD = "WF_ARCHIVE_DATE";

		/// <summary>
		/// Culture used by the fallback parsing in GetValue when JSON deserialization of a stored
		/// value fails.
		/// </summary>
		private static CultureInfo parseCulture = CultureInfo.GetCultureInfo(w.bcm(-643512451));

		#endregion Fields

		#region Methods

		/// <summary>
		/// Returns success plus an error text; a false result with empty text gets no message from
		/// DoExport. Missing export sets or an unknown exporter type are thrown, not returned.
		/// </summary>
		private static async Task<Tuple<bool, string>> RunExport(ERPView view, ERPViewAction action, int[] entityIds, IExportModel model, WaitWindowStatus status)
		{
			// The lock service lives to the end of the method, so the entities stay locked through
			// export and save.
			using var lockService = new ERPLockDictionary(model.Addon);
			lockService.AcquireLock(action.DialogRef, model.SourceId, entityIds);

			string error = string.Empty;

			var exportSets = await model.Addon.ERPConnection.GetExtendedExportEntities(action.DialogRef, entityIds);

			if (exportSets?.MainSet == null)
			{
				throw new Exception(tr._(w.bcm(-643532158)));
			}

			var exportDef = ExportTypeDefinition.GetExportTypeDefinition(action.ExportConfig.ExportTypeId);
			if (exportDef == null)
			{
				throw new Exception(tr._(w.bcm(-643532204)));
			}
			var exporter = Activator.CreateInstance(exportDef.ExporterType) as IERPDataExporter;
			if (exporter == null)
			{
				throw new Exception(tr._(w.bcm(-643532204)));
			}

			exporter.Action = action;
			exporter.View = view;
			exporter.Addon = model.Addon;
			exporter.HelperService = model.HelperService;
			exporter.ExportEntitiesSets = exportSets;
			exporter.WindowStatus = status;

			// The edit model gets the same lock service that locked the entities, and is disposed
			// together with it when the method returns.
			using var entityModel = new EntityEditModel(
				model.Addon,
				model.HelperService.ThreadDispatcher,
				lockService,
				false,
				exportSets.MainSet.ERPEntities,
				model.GetEntityContainer(action),
				null,
				exportSets.MainSet.Dialog,
				false,
				true,
				exporter.NeedsScriptContext
			);

			// The exporter fills error through its out parameter, and that text is what a failed
			// export returns.
			if (exporter.DoExport(entityModel, out error))
			{
				if (exporter.ShouldSave)
				{
					try
					{
						await SaveEntities(status, model.Addon, action, entityModel.GetCurrentEntities(true), exportSets.MainSet.Dialog);
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
						error = ex.Message;
						// The save error text is joined with a translated suffix before the
						// failure is returned, and in that case the data source is not reloaded.
						error += w.bcm(-643500383) + tr._(w.bcm(-643532238));
						return new Tuple<bool, string>(false, error);
					}
					// RunExport runs inside Task.Run, so the reload is sent to the UI dispatcher
					// instead of being run on the worker thread.
					model.HelperService.ThreadDispatcher.BeginInvoke(new Action(() => model.ReloadDataSource()));
				}
				return new Tuple<bool, string>(true, error);
			}
			return new Tuple<bool, string>(false, error);
		}

		/// <summary>
		/// Maps each view entity to its __Id and forwards to the overload below.
		/// </summary>
		public static void DoExport(IParentWindow pwin, ERPView view, ERPViewAction action, IEnumerable<ERPViewEntity> entities, IExportModel model)
		{
			DoExport(pwin, view, action, entities.Select(a => a.__Id).ToArray(), model);
		}

		public static void DoExport(IParentWindow pwin, ERPView view, ERPViewAction action, int[] entityIds, IExportModel model)
		{
			try
			{
				var status = new WaitWindowStatus
				{
					WaitMessage = tr._(w.bcm(-643531848))
				};

				var ok = false;
				var error = string.Empty;

				// ok and error are assigned inside the task and read after WaitWindow.Show
				// returns, so the message check below sees what the task stored by then.
				var doneTask = Task.Run(async () =>
				{
					var res = await RunExport(view, action, entityIds, model, status);
					ok = res.Item1;
					error = res.Item2;
				});

				// Without a helper service the wait window is bound to the parent window instead.
				if (model.HelperService != null)
				{
					WaitWindow.Show(status, doneTask, model.HelperService);
				}
				else
				{
					Logging.WriteDebug(w.bcm(-643531884));
					WaitWindow.Show(status, doneTask, pwin.ToIWindow());
				}

				if (!ok && !string.IsNullOrEmpty(error))
				{
					Logging.WriteError(error);
					MessageBoxServiceExtensions.ShowMessage(model.HelperService, tr._(w.bcm(-643531952), error), tr._(w.bcm(-643500375)), MessageButton.OK, MessageIcon.Error);
				}

			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				MessageBoxServiceExtensions.ShowMessage(model.HelperService, tr._(w.bcm(-643531952), ex.Message), tr._(w.bcm(-643500375)), MessageButton.OK, MessageIcon.Error);
			}
		}

		private static async Task SaveEntities(WaitWindowStatus status, ConnectionAddon addOn, ERPViewAction action, ERPEntity[] entities, ERPDialogConfig erpDialog)
		{
			status.WaitMessage = tr._(w.bcm(-643531814));

			// With a post operation every entity is saved, unchanged ones included.
			if (action?.ExportConfig?.HasPostOperation ?? false)
			{
				await addOn.ERPConnection.SaveEntities(action.DialogRef, entities.ToArray());
				return;
			}

			// Otherwise only entities whose State is not Unchanged are sent, and no save call is
			// made when none changed.
			var list = entities.Where(a => a.State != EntityState.Unchanged).ToArray();
			if (list.Any())
			{
				await addOn.ERPConnection.SaveEntities(action.DialogRef, list);
			}
		}

		/// <summary>
		/// Returns the matching property object itself, not its value, or null when no field
		/// matches.
		/// </summary>
		public static object GetProperty(this ERPExportEntity entity, string fieldName)
		{
			return entity.Properties.FirstOrDefault(a => a.FieldName == fieldName);
		}

		/// <summary>
		/// An empty field name does nothing; a missing field throws, and a field whose property
		/// type is not ERPEntityProperty&lt;T&gt; is left as it is.
		/// </summary>
		public static void SetValue<T>(this ERPEntity entity, string fieldName, T value)
		{
			if (string.IsNullOrEmpty(fieldName))
				return;

			var prop = entity.GetProperties(fieldName).FirstOrDefault();
			if (prop != null && prop is ERPEntityProperty<T>)
			{
				(prop as ERPEntityProperty<T>).Value = value;
			}
			else if (prop == null)
			{
				throw new Exception(tr._(w.bcm(-643531981), fieldName));
			}
		}

		public static string GetStringValue(this ERPExportEntity entity, string fieldName, bool toNullIfEmpty = false)
		{
			var val = entity.Properties.FirstOrDefault(a => a.FieldName == fieldName)?.Value;

			// With toNullIfEmpty, "" becomes null, so GetValue treats it like a missing field and
			// returns default.
			if (toNullIfEmpty && val == string.Empty)
			{
				return null;
			}

			return val;
		}

		public static ERPExportEntity[] GetEntityValues(this ERPExportEntity entity, string fieldName)
		{
			return entity.Properties.FirstOrDefault(a => a.FieldName == fieldName)?.Entities;
		}

		/// <summary>
		/// A missing field gives default(T). For example, stored text 42 with T int? deserializes
		/// as JSON to 42. If JSON fails, only the nullable types listed below are tried with
		/// parseCulture, and bool? goes through UtilityFunctions.ToBool. Any other type, or a
		/// failed parse, is logged and then thrown with the value and field name.
		/// </summary>
		public static T GetValue<T>(this ERPExportEntity entity, string fieldName)
		{
			var val = GetStringValue(entity, fieldName);
			if (val != null)
			{
				try
				{
					// kann bis hierher noch nicht ohne weiteres in anderen datentypen zurück gewandelt werden
					return JsonConvert.DeserializeObject<T>(val);
				}
				catch (Exception e)
				{
					try
					{
						if (typeof(T) == typeof(DateTime?))
						{
							if (DateTime.TryParse(val, parseCulture, DateTimeStyles.None, out var date))
							{
								return (T)(object)date;
							}
						}
						else if (typeof(T) == typeof(double?))
						{
							if (double.TryParse(val, NumberStyles.Any, parseCulture, out var dbl))
							{
								return (T)(object)dbl;
							}
						}
						else if (typeof(T) == typeof(uint?))
						{
							if (uint.TryParse(val, NumberStyles.Any, parseCulture, out var num))
							{
								return (T)(object)num;
							}
						}
						else if (typeof(T) == typeof(int?))
						{
							if (int.TryParse(val, NumberStyles.Any, parseCulture, out var num))
							{
								return (T)(object)num;
							}
						}
						else if (typeof(T) == typeof(decimal?))
						{
							if (decimal.TryParse(val, NumberStyles.Any, parseCulture, out var num))
							{
								return (T)(object)num;
							}
						}
						else if (typeof(T) == typeof(byte?))
						{
							if (byte.TryParse(val, NumberStyles.Any, parseCulture, out var num))
							{
								return (T)(object)num;
							}
						}
						else if (typeof(T) == typeof(bool?))
						{
							return (T)(object)UtilityFunctions.ToBool(val);
						}

						Logging.WriteException(e);
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
					}

					throw new Exception(tr._(w.bcm(-643532024), val, fieldName));
				}
			}
			else
			{
				return default;
			}
		}

		#endregion Methods
	}
}

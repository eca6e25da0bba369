/*
 * Base class for ERP data exporters. The host assigns the addon, the view action with its export
 * configuration, the view, the entity sets, the helper service and the wait status through public
 * setters, and subclasses read them through protected getters inside DoExport. SetExportedDate
 * writes the current time into the column mapped to the subclass's ExportedAtField.
 * CheckExportedOrArchived uses that same column to ask the user, on the UI thread, whether to
 * export again.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using System;
using IHelperService = MelnoTec.Common.WPF.IHelperService;
using System.Linq;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.Common.WPF.Models;
using MelnoTec.SME.GUI;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport
{
    internal abstract class BaseExporter : IERPDataExporter
    {
        private ConnectionAddon _addon;
        private ERPViewAction _action;
        private ERPView _view;
        private ExportEntitiesSets _exportEntitiesSets;
        private ISMEHelperService _helperService;
        private WaitWindowStatus _windowStatus;
        /// <summary>
        /// Name of the entry in Action.ExportConfig.Fields whose TableColumnName holds the export
        /// time. Both SetExportedDate overloads and CheckExportedOrArchived look the field up by
        /// this name.
        /// </summary>
        protected abstract string ExportedAtField { get; }

        protected enum TrimMode
        {
            TrimBegin,
            TrimEnd
        }

        public ConnectionAddon Addon
        {
            protected get { return _addon; }
            set { _addon = value; }
        }

        public ERPViewAction Action
        {
            protected get { return _action; }
            set { _action = value; }
        }

        public ERPView View
        {
            protected get { return _view; }
            set { _view = value; }
        }

        /// <summary>
        /// Scopes the key by the current connection URI and view id. A missing addon, connection,
        /// URI or view passes null for that part instead of throwing.
        /// </summary>
        protected string GetStringSetting(string key)
        {
            return ConfigHelper.GetConfigurationFallback(Addon?.Connection?.URI?.ToString(), View?.Id, key);
        }

        protected void SaveStringSetting(string key, string value)
        {
            ConfigHelper.SetConfigurationFallback(Addon?.Connection?.URI?.ToString(), View?.Id, key, value);
        }

        public virtual bool NeedsScriptContext
        {
            get { return false; }
        }

        public virtual bool ShouldSave
        {
            get { return true; }
        }

        /// <summary>
        /// Both arrays come from the main set and are null when no sets or no main set are
        /// assigned.
        /// </summary>
        protected ERPExportEntity[] ExportEntities { get { return ExportEntitiesSets?.MainSet?.Entities; } }

        public ExportEntitiesSets ExportEntitiesSets
        {
            protected get { return _exportEntitiesSets; }
            set { _exportEntitiesSets = value; }
        }

        protected ERPEntity[] ERPEntities { get { return ExportEntitiesSets?.MainSet?.ERPEntities; } }

        public ISMEHelperService HelperService
        {
            protected get { return _helperService; }
            set { _helperService = value; }
        }

        public WaitWindowStatus WindowStatus
        {
            protected get { return _windowStatus; }
            set { _windowStatus = value; }
        }

        public abstract bool DoExport(EntityEditModel editModel, out string message);

        /// <summary>
        /// Writes DateTime.Now into the edit-model property bound to the exported-at column and
        /// returns true. Otherwise it returns false with a translated reason in message, checking
        /// in this order: read-only entity, unknown field, unmapped column, missing primitive
        /// property, read-only column.
        /// </summary>
        protected bool SetExportedDate(EntityEditModel editModel, out string message, bool opt = false)
        {
            var field = Action.ExportConfig.Fields.FirstOrDefault(a => a.Name == ExportedAtField);

            message = null;

            // With opt set, a missing field or column is not an error: the method returns true at
            // once, before the read-only check, and writes nothing.
            if (opt)
            {
                if (field?.TableColumnName == null)
                {
                    return true;
                }
            }
            if (editModel.IsReadOnly)
            {
                message = tr._("Entity is read only.");
                return false;
            }
            if (field == null)
            {
                message = tr._("There is no field {0} available on the entity type of the view.",
                    ExportedAtField);
                return false;
            }
            if (field.TableColumnName == null)
            {
                message = tr._("There is no column for the entity property {0}.", ExportedAtField);
                return false;
            }
            var date = DateTime.Now;
            // The property is matched by column name, and only an IPrimitiveProperty can take the
            // date; any other or missing property fails.
            var prop = editModel.FieldList.FirstOrDefault(a => a.FieldName == field.TableColumnName);
            if (!(prop is IPrimitiveProperty pVal))
            {
                message = tr._("There is no property in the entity edit view model for the column {0}.",
                    field.TableColumnName);
                return false;
            }
            // A read-only column blocks the write only while EntityArchived is false.
            if (!editModel.EntityArchived && prop.IsReadOnly)
            {
                message = tr._("The column {0} is configured as read only.", field.TableColumnName);
                return false;
            }
            // When IsArchived is true and the column is read-only on the server, the value is left
            // unchanged but true is still returned with message null.
            if (!editModel.IsArchived || !prop.IsReadOnlyServer)
            {
                pVal.SetPropertyValue(date);
            }
            return true;
        }

        /// <summary>
        /// Multi-entity variant that sets one shared timestamp on each value container whose entity
        /// id is in entityIds. The opt and field checks match the other overload, but there is no
        /// archived exemption.
        /// </summary>
        protected bool SetExportedDate(EntityEditModel editModel, System.Collections.Generic.IEnumerable<int> entityIds, out string message, bool opt = false)
        {
            message = null;
            var field = Action.ExportConfig.Fields.FirstOrDefault(a => a.Name == ExportedAtField);

            if (opt)
            {
                if (field?.TableColumnName == null)
                {
                    return true;
                }
            }
            if (editModel.IsReadOnly)
            {
                message = tr._("Entity is read only.");
                return false;
            }
            if (field == null)
            {
                message = tr._("There is no field {0} available on the entity type of the view.",
                    ExportedAtField);
                return false;
            }
            if (field.TableColumnName == null)
            {
                message = tr._("There is no column for the entity property {0}.", ExportedAtField);
                return false;
            }
            var date = DateTime.Now;
            // The first container that lacks the column, has a read-only value or has a
            // non-primitive value stops the loop with false, and dates already set on earlier
            // containers stay. If no container matches entityIds, the method writes nothing and
            // returns true.
            foreach (var valueContainer in editModel.FieldList.Values.Where(a => entityIds.Contains(a.Entity.Id)))
            {
                if (valueContainer.Values.TryGetValue(field.TableColumnName, out var valueModelBase))
                {
                    if (valueModelBase.IsReadOnly)
                    {
                        message = tr._("The column {0} is configured as read only.", field.TableColumnName);
                        return false;
                    }
                    if (!(valueModelBase is IPrimitiveValue value))
                    {
                        message = tr._("There is no property in the entity edit view model for the column {0}.",
                        field.TableColumnName);
                        return false;
                    }
                    value.SetPropertyValue(date);
                }
                else
                {
                    message = tr._("There is no property in the entity edit view model for the column {0}.",
                        field.TableColumnName);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null, empty or short-enough strings come back unchanged. For "ABCDEFG" and 4, TrimBegin
        /// gives Substring(3, 4) = "DEFG" and TrimEnd gives "ABCD".
        /// </summary>
        protected string TrimString(string str, int maxLength, TrimMode mode)
        {
            if (!string.IsNullOrEmpty(str) && str.Length > maxLength)
            {
                if (mode == TrimMode.TrimBegin)
                {
                    return str.Substring(str.Length - maxLength, maxLength);
                }
                return str.Substring(0, maxLength);
            }
            return str;
        }

        protected bool CheckExportedOrArchived(EntityEditModel editModel)
        {
            var exportedArchived = false;
            var exported = false;
            var message = string.Empty;
            if (editModel != null)
            {
                // Archived means some entity has an expiration date and the property for the
                // exported-at column is read-only on the server. A null edit model, missing field
                // or missing property counts as not archived.
                if (editModel.Entities.Any(a => a.ExpirationDate.HasValue))
                {
                    var field = Action.ExportConfig.Fields.FirstOrDefault(a => a.Name == ExportedAtField);
                    if (!string.IsNullOrEmpty(field?.TableColumnName))
                    {
                        exportedArchived =
                            editModel.FieldList.FirstOrDefault(a => a.FieldName == field.TableColumnName)
                                ?.IsReadOnlyServer ?? false;
                    }
                }
            }
            // Exported is true when any entity in the main export set already has a value in the
            // exported-at field, regardless of the edit model.
            exported = ExportEntities.Any(a => ExportHelper.GetValue<DateTime?>(a, ExportedAtField).HasValue);
            if (exportedArchived && exported)
            {
                // The three warnings are exclusive and chosen in this order. tr.P_ picks singular
                // or plural text by the export entity count; for example, 3 entities give the
                // plural with {0} = 3.
                message = tr.P_("The entity was exported before and it is archived on the server." +
                                        "\nAre you sure you want to continue the export?", "The {0} entities were exported before and they are archived on the server." +
                                        "\nAre you sure you want to continue the export?", ExportEntities.Count());
            }
            else if (exportedArchived)
            {
                message = tr.P_("The entity is archived on the server." +
                                        "\nDo you want to continue the export?", "The {0} entities are archived on the server." +
                                        "\nDo you want to continue the export?", ExportEntities.Count());
            }
            else if (exported)
            {
                message = tr.P_("The entity, that you trying to export, was already exported." +
                                        "\nDo you want to export it again?", "The {0} entities, that you trying to export, were already exported." +
                                        "\nDo you want to export them again?", ExportEntities.Count());
            }

            if (!string.IsNullOrEmpty(message))
            {
                var proceed = false;
                // Invoke shows the dialog on the UI thread and blocks until the user answers, so
                // proceed is set before it is returned. The default button is No, and only Yes
                // continues.
                HelperService.ThreadDispatcher.Invoke(() =>
                {
                    proceed =
                    HelperService.ShowMessage(message,
                        tr._("Warning"), MessageButton.YesNo, MessageIcon.Question, MessageResult.No) ==
                    MessageResult.Yes;
                });
                return proceed;
            }
            return true;
        }
    }
}

/*
 * Builds, for one view, the list of actions that a mail or document link can target, and the
 * fields each action exposes. GetViewActions picks the view's edit, create and confirmed custom
 * actions and resolves each to a dialog or a table. AddTable and AddDialog then pass the fields
 * into AddFields, which filters and deduplicates them into OfficeFieldInfo entries. For reference
 * fields, GetTableColumns and GetTableWrapper look up the referenced table in the element cache to
 * offer lookup columns. Nothing is shared between calls, and each action gets its own field list.
 */
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.ERP.Util;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    /// <summary>
    /// One selectable action: the name shown to the user, the action name that identifies it, and
    /// the fields offered for mapping.
    /// </summary>
    public class OfficeActionDescription
    {
        public OfficeActionDescription()
        {
        }

        public string DisplayName { get; set; }

        internal OfficeFieldInfo[] MailFields { get; set; }

        internal string ActionName { get; set; }

        /// <summary>
        /// Returns an empty list when view is null or has no SendMail action. Otherwise it returns
        /// one entry per qualifying action, with edit and create actions ahead of confirmed custom
        /// actions. allowReferenceFields is passed unchanged down to AddFields.
        /// </summary>
        internal static IList<OfficeActionDescription> GetViewActions(MgmtCache elementCache, MgmtView view, bool allowReferenceFields)
        {
            List<OfficeActionDescription> list = new List<OfficeActionDescription>();
            if (view != null)
            {
                // A view without any SendMail action yields no actions, even if it has edit or
                // create actions.
                if (!view.Actions.Any(a => a.ActionType == ERPActionType.SendMail))
                {
                    return list;
                }

                foreach (MgmtViewAction mgmtViewAction in view.Actions.Where(a => a.ActionType == ERPActionType.Edit || a.ActionType == ERPActionType.Create))
                {
                    List<OfficeFieldInfo> fields = new List<OfficeFieldInfo>();
                    // An action without a dialog exposes the view's own table fields, and one with
                    // a dialog exposes that dialog's fields. An unknown dialog id makes
                    // FirstOrDefault return null, AddDialog then adds nothing, and the action is
                    // still listed with an empty field array.
                    if (!mgmtViewAction.DialogId.HasValue)
                    {
                        AddTable(fields, view.GetTable(elementCache), elementCache, true, allowReferenceFields);
                    }
                    else
                    {
                        AddDialog(fields, elementCache.GetDialogs(mgmtViewAction.DialogId.Value).FirstOrDefault(), true, elementCache, allowReferenceFields);
                    }
                    list.Add(new OfficeActionDescription
                    {
                        DisplayName = mgmtViewAction.DisplayName,
                        MailFields = fields.ToArray(),
                        ActionName = mgmtViewAction.ActionName
                    });
                }
                foreach (MgmtViewAction customAction in from a in view.Actions
                                                           where a.ActionType == ERPActionType.CustomActionWithConfirmation
                                                           select a)
                {
                    // The action parameter must match a column name of the view's table. If no
                    // column matches, the custom action is left out entirely.
                    MgmtFieldWrapperBase mgmtFieldWrapperBase = view.GetTable(elementCache).Fields.FirstOrDefault((MgmtFieldWrapperBase a) => a.ColumnName == customAction.ActionParameter);
                    if (mgmtFieldWrapperBase != null)
                    {
                        List<OfficeFieldInfo> actionFields = new List<OfficeFieldInfo>();
                        if (!customAction.DialogId.HasValue)
                        {
                            // Without a dialog, the fields come from the table that the matched
                            // column references rather than from the view's table.
                            AddTable(actionFields, mgmtFieldWrapperBase.ReferencedTable, elementCache, true, allowReferenceFields);
                        }
                        else
                        {
                            AddDialog(actionFields, elementCache.GetDialogs(customAction.DialogId.Value).FirstOrDefault(), true, elementCache, allowReferenceFields);
                        }
                        list.Add(new OfficeActionDescription
                        {
                            DisplayName = customAction.DisplayName,
                            MailFields = actionFields.ToArray(),
                            ActionName = customAction.ActionName
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Drops system fields and converts the rest through FormsHelper.GetFieldConfiguration into
        /// dialog fields, so tables and dialogs share the filtering in AddFields. A null table adds
        /// nothing.
        /// </summary>
        private static void AddTable(IList<OfficeFieldInfo> fields, MgmtTableWrapperBase table, MgmtCache elementCache, bool allowDocumentFields, bool allowReferenceFields)
        {
            if (table != null)
            {
                AddFields(fields, from a in table.Fields
                                  where !a.IsSystemField
                                  select a into a
                                  select FormsHelper.GetFieldConfiguration(a, true), allowDocumentFields, elementCache, allowReferenceFields);
            }
        }

        private static void AddDialog(IList<OfficeFieldInfo> result, MgmtDialog dialog, bool allowDocumentFields, MgmtCache elementCache, bool allowReferenceFields)
        {
            if (dialog != null)
            {
                AddFields(result, dialog.Fields, allowDocumentFields, elementCache, allowReferenceFields);
            }
        }

        /// <summary>
        /// Appends fields from source to target in order and skips any whose InternalName is
        /// already present, so the first occurrence wins. Each field runs in its own try block, so
        /// an exception drops only that field; this includes the one GetDataType throws when
        /// neither Field nor InterfaceField is set. Every caller in this document passes
        /// allowDocumentFields as true, so attachment and document-reference fields are kept.
        /// </summary>
        private static void AddFields(IList<OfficeFieldInfo> target, IEnumerable<MgmtDialogField> source, bool allowDocumentFields, MgmtCache elementCache, bool allowReferenceFields)
        {
            if (source != null)
            {
                foreach (MgmtDialogField f in source)
                {
                    try
                    {
                        // A field is skipped when its visibility expression, trimmed and compared
                        // ignoring case, equals Strings.False. A null expression compares unequal,
                        // so the field is kept.
                        if (String.Compare(f.IsVisibleExpr?.Trim(), Strings.False, true) == 0)
                        {
                            continue;
                        }

                        ERPDataType dataType = GetDataType(f);
                        if (!allowDocumentFields)
                        {
                            if (dataType == ERPDataType.Attachment || dataType == ERPDataType.DocumentReference)
                            {
                                continue;
                            }
                        }

                        // A reference field is added in one of two ways: through a custom
                        // configuration that declares a mail select expression, or, when
                        // allowReferenceFields is set, with lookup columns. Any failure inside
                        // this block skips the field silently.
                        if (dataType == ERPDataType.Reference)
                        {
                            bool allowReference = false;

                            try
                            {
                                MgmtDialogFieldConfig[] configuration = f.Configuration;
                                String json = configuration?.FirstOrDefault(a => a.Key == Strings.CustomConfig)?.Value;
                                if (!String.IsNullOrEmpty(json))
                                {
                                    // The custom configuration is parsed as JSON, and only the
                                    // token under Strings.DMSPlugin is read.
                                    var pluginConfig = Helper.ToJObject(json)?.SelectToken(Strings.DMSPlugin);
                                    if (pluginConfig != null)
                                    {
                                        if (!String.IsNullOrEmpty(pluginConfig.SelectToken(Strings.MailSelectExpression)?.ToString()))
                                        {
                                            if (!target.Any(a => a.InternalName == f.Name))
                                            {
                                                OfficeFieldInfo officeFieldInfo = new OfficeFieldInfo();
                                                officeFieldInfo.InternalName = f.Name;
                                                // A configured MailSelectDisplayName overrides the
                                                // field's own display name. No lookup columns are
                                                // set on this path.
                                                officeFieldInfo.DisplayName = (pluginConfig.SelectToken(Strings.MailSelectDisplayName))?.ToString() ?? f.DisplayName;
                                                officeFieldInfo.FieldType = dataType;
                                                target.Add(officeFieldInfo);
                                                // Setting this flag keeps the lookup-column path
                                                // below from running for a field that was just
                                                // added.
                                                allowReference = true;
                                            }
                                        }
                                    }
                                }

                                if (allowReferenceFields && !allowReference)
                                {
                                    OfficeLookupColumn[] lookupColumns = GetTableColumns(f, elementCache);
                                    // A reference field is not offered when it has no usable
                                    // lookup columns, for example when the referenced table cannot
                                    // be resolved and an empty array comes back.
                                    if (lookupColumns != null && lookupColumns.Length != 0 && !target.Any(a => a.InternalName == f.Name))
                                    {
                                        target.Add(new OfficeFieldInfo(f, dataType)
                                        {
                                            LookupColumns = lookupColumns
                                        });
                                    }
                                }
                            }
                            catch
                            { }
                        }
                        else if (!target.Any(a => a.InternalName == f.Name))
                        {
                            // Every non-reference type is added as it stands, subject to the same
                            // duplicate check.
                            target.Add(new OfficeFieldInfo(f, dataType));
                        }
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// The table field's type is preferred over the interface field's. Throwing when both are
        /// null makes AddFields skip the field.
        /// </summary>
        private static ERPDataType GetDataType(MgmtDialogField dialogField)
        {
            if (dialogField.Field is not null)
            {
                return dialogField.Field.Type;
            }
            if (dialogField.InterfaceField is not null)
            {
                return dialogField.InterfaceField.Type;
            }
            throw new Exception();
        }
        /// <summary>
        /// Returns an empty array when the referenced table cannot be resolved. If the dialog field
        /// has a view, only that view's columns backed by a table column are used; otherwise all
        /// fields of the referenced table are used. In both cases reference, Any-typed and system
        /// columns are excluded.
        /// </summary>
        private static OfficeLookupColumn[] GetTableColumns(MgmtDialogField dialogField, MgmtCache elementCache)
        {
            MgmtTableWrapperBase table = GetTableWrapper(dialogField, elementCache);
            if (table == null)
            {
                return new OfficeLookupColumn[] { };
            }

            if (table != null && dialogField.View is not null)
            {
                return dialogField.View.Columns.Where(a => a.TableColumn is not null && a.TableColumn.Type != ERPDataType.Reference && a.TableColumn.Type != ERPDataType.Any && !a.TableColumn.IsSystemField).Select(a => new OfficeLookupColumn(a.FieldName, a.DisplayName)).ToArray();
            }
            return table.Fields.Where(a => a.Type != ERPDataType.Reference && a.Type != ERPDataType.Any && !a.IsSystemField).Select(a => new OfficeLookupColumn(a.ColumnName, a.DisplayName)).ToArray();
        }

        /// <summary>
        /// Resolves only through dialogField.Field. A referenced table id takes precedence over a referenced
        /// interface id, and null is returned when the id is not found in the cache.
        /// </summary>
        private static MgmtTableWrapperBase GetTableWrapper(MgmtDialogField dialogField, MgmtCache elementCache)
        {
            if (dialogField.Field is not null)
            {
                if (dialogField.Field.ReferencedTableId is not null)
                {
                    MgmtTable table = elementCache.GetTables(dialogField.Field.ReferencedTableId.Value).FirstOrDefault();
                    if (table is not null)
                    {
                        return new MgmtTableWrapper(table, elementCache);
                    }
                }
                else if (dialogField.Field.ReferencedInterfaceId is not null)
                {
                    MgmtInterface inter = elementCache.GetInterfaces(dialogField.Field.ReferencedInterfaceId.Value).FirstOrDefault();
                    if (inter is not null)
                    {
                        return new MgmtInterfaceWrapper(inter, elementCache);
                    }
                }
            }
            return null;
        }
    }
}

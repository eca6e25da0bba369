/*
 * Builds the actions a document preview offers for this entity's properties and decides when each
 * may run. Reference properties get a "Search" action and other properties a "Set" action, and
 * document properties can get a folder action. Each action pairs an execute delegate with a
 * can-execute delegate that capture the property. Execution turns the selected text into a typed
 * value and either writes it straight to the property or passes it to a script callback that the
 * preview model holds under the action's type. The parse helpers try the model's Culture first,
 * then CurrentUICulture, and settle any disagreement between the two.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.Reporting;
using MelnoTec.SME.GUI;
using MelnoTec.SME.SharedTypes;
using DevExpress.Mvvm;
using Microsoft.ClearScript;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal partial class EntityEditModel : ViewModelBase, IDialogModel, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The script name is "Search" plus the field name for reference properties and "Set." plus
        /// the field name otherwise; for example, FieldName "Customer" gives "SearchCustomer" or
        /// "Set.Customer". Each lambda captures prop, so the returned action always acts on the
        /// property it was built for.
        /// </summary>
        PreviewAction GetPreviewAction(EntityEditModel model, EntityPropertyModelBase prop, PreviewModelBase prevModel)
        {
            string script;

            if (prop.DataType == ERPDataType.Reference)
            {
                script = "Search" + prop.FieldName;

                return new PreviewAction(model, "Search", prevModel, script, prop.DisplayName,
                    (action, param) => SearchFromPreview(action, prop, param),
                    (action, param) => CanSearchFromPreview(action, prop, param)
                    );
            }

            script = "Set." + prop.FieldName;

            return new PreviewAction(model, "Set", prevModel, script, prop.DisplayName,
                (action, param) => SetFromPreview(action, prop, param),
                (action, param) => CanSetFromPreview(action, prop, param)
                );
        }

        /// <summary>
        /// Appends a folder action that uses the IFolderPreviewActionParameter overloads of
        /// SetFromPreview and CanSetFromPreview, so it works on selected folder items rather than
        /// on selected text.
        /// </summary>
        void AddFolderPreviewAction(EntityPropertyModelBase prop)
        {
            FolderSubPreviewActions.Add(
                new FolderPreviewAction(prop.DisplayName,
                    (param) => SetFromPreview(prop, param),
                    (param) => CanSetFromPreview(prop, param)
                    )
                );

        }

        /// <summary>
        /// Runs a search on a reference property, using text selected in the preview. Empty
        /// selections and non-reference properties return at once without a message. Any failure
        /// before the script call is logged and shown by the outer catch.
        /// </summary>
        void SearchFromPreview(PreviewAction action, EntityPropertyModelBase prop, IPreviewActionParameter param)
        {
            try
            {

                if (string.IsNullOrEmpty(param.SelectedText))
                    return;

                if (!(prop is EntityReferencePropertyModel))
                    return;

                var entProp = prop as EntityReferencePropertyModel;


                // Joins wrapped lines into one search term and trims the result; for example,
                // "Line1\n Line2" becomes "Line1; Line2".
                string searchText = param.SelectedText.Replace("\n ", "; ").Trim();
                if (!string.IsNullOrEmpty(searchText))
                {
                    // The callback is looked up by action.Type ("Search" or "Set"). The
                    // null-conditional chain gives null when the action, its preview model or its
                    // callback map is missing, and also when the map has no entry for that type.
                    var callback = action?.PrevModel?.Callbacks?.ContainsKey(action.Type) == true ? action.PrevModel.Callbacks[action.Type] : null;

                    if (callback?.Execute == null)
                    {
                        // With no script callback, the reference property runs the search itself.
                        entProp.Search(searchText);
                    }
                    else
                    {
                        try
                        {
                            // The script receives the field's display name, the action's internal
                            // name, the preview's field name, the raw selected text and the
                            // selected area in this context bag.
                            PropertyBag context = new PropertyBag(true);
                            context.SetPropertyNoCheck("fieldAccess", prop.DisplayName);
                            context.SetPropertyNoCheck("action", action.InternalName);
                            context.SetPropertyNoCheck("fieldName", action.PrevModel.FieldName);
                            context.SetPropertyNoCheck("textValue", param.SelectedText);
                            var area = param.Area;
                            context.SetPropertyNoCheck("area", new JSRectanlgleWrapper(area));

                            // The path drops as many leading entries as this model's own Path
                            // holds and then appends the field name. For example, Path [a] with
                            // property model path [a, b] and field c gives [b, c].
                            var path = new JSListWrapper<string>(prop.Parent.Model.Path.Skip(Path.Count()).Concat(new string[] { prop.FieldName }));

                            // Wait() has no timeout here, so the caller blocks until the script
                            // finishes. Script errors land in the inner catch, which shows a
                            // generic message instead of the exception text.
                            ScriptContext.EvaluateAction<object>(action.InternalName + ".PrevParamFunc", callback.Execute, false, path, searchText, context).Wait();
                        }
                        catch (Exception e)
                        {
                            Logging.WriteException(e);
                            MessageBoxService?.ShowMessage(tr._("An application error occurred while executing external code!"), tr._("Error"), MessageButton.OK, MessageIcon.Error);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                MessageBoxService?.ShowMessage(tr._("An error occurred while setting a property from a preview:\n{0}", e.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Writes selected text into a primitive property after converting it to the property's
        /// data type. If the text cannot be converted, nothing is written and no message is shown.
        /// </summary>
        void SetFromPreview(PreviewAction action, EntityPropertyModelBase prop, IPreviewActionParameter param)
        {
            try
            {

                if (string.IsNullOrEmpty(param.SelectedText))
                    return;

                if (!(prop is IPrimitiveProperty))
                    return;

                IPrimitiveProperty entProp = prop as IPrimitiveProperty;

                // Try to convert the value into a data type
                object newVal = null;

                // Removes line breaks of every kind before parsing, so "1.234\r\n,50" becomes
                // "1.234,50".
                string selectedText = Regex.Replace(param.SelectedText, @"(\n\r|\r\n|\r|\n)", string.Empty);

                switch (prop.DataType)
                {
                    // Date properties keep only the date part of the parsed value.
                    case ERPDataType.Date:
                        if (TryParseDateTime(selectedText, out var dateValue))
                            newVal = dateValue.Date;
                        break;
                    case ERPDataType.DateTime:
                        if (TryParseDateTime(param.SelectedText, out var dateTimeValue))
                            newVal = dateTimeValue;
                        break;
                    case ERPDataType.Time:
                        // Only the three listed clock formats are accepted, read with
                        // CurrentCulture. For example, "7:05:00" matches "H:mm:ss" and "07:05"
                        // matches "HH:mm".
                        if (DateTime.TryParseExact(selectedText, new string[] { "H:mm:ss", "HH:mm:ss", "HH:mm" },
                                CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime timeValue))
                            newVal = timeValue.RemoveDate();
                        break;
                    case ERPDataType.Decimal:
                        if (TryParseDecimal(selectedText, out var decVal))
                            newVal = decVal;
                        break;
                    case ERPDataType.Int:
                        if (TryParseInt(selectedText, out var intVal))
                            newVal = intVal;
                        break;
                    // String values keep any inner line breaks; only the ends are trimmed.
                    case ERPDataType.String:
                        newVal = param.SelectedText.Trim();
                        break;
                    default:
                        // Other data types join wrapped lines with "; ", the same way a search
                        // does.
                        newVal = param.SelectedText.Replace("\n ", "; ").Trim();
                        break;
                }

                // newVal stays null only when parsing failed, so a failed parse writes nothing.
                if (newVal != null)
                {
                    var callback = action?.PrevModel?.Callbacks?.ContainsKey(action.Type) == true ? action.PrevModel.Callbacks[action.Type] : null;

                    if (callback?.Execute == null)
                    {
                        entProp.SetPropertyValue(newVal);
                    }
                    else
                    {
                        try
                        {
                            PropertyBag context = new PropertyBag(true);
                            context.SetPropertyNoCheck("fieldAccess", prop.DisplayName);
                            context.SetPropertyNoCheck("action", action.InternalName);
                            context.SetPropertyNoCheck("fieldName", action.PrevModel.FieldName);
                            context.SetPropertyNoCheck("textValue", param.SelectedText);
                            var area = param.Area;
                            context.SetPropertyNoCheck("area", new JSRectanlgleWrapper(area));

                            // A DateTime is sent as UTC ticks through a script function, and its
                            // result replaces the value. If the script does not finish within 500
                            // ms, the original DateTime is passed on unchanged.
                            if (newVal is DateTime)
                            {
                                var ticks = JSModelContext.UTCTicksFromDateTime(newVal as DateTime?);
                                var task = ScriptContext.EvaluateAction<object>("DMS.Preview.SetOutputValueForInputValue", false, null, ticks);
                                task.Wait(500);
                                if (task.IsCompleted) { 
                                    newVal = task.Result;
                                }
                            }

                            var path = new JSListWrapper<string>(prop.Parent.Model.Path.Skip(Path.Count()).Concat(new string[] { prop.FieldName }));
                            // The callback receives the relative path, the converted value and the
                            // context bag, and the call blocks until it completes.
                            ScriptContext.EvaluateAction<object>(action.InternalName + ".PrevParamFunc", callback.Execute, false, path, newVal, context).Wait();
                        }
                        catch (Exception e)
                        {
                            Logging.WriteException(e);
                            MessageBoxService?.ShowMessage(tr._("An application error occurred while executing external code!"), tr._("Error"), MessageButton.OK, MessageIcon.Error);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                MessageBoxService?.ShowMessage(tr._("An error occurred while setting a property from a preview:\n{0}", e.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Decides whether the Search action is offered. It returns false if the model is disposed,
        /// a lock is missing, nothing is selected, the property is read-only, the property is not a
        /// reference, or no script CanExecute callback exists. Without such a callback, search from
        /// the preview is never offered.
        /// </summary>
        bool CanSearchFromPreview(PreviewAction action, EntityPropertyModelBase prop, IPreviewActionParameter param)
        {
            try
            {

                // The disposed check comes first, so a disposed model is never read any further.
                if (prop.Parent.Model.disposedValue)
                    return false;

                // A missing entity lock or document lock disables the action.
                if (NoEntityLock || NoDocumentLock)
                    return false;

                if (string.IsNullOrEmpty(param.SelectedText))
                    return false;

                if (prop.IsReadOnly)
                    return false;

                if (!(prop is EntityReferencePropertyModel))
                    return false;

                bool propHasChanges = prop.HasChanges;

                var callback = action?.PrevModel?.Callbacks?.ContainsKey(action.Type) == true ? action.PrevModel.Callbacks[action.Type] : null;

                if (callback?.CanExecute == null)
                    return false;

                try
                {
                    PropertyBag context = new PropertyBag(true);
                    context.SetPropertyNoCheck("fieldAccess", prop.DisplayName);
                    context.SetPropertyNoCheck("action", action.InternalName);
                    context.SetPropertyNoCheck("fieldName", action.PrevModel.FieldName);
                    context.SetPropertyNoCheck("textValue", param.SelectedText);
                    var area = param.Area;
                    context.SetPropertyNoCheck("area", new JSRectanlgleWrapper(area));
                    // In this check, propertyHasChange is true only in create mode when the
                    // property already has changes.
                    context.SetPropertyNoCheck("propertyHasChange", IsCreate && propHasChanges);

                    var path = new JSListWrapper<string>(prop.Parent.Model.Path.Skip(Path.Count()).Concat(new string[] { prop.FieldName }));
                    // The script sees the raw selected text, which is neither trimmed nor joined.
                    var val = ScriptContext.EvaluateAction<bool>(action.InternalName + ".CanPrevParamFunc", callback.CanExecute, false, path, param.SelectedText, context);
                    // The wait is capped at 500 ms, and a script that times out counts as false,
                    // so a slow script hides the action instead of stalling the caller.
                    val.Wait(500);
                    if (val.IsCompleted)
                        return val.Result;
                    return false;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return false;
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                return false;
            }
        }



        /// <summary>
        /// Decides whether the Set action is offered. It runs the same guards as the search check,
        /// and the selected text must also parse to the property's data type. The decision then
        /// goes to the script CanExecute callback if there is one, and otherwise to the emptiness
        /// rule below.
        /// </summary>
        bool CanSetFromPreview(PreviewAction action, EntityPropertyModelBase prop, IPreviewActionParameter param)
        {
            try
            {
                if (prop.Parent.Model.disposedValue)
                    return false;

                if (NoEntityLock || NoDocumentLock)
                    return false;

                if (string.IsNullOrEmpty(param.SelectedText))
                    return false;

                if (prop.IsReadOnly)
                    return false;

                if (!(prop is IPrimitiveProperty))
                    return false;

                IPrimitiveProperty entProp = prop as IPrimitiveProperty;


                if (entProp == null)
                    return false;

                bool prevPropHasChanges = prop.HasChanges;

                // A value counts as empty only when it is null or an empty string; any other
                // value, such as 0, counts as filled. If reading the value throws, the action is
                // disabled.
                bool propValueIsEmpty = true;
                try
                {
                    var propValue = entProp.GetPropertyValue();

                    if (propValue != null && propValue as string != string.Empty)
                        propValueIsEmpty = false;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    return false;
                }

                // Try to convert the value into a data type
                string selectedText = Regex.Replace(param.SelectedText, @"(\n\r|\r\n|\r|\n)", string.Empty);
                // newVal starts as the raw text, so types with no case below, such as String, are
                // passed to the script unchanged.
                object newVal = param.SelectedText;

                // These cases mirror the parsing in SetFromPreview, so a value that will not parse
                // disables the action instead of failing later.
                switch (prop.DataType)
                {
                    case ERPDataType.DateTime:
                        if (!TryParseDateTime(param.SelectedText, out var dateTimeValue))
                            return false;
                        newVal = dateTimeValue;
                        break;
                    case ERPDataType.Date:
                        if (!TryParseDateTime(selectedText, out var dateValue))
                            return false;
                        newVal = dateValue;
                        break;
                    case ERPDataType.Time:
                        if (!DateTime.TryParseExact(param.SelectedText, new string[] { "H:mm:ss", "HH:mm:ss", "HH:mm" },
                                CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime timeValue))
                            return false;
                        newVal = timeValue;
                        break;
                    case ERPDataType.Decimal:
                        if (!TryParseDecimal(selectedText, out var decVal))
                            return false;
                        newVal = decVal;
                        break;
                    case ERPDataType.Int:
                        if (!TryParseInt(selectedText, out var intVal))
                            return false;
                        newVal = intVal;
                        break;
                }

                var callback = action?.PrevModel?.Callbacks?.ContainsKey(action.Type) == true ? action.PrevModel.Callbacks[action.Type] : null;

                // Without a callback, setting is allowed when the field is empty. A filled field
                // can still be set in create mode if the property has no changes yet. For example,
                // in create mode with value "x" and no changes the result is true; in edit mode
                // with value "x" it is false.
                if (callback?.CanExecute == null)
                {
                    if (!propValueIsEmpty)
                    {
                        if (IsCreate)
                        {
                            if (prevPropHasChanges)
                                return false;
                        }
                        else
                            return false;
                    }
                    return true;
                }

                try
                {
                    PropertyBag context = new PropertyBag(true);
                    context.SetPropertyNoCheck("fieldAccess", prop.DisplayName);
                    context.SetPropertyNoCheck("action", action.InternalName);
                    context.SetPropertyNoCheck("fieldName", action.PrevModel.FieldName);
                    context.SetPropertyNoCheck("textValue", param.SelectedText);
                    var area = param.Area;
                    context.SetPropertyNoCheck("area", new JSRectanlgleWrapper(area));
                    // Here propertyHasChange is true in create mode when the property has no
                    // changes yet.
                    context.SetPropertyNoCheck("propertyHasChange", IsCreate && !prevPropHasChanges);

                    var path = new JSListWrapper<string>(prop.Parent.Model.Path.Skip(Path.Count()).Concat(new string[] { prop.FieldName }));

                    if (newVal is DateTime)
                    {
                        var ticks = JSModelContext.UTCTicksFromDateTime(newVal as DateTime?);
                        var task = ScriptContext.EvaluateAction<object>("DMS.Preview.SetOutputValueForInputValue", false, null, ticks);
                        // The tick conversion gets only 100 ms here; if it has not finished, the
                        // DateTime itself goes to the script.
                        task.Wait(100);
                        if (task.IsCompleted)
                        {
                            newVal = task.Result;
                        }
                    }

                    // The script's boolean decides the result, and a timeout after 500 ms yields
                    // false.
                    var val = ScriptContext.EvaluateAction<bool>(action.InternalName + ".CanPrevParamFunc", callback.CanExecute, false, path, newVal, context);
                    val.Wait(500);
                    if (val.IsCompleted)
                        return val.Result;
                    return false;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return false;
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                return false;
            }
        }

        /// <summary>
        /// Tries the model's Culture first and then CurrentUICulture. On failure the result is
        /// DateTime.MinValue and the method returns false.
        /// </summary>
        bool TryParseDateTime(string text, out DateTime result)
        {
            if (DateTime.TryParse(text, Culture, DateTimeStyles.AllowWhiteSpaces, out var result1))
            {
                result = result1;
                return true;
            }

            if (DateTime.TryParse(text, CultureInfo.CurrentUICulture, DateTimeStyles.AllowWhiteSpaces, out var result2))
            {
                result = result2;
                return true;
            }

            result = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Parses an integer and allows whitespace, a sign and group separators, but not decimals.
        /// The text is tried in both cultures, and an answer is accepted only when just one culture
        /// parses it or both agree. For example, with Culture de-DE and UI culture en-US, "1.234"
        /// parses only in de-DE and gives 1234.
        /// </summary>
        bool TryParseInt(string text, out int result)
        {
            var parsedValueIsValid = int.TryParse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                                                                 NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands,
                                   Culture, out var result1);
            var culture1IsValid = true;
            if (!parsedValueIsValid)
            {
                culture1IsValid = false;
                // When both cultures are the same, a failure in the first is final.
                if (Culture.Equals(CultureInfo.CurrentUICulture))
                {
                    result = 0;
                    return false;
                }
            }

            if (!int.TryParse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                                                                 NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands,
                CultureInfo.CurrentUICulture, out var result2))
            {
                if (culture1IsValid)
                {
                    result = result1;
                    return true;
                }
                else
                {
                    result = 0;
                    return false;
                }
            }

            // Both cultures succeeded but gave different numbers, so the text is treated as
            // ambiguous and rejected.
            if (culture1IsValid && result1 != result2)
            {
                result = 0;
                return false;
            }

            result = result2;
            return true;
        }


        /// <summary>
        /// Parses a decimal with NumberStyles.Number in both cultures. If only one culture
        /// succeeds, or both agree, that value is used. If both succeed with different values, the
        /// decimal-count checks below choose between them.
        /// </summary>
        bool TryParseDecimal(string text, out decimal result)
        {
            var parsedCulture1IsValid = decimal.TryParse(text, NumberStyles.Number, Culture, out var result1);
            var culture1IsValid = true;
            if (!parsedCulture1IsValid)
            {
                culture1IsValid = false;
                if (Culture.Equals(CultureInfo.CurrentUICulture))
                {
                    result = 0;
                    return false;
                }
            }
            else
            {
                culture1IsValid = true;
            }
            var parseCulture2IsValid = decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentUICulture, out var result2);
            if (!parseCulture2IsValid)
            {
                if (culture1IsValid)
                {
                    result = result1;
                    return true;
                }
                else
                {
                    result = 0;
                    return false;
                }
            }

            if (!culture1IsValid)
            {
                result = result2;
                return true;
            }

            // Equal results need no further checks.
            if (result1 == result2)
            {
                result = result1;
                return true;
            }

            text = text.Trim();

            // An exact two-decimal match in Culture wins first. For example, with de-DE and en-US,
            // "1,50" gives 1.5 and 150; the pattern "^[-]?\d+,\d{2}$" matches, so 1.5 is returned.
            if (HasExactlyNumOfDecimals(text, Culture, 2))
            {
                result = result1;
                return true;
            }

            if (HasExactlyNumOfDecimals(text, CultureInfo.CurrentUICulture, 2))
            {
                result = result2;
                return true;
            }

            // After that, a whole number with group separators is accepted. For example, "1,500"
            // gives 1.5 in de-DE and 1500 in en-US. The de-DE check fails because the text
            // contains its decimal comma, and the en-US pattern "^[-]?\d+,\d{3}$" matches, so 1500
            // is returned.
            if (HasExactlyNumOfDecimals(text, Culture, 0))
            {
                result = result1;
                return true;
            }

            if (HasExactlyNumOfDecimals(text, CultureInfo.CurrentUICulture, 0))
            {
                result = result2;
                return true;
            }

            // Neither reading fits either rule, so the value is rejected.
            result = 0;
            return false;
        }

        /// <summary>
        /// Builds a pattern made of an optional minus and digits. If the text contains the
        /// culture's group separator, exactly one group follows, sized by the culture's last group
        /// size. The pattern ends with exactly numOfDecimals decimal digits, anchored at both ends.
        /// Because it allows only one group, "1,234,567" does not match.
        /// </summary>
        bool HasExactlyNumOfDecimals(string value, CultureInfo cultureInfo, uint numOfDecimals)
        {
            string regex = @"^[-]?\d+";
            if (value.Contains(cultureInfo.NumberFormat.NumberGroupSeparator))
            {
                if (cultureInfo.NumberFormat.NumberGroupSizes?.Count() > 0)
                {
                    regex += cultureInfo.NumberFormat.NumberGroupSeparator + @"\d{" + cultureInfo.NumberFormat.NumberGroupSizes.Last().ToString() + "}";
                }
            }

            if (numOfDecimals > 0)
            {
                regex += cultureInfo.NumberFormat.NumberDecimalSeparator + @"\d{" + numOfDecimals.ToString() + "}";
            }
            else
            {
                // When zero decimals are wanted, any decimal separator in the text rejects it.
                if(value.Contains(cultureInfo.NumberFormat.NumberDecimalSeparator))
                    // We don't want a number with a decimal if we want 0 decimals
                    return false;
            }

            regex += @"$";

            return Regex.IsMatch(value, regex);
        }

        /// <summary>
        /// Links a document property to a folder item selected in the preview. The selection must
        /// be exactly one document or external document that can be opened, and the property must
        /// be writable. The stored value is name and id joined by a semicolon; for example,
        /// "Invoice.pdf" with id "42" becomes "Invoice.pdf;42".
        /// </summary>
        private void SetFromPreview(EntityPropertyModelBase prop, IFolderPreviewActionParameter param)
        {
            try
            {

                if (NoEntityLock || NoDocumentLock)
                    return;

                if (param.SelectedItems == null || param.SelectedItems.Count != 1)
                    return;

                if (param.SelectedItems[0].ItemType != SystemItemType.Document && param.SelectedItems[0].ItemType != SystemItemType.ExternalDocument)
                    return;

                if (!param.SelectedItems[0].CanOpen)
                    return;

                if (!(prop is EntityDocumentPropertymodel))
                    return;

                if (prop.IsReadOnly)
                    return;

                var itemForSetting = prop as EntityDocumentPropertymodel;

                string documentId = param.SelectedItems[0].Id;

                // An empty id writes nothing.
                if (!string.IsNullOrEmpty(documentId))
                {
                    try
                    {
                        // m_noSwitchPreview is held true only while the value is written, and the
                        // finally block clears it even if the write throws.
                        m_noSwitchPreview = true;
                        itemForSetting.SetPropertyValue($"{param.SelectedItems[0].Name};{documentId}");
                    }
                    finally
                    {
                        m_noSwitchPreview = false;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                MessageBoxService?.ShowMessage(tr._("An error occurred while setting a property from a preview:\n{0}", e.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Offers the folder action under the same selection and lock rules as the folder write. It
        /// also refuses server-read-only properties and any property whose value is already filled,
        /// meaning neither null nor an empty string.
        /// </summary>
        private bool CanSetFromPreview(EntityPropertyModelBase prop, IFolderPreviewActionParameter param)
        {
            try
            {
                if (prop.IsReadOnlyServer)
                    return false;

                if (NoEntityLock || NoDocumentLock)
                    return false;

                if (param.SelectedItems == null || param.SelectedItems.Count != 1)
                    return false;

                if (param.SelectedItems[0].ItemType != SystemItemType.Document && param.SelectedItems[0].ItemType != SystemItemType.ExternalDocument)
                    return false;

                if (!param.SelectedItems[0].CanOpen)
                    return false;

                if (!(prop is EntityDocumentPropertymodel))
                    return false;

                if (prop.IsReadOnly)
                    return false;


                var itemForSetting = prop as EntityDocumentPropertymodel;

                // Check if setting is possible

                try
                {
                    var propValue = itemForSetting.GetPropertyValue();

                    if (propValue != null && propValue as string != string.Empty)
                        return false;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    return false;
                }

                return true;
            }
            catch (Exception e)
			{
                Logging.WriteException(e);
                return false;
            }
        }

        #region IDialogModel Members

        /// <summary>
        /// Uses the dialog configuration's title and falls back to FallbackTitle when that title is
        /// null or empty.
        /// </summary>
        public string Title
        {
            get
            {
                return string.IsNullOrEmpty(DialogConfig.Title) ? FallbackTitle : DialogConfig.Title;
            }
        }

        #endregion IDialogModel Members
    }
}

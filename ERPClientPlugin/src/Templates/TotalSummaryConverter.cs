/*
 * Multi-value converter that builds the text for a grid column's total summaries. When more than
 * one row is selected, but fewer than the grid's row count, each total summary text is paired with
 * a text for the same summary computed over only the selected rows. Both texts are formatted by a
 * non-public static ColumnBase method, found by reflection and cached in a static field. The
 * selected-row values come from GetSelectedValue, which reads fields from ERPViewEntity items. An
 * InlineCollectionInfo among the inputs supplies fallback text when no selection summary was
 * produced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Data;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Data;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Templates
{
    public class TotalSummaryConverter : IMultiValueConverter
    {
        #region Fields and constants
        private System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
        /// <summary>
        /// Shared by all instances; it stays null until a lookup succeeds, so a failed lookup is
        /// tried again on the next call.
        /// </summary>
        private static MethodInfo getTotalSummaryTextMethod;
        #endregion //Fields and constants

        #region Constructor logic
        public TotalSummaryConverter()
        {
        }
        #endregion //Constructor logic

        #region Methods and Functions
        /// <summary>
        /// Looks up the non-public static GetTotalSummaryText(GridSummaryData) on ColumnBase; it
        /// returns null when the method is absent or the lookup throws, and logs the exception in
        /// that case.
        /// </summary>
        private static MethodInfo GetTotalSummaryText()
        {
            if (getTotalSummaryTextMethod == null)
            {
                try
                {
                    var mi = typeof(ColumnBase).GetMethod("GetTotalSummaryText", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(GridSummaryData) }, null);
                    if (mi != null)
                        getTotalSummaryTextMethod = mi;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            return getTotalSummaryTextMethod;
        }

        /// <summary>
        /// Returns true whenever the method was found and invoked, even when the result is not a
        /// string, in which case textValue is null; a missing method or an exception gives false
        /// and an empty string.
        /// </summary>
        private bool TryGetSummaryText(GridSummaryData gridSummaryData, out string textValue)
        {
            try
            {
                if (GetTotalSummaryText() != null)
                {
                    textValue = GetTotalSummaryText().Invoke(null, new object[] { gridSummaryData }) as string;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            textValue = string.Empty;
            return false;
        }

        /// <summary>
        /// Values are scanned in order, and each qualifying column overwrites the result, so the
        /// last column wins. InlineCollectionInfo text is taken only while the result is still null
        /// or empty. Null or empty input returns null.
        /// </summary>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || !values.Any())
                return null;

            string staticSummary = null;

            foreach (var value in values)
            {
                if (value is ColumnBase column)
                {
                    // Sind diese Platzhalter abgefragt wird der SelectionProzess schön langsam...
                    if (!column.HasTotalSummaries)
                        continue;

                    // A null grid gives a null model, and the column is skipped.
                    var gridControl = column.Parent as GridControlEx;
                    var gridModel = (ERPGridModelBase)((FrameworkElement)gridControl)?.DataContext;
                    if (gridModel == null || gridModel.ShowSelectionSummaries == false)
                        continue;

                    var selectedItems = gridModel.SelectedItems;

                    // The count is -1 when the grid or its data controller is missing, so the test
                    // below fails. With 10 rows, selecting 3 builds the summary, while selecting 1
                    // or all 10 does not.
                    var visibleRowCount = gridControl?.DataController?.ListSourceRowCount ?? -1;
                    if (selectedItems != null && selectedItems.Count > 1 && selectedItems.Count < visibleRowCount) // Summen für insgesamt ausgewählte Zeilen wenn mehr als eine Zeile selektiert ist (gleiches Verhalten wie bei Summenspalten)
                    {
                        // Tooltip with multiple custom summaries
                        var totalTexts = new List<string>();
                        var selectedTexts = new List<string>();

                        var builder = new StringBuilder();

                        // Each summary adds one total text and one selected text; the loop stops
                        // at the first summary where either text cannot be produced.
                        foreach (GridTotalSummaryData totalSummary in column.TotalSummaries)
                        {
                            var selectedValue = GetSelectedValue(selectedItems, totalSummary.Item);
                            if (TryGetSummaryText(totalSummary, out string _text))
                            {
                                totalTexts.Add(_text);
                            }
                            else
                            {
                                break;
                            }
                            // A temporary summary object holds the selected value, so the grid's
                            // own formatter renders it the same way as the total.
                            var selectedSummaryTotal = new GridTotalSummaryData(totalSummary.Item, selectedValue, column);
                            if (TryGetSummaryText(selectedSummaryTotal, out string selectedText))
                            {
                                selectedTexts.Add(selectedText);
                            }
                            else
                            {
                                // The unpaired total is removed, so both lists keep the same
                                // length for the loop below.
                                totalTexts.RemoveAt(totalTexts.Count - 1);
                                break;
                            }
                        }

                        // For two summaries the result is "  T1", newline, "= S1 (Total)",
                        // newline, "  T2", newline, "= S2 (Total)", with no trailing newline.
                        for (int i = 0; i < totalTexts.Count; i++)
                        {
                            builder.Append("  ");
                            builder.AppendLine(totalTexts[i]);
                            builder.Append("= ");
                            builder.Append(selectedTexts[i]);
                            builder.Append(" (Total)");

                            if (i < totalTexts.Count - 1)
                            {
                                builder.AppendLine();
                            }
                        }

                        // If the first summary already failed, this is an empty string, so a later
                        // InlineCollectionInfo can still replace it.
                        staticSummary = builder.ToString();
                    }
                }
                else if (value is InlineCollectionInfo config)
                {
                    if (string.IsNullOrEmpty(staticSummary))
                    {
                        staticSummary = config.TextSource;
                    }
                }
            }

            return staticSummary;
        }

        #region ConvertBack
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way use is supported; converting back always throws.
            throw new NotSupportedException();
        }
        #endregion ConvertBack

        /// <summary>
        /// Computes the summary type over the selected rows, reading FieldName from each
        /// ERPViewEntity through EntityCopyHelper.GetValue and converting with Convert.ToDecimal.
        /// Conversion failures are logged at debug level and the item is skipped. A null list or an
        /// unhandled summary type yields zero.
        /// </summary>
        private decimal GetSelectedValue(IList selectedItems, SummaryItemBase item)
        {
            var result = new decimal();

            if (selectedItems != null)
            {
                switch (item.SummaryType)
                {
                    case SummaryItemType.Count:
                        // Count counts every selected item, including items that are not
                        // ERPViewEntity.
                        result = selectedItems.Count;
                        break;
                    case SummaryItemType.Sum:
                        foreach (var erpViewEntity in selectedItems.OfType<ERPViewEntity>())
                        {
                            try
                            {
                                var value = EntityCopyHelper.GetValue(erpViewEntity, item.FieldName);
                                // A null value adds zero; for example, 2, null and 3.5 sum to 5.5.
                                decimal selectedValue = value != null ? System.Convert.ToDecimal(value) : decimal.Zero;
                                result += selectedValue;
                            }
                            catch (Exception ex)
                            {
                                Logging.WriteDebug("Wert: {0}", ex.Message);
                            }
                        }

                        break;
                    case SummaryItemType.Min:
                        // These constructor arguments give decimal.MaxValue, so any real value
                        // lowers it, and null values map to the same maximum and never win. With
                        // no readable items, MaxValue is returned.
                        result = new decimal(-1, -1, -1, false, 0);
                        foreach (var erpViewEntity in selectedItems.OfType<ERPViewEntity>())
                        {
                            try
                            {
                                var value = EntityCopyHelper.GetValue(erpViewEntity, item.FieldName);
                                decimal selectedValue = value != null
                                    ? System.Convert.ToDecimal(value)
                                    : new decimal(-1, -1, -1, false, 0);
                                if (selectedValue < result)
                                {
                                    result = selectedValue;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.WriteDebug("Wert: {0}", ex.Message);
                            }
                        }

                        break;
                    case SummaryItemType.Max:
                        // With the sign bit set this is decimal.MinValue; null values map to it
                        // and never win, and it is returned when no item is readable.
                        result = new decimal(-1, -1, -1, true, 0);
                        foreach (var erpViewEntity in selectedItems.OfType<ERPViewEntity>())
                        {
                            try
                            {
                                var value = EntityCopyHelper.GetValue(erpViewEntity, item.FieldName);
                                decimal selectedValue = value != null ? System.Convert.ToDecimal(value) : new decimal(-1, -1, -1, true, 0);
                                if (selectedValue > result)
                                {
                                    result = selectedValue;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.WriteDebug("Wert: {0}", ex.Message);
                            }
                        }

                        break;
                    case SummaryItemType.Average:
                        // Null and unconvertible values are left out of both sum and count; for
                        // example, 2, null and 4 give 6 / 2 = 3. With no usable values the result
                        // is zero.
                        int count = 0;
                        foreach (ERPViewEntity erpViewEntity in selectedItems.OfType<ERPViewEntity>())
                        {
                            var value = EntityCopyHelper.GetValue(erpViewEntity, item.FieldName);
                            if (value != null)
                            {
                                try
                                {
                                    decimal selectedValue = System.Convert.ToDecimal(value);
                                    result += selectedValue;
                                    count++;
                                }
                                catch (Exception ex)
                                {
                                    Logging.WriteDebug("Wert: {0}", ex.Message);
                                }
                            }
                        }

                        if (count > 0)
                        {
                            return result / count;
                        }

                        return decimal.Zero;
                }
            }

            return result;
        }
        #endregion //Methods and Functions
    }
}

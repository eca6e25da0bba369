using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Data.Mask;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.EditStrategy;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;

// ReSharper disable once CheckNamespace
namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
	/// <summary>
	///     Panel zur Vorfilterung eines Views.
	/// </summary>
	public partial class PrefilterPanel
	{
		/// <summary>
		///     Der Konstruktor.
		/// </summary>
		public PrefilterPanel()
		{
			InitializeComponent();
		}

        /// <summary>
        ///     Liest einen Wert aus einem Objekt. Handelt es sich bei dem Objekt um ein
        ///     ExpandoObject wird der Wert über den Dictionary-Zugriff gelesen.
        /// </summary>
        /// <param name="type">Der Typ des Objektes.</param>
        /// <param name="propertyName">
        ///     Der Name des Wertes.
        /// </param>
        /// <param name="instance">
        ///     Die Instanz des Objektes.
        /// </param>
        /// <returns>
        ///     Der Wert des Eintrages oder <see langword="null"/>, falls das Property bzw. der Schlüssel
        ///     nicht im Objekt vorhanden ist.
        /// </returns>
        private object GetValueFromObject(Type type, string propertyName, object instance)
        {
            // Only an exact ExpandoObject type takes the dictionary path; other dynamic objects
            // fall through to reflection and yield null for keys that are not declared properties.
            if (type == typeof(ExpandoObject))
            {
                var dict = instance as IDictionary<string, object>;
                if(dict.ContainsKey(propertyName))
                    return dict[propertyName];
                
                return null;
            }

            // A missing property yields null instead of throwing, so columns absent from the
            // record type render as empty text.
            return type.GetProperty(propertyName)?.GetValue(instance);
        }

        /// <summary>
        ///     Ermittelt das Anzeige-Element aus dem zugrunde liegenden Objekt abhängig zur Konfiguration durch.
        /// </summary>
        /// <param name="sender">
        ///     Der Auslösende Eintrag.
        /// </param>
        /// <param name="e">
        ///     Das zu definierende Element.
        /// </param>
        private void OnCustomLookupDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            // Wert ermitteln
            var value = e.EditValue is LookUpEditableItem editableItem ? editableItem.EditValue : e.EditValue;

            // Anzeigetext ermitteln
            e.DisplayText = value?.ToString();

            // Sicherstellen, dass es der LookUp-Dialog ist
            if (!(sender is LookUpEdit lookupEditor))
            {
                // Any sender other than a LookUpEdit keeps the plain ToString text computed above.
                e.Handled = true;
                return;
            }
            
            // Viewmodell ermitteln
            var model = lookupEditor.DataContext as PrefilterModel;
            if (model == null)
                return;

            // Typinformationen der zugrunde liegenden Objekte und im Editor hinterlegte Werte
            var rValue = lookupEditor.GetItemByKeyValue(value);

            // Überschreibung der Ausgabe
            var lines = new List<string>();
    
            // Enum- und Fremdschlüsseltypen auflösen
            if (rValue != null)
            {
                var sourceType = rValue.GetType();
                var cValue = GetValueFromObject(sourceType, "IsMergedDefinition", rValue);
                
                // Comparing via true.Equals treats null, a non-bool value and false alike, so only
                // a boxed true selects the merged label.
                if (true.Equals(cValue))
                {
                    // Das Feld IsMergedDefinition gibt an, ob ein zusammengeführtes View vorliegt
                    e.DisplayText = tr._("Kombiniert");
                }
                else
                {
                    // Lines follow the order of ViewColumns and include only visible columns; a
                    // column with an unhandled storage type adds no line at all, so the line count
                    // can be lower than the visible column count.
                    foreach (var col in model.ViewInfo.ViewColumns.Where(c => c.State == ColumnState.Visible))
                    {
                        cValue = GetValueFromObject(sourceType, col.FieldName, rValue);
                        switch (col.StorageType)
                        {
                            case ERPStorageType.Varchar:
                            case ERPStorageType.Char:
                                if (col.DataType == ERPDataType.ForeignKey ||
                                    col.DataType == ERPDataType.ForeignKeyComboBox ||
                                    col.DataType == ERPDataType.ForeignKeyLookUp)
                                {
                                    string linkName, dmsLink;
                                    // For foreign key columns the first link part is shown; when
                                    // it comes back null the raw stored value is used instead.
                                    DMSHelper.GetLinkParts(model.Parent.Addon.Connection, cValue?.ToString(), out linkName,
                                        out dmsLink);
                                    lines.Add(linkName ?? cValue?.ToString() ?? string.Empty);
                                }
                                else if (col.DataType == ERPDataType.Enum)
                                {
                                    var output = cValue as string;
                                    if (string.IsNullOrEmpty(output))
                                    {
                                        lines.Add(tr._("Keine Auswahl"));
                                    }
                                    else
                                    {
                                        lines.Add(output);
                                    }
                                }
                                else
                                    lines.Add(cValue?.ToString() ?? string.Empty);
                                break;
                            case ERPStorageType.Int:
                                // The "as int?" cast yields null for any value not boxed as int
                                // (for example long), which renders as an empty line rather than
                                // throwing.
                                var intValue = cValue as int?;
                                if (intValue == null)
                                {
                                    lines.Add(string.Empty);
                                }
                                else
                                {
                                    lines.Add(GetFormattedValue(intValue.Value,
                                        col.Configuration.GetStringValue("Mask", null)));
                                }
                                break;
                            case ERPStorageType.DateTime:
                                var dtValue = cValue as DateTime?;
                                if (dtValue == null)
                                {
                                    lines.Add(string.Empty);
                                }
                                else if (dtValue.Value.Date == new DateTime(2000, 1, 1))
                                {
                                    lines.Add(dtValue.Value.ToString("T"));
                                }
                                else if (dtValue.Value.TimeOfDay == default(TimeSpan))
                                {
                                    lines.Add(dtValue.Value.ToString("d"));
                                }
                                else
                                    lines.Add(dtValue.Value.ToString("G"));
                                break;
                            case ERPStorageType.Number:
                                // Only values boxed as decimal are formatted; double or float
                                // values become null here and render empty.
                                var decValue = cValue as decimal?;
                                if (decValue == null)
                                {
                                    lines.Add(string.Empty);
                                }
                                else
                                {
                                    lines.Add(GetFormattedValue(decValue.Value,
                                        col.Configuration.GetStringValue("Mask", null)));
                                }
                                break;
                            case ERPStorageType.Bool:
                                var bValue = cValue as bool?;
                                if (bValue == null)
                                {
                                    lines.Add(string.Empty);
                                }
                                else
                                {
                                    lines.Add(bValue.Value ? tr._("Ja") : tr._("Nein"));
                                }
                                break;
                        }
                    }

                    // Joining with " // " and then replacing it turns each visible column into its
                    // own line; " \t" and " /;" sequences inside values are also turned into line
                    // breaks, so two values "A" and "B" become "A", newline, "B".
                    e.DisplayText = string.Join(" // ", lines)
                        .Replace(" // ", System.Environment.NewLine)
                        .Replace(" \t", System.Environment.NewLine)
                        .Replace(" /;", System.Environment.NewLine);
                }
            }
            else if (value != null)
            {
                // A non-null value with no matching item in the current source means the record is
                // not part of this view's entries.
                e.DisplayText = tr._("Objekt wird nicht angezeigt in diesem View");
            }
            else
            {
                e.DisplayText = string.Empty;
            }

            // Marking the event handled is what makes the editor use the computed text; the early
            // null-model return leaves it unhandled so the default text applies.
            e.Handled = true;
        }

        /// <summary>
        /// Gibt den mit der Maske <paramref name="mask"/> formatierten Wert zurück.
        /// </summary>
        /// <param name="value">
        ///     Der Wert der anzeigt werden soll.
        /// </param>
        /// <param name="mask">
        ///     Die anzuwendende Maske.
        /// </param>
        /// <returns>
        ///     Die Anzeige-Zeichenfolge.
        /// </returns>
        /// <exception cref="NullReferenceException">
        ///     <paramref name="value"/> ist nicht defininert.
        /// </exception>
        private string GetFormattedValue(object value, string mask)
        {
            if (string.IsNullOrEmpty(mask))
                return value.ToString();

            // Masks are always applied with German culture, independent of the current UI culture,
            // so decimal and group separators are fixed.
            var maskMgr = new NumericMaskManager(mask, System.Globalization.CultureInfo.GetCultureInfo("de-de"), false);
            maskMgr.SetInitialEditValue(value);
            return maskMgr.DisplayText;
        }

        /// <summary>
        ///     Wird ausgelöst, sobald alle Inhalte des Dialoges initialisiert wurde.
        /// </summary>
        /// <param name="sender">
        ///     Der Auslösende Eintrag.
        /// </param>
        /// <param name="e">
        ///     Die zugrunde liegenden Ereignisargumente.
        /// </param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var lookupEditor = (LookUpEdit)sender;
            // Detaching keeps the binding from being set again when the template is unloaded and
            // loaded once more.
            lookupEditor.Loaded -= OnLoaded;
            
            // ItemsSource verzögert binden
            lookupEditor.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Binding at Input priority defers it until after loading has finished, so the
                // items source is attached only once the editor is in the visual tree.
                BindingOperations.SetBinding(lookupEditor, LookUpEditBase.ItemsSourceProperty, new Binding
                {
                    Path = new PropertyPath("DataSource"),
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                });
            }), DispatcherPriority.Input);
        }
	}
}

/*
 * Holds the saved layout of a pivot view as one JSON-serializable object: the filter, the field
 * list, the row and column totals options, the row area width and the attached diagrams. Each
 * property is stored through ViewModelBase, so every change raises property change notification
 * for bindings. JSON properties without a matching member are collected in AdditionalData, so
 * reading and writing again keeps them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using DevExpress.Mvvm;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
  public class PivotState : ViewModelBase
  {
    /// <summary>
    /// Defaults for a new layout; Newtonsoft calls this parameterless constructor first, so the
    /// defaults survive for any flag or width that stored JSON omits.
    /// </summary>
    public PivotState()
    {
      RowAreaWidth = 200;
      ShowColumnGrandTotals = true;
      ShowColumnTotals = true;
      ColumnTotalsLocation = PivotTotalsLocation.Far;
      ShowRowTotals = true;
      ShowRowGrandTotals = true;
      RowTotalsLocation = PivotTotalsLocation.Tree;
    }

    [JsonProperty("filter")]
    public string Filter
    {
      get => GetValue<string>();
      set => SetValue(value);
    }

    /// <summary>
    /// Not created by the constructor, so this stays null until assigned or deserialized, and both
    /// grid sync methods in the view model then do nothing.
    /// </summary>
    [JsonProperty("fields")]
    public ObservableCollection<PivotField> Fields
    {
      get => GetValue<ObservableCollection<PivotField>>();
      set => SetValue(value);
    }

    /// <summary>
    /// The Category attributes group the totals options under ColumnTotals and RowTotals in a
    /// property editor.
    /// </summary>
    [System.ComponentModel.Category("ColumnTotals")]
    [JsonProperty("showColumnTotals")]
    public bool ShowColumnTotals
    {
      get => GetValue<bool>();
      set => SetValue(value);
    }

    [System.ComponentModel.Category("ColumnTotals")]
    [JsonProperty("showColumnGrandTotals")]
    public bool ShowColumnGrandTotals
    {
      get => GetValue<bool>();
      set => SetValue(value);
    }

    [System.ComponentModel.Category("ColumnTotals")]
    [JsonProperty("columnTotalsLocation")]
    public PivotTotalsLocation ColumnTotalsLocation
    {
      get => GetValue<PivotTotalsLocation>();
      set => SetValue(value);
    }

    [System.ComponentModel.Category("RowTotals")]
    [JsonProperty("showRowTotals")]
    public bool ShowRowTotals
    {
      get => GetValue<bool>();
      set => SetValue(value);
    }

    [System.ComponentModel.Category("RowTotals")]
    [JsonProperty("showRowGrandTotals")]
    public bool ShowRowGrandTotals
    {
      get => GetValue<bool>();
      set => SetValue(value);
    }

    [System.ComponentModel.Category("RowTotals")]
    [JsonProperty("rowTotalsLocation")]
    public PivotTotalsLocation RowTotalsLocation
    {
      get => GetValue<PivotTotalsLocation>();
      set => SetValue(value);
    }

    [JsonProperty("rowAreaWidth")]
    public int RowAreaWidth
    {
      get => GetValue<int>();
      set => SetValue(value);
    }

    [JsonProperty("diagrams")]
    public ObservableCollection<PivotDiagramModel> Diagrams
    {
      get => GetValue<ObservableCollection<PivotDiagramModel>>();
      set => SetValue(value);
    }

    /// <summary>
    /// Receives every JSON property without a mapped member on reading and writes them back out on
    /// serialization.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JToken> AdditionalData { get; set; }
  }
}

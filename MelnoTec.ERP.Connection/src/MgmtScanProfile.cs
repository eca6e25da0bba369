/*
 * Describes scan profiles. A profile is tied to a table by TableId, has flags for OCR, barcode
 * use, direct mode and adding to an existing entry, and holds arrays of scan configs and field
 * assignments. Each config names a template file, a server template, a target field and a barcode
 * with its regex, with flags for being active, skipping a page or creating an entry. A field
 * assignment pairs a field name with a value and an expression. All values go through the base
 * class's property store; of the three types, only the profile has a Clone.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtScanProfile : BindableClass
  {
    public int Id { get => GetProperty<int>(); set => SetProperty(value); }

    public int TableId { get => GetProperty<int>(); set => SetProperty(value); }

    public string Name { get => GetProperty<string>(); set => SetProperty(value); }

    public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }

    public string Description { get => GetProperty<string>(); set => SetProperty(value); }

    public bool AddToExistingEntry { get => GetProperty<bool>(); set => SetProperty(value); }

    public bool DoOCR { get => GetProperty<bool>(); set => SetProperty(value); }

    public bool IsBarcodeProfile { get => GetProperty<bool>(); set => SetProperty(value); }

    public bool IsDirectProfile { get => GetProperty<bool>(); set => SetProperty(value); }

    public MgmtScanConfig[] Configs { get => GetProperty<MgmtScanConfig[]>(); set => SetProperty(value); }

    public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }

    public bool IsReadOnly { get => GetProperty<bool>(); set => SetProperty(value); }

    public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtScanProfileFieldAssignment[] FieldAssignment { get => GetProperty<MgmtScanProfileFieldAssignment[]>(); set => SetProperty(value); }

    /// <summary>
    /// Cloning goes through the connection's MapTo with the same source and target type, so how
    /// Configs and FieldAssignment are copied depends on that mapping.
    /// </summary>
    public MgmtScanProfile Clone(ERPConnection conn) => conn.MapTo<MgmtScanProfile, MgmtScanProfile>(this);
  }

  /// <summary>
  /// One entry of a profile's FieldAssignment array; it holds both Value and Expression, and
  /// nothing here decides which applies when both are set.
  /// </summary>
  public class MgmtScanProfileFieldAssignment : BindableClass
  {
    public string FieldName { get => GetProperty<string>(); set => SetProperty(value); }

    public string Value { get => GetProperty<string>(); set => SetProperty(value); }

    public string Expression { get => GetProperty<string>(); set => SetProperty(value); }
  }

  public class MgmtScanConfig : BindableClass
  {
    public string TemplateFile { get => GetProperty<string>(); set => SetProperty(value); }

    public bool IsActive { get => GetProperty<bool>(); set => SetProperty(value); }

    public bool SkipPage { get => GetProperty<bool>(); set => SetProperty(value); }

    public bool CreateEntry { get => GetProperty<bool>(); set => SetProperty(value); }

    public string ServerTemplate { get => GetProperty<string>(); set => SetProperty(value); }

    public string FieldName { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }

    public bool IsReadOnly { get => GetProperty<bool>(); set => SetProperty(value); }

    public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }

    public string Barcode { get => GetProperty<string>(); set => SetProperty(value); }

    public string BarcodeRegex { get => GetProperty<string>(); set => SetProperty(value); }
  }
}

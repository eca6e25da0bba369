using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// File format of a list screen export.
    /// </summary>
    public enum ViewExportType
    {
        CSV,
        XLSX,
    }

    /// <summary>
    /// Where a barcode to print or assign comes from: a fixed value, a value matched by a regular
    /// expression, or a newly generated one.
    /// </summary>
    public enum SelectBarcodeType
    {
        Barcode,
        BarcodeRegex,
        Generate,
    }

    /// <summary>
    /// Width of a view's prefilter panel ("PrefilterWidth").
    /// </summary>
    public enum ViewPrefilterWidth
    {
        [Order(0)] Normal,
    }

    /// <summary>
    /// Which documents the preview of a document field shows ("preview_type").
    /// </summary>
    public enum PreviewType
    {
        [Order(0)] None,
        [Order(1)] MainFileOnly,
        [Order(2)] PreferAttached,
        [Order(3)] Both,
    }

    /// <summary>
    /// Whether a ConfigValue property is read from the configuration.
    /// </summary>
    [Flags]
    public enum ConfigValueMode
    {
        None = 0,
        Read = 1,
    }

    /// <summary>
    /// The script functions a view's base script may provide, by the number of parameters the script editor looks
    /// for (EditMgmtAppModel.GetScriptFunctions counts them).
    /// </summary>
    public static class BaseScriptFunctionType
    {
        public const int NewData = 0;
        public const int SaveData = 1;
        public const int SearchData = 2;
    }
}

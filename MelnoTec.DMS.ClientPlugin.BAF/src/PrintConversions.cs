/*
 * Converts printer and print-option types from the BAF library into the PDF printing library's
 * types through extension methods. ToPdfPrintOptions combines the enum mappings below. An unknown
 * orientation falls back to Auto, an unknown scale mode to Fit, and an unknown or null duplex mode
 * to null.
 */
using MelnoTec.BAF;

static class PrintConversions
{
    /// <summary>
    /// Copies only name, default flag, duplex support and color support.
    /// </summary>
    public static PrinterInfo ToBafPrinterInfo(this MelnoTec.PDF.Print.PrinterInfo info)
    {
        return new PrinterInfo()
        {
            Name = info.Name,
            IsDefault = info.IsDefault,
            DuplexSupported = info.DuplexSupported,
            ColorSupported = info.ColorSupported
        };
    }

    public static MelnoTec.PDF.Print.PrintOrientation ToPdfOrientation(this PrintOrientation fromOrientation)
    {
        return fromOrientation switch
        {
            PrintOrientation.Auto => MelnoTec.PDF.Print.PrintOrientation.Auto,
            PrintOrientation.Portrait => MelnoTec.PDF.Print.PrintOrientation.Portrait,
            PrintOrientation.Landscape => MelnoTec.PDF.Print.PrintOrientation.Landscape,
            _ => MelnoTec.PDF.Print.PrintOrientation.Auto,
        };
    }

    public static MelnoTec.PDF.Print.PrintScaleMode ToPdfScaleMode(this PrintScaleMode fromMode)
    {
        return fromMode switch
        {
            PrintScaleMode.Fit => MelnoTec.PDF.Print.PrintScaleMode.Fit,
            PrintScaleMode.ActualSize => MelnoTec.PDF.Print.PrintScaleMode.ActualSize,
            PrintScaleMode.CustomScale => MelnoTec.PDF.Print.PrintScaleMode.CustomScale,
            _ => MelnoTec.PDF.Print.PrintScaleMode.Fit,
        };
    }

    public static MelnoTec.PDF.Print.PrintDuplexMode? ToPdfDuplexMode(this PrintDuplexMode? fromMode)
    {
        // Null input matches no case and falls through to the discard branch, so it returns null
        // just as an unknown value does.
        return fromMode switch
        {
            PrintDuplexMode.Simplex => MelnoTec.PDF.Print.PrintDuplexMode.Simplex,
            PrintDuplexMode.DuplexShortEdge => MelnoTec.PDF.Print.PrintDuplexMode.DuplexShortEdge,
            PrintDuplexMode.DuplexLongEdge => MelnoTec.PDF.Print.PrintDuplexMode.DuplexLongEdge,
            _ => null
        };
    }

    public static MelnoTec.PDF.Print.PrintOptions ToPdfPrintOptions(this MelnoTec.BAF.PrintOptions options)
    {
        // Null options map to null instead of an empty options object.
        if (options == null)
            return null;

        return new MelnoTec.PDF.Print.PrintOptions()
        {
            PrinterName = options.PrinterName,
            Orientation = options.Orientation.ToPdfOrientation(),
            ScaleMode = options.ScaleMode.ToPdfScaleMode(),
            Scale = options.Scale,
            DuplexMode = options.DuplexMode.ToPdfDuplexMode(),
            Color = options.Color,
            Collate = options.Collate,
            Copies = options.Copies,
            Pages = options.Pages
        };
    }
}

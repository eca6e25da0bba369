/*
 * Turns one ledger record and its bookings into semicolon-separated text lines. ToString writes a
 * header line of the record's fields in a fixed order. It then writes one line for each entry in
 * Bookings. The static Format overloads turn each nullable value into text, and a null value
 * becomes an empty field, so the column positions stay fixed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MelnoTec.Common.Base.CSV;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Karthago;

internal class KarthagoLedger
{
    public string? FileId { get; set; }

    public string? Mandant { get; set; }

    public string? WYear { get; set; }

    public string? InvoiceNumber { get; set; }

    public DateTime? Date { get; set; }

    public string? ClientId { get; set; }

    public int? Kreditor { get; set; }

    public int? BankAccountId { get; set; }

    public string? ObjectId { get; set; }

    public string? Description { get; set; }

    public double? Netto { get; set; }

    public double? Tax { get; set; }

    public double? Brutto { get; set; }

    public int? SkontoDays { get; set; }

    public double? SkontoPercentage { get; set; }

    public DateTime? Valuta { get; set; }

    public DateTime? WarrantyEnd { get; set; }

    public string? EndToEndId { get; set; }

    public string? Reference { get; set; }

    public bool? FactualAccurate { get; set; }

    public bool? CalculationAccurate { get; set; }

    public string? InvoiceId { get; set; }

    private readonly List<KarthagoBooking> _bookings = new();

    /// <summary>
    /// Exposes the same list instance that the field holds, so callers fill the bookings by adding
    /// to it. The list itself cannot be replaced.
    /// </summary>
    public List<KarthagoBooking> Bookings => _bookings;
        


    /// <summary>
    /// Builds the header from 19 fields in the order shown, joined by ';'. FileId, Mandant and
    /// WYear are held on the object but are not written here. Each booking follows on its own line,
    /// so the result always ends with a line break.
    /// </summary>
    public override string ToString()
    {
        var writer = new StringBuilder();

        List<string> strs = new();
        strs.Add(Format(InvoiceNumber));
        strs.Add(Format(Date));
        strs.Add(Format(ClientId));
        strs.Add(Format(Kreditor));
        strs.Add(Format(BankAccountId));
        strs.Add(Format(EndToEndId));
        strs.Add(Format(ObjectId));
        strs.Add(Format(Description));
        strs.Add(Format(Netto));
        strs.Add(Format(Tax));
        strs.Add(Format(Brutto));
        strs.Add(Format(SkontoDays));
        strs.Add(Format(SkontoPercentage));
        strs.Add(Format(Valuta));
        strs.Add(Format(WarrantyEnd));
        strs.Add(Format(Reference));
        strs.Add(Format(FactualAccurate));
        strs.Add(Format(CalculationAccurate));
        strs.Add(Format(InvoiceId));
        writer.AppendLine(string.Join(@";", strs));

        foreach (var booking in Bookings)
        {
            writer.AppendLine(booking.ToString());
        }

        return writer.ToString();
    }

    internal static string Format(DateTime? dt)
    {
        // Gives the German day.month.year form, so day 5 of month 3 becomes "05.03" followed by
        // the four-digit year. Null gives an empty field.
        return dt?.ToString(@"dd.MM.yyyy", CultureInfo.GetCultureInfo(@"de-DE")) ?? string.Empty;
    }

    internal static string Format(double? d)
    {
        // Always gives two decimals with a German comma and no group separator: 1234.5 becomes
        // "1234,50".
        return d?.ToString(@"0.00", CultureInfo.GetCultureInfo(@"de-DE")) ?? string.Empty;
    }

    internal static string Format(int? i)
    {
        return i?.ToString() ?? string.Empty;
    }

    internal static string Format(string? str)
    {
        // Non-empty text goes through CSVHelper.GetCSVString with the same ';' that ToString joins
        // on. Null and "" both give an empty field.
        return !string.IsNullOrEmpty(str) ? CSVHelper.GetCSVString(str, ';') : string.Empty;
    }

    internal static string Format(bool? b)
    {
        // Writes lowercase "true" or "false". Null gives an empty field.
        if (!b.HasValue) return string.Empty;
        if (!b.Value) return "false";
        return "true";
    }
}

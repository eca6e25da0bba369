using System;
using MelnoTec.Common.Expression;

/// <summary>
/// Computes the end of a date range from a date expression and offsets.
/// </summary>
sealed class DateRangeFilter
{
    private string dateExpression;
    private int daysOffset;
    private int monthsOffset;
    private int yearsOffset;

    public string GetDateExpression()
    {
        return dateExpression;
    }

    public void SetDateExpression(string value)
    {
        dateExpression = value;
    }

    public int GetDaysOffset()
    {
        return daysOffset;
    }

    public void SetDaysOffset(int value)
    {
        daysOffset = value;
    }

    public int GetMonthsOffset()
    {
        return monthsOffset;
    }

    public void SetMonthsOffset(int value)
    {
        monthsOffset = value;
    }

    public int GetYearsOffset()
    {
        return yearsOffset;
    }

    public void SetYearsOffset(int value)
    {
        yearsOffset = value;
    }

    /// <summary>
    /// Computes the end date of the range; it must not lie before the end of today.
    /// </summary>
    /// <param name="variables">Variables for the date expression.</param>
    /// <returns>The last second of the computed end day, shifted by the offsets.</returns>
    internal DateTime ComputeEndDate(EvaluationVars variables)
    {
        // End of today is 23:59:59 of the current local date.
        DateTime endOfToday = DateTime.Now.Date.AddDays(1d).AddSeconds(-1d);
        DateTime baseDate;
        if (string.IsNullOrEmpty(GetDateExpression()))
        {
            baseDate = endOfToday;
        }
        else
        {
            baseDate = DateTime.Parse(ExpressionProcessing.Process(GetDateExpression(), variables));
            // A parsed date is moved to its last second, e.g. 2024-03-05 10:00 becomes 2024-03-05
            // 23:59:59.
            baseDate = baseDate.Date.AddDays(1d).AddSeconds(-1d);
        }

        // Offsets apply in order days, months, years; month ends may shift, e.g. Jan 31 plus one
        // month gives Feb 28 or 29.
        DateTime endDate = baseDate.AddDays(GetDaysOffset()).AddMonths(GetMonthsOffset()).AddYears(GetYearsOffset());
        // An end date before the end of today is rejected with an exception.
        if (endDate < endOfToday)
        {
            throw new Exception(string.Format(StringTable.Get(-1086260023), endOfToday));
        }

        return endDate;
    }
}

using System;
using MelnoTec.Common;

namespace TorroNix.DatevExport
{
    /// <summary>
    /// The DATEV log: a file of its own per start, "date.product.datev.time.log" (InitLog keeps the
    /// newest ten of "*.product.datev.*.log").
    /// </summary>
    internal class DatevTraceListener : AppTraceListener
    {
        public override string GetLogFileName(DateTime timestamp) => FileName ?? $"{timestamp:yyyy-MM-dd}.{ProductName}.datev.{timestamp:HH-mm-ss}.log";
    }
}

using System;

namespace MelnoTec.DMS
{
    /// <summary>
    /// The Office programs a configured action applies to; flags, so one action can serve several.
    /// </summary>
    [Flags]
    internal enum OfficeApplication
    {
        Word = 1,
        Excel = 2,
        PowerPoint = 4,
    }
}

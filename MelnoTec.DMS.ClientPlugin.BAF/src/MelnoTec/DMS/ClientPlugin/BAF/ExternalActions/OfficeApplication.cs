/*
 * Names the Office applications as flags; each value is a distinct power of two, so the values
 * combine bitwise.
 */
using System;

using MelnoTec.DMS.App.Connect;



namespace MelnoTec.DMS.ClientPlugin.BAF.ExternalActions
{
    [Flags]
    internal enum OfficeApplication
    {
        None = 0,
        Word = 1,
        Excel = 2,
        PowerPoint = 4,
    }
}

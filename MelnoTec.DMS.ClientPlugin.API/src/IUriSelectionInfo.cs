/*
 * Selection field info extended with a Uri.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IUriSelectionInfo : ISelectionInfo
    {
        Uri Uri { get; }
    }
}

/*
 * A named selection taken from a view, listing its field infos; IUriSelectionInfo adds a Uri to
 * these.
 */
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface ISelection
    {
        string Name { get; }

        IEnumerable<ISelectionInfo> SelectionInfo { get; }
    }

    public interface ISelectionInfo
    {
        string FieldName { get; }
    }
}

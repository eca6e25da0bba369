/*
 * Declares a contract for getting an icon image from an array of field accessor strings, and a set
 * of field image kinds.
 */
using System.Windows.Media;
using MelnoTec.Reporting;

namespace MelnoTec.Reporting
{
    public interface IFieldIconProvider
    {
        ImageSource GetFieldIcon(string[] fieldAccessors);
    }

    public enum FieldImageType
    {
        Default,
        SystemFields,
        Folder,
        File,
        Embedded,
        Multiline,
        Generated
    }
}

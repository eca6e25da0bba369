/*
 * One entry of the file dialog's filter list: the text shown to the user and an extension, where
 * an empty Filter means all files.
 */
namespace TorroNix.Models;

internal class FileFilter
{
    public FileFilter()
    {
    }

    public string? DisplayName { get; set; }

    public string? Filter { get; set; }
}

// Stand-in for the Windows Script Host interop assembly (IWshRuntimeLibrary): the shell and the shortcut as 017 uses
// them to put a desktop shortcut. They are plain interfaces, not COM interop types: the shell object that 017 creates
// from its class id does not cast to them, so making a shortcut fails and 017 reports it.
namespace IWshRuntimeLibrary
{
    /// <summary>The script host's shell.</summary>
    public interface WshShell
    {
        /// <summary>Makes a shortcut object for the .lnk path (saved by <see cref="IWshShortcut.Save"/>).</summary>
        object CreateShortcut(string pathLink);
    }

    /// <summary>A shortcut file.</summary>
    public interface IWshShortcut
    {
        string Arguments { get; set; }

        string IconLocation { get; set; }

        string TargetPath { get; set; }

        string WorkingDirectory { get; set; }

        void Save();
    }
}

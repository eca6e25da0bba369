using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MelnoTec.DMS
{
  /// <summary>
  /// Class which reads all actions verbs for a file
  /// </summary>
  class ShellExecuteVerbs
  {
    [DllImport("Shlwapi.dll")]
    static extern int AssocQueryKey(AssociationLevel assocLevel, AssociationType assocType, string assoc, string verb, out IntPtr assocKey);


    /// <summary>
    /// Register for file extensions and verb sets shell assoc key.
    /// </summary>
    static Dictionary<string, HashSet<string>> m_register = new Dictionary<string, HashSet<string>>();


    /// <summary>
    /// Results are cached per extension for the lifetime of the process and the same set instance
    /// is handed out each time, so a caller changing it changes the cache. A name without extension
    /// returns a new empty set that is not cached. The cache is a plain Dictionary without locking.
    /// </summary>
    public static HashSet<string> GetVerbsForFile(string filename)
    {
      string extension = System.IO.Path.GetExtension(filename);
      if (string.IsNullOrEmpty(extension))
        return new HashSet<string>();
      if (m_register.ContainsKey(extension))
        return m_register[extension];

      HashSet<string> result = verbFromExtension(extension);
      m_register[extension] = result;
      return result;
    }


    static HashSet<string> verbFromExtension(string extension)
    {
      HashSet<string> result = new HashSet<string>();
      // Quick way: ask the shell for the associated class key
      // and read the subkeys of its shell key.
      try
      {
        IntPtr regKey;
        int res = AssocQueryKey(
          AssociationLevel.InitIgnoreUnknown,
          AssociationType.ShellExecClass,
          extension,
          null,
          out regKey
        );
        // Zero is S_OK; on success the shell's verb list is used on its own and the registry walk
        // below is skipped.
        if (res == 0)
        {
          // The handle is wrapped with ownership, so it is released when the key is disposed or
          // finalised.
          RegistryKey key = RegistryKey.FromHandle(
            new Microsoft.Win32.SafeHandles.SafeRegistryHandle(regKey, true)
          );
          // Throws when the class key has no "shell" subkey; the catch then falls through to the
          // registry walk.
          string[] subKeyNames = key.OpenSubKey("shell").GetSubKeyNames();
          foreach (string kn in subKeyNames)
            result.Add(kn.ToLower());
          return result;
        }
      }
      catch { }

      // Gathers verbs from every place they may be registered: the extension key, its ProgID,
      // SystemFileAssociations for the extension and for its PerceivedType. The set merges
      // duplicates, and names are lower-cased so comparisons ignore case.
      try
      {
        // Slower way - reads HKEY_CLASSES_ROOT subkeys
        RegistryKey cr = Registry.ClassesRoot;
        RegistryKey ext = cr.OpenSubKey(extension);
        if (ext == null)
          return result;
        RegistryKey extShell = ext.OpenSubKey("shell");
        if (extShell != null)
        {
          string[] subKeyNames = extShell.GetSubKeyNames();
          foreach (string kn in subKeyNames)
            result.Add(kn.ToLower());
        }

        // The default value of the extension key names its ProgID; an empty string is used when it
        // is absent.
        string id = ext.GetValue("", "").ToString();
        if (!string.IsNullOrEmpty(id))
        {
          extShell = cr.OpenSubKey(id + @"\shell");
          if (extShell != null)
          {
            string[] subKeyNames = extShell.GetSubKeyNames();
            foreach (string kn in subKeyNames)
              result.Add(kn.ToLower());
          }
        }
        extShell = cr.OpenSubKey(@"SystemFileAssociations\" + extension + @"\shell");
        if (extShell != null)
        {
          string[] subKeyNames = extShell.GetSubKeyNames();
          foreach (string kn in subKeyNames)
            result.Add(kn.ToLower());
        }

        id = ext.GetValue("PerceivedType", "").ToString();
        if (!string.IsNullOrEmpty(id))
        {
          extShell = cr.OpenSubKey(@"SystemFileAssociations\" + id + @"\shell");
          if (extShell != null)
          {
            string[] subKeyNames = extShell.GetSubKeyNames();
            foreach (string kn in subKeyNames)
              result.Add(kn.ToLower());
          }
        }
      }
      catch (Exception)
      {
        // Nepodarilo se interpretovat
      }
      // Any failure leaves the verbs gathered so far, possibly none, and this result is then
      // cached by the caller.
      return result;
    }


    /// <summary>
    /// The key to be returned by the association query (ASSOCKEY).
    /// </summary>
    enum AssociationType
    {
      /// <summary>
      /// The key for the class to be used with ShellExecute.
      /// </summary>
      ShellExecClass = 1,

      /// <summary>
      /// The key for the application.
      /// </summary>
      App = 2,

      /// <summary>
      /// The key for the class.
      /// </summary>
      Class = 3,

      /// <summary>
      /// The key for the base class.
      /// </summary>
      BaseClass = 4
    }


    /// <summary>
    /// Flags controlling the association query (ASSOCF).
    /// </summary>
    [Flags]
    enum AssociationLevel
    {
      /// <summary>
      /// No options.
      /// </summary>
      None = 0x0,

      /// <summary>
      /// Ignores user specific settings.
      /// </summary>
      NoUserSettings = 0x10,

      /// <summary>
      /// Fails for unknown file types instead of using the default handler.
      /// </summary>
      InitIgnoreUnknown = 0x400,
    }
  }
}

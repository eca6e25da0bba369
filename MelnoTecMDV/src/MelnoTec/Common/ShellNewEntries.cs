using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace MelnoTec.Common
{
	/// <summary>
	/// The file types the Windows shell offers under "New" (registry: HKEY_CLASSES_ROOT\.ext[\ProgId]\ShellNew),
	/// each able to create its new, empty file.
	/// </summary>
	internal class ShellNewEntries
	{
		/// <summary>
		/// One "New" entry: the file type's name and extension and how its new file is made.
		/// </summary>
		public class Entry
		{
			internal string TemplateFile { get; set; }
			internal byte[] Data { get; set; }

			public string Extension { get; internal set; }

			public string Name { get; internal set; }

			/// <summary>
			/// Writes the new file: a copy of the template file, the given data, or an empty file.
			/// </summary>
			public bool CreateFile(string path)
			{
				try
				{
					if (!string.IsNullOrEmpty(TemplateFile) && File.Exists(TemplateFile))
						File.Copy(TemplateFile, path, true);
					else
						File.WriteAllBytes(path, Data ?? new byte[0]);
					return true;
				}
				catch (Exception ex)
				{
					Logging.WriteException(ex);
					return false;
				}
			}
		}

		private List<Entry> m_entries;

		/// <summary>
		/// The entries, read from the registry on first use, sorted by name.
		/// </summary>
		public List<Entry> Entries => m_entries ?? (m_entries = ReadEntries());

		private static List<Entry> ReadEntries()
		{
			var result = new List<Entry>();
			try
			{
				var root = Registry.ClassesRoot;
				foreach (var ext in root.GetSubKeyNames().Where(n => n.StartsWith(".") && n.Length > 1))
				{
					using (var extKey = root.OpenSubKey(ext))
					{
						if (extKey == null)
							continue;
						var progId = extKey.GetValue(null) as string;
						var shellNew = FindShellNew(extKey, progId);
						if (shellNew == null)
							continue;
						using (shellNew)
						{
							var entry = new Entry { Extension = ext, Name = GetTypeName(root, progId) ?? ext };
							if (shellNew.GetValue("FileName") is string template)
								entry.TemplateFile = Path.IsPathRooted(template) ? template
									: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Templates), template);
							else if (shellNew.GetValue("Data") is byte[] data)
								entry.Data = data;
							else if (shellNew.GetValue("Data") is string text)
								entry.Data = System.Text.Encoding.Default.GetBytes(text);
							else if (shellNew.GetValue("NullFile") == null)
								continue;
							result.Add(entry);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
			}
			return result.OrderBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
		}

		private static RegistryKey FindShellNew(RegistryKey extKey, string progId)
		{
			if (!string.IsNullOrEmpty(progId))
			{
				var key = extKey.OpenSubKey(progId + "\\ShellNew");
				if (key != null)
					return key;
			}
			return extKey.OpenSubKey("ShellNew");
		}

		private static string GetTypeName(RegistryKey root, string progId)
		{
			if (string.IsNullOrEmpty(progId))
				return null;
			using (var key = root.OpenSubKey(progId))
				return key?.GetValue(null) as string;
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MelnoTec.Common;

namespace MelnoTec.DMS.Connection
{
	/// <summary>
	/// One journal record as it is written to a journal file (see JournalCreator).
	/// </summary>
	internal class JournalEntry
	{
		public int Counter { get; set; }
		public DateTime Date { get; set; }
		public string EntryID { get; set; }
		public string EntryType { get; set; }
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public string Action { get; set; }
		public string SessionID { get; set; }
		public string Path { get; set; }
		public string ServerSession { get; set; }
		public Dictionary<string, string> Parameter { get; set; }
	}

	/// <summary>
	/// Writes journal entries as lines of a CSV file, each line being the format with its
	/// {PLACEHOLDERS} replaced by the entry's values (';' inside a value becomes ','). The last
	/// line holds the SHA-256 hash of all lines before it, so VerifyJournal can tell whether the
	/// file was changed after it was written.
	/// </summary>
	internal class JournalCreator : IDisposable
	{
		private const string HashLinePrefix = "#SHA256;";

		private readonly string m_format;
		private readonly StreamWriter m_writer;
		private readonly SHA256 m_sha = SHA256.Create();

		public JournalCreator(string format, string filename)
		{
			m_format = format;
			m_writer = new StreamWriter(filename, false, new UTF8Encoding(false));
			// The header line names the columns in the order of the format.
			WriteLine(format.Replace("{", "").Replace("}", ""));
		}

		public void PrintEntry(JournalEntry entry)
		{
			string Param(JournalParameterName name)
			{
				if (entry.Parameter != null && entry.Parameter.TryGetValue(name.ToString("g"), out var value))
					return value;
				return "";
			}

			var values = new Dictionary<string, string>
			{
				{ "NUMBER", entry.Counter.ToString() },
				{ "ID", entry.ServerSession },
				{ "DATE", entry.Date.ToString("yyyy-MM-dd") },
				{ "TIME", entry.Date.ToString("HH:mm:ss") },
				{ "USER", entry.DisplayName },
				{ "IP", "" },
				{ "SESSION", entry.SessionID },
				{ "ACTION", entry.Action },
				{ "TYPE", entry.EntryType },
				{ "ENTRY_ID", entry.EntryID },
				{ "PATH", entry.Path },
				{ "FILENAME", entry.Name },
				{ "VERSION", Param(JournalParameterName.Version) },
				{ "STATE", Param(JournalParameterName.State) },
				{ "CREATED", Param(JournalParameterName.Created) },
				{ "ARCHIVED", Param(JournalParameterName.Archived) },
				{ "EXPIRATION", Param(JournalParameterName.ExpirationDate) },
				{ "OLD_NAME", Param(JournalParameterName.OldName) },
				{ "OLD_PATH", Param(JournalParameterName.OldPath) },
				{ "LOGIN_RESULT", Param(JournalParameterName.LoginResult) },
				{ "OPERATION_ID", "" },
			};

			var line = m_format;
			foreach (var v in values)
				line = line.Replace("{" + v.Key + "}", (v.Value ?? "").Replace(";", ",").Replace("\r", " ").Replace("\n", " "));
			WriteLine(line);
		}

		private void WriteLine(string line)
		{
			var bytes = Encoding.UTF8.GetBytes(line + "\n");
			m_sha.TransformBlock(bytes, 0, bytes.Length, null, 0);
			m_writer.Write(line + "\n");
		}

		public void Dispose()
		{
			m_sha.TransformFinalBlock(new byte[0], 0, 0);
			m_writer.Write(HashLinePrefix + m_sha.Hash.ToHexString() + "\n");
			m_writer.Dispose();
			m_sha.Dispose();
		}

		/// <summary>
		/// True when the file ends with the hash line and the hash matches the lines before it.
		/// </summary>
		public static bool VerifyJournal(string filename)
		{
			var text = File.ReadAllText(filename, Encoding.UTF8);
			int pos = text.LastIndexOf(HashLinePrefix, StringComparison.Ordinal);
			if (pos < 0 || (pos > 0 && text[pos - 1] != '\n'))
				return false;

			var stored = text.Substring(pos + HashLinePrefix.Length).TrimEnd('\r', '\n');
			using (var sha = SHA256.Create())
			{
				var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text.Substring(0, pos)));
				return string.Equals(hash.ToHexString(), stored, StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}

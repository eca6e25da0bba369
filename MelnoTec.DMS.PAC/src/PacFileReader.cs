using System;
using System.IO;
using System.Runtime.Serialization;
using MelnoTec.Common;
using MelnoTec.DMS.PAC;
using System.Reflection;

/// <summary>
/// Liest die Kopfdaten einer PAC-Datei und prüft diese auf Versionskonflikte.
/// </summary>
internal sealed class PacFileReader : IProgressJob
{
	private Stream stream;

	private FixedRecord info;

	private string path;

	/// <summary>
	/// Konstruiert einen Leser für den gegebenen Stream.
	/// </summary>
	/// <param name="stream">Zu lesender Stream.</param>
	public PacFileReader(Stream stream)
	{
		this.path = (stream is FileStream) ? ((FileStream)stream).Name : string.Empty;
		this.stream = stream;
		// Anything shorter than one 2048-byte header block cannot be a valid file.
		if(this.stream.Length < 2048)
		{
			throw new PacException(-66, PacErrorType.InvalidFile, path);
		}

		// Header abrufen.
		info = ReadInfo(this.stream);

		if(info == null)
		{
			throw new PacException(-134, PacErrorType.InvalidFile, path);
		}
	}

	public static FixedRecord ReadInfo(Stream stream)
	{
		if(stream.Length < 2048)
		{
			return null;
		}

		// Header abrufen.
		stream.Seek(0, SeekOrigin.Begin);

		byte[] buffer = new byte[2048];
		// The return value of Read is not checked; the length test above is what ensures the
		// stream can hold 2048 bytes.
		stream.Read(buffer, 0, 2048);

		PacHeader sig = new PacHeader();
		PacHeader.ReadFrom(ref sig, buffer);

		if(sig.IsValid() == false)
		{
			return null;
		}

		// Only format version 1 is read here, while PacRecord writes version 2, so this reader
		// does not accept headers that PacRecord writes.
		if(sig.FormatVersion != 1)
		{
			return null;
		}

		if(sig.BlockSize != 2048)
		{
			return null;
		}

		return FixedRecord.Deserialize(buffer);
	}

	private ulong GetLatestRevision()
	{
		ulong currentRev = 0;

		// Bestehende Revisionsdateien finden. Maximum nehmen, da später ausgewertet.
		foreach(string file in Directory.GetFiles(info.Title, "ARYIW_*.rev"))
		{
			try
			{
				// Takes the 16 hex digits after the "ARYIW_" prefix, matching the "{0:x16}" name
				// used in Accept; names that do not parse are skipped.
				ulong rev = Convert.ToUInt64(Path.GetFileName(file).Substring(6, 16), 16);

				if(rev > currentRev)
				{
					currentRev = rev;
				}
			}
			catch
			{
				// Nicht lesbare Versionsdateien ignorieren.
			}
		}

		return currentRev;
	}

	bool IProgressJob.IsReady()
	{
		// Archived or orphaned files, or files whose revision differs from the newest marker,
		// count as ready.
		if(info.IsArchived)
		{
			return true;
		}

		if(Directory.Exists(info.Title) == false)
		{
			return true;
		}

		if(GetLatestRevision() != info.Sequence)
		{
			return true;
		}

		return false;
	}

	bool IProgressJob.Accept(string overridePath)
	{
		// Verzeichnis nicht mehr vorhanden => Keine Konflikte - Datei ablegen.
		if(Directory.Exists(info.Title) == false)
		{
			return false;
		}
		// Delayed Update gestattet => Keine Konflikte - Datei ablegen.
		if(info.IsArchived && File.Exists(UtilityFunctions.PathFileCombine(info.Title, string.Format("ARYIW_{0:x16}.rev", info.Sequence))) == false)
		{
			return false;
		}

		ulong currentRev = GetLatestRevision();

		// Normales Update - Quasi Rev. 0 entspricht erstem Commit, vorher gab es aber weder eine 
		// Rev.-Inkrementierung noch eine entsprechende Datei.
		if(info.IsArchived)
		{
			if(currentRev < info.Sequence)
			{
				return false;
			}
		}
		else if(currentRev <= info.Sequence)
		{
			return false;
		}

		// Konflikt festgestellt => Exception auslösen!
		throw new PacException(-168, PacErrorType.NotClosedWrongVersion);
	}

	void IProgressJob.ReportProgress(IProgressStatus progress)
	{

	}

	/// <summary>
	/// Customer DeserializationBinder.
	/// </summary>
	private sealed class VersionTypeBinder : SerializationBinder
	{
		/// <summary>
		/// This method is called to return a specific type.
		/// </summary>
		/// <param name="assemblyName">The requestd assembly name to be loaded.</param>
		/// <param name="typeName">The name of the type to load.</param>
		/// <returns>The loaded type.</returns>
		public override System.Type BindToType(String assemblyName, String typeName)
		{
			// Object defaulten (Falls fehlerhafte Zuordnung => Eigenes garantieren!)
			AssemblyName asmName = new AssemblyName(assemblyName);
			AssemblyName thisName = Assembly.GetExecutingAssembly().GetName();

			string oldType = typeName;

			// Nur sinnvollen Mapping wenn der Assembly-Name stimmt.
			if(asmName.Name == thisName.Name)
			{
				// Renames apply only to types from this assembly; other assemblies are passed
				// through unchanged.
				if(typeName == StringResolver.Lookup(1067620784))
				{
					typeName = StringResolver.Lookup(1067621209);
				}
				else if(typeName == StringResolver.Lookup(1067620754))
				{
					typeName = StringResolver.Lookup(1067621128);
				}
				else if(typeName == StringResolver.Lookup(1067620431))
				{
					typeName = StringResolver.Lookup(1067621370);
				}
				else if(typeName == StringResolver.Lookup(1067620599))
				{
					typeName = StringResolver.Lookup(1067621287);
				}
				else if(typeName == StringResolver.Lookup(1067620391))
				{
					typeName = StringResolver.Lookup(1067621267);
				}
				else if(typeName == StringResolver.Lookup(1067620526))
				{
					typeName = StringResolver.Lookup(1067620952);
				}
				else if(typeName == StringResolver.Lookup(1067620484))
				{
					typeName = StringResolver.Lookup(1067620875);
				}
				else if(typeName == StringResolver.Lookup(1067620383))
				{
					typeName = StringResolver.Lookup(1067621108);
				}
				else if(typeName == StringResolver.Lookup(1067621216))
				{
					typeName = StringResolver.Lookup(1067621025);
				}

				// The recorded assembly version is replaced by the running one, so older files
				// bind to current types.
				assemblyName = thisName.FullName;
			}

			Logging.WriteDebug("Bound fileType '{0}','{1}' to '{2}'", assemblyName, oldType, typeName);

			//The formatting of this string must be exactly the following string, or it will not work!
			return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
		}
	}
}

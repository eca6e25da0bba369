using System;
using System.Linq;
using System.Text;

/// <remarks>
/// [Header]
///	0 - 8 Identifer
///	10 - 18 Version
///	18 - 538 Name
///	538 - 794 Description
///
///	794 - 802 Flags
///	802 - 806 Sequenz
///	806 - 2048 Reserved Area
/// </remarks>
internal sealed class PacRecord
{
	#region Variables

	// Identifier für das PAC File
	private PacHeader signature;

	// Flags der Datei
	private ulong flags;

	// Versionsnummer der Datei
	private ulong version;

	// Dateiname des LOS
	private string fileName;

	// Beschreibung der LOS
	private string description;

	// Laufende Nummer der Datei
	private uint sequence;

	// Reservierter Bereich
	private byte[] reserved;

	#endregion

	#region Konstruktoren

	/// <summary>
	/// Konstruiert einen Standard-PAC-Header.
	/// </summary>
	/// <param name="sequence">Laufende Nummer der Datei.</param>
	public PacRecord(uint sequence)
	{
		// Signatur Definieren.
		signature.Magic = 0x58434150;
		// The reader accepts only a block size of exactly 2048, so a header built here must keep
		// this value.
		signature.BlockSize = 2048;
		signature.FormatVersion = 2;

		// Revision setzen.
		version = 0;

		// Keine Flags.
		flags = 0;

		// Leerer Dateiname und leere Beschreibung.
		fileName = string.Empty;
		description = string.Empty;

		this.sequence = sequence;

		// Reserved-Area in der Größe von 1242 Bytes
		reserved = Enumerable.Repeat((byte)0, 1242).ToArray();
	}

	/// <summary>
	/// Konstruiert einen PAC-Header auf Grundlage des gegebenen Datensatzes.
	/// </summary>
	/// <param name="record">Datensatz</param>
	public PacRecord(FixedRecord record)
	{
		// Signatur Definieren.
		signature.Magic = 0x58434150;
		signature.BlockSize = 2048;
		signature.FormatVersion = 2;

		// Revision setzen.
		version = record.Sequence;

		// Flags aus dem Datensatz übernehmen.
		flags = 0;

		// Lock maps to bit 2 and archive to bit 1, the same bits IsLocked and IsClosed read back.
		if(record.IsLocked)
		{
			flags |= 4;
		}

		if(record.IsArchived)
		{
			flags |= 2;
		}

		// Dateiname und Beschreibung übernehmen.
		fileName = record.Title;
		description = record.Description;

		// A header built from a record always starts at sequence 1, whatever the record's own
		// sequence.
		sequence = 1;

		// Reserved-Area in der Größe von 1242 Bytes
		reserved = Enumerable.Repeat((byte)0, 1242).ToArray();
	}

	/// <summary>
	/// Konstruiert einen PAC-Header über die gegebene Bytelist.
	/// </summary>
	public PacRecord(byte[] data)
	{
		// Fills magic, format version and block size from bytes 0 to 8; bytes 8 and 9 are left
		// unread.
		PacHeader.ReadFrom(ref signature, data);

		// Numbers are stored little-endian, so on a big-endian host each field's bytes are
		// reversed before conversion.
		if(BitConverter.IsLittleEndian)
		{
			version = BitConverter.ToUInt64(data, 10);
			flags = BitConverter.ToUInt64(data, 794);
			sequence = BitConverter.ToUInt32(data, 802);
		}
		else
		{
			version = BitConverter.ToUInt64(data.Skip(10).Take(8).Reverse().ToArray(), 0);
			flags = BitConverter.ToUInt64(data.Skip(794).Take(8).Reverse().ToArray(), 0);
			sequence = BitConverter.ToUInt32(data.Skip(802).Take(4).Reverse().ToArray(), 0);
		}

		// Name and description are UTF-16 with zero padding; trailing NUL characters are trimmed
		// so a short name reads back without padding.
		fileName = Encoding.Unicode.GetString(data, 18, 520).TrimEnd('\0');
		description = Encoding.Unicode.GetString(data, 538, 256).TrimEnd('\0');

		// Konstruieren.
		reserved = data.Skip(806).ToArray();
	}
	#endregion

	#region Funktionen

	/// <summary>
	/// Ruft die Signatur der Datei ab, die überprüft werden sollte, um
	/// sicherzustellen, dass die beabsichtigte Datei geoeffnet wird.
	/// </summary>
	/// <returns>Signatur.</returns>
	public PacHeader GetHeader()
	{
		return signature;
	}

	/// <summary>
	/// Prüft, ob das Primär-Flag gesetzt ist.
	/// </summary>
	/// <returns>
	/// TRUE wenn das Flag gesetzt ist ansonsten FALSE.
	/// </returns>
	public bool IsPrimary()
	{
		return (flags & 0x0001) != 0;
	}

	/// <summary>
	/// Setzt das Primär-Flag.
	/// </summary>
	/// <param name="primary">TRUE wenn das Flag gesetzt wird, andernfalls FALSE.</param>
	public void SetPrimary(bool primary)
	{
		if(primary)
		{
			flags |= 1;
		}
		else
		{
			// Clears only bit 0 and keeps every other flag.
			flags &= 0xFFFFFFFFFFFFFFFE;
		}
	}

	/// <summary>
	/// Prüft, ob die Datei geschlossen ist.
	/// </summary>
	/// <returns>
	/// TRUE wenn die Datei geschlossen ist ansonsten FALSE.
	/// </returns>
	public bool IsClosed()
	{
		return (flags & 0x0002) != 0;
	}

	/// <summary>
	/// Setzt, ob die Datei geschlossen ist.
	/// </summary>
	/// <param name="closed">TRUE wenn die Datei geschlossen ist, andernfalls FALSE.</param>
	public void SetClosed(bool closed)
	{
		if(closed)
		{
			flags |= 2;
		}
		else
		{
			// Clears only bit 1 and keeps every other flag.
			flags &= 0xFFFFFFFFFFFFFFFD;
		}
	}

	/// <summary>
	/// Prüft, ob die Datei gesperrt ist.
	/// </summary>
	/// <returns>
	/// TRUE wenn die Datei gesperrt ist ansonsten FALSE.
	/// </returns>
	public bool IsLocked()
	{
		return (flags & 0x00000004) != 0;
	}

	/// <summary>
	/// Setzt, ob die Datei gesperrt ist.
	/// </summary>
	/// <param name="status">TRUE wenn die Datei gesperrt ist, andernfalls FALSE.</param>
	public void SetLocked(bool status)
	{
		if(status)
		{
			flags |= 4;
		}
		else
		{
			// Clears only bit 2 and keeps every other flag.
			flags &= 0xFFFFFFFFFFFFFFFB;
		}
	}

	/// <summary>
	/// Ruft die Version der PAC-Datei ab.
	/// </summary>
	/// <returns>Version.</returns>
	public ulong GetVersion()
	{
		return version;
	}

	/// <summary>
	/// Setzt die Version der PAC-Datei.
	/// </summary>
	/// <param name="ver">Version.</param>
	public void SetVersion(ulong ver)
	{
		version = ver;
	}

	/// <summary>
	/// Ruft den Dateinamen der gesamten PAC-Datei ab.
	/// </summary>
	/// <returns>Dateiname.</returns>
	public string GetName()
	{
		return fileName;
	}

	/// <summary>
	/// Setzt den Namen der PAC-Datei.
	/// </summary>
	/// <param name="name">Name.</param>
	public void SetName(string name)
	{
		this.fileName = name ?? string.Empty;
	}

	/// <summary>
	/// Ruft die Beschreibung der gesamten PAC-Datei ab.
	/// </summary>
	/// <returns>Beschreibung.</returns>
	public string GetDescription()
	{
		return description;
	}

	/// <summary>
	/// Setzt die Beschreibung der PAC-Datei.
	/// </summary>
	/// <param name="description">Beschreibung.</param>
	public void SetDescription(string description)
	{
		this.description = description ?? string.Empty;
	}

	/// <summary>
	/// Ruft die laufende Nummer der PAC-Datei ab.
	/// </summary>
	/// <returns>Laufende Nummer.</returns>
	public uint GetSequence()
	{
		return sequence;
	}

	/// <summary>
	/// Setzt die laufende Nummer der PAC-Datei.
	/// </summary>
	/// <param name="seq">Laufende Nummer.</param>
	public void SetSequence(uint seq)
	{
		sequence = seq;
	}

	/// <summary>
	/// Erzeugt eine Kopie dieses Headers.
	/// </summary>
	/// <returns>Kopie.</returns>
	public PacRecord Clone()
	{
		PacRecord ret = (PacRecord)this.MemberwiseClone();

		// MemberwiseClone shares the array, so the reserved bytes are copied to keep the clone
		// independent.
		ret.reserved = reserved.ToArray();

		return ret;
	}

	/// <summary>
	/// Schreibt den Header in den gegebenen Puffer.
	/// </summary>
	/// <param name="data">Zielpuffer.</param>
	internal void WriteTo(byte[] data)
	{
		PacHeader.WriteTo(signature, data);

		// Bytes 8 and 9 sit between signature and version and are always written as zero.
		data[8] = 0;
		data[9] = 0;

		if(BitConverter.IsLittleEndian)
		{
			Array.Copy(BitConverter.GetBytes(version), 0, data, 10, 8);
			Array.Copy(BitConverter.GetBytes(flags), 0, data, 794, 8);
			Array.Copy(BitConverter.GetBytes(sequence), 0, data, 802, 4);
		}
		else
		{
			Array.Copy(BitConverter.GetBytes(version).Reverse().ToArray(), 0, data, 10, 8);
			Array.Copy(BitConverter.GetBytes(flags).Reverse().ToArray(), 0, data, 794, 8);
			Array.Copy(BitConverter.GetBytes(sequence).Reverse().ToArray(), 0, data, 802, 4);
		}

		// The whole name and description area is zeroed first, so a shorter value leaves no bytes
		// of an earlier, longer one behind.
		for(int i = 18; i < 794; i++)
		{
			data[i] = 0;
		}

		int numBytes = Encoding.Unicode.GetByteCount(fileName);
		// Truncated to 520 bytes (260 UTF-16 units); a cut can split a surrogate pair.
		Array.Copy(Encoding.Unicode.GetBytes(fileName), 0, data, 18, Math.Min(numBytes, 520));

		numBytes = Encoding.Unicode.GetByteCount(description);
		// Truncated to 256 bytes (128 UTF-16 units).
		Array.Copy(Encoding.Unicode.GetBytes(description), 0, data, 538, Math.Min(numBytes, 256));

		// A buffer of 806 bytes or less gets no reserved area; a longer one receives at most what
		// fits.
		if(data.Length > 806)
		{
			Array.Copy(reserved, 0, data, 806, Math.Min(reserved.Length, data.Length - 806));
		}
	}

	#endregion
}

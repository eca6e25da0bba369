/*
 * Holds a version-1 file system entry as a data contract and converts it to the current entry
 * type, copying the fields directly and rebuilding the type flags bit by bit.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC.LegacyVer1
{
	/// <summary>
	/// Dateisystemeintrag im Format der Version 1.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "", Name = "PacFSEntry")]
	public class PacFSEntryV1
	{
		[DataMember(Order = 1)]
		public string Id;

		[DataMember(Order = 2)]
		public string Parent;

		[DataMember(Order = 3)]
		public string Name;

		[DataMember(Order = 4)]
		public PacFSEntryTypeV1 Type;

		[DataMember(Order = 5)]
		public DateTime Timestamp;

		/// <summary>
		/// Lock is optional and is not written when null, so entries without a lock still
		/// deserialize.
		/// </summary>
		[DataMember(Order = 6, IsRequired = false, EmitDefaultValue = false)]
		public PacLockInfo Lock;

		/// <summary>
		/// Wandelt den Eintrag in den aktuellen Typ um.
		/// </summary>
		/// <returns>Eintrag im aktuellen Format.</returns>
		public PacFSEntry ToCurrentType()
		{
			PacFSEntry entry = new PacFSEntry();
			entry.Id = Id;
			entry.Parent = Parent;
			entry.Name = Name;
			entry.Timestamp = Timestamp;
			entry.Lock = Lock;

			// Each version-1 flag is tested separately and ORed into the new value, so combined
			// flags carry over; with none of these six bits set the result stays Unknown, and
			// other bits are dropped.
			PacFSEntryType type = PacFSEntryType.Unknown;

			if((Type & PacFSEntryTypeV1.Folder) != 0)
			{
				type |= PacFSEntryType.Folder;
			}

			if((Type & PacFSEntryTypeV1.File) != 0)
			{
				type |= PacFSEntryType.File;
			}

			if((Type & PacFSEntryTypeV1.FieldGroup) != 0)
			{
				type |= PacFSEntryType.FieldGroup;
			}

			if((Type & PacFSEntryTypeV1.Field) != 0)
			{
				type |= PacFSEntryType.Field;
			}

			if((Type & PacFSEntryTypeV1.DeletedField) != 0)
			{
				type |= PacFSEntryType.DeletedField;
			}

			if((Type & PacFSEntryTypeV1.InternalField) != 0)
			{
				type |= PacFSEntryType.InternalField;
			}

			entry.Type = type;

			return entry;
		}
	}
}

/*
 * Holds version-1 file information as a data contract and converts it to the current file
 * information, copying dates, size and hash, mapping nested field data and versions, and deriving
 * the working-copy state.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC.LegacyVer1
{
	/// <summary>
	/// Dateiinformationen im Format der Version 1.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "", Name = "PacFileInfo")]
	public class PacFileInfoV1
	{
		[DataMember(Order = 1)]
		public string Id;

		[DataMember(Order = 2)]
		public DateTime Created;

		[DataMember(Order = 3)]
		public string CreatedBy;

		[DataMember(Order = 4, IsRequired = false, EmitDefaultValue = false)]
		public DateTime? Modified;

		[DataMember(Order = 5, IsRequired = false, EmitDefaultValue = false)]
		public string ModifiedBy;

		[DataMember(Order = 6, IsRequired = false, EmitDefaultValue = false)]
		public DateTime? Archived;

		[DataMember(Order = 7, IsRequired = false, EmitDefaultValue = false)]
		public string ArchivedBy;

		[DataMember(Order = 8, IsRequired = false, EmitDefaultValue = false)]
		public DateTime? ExpirationDate;

		[DataMember(Order = 9)]
		public long Size;

		[DataMember(Order = 10)]
		public string WorkingCopyState;

		[DataMember(Order = 11)]
		public string MaxVersion;

		[DataMember(Order = 12)]
		public string Hash;

		[DataMember(Order = 13)]
		public PacFieldDataV1[] FieldData;

		[DataMember(Order = 14)]
		public PacVersionInfoV1[] Versions;

		/// <summary>
		/// Wandelt die Dateiinformationen in den aktuellen Typ um.
		/// </summary>
		/// <returns>Dateiinformationen im aktuellen Format.</returns>
		public PacFileInfo ToCurrentVersion()
		{
			PacFileInfo info = new PacFileInfo();
			info.Id = Id;
			info.Created = Created;
			info.CreatedBy = CreatedBy;
			info.Modified = Modified;
			info.ModifiedBy = ModifiedBy;
			info.Archived = Archived;
			info.ArchivedBy = ArchivedBy;
			info.ExpirationDate = ExpirationDate;
			info.Size = Size;

			// An empty working-copy state means no binary version: OnLastVersion is false and
			// BinaryVersion becomes an empty string.
			if(string.IsNullOrEmpty(WorkingCopyState))
			{
				info.OnLastVersion = false;
				info.BinaryVersion = string.Empty;
			}
			else
			{
				info.BinaryVersion = WorkingCopyState;

				// When the working copy equals MaxVersion, it counts as the last version only if
				// there is no field data or the file is archived; otherwise Modified is set to the
				// current time and ModifiedBy to a resolved string.
				if(MaxVersion == WorkingCopyState)
				{
					if(FieldData == null || FieldData.Length == 0 || Archived.HasValue)
					{
						info.OnLastVersion = true;
					}
					else
					{
						info.Modified = DateTime.Now;
						info.ModifiedBy = StringResolver.Lookup(1067620186);
					}
				}
			}

			info.MaxVersion = MaxVersion;
			info.Hash = Hash;

			if(FieldData != null)
			{
				info.FieldData = FieldData.Select(p => p.ToCurrentType()).ToArray();
			}

			if(Versions != null)
			{
				info.Versions = Versions.Select(p => p.ToCurrentVersion()).ToArray();
			}

			// If Modified is still unset, it falls back to the version entry whose number equals
			// MaxVersion; for MaxVersion "3", the first entry with version "3" supplies Created
			// and CreatedBy. Modified set from the copied value or stamped above skips this.
			if(!info.Modified.HasValue && !string.IsNullOrEmpty(info.MaxVersion) && Versions != null)
			{
				PacVersionInfoV1 latest = Versions.Where(p => p.Version == info.MaxVersion).FirstOrDefault();

				if(latest != null)
				{
					info.Modified = latest.Created;
					info.ModifiedBy = latest.CreatedBy;
				}
			}

			return info;
		}
	}
}

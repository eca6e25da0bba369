using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC.LegacyVer1
{
	/// <summary>
	/// Felddaten im Format der Version 1.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "", Name = "PacFieldData")]
	public class PacFieldDataV1
	{
		[DataMember(Order = 1)]
		public string FieldId;

		[DataMember(Order = 2)]
		public string Data;

		/// <summary>
		/// Wandelt die Felddaten in den aktuellen Typ um.
		/// </summary>
		/// <returns>Felddaten im aktuellen Format.</returns>
		public PacFieldData ToCurrentType()
		{
			// Straight field copy; the version 1 and current layouts hold the same data.
			return new PacFieldData() { FieldId = FieldId, Data = Data };
		}
	}
}

/*
 * Describes one Outlook action link as JSON, covering filing, category assignment, moving to a
 * folder, and whether it applies to the mail or its attachments. Only JsonProperty members are
 * serialized, and unknown members are kept in AdditionalData.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoTec.DMS {
	[JsonObject( MemberSerialization.OptIn )]
	internal class OutlookActionLinkModel {

	    /// <summary>
	    /// Json.NET runs this constructor before filling properties. Any property missing from the
	    /// payload therefore keeps these defaults: applies to mail, not to attachments, not saved
	    /// as msg, empty field data.
	    /// </summary>
	    public OutlookActionLinkModel() {
            FieldData = new Dictionary<string, string>();

            ApplyToMail = true;
            ApplyToAttachment = false;
            SaveAsMsg = false;
		}

        [JsonProperty]
		public string Name { get; set; }

		[JsonProperty]
		public string PlugInName { get; set; }

		[JsonProperty]
        public string ActionLink { get; set; }

		[JsonProperty]
		public bool AssignCategory { get; set; }

		[JsonProperty]
		public string Category { get; set; }

        [JsonProperty]
        public string FileName { get; set; }

        [JsonProperty]
        public Dictionary<string, string> FieldData { get; set; }

		[ JsonProperty ]
		public bool MultiFile { get; set; }

		[JsonProperty]
		public bool MoveToFolder { get; set; }

		[JsonProperty]
		public string MoveToFolderName { get; set; }

		/// <summary>
		/// This field and MoveToFolderEntryId are stored as opaque strings next to
		/// MoveToFolderName.
		/// </summary>
		[JsonProperty]
		public string MoveToFolderStoreId { get; set; }

		[JsonProperty]
		public string MoveToFolderEntryId { get; set; }

		[ JsonProperty ]
		public bool ApplyToMail { get; set; }

		[ JsonProperty ]
		public bool SaveAsMsg { get; set; }

		[ JsonProperty ]
		public bool ApplyToAttachment { get; set; }

		[ JsonProperty ]
		public bool SaveAttachments { get; set; }

		[JsonExtensionData]
		public IDictionary<string, JToken> AdditionalData { get; set; }
	}
}

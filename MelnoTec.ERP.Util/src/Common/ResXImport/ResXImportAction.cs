/*
 * Describes an import as JSON: entities each carry an ordered list of actions that fill one field
 * by value, expression, reference, document or nested entities. Only members marked [JsonProperty]
 * are serialized. Actions is typed as the abstract ResXImportAction, so reading it back needs type
 * names in the JSON; the DisplayName on each subclass gives the short name that
 * DisplayNameSerializationBinder writes and resolves.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MelnoTec.Common.ResXImport
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class ResXImportAction
    {
        /// <summary>
        /// Names the target field that the action fills.
        /// </summary>
        [JsonProperty]
        public string FieldName { get; set; }
    }

    [DisplayName("AddDocumentToDirectoryAction")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ResXImportAddDocumentToDirectoryAction : ResXImportAction
    {
        [JsonProperty]
        public string FileId { get; set; }

        [JsonProperty]
        public string DefaultFileName { get; set; }

        [JsonProperty]
        public bool DoOCR { get; set; }
    }

    [DisplayName("AssignDocumentAction")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ResXImportAssignDocumentAction : ResXImportAction
    {
        [JsonProperty]
        public string FileId { get; set; }

        [JsonProperty]
        public string DefaultFileName { get; set; }

        [JsonProperty]
        public string DefaultFileNameExtension { get; set; }

        [JsonProperty]
        public bool DoOcR { get; set; }
    }

    [DisplayName("AssignExpressionAction")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ResXImportAssignExpressionAction : ResXImportAction
    {
        [JsonProperty]
        public string Expression { get; set; }

        /// <summary>
        /// The initializer keeps true when the JSON omits the property; DefaultValue tells Json.NET
        /// which value counts as the default when default handling is on.
        /// </summary>
        [JsonProperty]
        [DefaultValue(true)]
        public bool Overwrite { get; set; } = true;


        [JsonProperty]
        public Dictionary<string, string> AdditionalValues { get; set; }
    }

    [DisplayName("AssignExtReferenceAction")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ResXImportAssignExtReferenceAction : ResXImportAction
    {
        [JsonProperty]
        public ResXImportEntity[] Entities { get; set; }
    }

    /// <summary>
    /// The display name is matched exactly against type names in stored JSON, so it must keep this
    /// spelling.
    /// </summary>
    [DisplayName("AssignRefereceAction")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ResXImportAssignRefereceAction : ResXImportAction
    {
        [JsonProperty]
        public string Expression { get; set; }


        [JsonProperty]
        public bool AllowNullValue { get; set; }
    }

    [DisplayName("AssignValueAction")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ResXImportAssignValueAction : ResXImportAction
    {
        [JsonProperty]
        public object Value { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ResXImportDescription
    {
        /// <summary>
        /// A const, so never serialized; only Version is written.
        /// </summary>
        public const string FileName = "import.conf";

        /// <summary>
        /// Starts at 1 when the JSON carries no version.
        /// </summary>
        [JsonProperty]
        public int Version { get; set; } = 1;
    }

    [DisplayName("Entity")]
    [JsonObject(MemberSerialization.OptIn)]
    public class ResXImportEntity
    {
        [JsonProperty]
        public int RefId { get; set; }

        [JsonProperty]
        public bool CreateNewEntity { get; set; }

        /// <summary>
        /// Starts as an empty list, so an entity with no actions in its JSON still has a non-null
        /// list.
        /// </summary>
        [JsonProperty]
        public List<ResXImportAction> Actions { get; set; } = new List<ResXImportAction>();


        /// <summary>
        /// Null when the JSON gives no id.
        /// </summary>
        [JsonProperty]
        public int? EntityId { get; set; }
    }
}

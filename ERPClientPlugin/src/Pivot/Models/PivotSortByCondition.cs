/*
 * One sort-by condition for a pivot field, serialized as a fieldId and value pair.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
    using Newtonsoft.Json;

    public class PivotSortByCondition
    {
        private string fieldId;
        private object value;

        [JsonProperty("fieldId")]
        public string FieldId { get => this.fieldId; set => this.fieldId = value; }

        /// <summary>
        /// Typed as object, so any JSON value is accepted.
        /// </summary>
        [JsonProperty("value")]
        public object Value { get => this.value; set => this.value = value; }
    }
}

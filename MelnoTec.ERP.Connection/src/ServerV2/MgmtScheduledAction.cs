/*
 * Describes a recurring action of an application together with the result of its last run, as JSON
 * data under fixed keys. The scheduling fields TimeUnit, Interval, ExecutionAt, ExecutionDays and
 * ExecutionStrategy sit side by side without validation. LastExecution, ExecutedSuccessfully and
 * LastMessage record the outcome of the previous run.
 */
using MelnoTec.Common.Base;
using MelnoTec.SME.SharedTypes;
using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtScheduledAction
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }
        /// <summary>
        /// Unlike LastExecution, this is non-nullable, so a JSON null makes deserialization throw
        /// and a missing key yields DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
        [JsonPropertyName("applicationId")]
        public int ApplicationId { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("action")]
        public string Action { get; set; }
        [JsonPropertyName("timeUnit")]
        public MgmtScheduledActionUnitType TimeUnit { get; set; }
        [JsonPropertyName("interval")]
        public int Interval { get; set; }
        /// <summary>
        /// Null when the key is absent, so readers must check before iterating; an empty array is
        /// kept as empty.
        /// </summary>
        [JsonPropertyName("executionAt")]
        public TimeSpan[] ExecutionAt { get; set; }
        [JsonPropertyName("executionDays")]
        public int[] ExecutionDays { get; set; }
        [JsonPropertyName("executionStrategy")]
        public MgmtScheduledActionExecutionStrategy ExecutionStrategy { get; set; }
        [JsonPropertyName("lastExecution")]
        public DateTime? LastExecution { get; set; }
        [JsonPropertyName("executedSuccessfully")]
        public bool ExecutedSuccessfully { get; set; }
        [JsonPropertyName("lastMessage")]
        public string LastMessage { get; set; }
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
    }
}

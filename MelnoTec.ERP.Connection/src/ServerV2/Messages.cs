/*
 * Message shapes the client exchanges with the server as JSON: job notifications, request results
 * with their call id and optional payload, job results that add a job id to a request result, and
 * a debug message holding one command string.
 */
using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class JobNotificationMessage {

        [JsonPropertyName( "jobId" )]
        public int JobId { get; set; }

        [JsonPropertyName( "notification" )]
        public Notification Notification { get; set; }
    }

    /// <summary>
    /// A request result; type and resultType are separate keys, the first an enum and the second a
    /// plain string.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class RequestResultMessage {

        [JsonPropertyName( "type" )]
        public RequestResultType Type { get; set; }
        
        [JsonPropertyName( "code" )]
        public int Code { get; set; }
        
        [JsonPropertyName( "message" )]
        public string Message { get; set; }
        
        /// <summary>
        /// Held as uint, so a negative number in the JSON fails to deserialize.
        /// </summary>
        [JsonPropertyName( "callId" )]
        public uint CallId { get; set; }
        
        /// <summary>
        /// Nullable, so a missing or null timestamp stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [JsonPropertyName( "serverTimestamp" )]
        public DateTime? ServerTimestamp { get; set; }

        [JsonPropertyName( "resultType" )]
        public string ResultType { get; set; }

        /// <summary>
        /// Typed as object, so System.Text.Json reads the payload as a JsonElement and a caller
        /// must convert it.
        /// </summary>
        [JsonPropertyName( "result" )]
        public object Result { get; set; }
    }

    /// <summary>
    /// Inherits every key of RequestResultMessage and adds only jobId.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class JobResultMessage : RequestResultMessage {

        [JsonPropertyName( "jobId" )]
        public int JobId { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class DebugPerformCommandMessage {

        [JsonPropertyName( "command" )]
        public string Command { get; set; }
    }
}

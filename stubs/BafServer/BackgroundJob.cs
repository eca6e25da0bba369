// Stand-in for the BAF application server (not the real server): a long call that the server runs
// as a job. The reply carries its id in ResultJobID; the job runs once the client opens
// app/core/socket/{sid}/{jobId} and talks over it: bgjob_start, bgjob_progress, bgjob_output,
// bgjob_halt (answered by bgjob_resume or bgjob_cancel), then bgjob_finish or bgjob_error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using StandInServer;

namespace BafServer
{
    internal class BackgroundJob
    {
        public string Id { get; } = Guid.NewGuid().ToString();
        public string SessionId { get; set; }
        public string Kind { get; set; }
        public Action<BackgroundJob> Body { get; set; }
        /// <summary>Set once the client's socket took the job, until it ended.</summary>
        public bool Running { get; set; }

        private WebSocketChannel m_channel;

        public void Run(WebSocketChannel channel)
        {
            m_channel = channel;
            try
            {
                Send("bgjob_start", new Dictionary<string, string> { ["jobId"] = Id });
                Body(this);
            }
            catch (Exception ex)
            {
                Error(ResultType.InternalError, 0, ex.Message);
            }
            Running = false;
            // The client closes after finish or error; answer its close and end.
            while (m_channel.ReceiveText() != null) { }
        }

        public void Progress(double progress, string action) =>
            Send("bgjob_progress", new Dictionary<string, string> { ["progress"] = progress.ToString(CultureInfo.InvariantCulture), ["action"] = action });

        public void Output(string output, bool error = false) =>
            Send("bgjob_output", new Dictionary<string, string> { ["output"] = output, ["error"] = error ? "true" : "false" });

        /// <summary>
        /// Asks the client and waits for its answer: the values it resumes with, or null when it
        /// cancels or goes away.
        /// </summary>
        public Dictionary<string, string> Halt(Dictionary<string, string> question)
        {
            Send("bgjob_halt", question);
            string text;
            while ((text = m_channel.ReceiveText()) != null)
            {
                using (var doc = JsonDocument.Parse(text))
                {
                    var type = doc.RootElement.GetProperty("type").GetString();
                    if (type == "bgjob_cancel")
                        return null;
                    if (type == "bgjob_resume")
                        return doc.RootElement.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Object
                            ? JsonSerializer.Deserialize<Dictionary<string, string>>(data.GetRawText())
                            : new Dictionary<string, string>();
                }
            }
            return null;
        }

        public void Finish() => Send("bgjob_finish", new Dictionary<string, string>());

        public void Error(ResultType type, int code, string message) =>
            Send("bgjob_error", new Dictionary<string, string>
            {
                ["type"] = ((int)type).ToString(CultureInfo.InvariantCulture),
                ["code"] = code.ToString(CultureInfo.InvariantCulture),
                ["message"] = message,
            });

        private void Send(string type, Dictionary<string, string> data) =>
            m_channel.SendText(Json.Serialize(new { type, data }));
    }
}

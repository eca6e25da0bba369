// Stand-in for the DATEV accounting dxso-jobs API that 015 MelnoTec.DATEVconnect uploads to: clients,
// client data, create job, upload files, finalize, job status, protocol entries. It keeps the jobs and
// the files sent to them; JobProcessor.cs reads the files when a job is finalized. Written from 015's
// callers, not from DATEV's service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace DatevServer
{
    public partial class DatevServer
    {
        public const int MaxFileSize = 20 * 1024 * 1024;
        public const int MaxJobSize = 150 * 1024 * 1024;

        private const string PayableImport = "accountsPayableLedgerImport";
        private const string ReceivableImport = "accountsReceivableLedgerImport";

        private readonly Dictionary<string, Job> m_jobs = new Dictionary<string, Job>();
        private int m_jobCounter;

        /// <summary>
        /// The jobs created so far, by id.
        /// </summary>
        public IReadOnlyDictionary<string, Job> Jobs
        {
            get { lock (m_lock) return new Dictionary<string, Job>(m_jobs); }
        }

        /// <summary>
        /// path: what follows ".../v2/clients", already unescaped.
        /// </summary>
        private void HandleJobsApi(System.Net.HttpListenerContext context, string[] path)
        {
            IssuedToken token = FindAccessToken(context);
            if (token == null)
            {
                Reply(context, 401, new { error = "invalid_token" });
                return;
            }
            if (context.Request.Headers["X-DATEV-Client-Id"] != token.ClientId)
            {
                Reply(context, 403, new { error = "forbidden", error_description = "X-DATEV-Client-Id does not match the token" });
                return;
            }

            string method = context.Request.HttpMethod;
            if (path.Length == 0 && method == "GET")
            {
                Reply(context, 200, Options.Clients);
                return;
            }

            Client client = Options.Clients.FirstOrDefault(c => c.Id == path[0]);
            if (client == null)
            {
                Reply(context, 404, new { error = "not_found", error_description = "client" });
                return;
            }
            if (path.Length == 1 && method == "GET")
            {
                Reply(context, 200, client);
                return;
            }
            if (path[1] != "dxso-jobs")
            {
                Reply(context, 404, new { error = "not_found" });
                return;
            }
            if (path.Length == 2 && method == "POST")
            {
                CreateJob(context, client);
                return;
            }

            Job job;
            lock (m_lock)
                m_jobs.TryGetValue(path[2], out job);
            if (job == null || job.Client != client)
            {
                Reply(context, 404, new { error = "not_found", error_description = "job" });
                return;
            }

            string action = path.Length > 3 ? path[3] : null;
            if (action == null && method == "GET")
                Reply(context, 200, job);
            else if (action == null && method == "PUT")
                Finalize(context, job);
            else if (action == "files" && method == "POST")
                AddFile(context, job);
            else if (action == "protocol-entries" && method == "GET")
                Reply(context, 200, job.Protocol);
            else
                Reply(context, 405, new { error = "method_not_allowed" });
        }

        private void CreateJob(System.Net.HttpListenerContext context, Client client)
        {
            Dictionary<string, string> body;
            using (var reader = new StreamReader(context.Request.InputStream))
                body = JsonSerializer.Deserialize<Dictionary<string, string>>(reader.ReadToEnd());

            string importType = body != null && body.TryGetValue("import_type", out string type) ? type : null;
            string month = body != null && body.TryGetValue("accounting_month", out string m) ? m : null;
            if ((importType != PayableImport && importType != ReceivableImport) || !JobProcessor.TryParseMonth(month, out DateTime monthStart))
            {
                Reply(context, 400, new { error = "invalid_request", error_description = "import_type or accounting_month" });
                return;
            }

            FiscalYear fiscalYear = client.BasicAccountingInformation.FirstOrDefault(f => f.FiscalYearStart <= monthStart && monthStart <= f.FiscalYearEnd);
            if (fiscalYear == null)
            {
                Reply(context, 422, new { error = "invalid_request", error_description = "no fiscal year for " + month });
                return;
            }

            var job = new Job
            {
                ImportType = importType,
                AccountingMonth = month,
                Client = client,
                AccountLength = fiscalYear.AccountLength,
                DatevChartOfAccounts = fiscalYear.DatevChartOfAccounts,
                LedgerFolderNames = client.LedgerFolderNames,
                CashLedgerNames = client.CashLedgerNames
            };
            lock (m_lock)
            {
                job.Id = "job-" + (++m_jobCounter);
                m_jobs[job.Id] = job;
            }
            Reply(context, 201, job, context.Request.Url.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/" + job.Id);
        }

        /// <summary>
        /// Keeps the "file" part of the form; refused once the job is finalized or past a limit.
        /// </summary>
        private void AddFile(System.Net.HttpListenerContext context, Job job)
        {
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            var part = BafServer.Multipart.Parse(context.Request.ContentType, body).FirstOrDefault(p => p.Name == "file");
            if (part == null || String.IsNullOrEmpty(part.FileName))
            {
                Reply(context, 400, new { error = "invalid_request", error_description = "no file part" });
                return;
            }

            lock (m_lock)
            {
                if (job.Status != 0)
                {
                    Reply(context, 409, new { error = "conflict", error_description = "job is finalized" });
                    return;
                }
                if (part.Content.Length > MaxFileSize || job.Files.Sum(f => (long)f.Content.Length) + part.Content.Length > MaxJobSize)
                {
                    Reply(context, 413, new { error = "payload_too_large" });
                    return;
                }
                job.Files.Add(new UploadedFile { Name = part.FileName, Content = part.Content });
            }
            Reply(context, 201, null);
        }

        /// <summary>
        /// {"ready": true} closes the job and processes its files; the status and protocol follow.
        /// </summary>
        private void Finalize(System.Net.HttpListenerContext context, Job job)
        {
            Dictionary<string, bool> body;
            using (var reader = new StreamReader(context.Request.InputStream))
                body = JsonSerializer.Deserialize<Dictionary<string, bool>>(reader.ReadToEnd());
            if (body == null || !body.TryGetValue("ready", out bool ready))
            {
                Reply(context, 400, new { error = "invalid_request" });
                return;
            }

            lock (m_lock)
            {
                if (job.Status != 0)
                {
                    Reply(context, 409, new { error = "conflict", error_description = "job is finalized" });
                    return;
                }
                if (ready)
                {
                    job.Status = 1;
                    JobProcessor.Process(job);
                }
            }
            Reply(context, 200, job);
        }
    }
}

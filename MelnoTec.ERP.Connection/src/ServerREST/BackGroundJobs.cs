/*
 * Tracks server-side background jobs for a REST connection and hands each one out as a task that
 * is completed, faulted or cancelled by incoming messages. CreateJob registers a job and starts
 * the timeout sweep. Job notifications and results are matched to a job by id and handled on
 * thread-pool tasks, and a finished job is removed from the list. The job list is shared by
 * callers, those tasks and the sweep, and every change to it happens under its lock. The sweep
 * faults and drops any job whose last notification is more than Timeout seconds old.
 */
using MelnoTec.Common;
using MelnoTec.DMS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.ServerREST
{
	class BgJobManager
	{
		private List<BgJob> m_jobs;
		private ERPServerRESTConnection m_connection;
		private Task m_task;

		public BgJobManager(ERPServerRESTConnection connection)
		{
			m_connection = connection;
			m_jobs = new List<BgJob>();
		}

		/// <summary>
		/// The job is added and the sweep is checked under the list lock. Because of that, the
		/// check of m_task in ProcessTimeouts cannot race with the sweep clearing it.
		/// </summary>
		public Task<RequestResultMessage> CreateJob(int jobId, IProgressStatus progStatus, bool needsResult)
		{
			lock (m_jobs) {
				var j = new BgJob(jobId, progStatus, needsResult);
				m_jobs.Add(j);
				ProcessTimeouts();
				return j.Task;
			}
		}

		public bool HasJobs
		{
			get
			{
				return m_jobs.Any();
			}
		}

		/// <summary>
		/// The value is in seconds and HasTimeout compares against it. Since the sweep checks once
		/// a second, a silent job is dropped about 30 to 31 seconds after its last notification.
		/// </summary>
		public static double Timeout
		{
			get
			{
				return 30.0;
			}
		}

		protected virtual string[] GetProgressLines(string action, Dictionary<string, string> args)
		{
			return new string[] { action };
		}

		public void ProcessJobMessage(JobNotificationMessage message)
		{
			// The job is looked up here, in the order the messages come, so that a finish handled
			// first on its task cannot remove the job before an earlier progress or error finds it.
			var job = FindJob(message.JobId);
			Task.Run(() =>
			{
				bool isReady = false;
				if (job != null)
				{
					job.OnNewNotification();
					// When NeedsResult is set, a finish notice only refreshes the timestamp. The
					// task then waits for ProcessJobResult to supply the result message.
					if (message.Notification.Type == ServerV2.NotificationType.JobFinished && !job.NeedsResult)
					{
						job.Finish(null);
						isReady = true;
					}
					// An error faults the task but leaves the job in the list. The sweep removes
					// it later, and the cancel it issues then has no effect on a task that is
					// already faulted.
					if (message.Notification.Type == ServerV2.NotificationType.JobError)
					{
						OnError(job, message.Notification.Values);
					}
					if (message.Notification.Type == ServerV2.NotificationType.JobProgress)
					{
						OnProgress(job, message.Notification.Values);
					}
					if (isReady)
					{
						lock (m_jobs)
						{
							m_jobs.Remove(job);
						}
					}
				}
			});
		}

		public void ProcessJobResult(JobResultMessage message)
		{
			var job = FindJob(message.JobId);
			Task.Run(() =>
			{
				if (job != null)
				{
					job.Finish(message);
					lock (m_jobs)
					{
						m_jobs.Remove(job);
					}
				}
			});
		}

		private BgJob FindJob(int jobId)
		{
			lock (m_jobs)
			{
				return m_jobs.FirstOrDefault(j => j.JobId == jobId);
			}
		}

		private void ProcessTimeouts()
		{
			// Only one sweep runs at a time; it checks every second until no job is left, and the
			// next CreateJob call starts it again.
			if (m_task != null && !m_task.IsCompleted) {
				return;
			}

			m_task = Task.Run(async () =>
			{
				while (true)
				{
					await Task.Delay(1000);

					lock (m_jobs)
					{
						foreach (var job in m_jobs.Where(j => j.HasTimeout).ToArray())
						{
							job.Cancel();
							m_jobs.Remove(job);
						}
						// Ends under the lock, so a job added afterwards starts a new sweep.
						if (!m_jobs.Any())
						{
							m_task = null;
							return;
						}
					}
				}
			});
		}

		private void OnError(BgJob job, Dictionary<string, string> dict)
		{
			var ex = m_connection.GetException(dict);
			job.OnError(ex);
		}

		private void OnProgress(BgJob job, Dictionary<string, string> dict)
		{
			var action = "";
			long prog = -1;
			long maxProg = -1;

			try
			{
				// If either key is missing or cannot be parsed, the values not yet set stay at -1,
				// which makes the percentage -1.
				prog = long.Parse(dict["progress"]);
				maxProg = long.Parse(dict["max_progress"]);
			}
			catch {}

			if (dict.ContainsKey("action")) {
				action = dict["action"];
			}

			// For example, progress 25 with max_progress 200 gives 12.5. A max of 0 or less gives
			// -1.
			var p = maxProg > 0 ? prog * 100.0 / maxProg : -1.0;
			var lines = GetProgressLines(action, dict);
			var line1 = "";
			var line2 = "";
			// Only the first two lines are used, and a missing or null entry becomes an empty
			// string.
			if (lines != null && lines.Length > 0 && lines[0] != null)
			{
				line1 = lines[0];
			}
			if (lines != null && lines.Length > 1 && lines[1] != null)
			{
				line2 = lines[1];
			}

			job.UpdateProgress(p, line1, line2);
		}
	}


	class BgJob
	{
		private TaskCompletionSource<RequestResultMessage> m_tcs;
		private DateTime m_lastNotificationTime;
		private IProgressStatus m_progStaus;

		public BgJob(int id, IProgressStatus progStatus, bool needsResult)
		{
			JobId = id;
			m_progStaus = progStatus;
			m_lastNotificationTime = DateTime.Now;
			NeedsResult = needsResult;
			m_tcs = new TaskCompletionSource<RequestResultMessage>();
		}

		public int JobId
		{
			get;
			private set;
		}

		public Task<RequestResultMessage> Task
		{
			get
			{
				return m_tcs.Task;
			}
		}

		public void OnNewNotification()
		{
			m_lastNotificationTime = DateTime.Now;
		}

		public bool HasTimeout
		{
			get
			{
				// Until the first notification arrives, the time is measured from construction.
				return (DateTime.Now - m_lastNotificationTime).TotalSeconds > BgJobManager.Timeout;
			}
		}
		
		public bool NeedsResult
		{
			get;
		}

		public void Finish(RequestResultMessage msg)
		{
			m_tcs.SetResult(msg);
		}

		public void Cancel()
		{
			OnError(new Exception("Die Aufgabe wurde abgebrochen"));
		}

		public void OnError(Exception ex)
		{
			m_tcs.TrySetException(ex);
		}

		public void UpdateProgress(double prog, string line1, string line2)
		{
			if (m_progStaus != null)
			{
				m_progStaus.Status(prog, line1, line2);
			}
		}
	}
}

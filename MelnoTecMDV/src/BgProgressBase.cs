using System;
using System.Collections.Generic;
using System.Threading;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;

namespace TorroNix
{
	/// <summary>
	/// The channel a background job reports through: the DMS connection for a server job, or the
	/// client itself for a job it runs locally.
	/// </summary>
	internal interface IBgProgressCommunication
	{
		Notification[] GetJobNotifications(int jobId);

		void CancelBackgroundJob(int jobId);

		void ResumeBackgroundJob(int jobId, Dictionary<string, string> arguments);
	}

	/// <summary>
	/// Runs a background job and follows it until it ends: its progress notifications go to the
	/// progress window, a halted job is answered through <see cref="JobHalt"/> and resumed (or
	/// cancelled), the user's cancel cancels the job.
	/// </summary>
	internal abstract class BgProgressBase
	{
		private const int PollInterval = 500;

		protected BgProgressBase(IProgressParentWindow pwin)
		{
			ParentWindow = pwin;
		}

		public IProgressParentWindow ParentWindow { get; }

		/// <summary>The progress display of the parent window, which the job's work reports to.</summary>
		protected IProgressStatus ProgressStatus => ParentWindow.Progress;

		/// <summary>
		/// Starts the job; returns its id (-1 when it could not be started) and the channel to follow it through.
		/// </summary>
		protected abstract int StartJob(out IBgProgressCommunication comm);

		/// <summary>
		/// The two progress lines for a progress notification with the given action, or null to keep the lines.
		/// </summary>
		protected virtual string[] GetProgressLines(string action, Dictionary<string, string> args) => null;

		protected virtual void JobFinished(Dictionary<string, string> args)
		{
		}

		/// <summary>
		/// Answers a halted job: true with the arguments to resume it, false to cancel it.
		/// </summary>
		protected virtual bool JobHalt(Dictionary<string, string> args, DMSException rex, out Dictionary<string, string> ret)
		{
			ret = null;
			return false;
		}

		protected virtual void JobError(DMSException rex)
		{
		}

		protected virtual void JobException(Exception ex)
		{
		}

		protected virtual void JobCanceled()
		{
		}

		/// <summary>
		/// Runs the job to its end; true when it finished (not cancelled, no error).
		/// </summary>
		public bool Run()
		{
			int jobId;
			IBgProgressCommunication comm;
			try
			{
				jobId = StartJob(out comm);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				JobException(ex);
				return false;
			}
			if (jobId < 0 || comm == null)
				return false;

			var progress = ParentWindow?.Progress;
			try
			{
				while (true)
				{
					if (progress?.Cancel == true)
					{
						comm.CancelBackgroundJob(jobId);
						JobCanceled();
						return false;
					}

					Thread.Sleep(PollInterval);
					var notifications = comm.GetJobNotifications(jobId);
					if (notifications == null)
						continue;

					foreach (var n in notifications)
					{
						var values = n.Values ?? new Dictionary<string, string>();
						switch (n.Type)
						{
							case NotificationType.JobProgress:
								ReportProgress(progress, values);
								break;

							case NotificationType.JobHalt:
								if (JobHalt(values, n.Error, out var ret))
									comm.ResumeBackgroundJob(jobId, ret ?? new Dictionary<string, string>());
								else
								{
									comm.CancelBackgroundJob(jobId);
									JobCanceled();
									return false;
								}
								break;

							case NotificationType.JobError:
								JobError(n.Error ?? new DMSException(RequestResultType.InternalError, 0, values.TryGetValue("message", out var m) ? m : string.Empty));
								return false;

							case NotificationType.JobFinished:
								if (values.TryGetValue("cancel", out var cancel) && cancel.ToBool())
								{
									JobCanceled();
									return false;
								}
								JobFinished(values);
								return true;
						}
					}
				}
			}
			catch (DMSException rex)
			{
				Logging.WriteException(rex);
				JobError(rex);
				return false;
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				JobException(ex);
				return false;
			}
		}

		private void ReportProgress(IProgressStatus progress, Dictionary<string, string> values)
		{
			if (progress == null)
				return;
			values.TryGetValue("action", out var action);
			var lines = GetProgressLines(action, values);
			double percent = -1;
			if (values.TryGetValue("progress", out var p) && values.TryGetValue("max_progress", out var max)
				&& double.TryParse(p, out var pv) && double.TryParse(max, out var mv) && mv > 0)
				percent = pv * 100 / mv;
			if (lines != null)
				progress.Status(percent, lines.Length > 0 ? lines[0] : null, lines.Length > 1 ? lines[1] : null, false);
			else if (percent >= 0)
				progress.Status(percent, null, null, false);
		}
	}
}

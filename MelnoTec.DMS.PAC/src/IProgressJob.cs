/*
 * Contract for a job that reports readiness, accepts string values and reports progress.
 */
using MelnoTec.Common;

internal interface IProgressJob
{
  bool IsReady();
  bool Accept(string value);
  void ReportProgress(IProgressStatus status);
}

/*
 * Describes a scheduled action and a script action. A scheduled action belongs to an application
 * by ApplicationId and keeps its schedule as a time unit with an interval, TimeSpan values in
 * ExecutionAt, day numbers in ExecutionDays and an execution strategy; LastExecution,
 * ExecutedSuccessfully and LastMessage hold the outcome of the latest run. A script action pairs a
 * name with a callback, an action type and a parameters string. Values go through the base class's
 * property store.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.ERP.Connection
{
  public class MgmtScheduledAction : BindableClass
  {
    public int Id { get => GetProperty<int>(); set => SetProperty(value); }

    public DateTime Timestamp { get => GetProperty<DateTime>(); set => SetProperty(value); }

    public MgmtChangeState State { get => GetProperty<MgmtChangeState>(); set => SetProperty(value); }

    public int ApplicationId { get => GetProperty<int>(); set => SetProperty(value); }

    public string Name { get => GetProperty<string>(); set => SetProperty(value); }

    public string DisplayName { get => GetProperty<string>(); set => SetProperty(value); }

    public string Action { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtScheduledActionUnitType TimeUnit { get => GetProperty<MgmtScheduledActionUnitType>(); set => SetProperty(value); }

    public int Interval { get => GetProperty<int>(); set => SetProperty(value); }

    public TimeSpan[] ExecutionAt { get => GetProperty<TimeSpan[]>(); set => SetProperty(value); }

    public int[] ExecutionDays { get => GetProperty<int[]>(); set => SetProperty(value); }

    public MgmtScheduledActionExecutionStrategy ExecutionStrategy { get => GetProperty<MgmtScheduledActionExecutionStrategy>(); set => SetProperty(value); }

    /// <summary>
    /// Nullable, unlike Timestamp, so an action can record no run at all.
    /// </summary>
    public DateTime? LastExecution { get => GetProperty<DateTime?>(); set => SetProperty(value); }

    public bool ExecutedSuccessfully { get => GetProperty<bool>(); set => SetProperty(value); }

    public string LastMessage { get => GetProperty<string>(); set => SetProperty(value); }

    public string ExtendedConfiguration { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtScheduledAction Clone(ERPConnection conn) => conn.MapTo<MgmtScheduledAction, MgmtScheduledAction>(this);
  }

  /// <summary>
  /// Has no Clone and no State, unlike MgmtScheduledAction.
  /// </summary>
  public class MgmtScriptAction : BindableClass
  {
    public string Name { get => GetProperty<string>(); set => SetProperty(value); }

    public string Callback { get => GetProperty<string>(); set => SetProperty(value); }

    public MgmtScriptActionType ActionType { get => GetProperty<MgmtScriptActionType>(); set => SetProperty(value); }

    public string Parameters { get => GetProperty<string>(); set => SetProperty(value); }
  }
}

/*
 * Backs a dialog that edits one scheduled action. The constructor builds the fixed choice lists
 * and then copies the action's stored settings into bindable properties. PerformSave writes the
 * edited values back into the same action object and sets the current window's dialog result.
 * Choosing a time unit in SelectedType switches which editors are visible, and CanSave checks that
 * the editors visible for that unit hold values. Times and dates are added and removed through
 * picker commands that rebuild sorted lists. Calendar dates are stored as day numbers 1 to 365
 * counted on a non-leap year and shown as dates in the current year, with Update and PerformSave
 * converting in opposite directions.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	class MgmtEditScheduledActionModel : ViewModelBase
	{
		/// <summary>
		/// The action being edited; PerformSave writes straight into this object, so nothing on it
		/// changes until the save command runs.
		/// </summary>
		private MgmtScheduledActionModel m_action;

		public MgmtEditScheduledActionModel(MgmtScheduledActionModel action)
		{
			this.m_action = action;

			// Holds exactly one entry, a null, and is not changed afterwards in this class.
			this.DummyEntries = new List<object>();
			this.DummyEntries.Add(null);

			// Default that Update replaces with the action's clamped interval.
			this.Interval = 10;

			this.Types = new List<ComboItem<MgmtScheduledActionUnitType>>();
			this.Types.Add(new ComboItem<MgmtScheduledActionUnitType>() { Name = tr._(w.bcm(-643467971)), Value = MgmtScheduledActionUnitType.Never });
			this.Types.Add(new ComboItem<MgmtScheduledActionUnitType>() { Name = tr._(w.bcm(-643467985)), Value = MgmtScheduledActionUnitType.Minute });
			this.Types.Add(new ComboItem<MgmtScheduledActionUnitType>() { Name = tr._(w.bcm(-643468006)), Value = MgmtScheduledActionUnitType.Day });
			this.Types.Add(new ComboItem<MgmtScheduledActionUnitType>() { Name = tr._(w.bcm(-643468024)), Value = MgmtScheduledActionUnitType.Week });
			this.Types.Add(new ComboItem<MgmtScheduledActionUnitType>() { Name = tr._(w.bcm(-643468550)), Value = MgmtScheduledActionUnitType.Month });
			this.Types.Add(new ComboItem<MgmtScheduledActionUnitType>() { Name = tr._(w.bcm(-643468566)), Value = MgmtScheduledActionUnitType.Date });
			// Selecting the first type, Never, runs the SelectedType setter so all Show flags
			// start false; Update then selects the action's own unit.
			this.SelectedType = this.Types.First();

			this.Strategies = new List<ComboItem<MgmtScheduledActionExecutionStrategy>>();
			this.Strategies.Add(new ComboItem<MgmtScheduledActionExecutionStrategy>() { Name = tr._(w.bcm(-643468581)), Value = MgmtScheduledActionExecutionStrategy.Immediately });
			this.Strategies.Add(new ComboItem<MgmtScheduledActionExecutionStrategy>() { Name = tr._(w.bcm(-643468598)), Value = MgmtScheduledActionExecutionStrategy.PollInterval });
			this.Strategies.Add(new ComboItem<MgmtScheduledActionExecutionStrategy>() { Name = tr._(w.bcm(-643468631)), Value = MgmtScheduledActionExecutionStrategy.WhenIdle });
			this.SelectedStrategy = this.Strategies.First();

			this.Times = new List<object>();
			this.WeekDays = new List<object>();
			this.AllWeekDays = new List<object>();
			// Week days are numbered 1 to 7; Update keeps only stored values in that range and
			// looks each one up here by Value.
			this.AllWeekDays.Add(new ComboItem<int>() { Name = tr._(w.bcm(-643468666)), Value = 1 });
			this.AllWeekDays.Add(new ComboItem<int>() { Name = tr._(w.bcm(-643468683)), Value = 2 });
			this.AllWeekDays.Add(new ComboItem<int>() { Name = tr._(w.bcm(-643468678)), Value = 3 });
			this.AllWeekDays.Add(new ComboItem<int>() { Name = tr._(w.bcm(-643468693)), Value = 4 });
			this.AllWeekDays.Add(new ComboItem<int>() { Name = tr._(w.bcm(-643468710)), Value = 5 });
			this.AllWeekDays.Add(new ComboItem<int>() { Name = tr._(w.bcm(-643468728)), Value = 6 });
			this.AllWeekDays.Add(new ComboItem<int>() { Name = tr._(w.bcm(-643468738)), Value = 7 });

			this.Days = new List<object>();
			this.AllDays = new List<object>();
			// Days 1 to 31 come first, followed by the two entries with values -2 and -1; Update
			// accepts exactly these values for a monthly action.
			for (int day = 1; day <= 31; day++)
				this.AllDays.Add(new ComboItem<int>() { Name = String.Format(w.bcm(-643468756), day), Value = day });
			this.AllDays.Add(new ComboItem<int>() { Name = tr._(w.bcm(-643468783)), Value = -2 });
			this.AllDays.Add(new ComboItem<int>() { Name = tr._(w.bcm(-643468800)), Value = -1 });

			this.Dates = new List<object>();
			// The date picker is limited to the current calendar year, from January 1 at midnight
			// to December 31 at 23:59:59, which matches how Update places stored day numbers in
			// the current year.
			this.MinDate = new DateTime(DateTime.Now.Year, 1, 1);
			this.MaxDate = this.MinDate.AddYears(1).AddSeconds(-1);

			this.CommitDatePickerValueCommand = new DelegateCommand(this.PerformCommitDatePickerValue);
			this.RemoveDatePickerValueCommand = new DelegateCommand(this.PerformRemoveDatePickerValue);

			this.CommitTimePickerValueCommand = new DelegateCommand(this.PerformCommitTimePickerValue);
			this.RemoveTimePickerValueCommand = new DelegateCommand(this.PerformRemoveTimePickerValue);

			this.SaveCommand = new DelegateCommand(this.PerformSave, this.CanSave);

			// This must run after Times is created, because the setter scans Times to set
			// ExistingTimeSelected.
			this.CurrentTimePickerValue = DateTime.Now;
			// Update is called last so that the Types, Strategies, week-day and day lists it looks
			// values up in already exist.
			this.Update(action);
		}

		/// <summary>
		/// Copies the stored action into the editor properties, converting each stored value into
		/// the combo items the lists use.
		/// </summary>
		private void Update(MgmtScheduledActionModel action)
		{
			this.m_action = action;

			this.DisplayName = action.DisplayName;
			this.Action = action.Action;

			this.SelectedType = this.Types.FirstOrDefault(a => a.Value == action.TimeUnit);

			// Clamps the stored interval to 1 through 3599, the same range CanSave accepts; for
			// example 0 becomes 1 and 5000 becomes 3599.
			this.Interval = Math.Min(3599, Math.Max(1, action.Interval));

			// Prepare execution-times
			this.Times = action.ExecutionAt.OrderBy(a => a).Select(a => new ComboItem<TimeSpan>() { Name = a.ToString(w.bcm(-643467944)), Value = a }).ToList<object>();

			// Only the list that matches the stored time unit is filled; the others stay empty, so
			// switching unit in the dialog starts from an empty selection.
			switch (action.TimeUnit) {
				case MgmtScheduledActionUnitType.Week:
					this.WeekDays = action.ExecutionDays.OrderBy(a => a).Where(a => a >= 1 && a <= 7).Select(a => this.AllWeekDays.Cast<ComboItem<int>>().FirstOrDefault(b => b.Value == a)).ToList<object>();
					break;
				case MgmtScheduledActionUnitType.Month:
					// The filter admits 1 to 31 plus -2 and -1, exactly the values in AllDays, so
					// every lookup finds its item and no null entries are added.
					this.Days = action.ExecutionDays.OrderBy(a => a).Where(a => a != 0 && a >= -2 && a <= 31).Select(a => this.AllDays.Cast<ComboItem<int>>().FirstOrDefault(b => b.Value == a)).ToList<object>();
					break;
				case MgmtScheduledActionUnitType.Date:
					// Make sure date > leapday are not missinterpreted on non-leapyears
					this.Dates = action.ExecutionDays.OrderBy(a => a).Where(a => a >= 1 && a <= 365).Select(a => {
						// Stored day numbers count days on a non-leap year. Day 60 is March 1
						// directly in a non-leap year; in a leap year January 1 plus 59 days is
						// February 29, which the shift below moves to March 1. Day 59 stays
						// February 28 in either year.
						var date = DateTime.Now;
						date = new DateTime(date.Year, 1, 1);
						var executionDate = date.AddDays(a - 1);
						if (DateTime.IsLeapYear(executionDate.Year)) {
							if (executionDate.Month >= 3 || (executionDate.Month == 2 && executionDate.Day == 29)) {
								executionDate = executionDate.AddDays(1);
							}
						}

						return new ComboItem<DateTime>() { Name = executionDate.ToString(w.bcm(-643467953)), Value = executionDate };
					}).ToList<object>();
					break;
			}
			
			// Transaction is a flag combined with the strategy; it only sets TransactionMode to
			// true, which otherwise keeps its default of false.
			if (action.ExecutionStrategy.HasFlag(MgmtScheduledActionExecutionStrategy.Transaction))
				this.TransactionMode = true;
			
			// WhenIdle is checked before Immediately, so a value carrying both shows WhenIdle; a
			// value with neither falls back to PollInterval.
			if (action.ExecutionStrategy.HasFlag(MgmtScheduledActionExecutionStrategy.WhenIdle))
				this.SelectedStrategy = this.Strategies.First(a => a.Value == MgmtScheduledActionExecutionStrategy.WhenIdle);
			else if (action.ExecutionStrategy.HasFlag(MgmtScheduledActionExecutionStrategy.Immediately))
				this.SelectedStrategy = this.Strategies.First(a => a.Value == MgmtScheduledActionExecutionStrategy.Immediately);
			else this.SelectedStrategy = this.Strategies.First(a => a.Value == MgmtScheduledActionExecutionStrategy.PollInterval);
		}

		/// <summary>
		/// Reads through to the edited action's parent; CanSave uses its read-only flag and
		/// ScriptFunctions its script text.
		/// </summary>
		public EditMgmtAppModel Parent => this.m_action.Parent;
		public ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

		/// <summary>
		/// Parses the parent's script as JavaScript on every read and returns the names of
		/// functions that take at most one parameter. Only the first child of the parse result and
		/// its following siblings are visited, not nested members. A blank script or any exception
		/// during parsing gives an empty sequence.
		/// </summary>
		public IEnumerable<string> ScriptFunctions {
			get {
				if (!String.IsNullOrWhiteSpace(this.Parent.Script)) {
					try {
						List<string> functions = new List<string>();
						DevExpress.CodeParser.JavaScript.JavaScriptParser parser = new DevExpress.CodeParser.JavaScript.JavaScriptParser();
						DevExpress.CodeParser.SourceStringReader reader = new DevExpress.CodeParser.SourceStringReader(this.Parent.Script);
						var element = parser.Parse(reader).FirstChild;
						while (element != null) {
							if (element is DevExpress.CodeParser.Method) {
								var method = element as DevExpress.CodeParser.Method;
								if (method.ParameterCount <= 1)
									functions.Add(method.Name);
							}

							element = element.NextSibling;
						}
						return functions;
					}
					catch { /* keep default */ }
				}

				return new string[0];
			}
		}

		public DelegateCommand SaveCommand { get => base.GetValue<DelegateCommand>(); set => this.SetValue<DelegateCommand>(value); }

		/// <summary>
		/// The five Show flags are written only by the SelectedType setter.
		/// </summary>
		public bool ShowInterval { get => base.GetValue<bool>(); set => this.SetValue<bool>(value); }
		public bool ShowWeekPicker { get => base.GetValue<bool>(); set => this.SetValue<bool>(value); }
		public bool ShowDayPicker { get => base.GetValue<bool>(); set => this.SetValue<bool>(value); }
		public bool ShowDatePicker { get => base.GetValue<bool>(); set => this.SetValue<bool>(value); }
		public bool ShowTimePicker { get => base.GetValue<bool>(); set => this.SetValue<bool>(value); }

		public bool TransactionMode { get => base.GetValue<bool>(); set => this.SetValue<bool>(value); }

		public List<object> DummyEntries { get => base.GetValue<List<object>>(); set => this.SetValue<List<object>>(value); }

		#region Type
		public List<ComboItem<MgmtScheduledActionUnitType>> Types { get => base.GetValue<List<ComboItem<MgmtScheduledActionUnitType>>>(); set => this.SetValue<List<ComboItem<MgmtScheduledActionUnitType>>>(value); }
		public ComboItem<MgmtScheduledActionUnitType> SelectedType {
			get => base.GetValue<ComboItem<MgmtScheduledActionUnitType>>(); 
			set {
				// SetValue returns true only when the value changes, so reselecting the current
				// type leaves the flags as they are. Minute shows only the interval, Day only the
				// time picker, Week, Month and Date each add their own picker to the time picker,
				// and Never hides everything.
				if (this.SetValue<ComboItem<MgmtScheduledActionUnitType>>(value)) {
					switch (value.Value) {
						case MgmtScheduledActionUnitType.Never:
							this.ShowInterval = false;
							this.ShowWeekPicker = false;
							this.ShowDayPicker = false;
							this.ShowDatePicker = false;
							this.ShowTimePicker = false;
							break;
						case MgmtScheduledActionUnitType.Minute:
							this.ShowInterval = true;
							this.ShowWeekPicker = false;
							this.ShowDayPicker = false;
							this.ShowDatePicker = false;
							this.ShowTimePicker = false;
							break;
						case MgmtScheduledActionUnitType.Day:
							this.ShowInterval = false;
							this.ShowWeekPicker = false;
							this.ShowDayPicker = false;
							this.ShowDatePicker = false;
							this.ShowTimePicker = true;
							break;
						case MgmtScheduledActionUnitType.Week:
							this.ShowInterval = false;
							this.ShowWeekPicker = true;
							this.ShowDayPicker = false;
							this.ShowDatePicker = false;
							this.ShowTimePicker = true;
							break;
						case MgmtScheduledActionUnitType.Month:
							this.ShowInterval = false;
							this.ShowWeekPicker = false;
							this.ShowDayPicker = true;
							this.ShowDatePicker = false;
							this.ShowTimePicker = true;
							break;
						case MgmtScheduledActionUnitType.Date:
							this.ShowInterval = false;
							this.ShowWeekPicker = false;
							this.ShowDayPicker = false;
							this.ShowDatePicker = true;
							this.ShowTimePicker = true;
							break;
					}
				}
			}
		}
		#endregion

		#region Execution-Strategy
		public List<ComboItem<MgmtScheduledActionExecutionStrategy>> Strategies { get => base.GetValue<List<ComboItem<MgmtScheduledActionExecutionStrategy>>>(); set => this.SetValue<List<ComboItem<MgmtScheduledActionExecutionStrategy>>>(value); }
		public ComboItem<MgmtScheduledActionExecutionStrategy> SelectedStrategy { get => base.GetValue<ComboItem<MgmtScheduledActionExecutionStrategy>>(); set => this.SetValue<ComboItem<MgmtScheduledActionExecutionStrategy>>(value); }
		#endregion

		#region InitialValues
		public string DisplayName { get => base.GetValue<string>(); set => this.SetValue<string>(value); }
		public string Action { get => base.GetValue<string>(); set => this.SetValue<string>(value); }
		public int Interval { get => base.GetValue<int>(); set => this.SetValue<int>(value); }
		/// <summary>
		/// A null assignment is stored as an empty list, so Count and Cast in CanSave and
		/// PerformSave never see null; Days, Dates and Times do the same.
		/// </summary>
		public List<object> WeekDays { get => base.GetValue<List<object>>(); set => this.SetValue<List<object>>(value == null ? new List<object>() : value); }
		#endregion Initial Values

		#region Config Values
		public List<object> AllWeekDays { get => base.GetValue<List<object>>(); set => this.SetValue<List<object>>(value); }
		public List<object> Days { get => base.GetValue<List<object>>(); set => this.SetValue<List<object>>(value == null ? new List<object>() : value); }
		#endregion Config Values

		#region Arranged Dates
		public List<object> AllDays { get => base.GetValue<List<object>>(); set => this.SetValue<List<object>>(value); }

		public List<object> Dates{
			get => base.GetValue<List<object>>();
			set{
				this.SetValue<List<object>>(value == null ? new List<object>() : value);
				// Compares against the date part of the picker value, since entries hold dates at
				// midnight.
				this.ExistingDateSelected = this.Dates.Cast<ComboItem<DateTime>>().Any(i => i.Value == this.CurrentDatePickerValue.Date);
			}
		}

		public DateTime MinDate { get => base.GetValue<DateTime>(); set => this.SetValue<DateTime>(value); }
		public DateTime MaxDate { get => base.GetValue<DateTime>(); set => this.SetValue<DateTime>(value); }

		public DateTime CurrentDatePickerValue {
			get => base.GetValue<DateTime>();
			set {
				this.SetValue<DateTime>(value);
				// Recomputed here as well as in the Dates setter so the flag stays correct whether
				// the list or the picked date changes.
				this.ExistingDateSelected = this.Dates.Cast<ComboItem<DateTime>>().Any(i => i.Value == this.CurrentDatePickerValue.Date);
			}
		}
		public bool ExistingDateSelected { get => base.GetValue<bool>(); set => this.SetValue<bool>(value); }

		public bool DatePickerPopupOpen { get => base.GetValue<bool>(); set => this.SetValue<bool>(value); }
		public DelegateCommand CommitDatePickerValueCommand { get => base.GetValue<DelegateCommand>(); set => this.SetValue<DelegateCommand>(value); }
		public DelegateCommand RemoveDatePickerValueCommand { get => base.GetValue<DelegateCommand>(); set => this.SetValue<DelegateCommand>(value); }
		private void PerformCommitDatePickerValue()
		{
			// The entry is added to the current list and then the list is replaced by a new sorted
			// copy; assigning a new instance is what makes SetValue notify and reruns the Dates
			// setter.
			this.Dates.Add(new ComboItem<DateTime>() { Name = this.CurrentDatePickerValue.ToString(w.bcm(-643467953)), Value = this.CurrentDatePickerValue.Date });
			this.Dates = this.Dates.Cast<ComboItem<DateTime>>().OrderBy(a => a.Value).ToList<object>();
			this.DatePickerPopupOpen = false;
		}

		private void PerformRemoveDatePickerValue()
		{
			// Removes every entry whose date equals the picked date and closes the popup.
			this.Dates = this.Dates.Cast<ComboItem<DateTime>>().Where(i => i.Value != this.CurrentDatePickerValue.Date).OrderBy(i => i.Value).ToList<object>();
			this.DatePickerPopupOpen = false;
		}
		#endregion

		#region Arranged Times
		public List<object> Times {
			get => base.GetValue<List<object>>();
			set {
				this.SetValue<List<object>>(value == null ? new List<object>() : value);
				// Compares at minute precision through CurrentPickedTime; the null-conditional
				// tolerates null entries in the list.
				var onlyTime = this.CurrentPickedTime;
				this.ExistingTimeSelected = this.Times.Cast<ComboItem<TimeSpan>>().Any(a => onlyTime == a?.Value);
			}
		}

		public DateTime CurrentTimePickerValue {
			get => base.GetValue<DateTime>();
			set{
				this.SetValue<DateTime>(value);
				var onlyTime = this.CurrentPickedTime;
				this.ExistingTimeSelected = this.Times.Cast<ComboItem<TimeSpan>>().Any(a => onlyTime == a?.Value);
			}
		}
		public bool ExistingTimeSelected { get => base.GetValue<bool>(); set => this.SetValue<bool>(value); }

		/// <summary>
		/// The picked time to the minute, as the times are stored. For example, 14:30:15 on any
		/// date gives 14:30:00.
		/// </summary>
		private TimeSpan CurrentPickedTime => new TimeSpan(this.CurrentTimePickerValue.Hour, this.CurrentTimePickerValue.Minute, 0);

		public bool TimePickerPopupOpen { get => base.GetValue<bool>(); set => this.SetValue<bool>(value); }
		public DelegateCommand CommitTimePickerValueCommand { get => base.GetValue<DelegateCommand>(); set => this.SetValue<DelegateCommand>(value); }
		public DelegateCommand RemoveTimePickerValueCommand { get => base.GetValue<DelegateCommand>(); set => this.SetValue<DelegateCommand>(value); }
		private void PerformCommitTimePickerValue()
		{
			var onlyTime = this.CurrentPickedTime;
			// Adds to the current list, then assigns a new sorted copy so the Times setter runs,
			// notifies and refreshes ExistingTimeSelected.
			this.Times.Add(new ComboItem<TimeSpan>() { Name = onlyTime.ToString(w.bcm(-643467944)), Value = onlyTime });
			this.Times = this.Times.Cast<ComboItem<TimeSpan>>().OrderBy(a => a.Value).ToList<object>();
			this.TimePickerPopupOpen = false;
		}

		private void PerformRemoveTimePickerValue()
		{
			var onlyTime = this.CurrentPickedTime;
			// Removes all entries at the picked minute and keeps the rest sorted.
			this.Times = this.Times.Cast<ComboItem<TimeSpan>>().Where(a => a.Value != onlyTime).OrderBy(a => a.Value).ToList<object>();
			this.TimePickerPopupOpen = false;
		}
		#endregion

		/// <summary>
		/// Decides whether SaveCommand can run. A display name is always required, and an action
		/// text is required unless the parent is read-only. Never needs nothing more; Minute needs
		/// an interval from 1 to 3599; Day needs at least one time; Week, Month and Date need at
		/// least one entry in their own list as well as one time.
		/// </summary>
		private bool CanSave()
		{
			if (String.IsNullOrWhiteSpace(this.DisplayName))
				return false;
			if (!this.Parent.IsReadOnly && String.IsNullOrWhiteSpace(this.Action))
				return false;
			
			switch (this.SelectedType.Value) {
				case MgmtScheduledActionUnitType.Minute:
					if (this.Interval < 1 || this.Interval > 3599)
						return false;
					break;
				case MgmtScheduledActionUnitType.Day:
					if (this.Times.Count == 0)
						return false;
					break;
				case MgmtScheduledActionUnitType.Week:
					if (this.WeekDays.Count == 0)
						return false;
					if (this.Times.Count == 0)
						return false;
					break;
				case MgmtScheduledActionUnitType.Month:
					if (this.Days.Count == 0)
						return false;
					if (this.Times.Count == 0)
						return false;
					break;
				case MgmtScheduledActionUnitType.Date:
					if (this.Dates.Count == 0)
						return false;
					if (this.Times.Count == 0)
						return false;
					break;
			}

			return true;
		}

		private void PerformSave()
		{
			this.m_action.DisplayName = this.DisplayName;
			this.m_action.Action = this.Action;
			this.m_action.TimeUnit = this.SelectedType.Value;
			this.m_action.Interval = this.Interval;
			// Times are written for every unit, with seconds set to zero.
			this.m_action.ExecutionAt = this.Times.Cast<ComboItem<TimeSpan>>().Select(a => new TimeSpan(a.Value.Hours, a.Value.Minutes, 0)).ToArray<TimeSpan>();
			// ExecutionDays is assigned only for Week, Month and Date; for other units it keeps
			// whatever the action already held.
			switch (this.m_action.TimeUnit) {
				case MgmtScheduledActionUnitType.Week:
					this.m_action.ExecutionDays = this.WeekDays.Cast<ComboItem<int>>().OrderBy(a => a.Value).Select(a => a.Value).ToArray<int>();
					break;
				case MgmtScheduledActionUnitType.Month:
					// Positive days sort first in ascending order, then non-positive ones by 1000
					// minus the value: -1 maps to 1001 and -2 to 1002, so the saved order is 1 to
					// 31, then -1, then -2.
					this.m_action.ExecutionDays = this.Days.Cast<ComboItem<int>>().OrderBy(a => a.Value <= 0 ? 1000 - a.Value : a.Value).Select(a => a.Value).ToArray<int>();
					break;
				case MgmtScheduledActionUnitType.Date:
					// Make sure sorting is correctly done on non-leapyears
					this.m_action.ExecutionDays = this.Dates.Cast<ComboItem<DateTime>>().OrderBy(a => a.Value.DayOfYear).Select(a => {
						var dayOfYear = a.Value.DayOfYear;
						if (DateTime.IsLeapYear(a.Value.Year)) {
							if (a.Value.Month >= 3 || (a.Value.Month == 2 && a.Value.Day == 29)) {
								dayOfYear--;
							}
						}
						return dayOfYear;
					}).ToArray<int>();
					break;
			}

			// The selected strategy is one of the three listed values; Transaction is ORed in when
			// TransactionMode is set, matching the flag test in Update.
			var strat = this.SelectedStrategy.Value;
			if (this.TransactionMode)
				strat |= MgmtScheduledActionExecutionStrategy.Transaction;

			this.m_action.ExecutionStrategy = strat;

			// On a WPF window shown with ShowDialog, setting DialogResult closes it and makes
			// ShowDialog return true.
			this.HelperService.CurrentWindow.DialogResult = true;
		}
	}
}

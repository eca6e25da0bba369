/*
 * Shows the entities of a TableViewModel as read-only appointments in a DevExpress
 * SchedulerControl that is built in code. Every editing gesture is turned off, and requests to
 * open an appointment window go to the model's edit dialogs instead. Assigning Model subscribes
 * this control to the model's reload, data and navigation events, and builds the scheduler when
 * the model carries scheduler information. Once the scheduler has loaded, UpdateDataSource maps
 * the model's columns onto appointment fields and feeds the scheduler from an EntityDateCache.
 * That cache is refilled for the visible range whenever the view moves or the model asks for a
 * reload, while selections are copied back into SelectedItems as entities.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Scheduling;
using DevExpress.Xpf.Scheduling.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

#nullable enable
namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using Mapping = DevExpress.Xpf.Scheduling.Mapping;

/// <summary>
/// Interaktionslogik für ERPScheduler.xaml
/// </summary>
internal partial class ERPScheduler : UserControl
{
  /// <summary>
  /// Its change callback, OnModelChanged, is where the control attaches to a model, so any model
  /// wiring must happen there. The registered property name comes from the Translator.
  /// </summary>
  public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(Translator.Instance.Translate(-643500842), typeof (TableViewModel), typeof (ERPScheduler), new PropertyMetadata(new PropertyChangedCallback(ERPScheduler.OnModelChanged)));
  /// <summary>
  /// Stays null until CreateScheduler succeeds. GetScheduler hands it out unchecked, so its callers
  /// fail with a NullReferenceException before then, while the navigation handlers use ?. and do
  /// nothing.
  /// </summary>
  private SchedulerControl? scheduler;
  /// <summary>
  /// Starts as true and is set to false only after UpdateDataSource has loaded the first range of
  /// data into the cache.
  /// </summary>
  public static readonly DependencyProperty ShowWaitPanelProperty = DependencyProperty.Register(Translator.Instance.Translate(-643545837), typeof (bool), typeof (ERPScheduler), new PropertyMetadata(true));
  /// <summary>
  /// Supplied from outside, for example by a binding. UpdateSelectedItems clears and refills it in
  /// place, and a null value means selections are not mirrored at all.
  /// </summary>
  public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(Translator.Instance.Translate(-643545221), typeof (IList), typeof (ERPScheduler), new PropertyMetadata((object) null));
  public static uint AppointmentColourVersion = 1;
  /// <summary>
  /// Filled on first use by GetColorPalette and then kept for the lifetime of the control.
  /// </summary>
  private List<SolidColorBrush>? colorPalette;
  /// <summary>
  /// Replaced on each UpdateDataSource, which creates it before assigning the scheduler's
  /// DataSource. OnVisibleIntervalsChanged relies on that order when it dereferences this without a
  /// check.
  /// </summary>
  private EntityDateCache? dateCache;

  public ERPScheduler()
  {
    // Active is static, so this localizer applies to every scheduler in the process, not just this
    // instance.
    SchedulerLocalizer.Active = new CustomSchedulerLocalizer();
    // Set before InitializeComponent so that XAML bound to ShowWaitPanel sees the wait state from
    // the first layout.
    this.ShowWaitPanel = true;
    this.InitializeComponent();
  }

  public TableViewModel Model
  {
    get => (TableViewModel) this.GetValue(ERPScheduler.ModelProperty);
    set => this.SetValue(ERPScheduler.ModelProperty, value);
  }

  private SchedulerControl GetScheduler() => this.scheduler!;

  private void SetScheduler(SchedulerControl value) => this.scheduler = value;

  public IList SelectedItems
  {
    get => (IList) this.GetValue(ERPScheduler.SelectedItemsProperty);
    set => this.SetValue(ERPScheduler.SelectedItemsProperty, value);
  }

  private void OnSelectedAppointmentsChanged(object? sender, NotifyCollectionChangedEventArgs e) => this.UpdateSelectedItems();

  public bool ShowWaitPanel
  {
    get => (bool) this.GetValue(ERPScheduler.ShowWaitPanelProperty);
    set => this.SetValue(ERPScheduler.ShowWaitPanelProperty, value);
  }

  /// <summary>
  /// Rebuilds SelectedItems from the scheduler's selected appointments by finding, for each integer
  /// appointment Id, the entity whose __Id matches. For example, if appointments 5 and 9 are
  /// selected and no entity has __Id 9, the list ends up holding only entity 5. Ids that are not
  /// int are dropped by OfType. The model is notified afterwards so it can react to the new
  /// selection.
  /// </summary>
  private void UpdateSelectedItems()
  {
    // Returns before clearing, so without a data source the previous selection stays in the list.
    if (this.Model?.SchedulerDataSource == null)
      return;
    TableViewModel model = this.Model;
    if (model == null || this.SelectedItems == null)
      return;
    // Cleared unconditionally, so deselecting every appointment leaves SelectedItems empty.
    this.SelectedItems.Clear();
    IEnumerable<int> ids = this.GetScheduler().SelectedAppointments.Select<AppointmentItem, object>(x => x.Id).OfType<int>();
    if (ids != null && ids.Any<int>())
    {
      foreach (int appointmentId in ids)
      {
        int id = appointmentId;
        ERPViewEntity? erpViewEntity = this.Model.SchedulerDataSource?.Where<ERPViewEntity>(y => y.__Id == id).FirstOrDefault<ERPViewEntity>();
        if (erpViewEntity != null)
          this.SelectedItems.Add(erpViewEntity);
      }
    }
    this.Model?.OnGridSelectionChanged();
  }

  /// <summary>
  /// The old model is told it was unloaded, and the new model gets its event handlers attached. The
  /// scheduler is built only when the new model has SchedulerInformation. Handlers are attached
  /// before OnGridLoaded, so any of these events the new model raises while loading already reach
  /// this control.
  /// </summary>
  private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    if (!(d is ERPScheduler erpScheduler))
      return;
    if (e.OldValue is TableViewModel oldValue)
      oldValue.OnGridUnloaded();
    if (!(e.NewValue is TableViewModel newValue))
      return;
    newValue.ReloadScheduler += new EventHandler(erpScheduler.OnReloadScheduler);
    newValue.DataSourceUpdated += new EventHandler(erpScheduler.OnDataSourceUpdated);
    newValue.SchedulerNavigateForeward += new EventHandler(erpScheduler.OnNavigateForward);
    newValue.SchedulerNaviageBackward += new EventHandler(erpScheduler.OnNavigateBackward);
    newValue.SchedulerGoToToday += new EventHandler(erpScheduler.OnGoToToday);
    newValue.SchedulerGoToDate += new EventHandler(erpScheduler.OnGoToDate);
    newValue.GetGridConfiguration += new EventHandler<ViewConfigurationEventArgs>(ERPScheduler.OnGetGridConfiguration);
    // Without SchedulerInformation no control is created. The navigation handlers then do nothing,
    // and code that calls GetScheduler cannot run.
    if (newValue.SchedulerInformation != null)
      erpScheduler.CreateScheduler();
    newValue.OnGridLoaded();
  }

  /// <summary>
  /// Static because the answer does not depend on the instance: every request gets a new, default
  /// ERPViewConfiguration.
  /// </summary>
  private static void OnGetGridConfiguration(object? sender, ViewConfigurationEventArgs e)
  {
    e.Data = new ERPViewConfiguration();
  }

  /// <summary>
  /// Any exception is logged and swallowed, so on failure the content area stays empty and the
  /// scheduler field keeps its previous value.
  /// </summary>
  private void CreateScheduler()
  {
    try
    {
      SchedulerControl control = new SchedulerControl()
      {
        FirstDayOfWeek = DayOfWeek.Monday,
        GroupType = DevExpress.XtraScheduler.SchedulerGroupType.None
      };
      // The first data load starts from this Loaded event, because OnDataSourceUpdated ignores
      // calls until the control is loaded.
      control.Loaded += new RoutedEventHandler(this.OnSchedulerLoaded);
      control.AppointmentWindowShowing += new AppointmentWindowShowingEventHandler(this.OnAppointmentWindowShowing);
      control.PopupMenuShowing += new PopupMenuShowingEventHandler(this.OnPopupMenuShowing);
      control.GotoDateWindowShowing += new GotoDateWindowShowingEventHandler(this.OnGotoDateWindowShowing);
      control.SelectedAppointments.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnSelectedAppointmentsChanged);
      // With inplace editing, delete, copy, resize, drag and create all disabled, appointments
      // change only through the model's edit dialogs.
      control.AllowInplaceEditor = false;
      control.AllowAppointmentDelete = false;
      control.AllowAppointmentCopy = false;
      control.AllowAppointmentResize = false;
      control.AllowAppointmentDrag = false;
      control.AllowAppointmentCreate = false;
      control.AllowAppointmentDragBetweenResources = false;
      // Working hours are 08:00 to 17:00.
      control.WorkTime = new TimeSpanRange(new TimeSpan(8, 0, 0), new TimeSpan(17, 0, 0));
      control.VisibleIntervalsChanged += new VisibleIntervalsChangedEventHandler(this.OnVisibleIntervalsChanged);
      // The binding has no Source, so it resolves against the scheduler's inherited DataContext
      // once the control is placed in ctrl.
      Binding activeViewIndexBinding = new Binding(Translator.Instance.Translate(-643546378));
      control.SetBinding(SchedulerControl.ActiveViewIndexProperty, activeViewIndexBinding);
      Binding selectedIntervalBinding = new Binding(Translator.Instance.Translate(-643546409));
      // OneWayToSource only pushes the scheduler's selected interval outward and never reads it
      // back. The PropertyChanged trigger pushes each change immediately.
      selectedIntervalBinding.Mode = BindingMode.OneWayToSource;
      selectedIntervalBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
      control.SetBinding(SchedulerControl.SelectedIntervalProperty, selectedIntervalBinding);
      control.CustomAppointmentBackground += new CustomAppointmentBackgroundEventHandler(this.OnCustomAppointmentBackground);
      // The custom window type is shown through OnGotoDateWindowShowing, which hosts it itself.
      control.OptionsWindows.GotoDateWindowType = typeof (CustomGotoDateWindow);
      this.SetScheduler(control);
      // Placing the control in ctrl puts it in the visual tree, which is what later raises its
      // Loaded event.
      this.ctrl.Content = this.GetScheduler();
    }
    catch (Exception ex)
    {
      Logging.WriteException(ex);
    }
  }

  /// <summary>
  /// Picks one brush per label key and stores it in the model's SchedulerColorDict, so a label
  /// keeps its colour across redraws. A missing or empty label uses a fixed fallback key from the
  /// Translator. A new key gets the palette brush that is used least often in the dictionary, and
  /// ties go to the earlier palette entry because the comparison is strict. With palette A, B, C
  /// and a dictionary holding A twice and B once, C (used 0 times) is chosen; if all three are used
  /// once, A is chosen.
  /// </summary>
  private void OnCustomAppointmentBackground(object? sender, CustomAppointmentBackgroundEventArgs e)
  {
    string? labelKey = e.AppointmentItem.LabelId?.ToString();
    Dictionary<string, SolidColorBrush> schedulerColorDict = this.Model.SchedulerColorDict;
    if (string.IsNullOrEmpty(labelKey))
      labelKey = Translator.Instance.Translate(-643512435);
    if (schedulerColorDict.ContainsKey(labelKey))
    {
      e.Background = schedulerColorDict[labelKey];
    }
    else
    {
      SolidColorBrush colorBrush = this.GetColorPalette().First<SolidColorBrush>();
      int leastUseCount = int.MaxValue;
      foreach (SolidColorBrush solidColorBrush in this.GetColorPalette())
      {
        // Brushes are compared by ToString, which for a SolidColorBrush yields its colour text.
        // Separate brush instances of the same colour therefore count as the same entry.
        int useCount = schedulerColorDict.Where<KeyValuePair<string, SolidColorBrush>>(x => x.Value.ToString() == solidColorBrush.ToString()).Count<KeyValuePair<string, SolidColorBrush>>();
        if (useCount < leastUseCount)
        {
          leastUseCount = useCount;
          colorBrush = solidColorBrush;
        }
      }
      schedulerColorDict[labelKey] = colorBrush;
      e.Background = colorBrush;
    }
  }

  /// <summary>
  /// Built once from colour strings parsed by ColorConverter. A string it cannot parse throws here,
  /// on the first background request.
  /// </summary>
  private List<SolidColorBrush> GetColorPalette() => this.colorPalette ??= new List<SolidColorBrush>()
  {
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546420))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546436))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546452))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546468))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546484))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546500))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546516))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546532))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546548))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546564))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546580))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546596))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546612))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546116))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546132))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546148))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546164))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546180))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546196))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546212))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546228))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546244))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546244))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546260))),
    new SolidColorBrush((Color) ColorConverter.ConvertFromString(Translator.Instance.Translate(-643546276)))
  };

  /// <summary>
  /// Does nothing until UpdateDataSource has set a data source with a Start mapping. Otherwise it
  /// asks the cache for the union of the visible dates and the visible interval bounds. For
  /// example, intervals from day 3 00:00 to day 10 00:00 with visible dates day 3 to day 9 give a
  /// request from day 3 to day 10. Min and Max throw on empty sequences, so at least one visible
  /// date and one interval are assumed.
  /// </summary>
  private async void OnVisibleIntervalsChanged(object? sender, VisibleIntervalsChangedEventArgs e)
  {
    DevExpress.Xpf.Scheduling.DataSource dataSource = this.GetScheduler().DataSource;
    if (dataSource == null || string.IsNullOrEmpty(dataSource.AppointmentMappings.Start?.FieldName))
      return;
    DateTime firstVisibleDate = e.VisibleDates.Min<DateTime>();
    DateTime firstIntervalStart = e.VisibleIntervals.Select<DateTimeRange, DateTime>(x => x.Start).Min<DateTime>();
    DateTime lastVisibleDate = e.VisibleDates.Max<DateTime>();
    DateTime lastIntervalEnd = e.VisibleIntervals.Select<DateTimeRange, DateTime>(x => x.End).Max<DateTime>();
    DateTime start = firstIntervalStart < firstVisibleDate ? firstIntervalStart : firstVisibleDate;
    DateTime end = lastIntervalEnd > lastVisibleDate ? lastIntervalEnd : lastVisibleDate;
    await this.dateCache!.UpdateData(start, end);
  }

  /// <summary>
  /// Shows the window through the model's HelperService and moves Start only when the dialog
  /// returns true. The built-in display is always cancelled so the window is not shown twice.
  /// </summary>
  private void OnGotoDateWindowShowing(object? sender, GotoDateWindowShowingEventArgs e)
  {
    Window window = e.Window;
    if (window != null)
    {
      bool? dialogResult = this.Model.HelperService.HostDialog(window);
      if (dialogResult.HasValue && dialogResult.GetValueOrDefault())
        this.GetScheduler().Start = e.ViewModel.Date;
    }
    e.Cancel = true;
    e.Handled = true;
  }

  /// <summary>
  /// Executes the scheduler's own navigation command. When no scheduler exists yet, the
  /// null-conditional chain makes this a no-op.
  /// </summary>
  private void OnNavigateBackward(object? sender, EventArgs e)
  {
    this.scheduler?.Commands.NavigateViewBackwardCommand?.Execute(null);
  }

  private void OnNavigateForward(object? sender, EventArgs e)
  {
    this.scheduler?.Commands.NavigateViewForwardCommand?.Execute(null);
  }

  private void OnGoToToday(object? sender, EventArgs e)
  {
    this.scheduler?.Commands.GoToTodayCommand?.Execute(null);
  }

  /// <summary>
  /// Opens the go-to-date window at the current date. That window is then routed through
  /// OnGotoDateWindowShowing.
  /// </summary>
  private void OnGoToDate(object? sender, EventArgs e)
  {
    this.scheduler?.ShowGotoDateWindow(DateTime.Now);
  }

  /// <summary>
  /// Raised by the model's ReloadScheduler event, and handled by Refresh.
  /// </summary>
  private void OnReloadScheduler(object? sender, EventArgs e)
  {
    this.Refresh();
  }

  /// <summary>
  /// DataSourceLoaded is fired after the SchedulerDataSource has been loaded.
  /// </summary>
  public event EventHandler? DataSourceLoaded;

  /// <summary>
  /// Ignored until the scheduler has loaded, because OnSchedulerLoaded performs the first load.
  /// Otherwise it runs UpdateDataSource on the scheduler's thread, using a blocking Invoke when
  /// called from another thread.
  /// </summary>
  private void OnDataSourceUpdated(object? sender, EventArgs e)
  {
    SchedulerControl? control = this.scheduler;
    if (control == null || !control.IsLoaded)
      return;
    if (!control.Dispatcher.CheckAccess())
      control.Dispatcher.Invoke(new Action(this.UpdateDataSource));
    else
      this.UpdateDataSource();
  }

  /// <summary>
  /// BeginInvoke defers the build until the dispatcher has finished the current Loaded processing.
  /// </summary>
  private void OnSchedulerLoaded(object? sender, RoutedEventArgs e)
  {
    if (this.scheduler == null)
      return;
    this.scheduler.Dispatcher.BeginInvoke(new Action(this.RunUpdateDataSource));
  }

  /// <summary>
  /// Builds a new DataSource on every call. The Id maps to a fixed column, and the other fields map
  /// to columns named by SchedulerInformation. A missing End mapping falls back to the Start
  /// column, so such appointments begin and end at the same value. Labels and their Color/Id
  /// mappings are set only when at least one label exists. The cache is filled for the visible
  /// range before the DataSource is assigned, and DataSourceLoaded fires only after that
  /// assignment.
  /// </summary>
  private async void UpdateDataSource()
  {
    DevExpress.Xpf.Scheduling.DataSource dataSource = new DevExpress.Xpf.Scheduling.DataSource();
    TableViewModel model = this.Model;
    if (model == null)
      return;
    // SchedulerInformation and its Start field are dereferenced without checks, so a model
    // reaching this point must provide both.
    SchedulerInformation schedulerInformation = model.SchedulerInformation;
    dataSource.AppointmentMappings = new AppointmentMappings();
    dataSource.AppointmentMappings.Id = this.GetMapping(Translator.Instance.Translate(-643540534));
    dataSource.AppointmentMappings.AllDay = this.GetMapping(schedulerInformation.AllDay);
    dataSource.AppointmentMappings.Description = this.GetMapping(schedulerInformation.Description);
    dataSource.AppointmentMappings.Start = this.GetMapping(schedulerInformation.Start);
    dataSource.AppointmentMappings.End = this.GetMapping(schedulerInformation.End);
    if (dataSource.AppointmentMappings.End == null)
      dataSource.AppointmentMappings.End = this.GetMapping(schedulerInformation.Start);
    dataSource.AppointmentMappings.Subject = this.GetMapping(schedulerInformation.Subject);
    dataSource.AppointmentMappings.LabelId = this.GetMapping(schedulerInformation.LabelId);
    CustomLabel[] label = schedulerInformation.Label;
    if (label != null && label.Any<CustomLabel>())
    {
      dataSource.AppointmentLabelsSource = schedulerInformation.Label;
      dataSource.AppointmentLabelMappings = new AppointmentLabelMappings();
      dataSource.AppointmentLabelMappings.Color = this.GetMapping(Translator.Instance.Translate(-643545809));
      dataSource.AppointmentLabelMappings.Id = this.GetMapping(Translator.Instance.Translate(-643504303));
    }
    // The new cache replaces any previous one. It reads the model's SchedulerDataSource, keyed by
    // the Start column.
    this.dateCache = new EntityDateCache(model.SchedulerDataSource, schedulerInformation.Start.ViewColumnName);
    this.dateCache.Filter = this.Model?.FilterCriteria;
    dataSource.AppointmentsSource = this.dateCache.Data;
    await this.ReloadData();
    this.ShowWaitPanel = false;
    this.GetScheduler().DataSource = dataSource;
    this.DataSourceLoaded?.Invoke(this, EventArgs.Empty);
  }

  /// <summary>
  /// Clears the cache and refetches the scheduler's whole visible range, from the earliest interval
  /// start to the latest interval end. It does nothing before a cache exists.
  /// </summary>
  private async Task ReloadData()
  {
    if (this.dateCache == null)
      return;
    DateTime start = this.GetScheduler().VisibleIntervals.Select<DateTimeRange, DateTime>(x => x.Start).Min<DateTime>();
    DateTime end = this.GetScheduler().VisibleIntervals.Select<DateTimeRange, DateTime>(x => x.End).Max<DateTime>();
    this.dateCache.Reset();
    await this.dateCache.UpdateData(start, end);
  }

  /// <summary>
  /// If called off the UI thread, it re-enters itself through the dispatcher. On the UI thread it
  /// applies the model's current filter, reloads the visible range, and then rebuilds SelectedItems
  /// from the current selection.
  /// </summary>
  private async void Refresh()
  {
    if (!this.Dispatcher.CheckAccess())
    {
      await this.Dispatcher.InvokeAsync(new Action(this.Refresh));
    }
    else
    {
      if (this.dateCache != null)
        this.dateCache.Filter = this.Model?.FilterCriteria;
      await this.ReloadData();
      this.UpdateSelectedItems();
    }
  }

  /// <summary>
  /// Returns null for a null or empty column name, which leaves that appointment field unmapped.
  /// </summary>
  private Mapping? GetMapping(string? columnName)
  {
    return !string.IsNullOrEmpty(columnName) ? new Mapping(columnName) : (Mapping?) null;
  }

  /// <summary>
  /// Returns null when either the field info or its ViewColumnName is missing, which leaves the
  /// field unmapped.
  /// </summary>
  private Mapping? GetMapping(SchedulerFieldInfo? fieldInfo)
  {
    return fieldInfo == null || fieldInfo.ViewColumnName == null ? (Mapping?) null : new Mapping(fieldInfo.ViewColumnName);
  }

  /// <summary>
  /// The built-in appointment window is always suppressed. A null Id runs the model's default
  /// create action. An int Id runs the default entity action on the matching entity, and other Id
  /// types are ignored.
  /// </summary>
  private void OnAppointmentWindowShowing(object? sender, AppointmentWindowShowingEventArgs e)
  {
    e.Window = null;
    e.Cancel = true;
    e.Handled = true;
    if (this.Model == null)
      return;
    object id = e.Appointment.Id;
    if (id == null)
    {
      this.Model.DoEditDialogAsync(ViewActionHelper.GetDefaultCreateAction(this.Model.View.Actions, this.Model.Addon), Array.Empty<ERPViewEntity>());
    }
    else if (id is int)
    {
      int entityId = (int) id;
      ERPViewEntity? erpViewEntity = this.Model.SchedulerDataSource?.Where<ERPViewEntity>(y => y.__Id == entityId).FirstOrDefault<ERPViewEntity>();
      // An Id with no matching entity opens nothing.
      if (erpViewEntity == null)
        return;
      ERPViewEntity[] entities = new ERPViewEntity[1]
      {
        erpViewEntity
      };
      this.Model.DoEditDialogAsync(ViewActionHelper.GetDefaultEntityAction(this.Model.View.Actions, this.Model.Addon, null, false), entities);
    }
  }

  /// <summary>
  /// Replaces the menu's items with copies taken from the XAML menus: customCellMenu for cell menus
  /// and contextMenu for all others. When a model is present, navigation, view and date commands
  /// are appended. The event is always marked handled, even when the menu is not a PopupMenu.
  /// </summary>
  private void OnPopupMenuShowing(object? sender, PopupMenuShowingEventArgs e)
  {
    if (e.Menu is PopupMenu menu && this.scheduler != null)
    {
      menu.Items.Clear();
      if (e.MenuType == ContextMenuType.CellContextMenu)
      {
        foreach (IBarItem barItem in this.customCellMenu.Items)
          menu.Items.Add(barItem);
      }
      else
      {
        foreach (IBarItem barItem in this.contextMenu.Items)
          menu.Items.Add(barItem);
      }
      if (this.Model != null)
      {
        // The separator is added only when earlier items exist, so the menu never starts with a
        // separator.
        if (menu.Items.Any<IBarItem>())
          menu.Items.Add(new BarItemLinkSeparator());
        menu.Items.Add(new IconBarButtonItem()
        {
          Content = Translator.Instance.Translate(-643543552),
          IconName = Translator.Instance.Translate(-643543049),
          Command = new DelegateCommand(new Action(this.Model.SchedulerMoveBack))
        });
        menu.Items.Add(new IconBarButtonItem()
        {
          Content = Translator.Instance.Translate(-643546292),
          IconName = Translator.Instance.Translate(-643543080),
          Command = new DelegateCommand(new Action(this.Model.SchedulerMoveFore))
        });
        // Submenu offering view indices 0 to 4. Each entry is enabled through the model's
        // CanSetViewIndex for its index.
        IconBarSubItem iconBarSubItem = new IconBarSubItem()
        {
          Content = Translator.Instance.Translate(-643500158),
          IconName = Translator.Instance.Translate(-643546314)
        };
        IBarItem viewIndex0Item = new IconBarButtonItem()
        {
          Content = Translator.Instance.Translate(-643546321),
          IconName = Translator.Instance.Translate(-643546314),
          Command = new DelegateCommand(new Action(this.SetViewIndex0), new Func<bool>(this.CanSetViewIndex0))
        };
        iconBarSubItem.Items.Add(viewIndex0Item);
        IBarItem viewIndex1Item = new IconBarButtonItem()
        {
          Content = Translator.Instance.Translate(-643546344),
          IconName = Translator.Instance.Translate(-643546314),
          Command = new DelegateCommand(() => this.Model.SetViewIndex(1), new Func<bool>(this.CanSetViewIndex1))
        };
        iconBarSubItem.Items.Add(viewIndex1Item);
        IBarItem viewIndex2Item = new IconBarButtonItem()
        {
          Content = Translator.Instance.Translate(-643546891),
          IconName = Translator.Instance.Translate(-643546314),
          Command = new DelegateCommand(new Action(this.SetViewIndex2), new Func<bool>(this.CanSetViewIndex2))
        };
        iconBarSubItem.Items.Add(viewIndex2Item);
        IBarItem viewIndex3Item = new IconBarButtonItem()
        {
          Content = Translator.Instance.Translate(-643546887),
          IconName = Translator.Instance.Translate(-643546314),
          Command = new DelegateCommand(new Action(this.SetViewIndex3), () => this.Model.CanSetViewIndex(3))
        };
        iconBarSubItem.Items.Add(viewIndex3Item);
        IBarItem viewIndex4Item = new IconBarButtonItem()
        {
          Content = Translator.Instance.Translate(-643546899),
          IconName = Translator.Instance.Translate(-643546314),
          Command = new DelegateCommand(new Action(this.SetViewIndex4), new Func<bool>(this.CanSetViewIndex4))
        };
        iconBarSubItem.Items.Add(viewIndex4Item);
        menu.Items.Add(iconBarSubItem);
        menu.Items.Add(new IconBarButtonItem()
        {
          Content = Translator.Instance.Translate(-643546916),
          IconName = Translator.Instance.Translate(-643546944),
          Command = new DelegateCommand(new Action(this.Model.GoToToday))
        });
        menu.Items.Add(new IconBarButtonItem()
        {
          Content = Translator.Instance.Translate(-643546960),
          IconName = Translator.Instance.Translate(-643546944),
          Command = new DelegateCommand(new Action(this.Model.GoToDate))
        });
      }
    }
    e.Handled = true;
  }

  /// <summary>
  /// Prefers Model and falls back to a DataContext of type ERPGridModelBase. The notification is
  /// deferred with BeginInvoke so it runs after the current Loaded processing.
  /// </summary>
  private void OnControlLoaded(object? sender, RoutedEventArgs e)
  {
    ERPGridModelBase? erpGridModelBase = this.Model ?? this.DataContext as ERPGridModelBase;
    if (erpGridModelBase == null)
      return;
    this.Dispatcher.BeginInvoke(new Action(() => erpGridModelBase?.OnGridLoaded()));
  }

  /// <summary>
  /// Mirrors OnControlLoaded: the unload notification is deferred the same way and goes to the same
  /// model choice.
  /// </summary>
  private void OnControlUnloaded(object? sender, RoutedEventArgs e)
  {
    ERPGridModelBase? erpGridModelBase = this.Model ?? this.DataContext as ERPGridModelBase;
    if (erpGridModelBase == null)
      return;
    this.Dispatcher.BeginInvoke(new Action(() => erpGridModelBase?.OnGridUnloaded()));
  }

  /// <summary>
  /// Wraps UpdateDataSource in a void method so it can be passed as an Action to BeginInvoke.
  /// </summary>
  private void RunUpdateDataSource() => this.UpdateDataSource();

  /// <summary>
  /// Helpers that back the view-index commands in the context submenu.
  /// </summary>
  private void SetViewIndex0() => this.Model.SetViewIndex(0);

  private bool CanSetViewIndex0() => this.Model.CanSetViewIndex(0);

  private bool CanSetViewIndex1() => this.Model.CanSetViewIndex(1);

  private void SetViewIndex2() => this.Model.SetViewIndex(2);

  private bool CanSetViewIndex2() => this.Model.CanSetViewIndex(2);

  private void SetViewIndex3() => this.Model.SetViewIndex(3);

  private void SetViewIndex4() => this.Model.SetViewIndex(4);

  private bool CanSetViewIndex4() => this.Model.CanSetViewIndex(4);
}

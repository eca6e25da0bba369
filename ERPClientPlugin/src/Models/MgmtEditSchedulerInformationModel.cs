/*
 * Edits how a table's rows map onto a scheduler: it keeps one field model for each scheduler slot
 * (all-day flag, description, start, end, subject and label id), plus the chosen view type. The
 * constructor takes the parent's data info and builds a column selector and the list of view-type
 * choices. It then calls Update, which builds the field models from a SchedulerInformation
 * snapshot and keeps that snapshot as the baseline. HasChanged and IsValid combine the per-field
 * answers, GetInfo assembles a fresh SchedulerInformation from the current models, and GetColumns
 * collects the column names they map to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models;

internal class MgmtEditSchedulerInformationModel : ViewModelBase
{
    /// <summary>
    /// Baseline snapshot from the constructor; HasChanged compares ViewType against it, and GetInfo
    /// does not replace it.
    /// </summary>
    SchedulerInformation m_info;

    public MgmtEditSchedulerInformationModel(MgmtEditViewModel parent, SchedulerInformation info)
    {
        Parent = parent;
        DataInfo = parent.TableDataInfo;
        // Parent must be assigned first, because Table reads Parent.Table.
        SelectorCol = new MgmtTableColumnSelectorColumn(Parent, Table);

        ViewTypes = new System.Collections.ObjectModel.ObservableCollection<ViewTypeModel>
        {
            new ViewTypeModel("@SchedulerViewTypeDay", ERP.ViewTypes.Day),
            new ViewTypeModel("@SchedulerViewTypeWorkWeek", ERP.ViewTypes.WorkWeek),
            new ViewTypeModel("@SchedulerViewTypeWeek", ERP.ViewTypes.Week),
            new ViewTypeModel("@SchedulerViewTypeMonth", ERP.ViewTypes.Month),
            new ViewTypeModel("@SchedulerViewTypeTimeline", ERP.ViewTypes.Timeline)
        };

        // Update dereferences info for every slot, so a null info throws here.
        Update(info);
    }

    public MgmtEditViewModel Parent { get; }

    void Update(SchedulerInformation info)
    {
        m_info = info;

        // The trailing array is the set of ERPDataType values handed to this slot; Description,
        // Subject and LabelId are built without one.
        AllDay = new SchedulerFieldInfoModel("@SchedulerModelAllDay", true, this, info.AllDay, ERPExpressionDataType.Boolean, new ERPDataType[]
        {
            ERPDataType.Boolean,
            ERPDataType.Integer
        });
        Description = new SchedulerFieldInfoModel("@SchedulerModelDescription", true, this, info.Description, ERPExpressionDataType.Text);
        Start = new SchedulerFieldInfoModel("@SchedulerModelStart", false, this, info.Start, ERPExpressionDataType.Date, new ERPDataType[]
        {
            ERPDataType.Date,
            ERPDataType.Time,
            ERPDataType.Timestamp,
            ERPDataType.Integer
        });
        End = new SchedulerFieldInfoModel("@SchedulerModelEnd", true, this, info.End, ERPExpressionDataType.Date, new ERPDataType[]
        {
            ERPDataType.Date,
            ERPDataType.Time,
            ERPDataType.Timestamp,
            ERPDataType.Integer
        });
        Subject = new SchedulerFieldInfoModel("@SchedulerModelSubject", false, this, info.Subject, ERPExpressionDataType.Text);
        LabelId = new SchedulerFieldInfoModel("@SchedulerModelLabelId", true, this, info.LabelId, ERPExpressionDataType.Text);
        ViewType = info.ViewType;

        RaisePropertyChanged("SelectedViewType");
    }

    public ERPDataInfo DataInfo { get; }

    public MgmtTableWrapperBase Table => Parent.Table;
    public MgmtCache ElementCache => Parent?.ElementCache;

    public System.Collections.ObjectModel.ObservableCollection<ViewTypeModel> ViewTypes { get; }

    public SchedulerFieldInfoModel AllDay
    {
        get => GetValue<SchedulerFieldInfoModel>(); set => SetValue(value); }

    public ERP.ViewTypes ViewType
    {
        get => GetValue<ERP.ViewTypes>(); set => SetValue(value); }

    public SchedulerFieldInfoModel Description
    {
        get => GetValue<SchedulerFieldInfoModel>(); set => SetValue(value); }

    public MgmtTableColumnSelectorColumn SelectorCol { get; }

    public SchedulerFieldInfoModel Start
    {
        get => GetValue<SchedulerFieldInfoModel>(); set => SetValue(value); }

    public SchedulerFieldInfoModel End
    {
        get => GetValue<SchedulerFieldInfoModel>(); set => SetValue(value); }

    public SchedulerFieldInfoModel Subject
    {
        get => GetValue<SchedulerFieldInfoModel>(); set => SetValue(value); }

    public SchedulerFieldInfoModel LabelId
    {
        get => GetValue<SchedulerFieldInfoModel>(); set => SetValue(value); }

    public SchedulerInformation GetInfo()
    {
        // Every call builds a new object from the current models; m_info is left as it was, so
        // HasChanged stays true afterwards.
        return new SchedulerInformation
        {
            AllDay = AllDay.ToInfo(),
            Description = Description.ToInfo(),
            End = End.ToInfo(),
            Start = Start.ToInfo(),
            Subject = Subject.ToInfo(),
            LabelId = LabelId.ToInfo(),
            ViewType = ViewType
        };
    }

    /// <summary>
    /// Each field model reports its own change, and only the view type is compared here directly.
    /// </summary>
    public bool HasChanged => AllDay.HasChanged || Description.HasChanged || End.HasChanged || Start.HasChanged || 
        Subject.HasChanged || LabelId.HasChanged || ViewType != m_info.ViewType;

    /// <summary>
    /// All six slots must be valid; ViewType is not checked.
    /// </summary>
    public bool IsValid => AllDay.IsValid && Description.IsValid && End.IsValid && Start.IsValid && Subject.IsValid
        && LabelId.IsValid;

    /// <summary>
    /// Null models and empty names are dropped, and order follows the list. For example, with only
    /// Start and Subject mapped the result is {start column, subject column}.
    /// </summary>
    public List<string> GetColumns()
    {
        return new List<string> { AllDay?.ViewColumnName, Description?.ViewColumnName, End?.ViewColumnName, Start?.ViewColumnName,
            Subject?.ViewColumnName, LabelId?.ViewColumnName }.Where(a=>!string.IsNullOrEmpty(a)).ToList();
    }
}

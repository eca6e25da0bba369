// Stand-in for DevExpress charts (DevExpress.Xpf.Charts): the chart's data source, diagram and crosshair, the 2D XY
// diagram with its series template and the series kinds the ERP plug-in's chart templates name. Plain WPF elements
// holding the values bound to them; nothing is drawn or calculated. (ChartControl's other half and the chart enums
// stand in Views.cs.)
using System.Windows;

namespace DevExpress.Xpf.Charts
{
    public partial class ChartControl
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(ChartControl));
        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public static readonly DependencyProperty DiagramProperty = DependencyProperty.Register("Diagram", typeof(Diagram), typeof(ChartControl));
        public Diagram Diagram { get => (Diagram)GetValue(DiagramProperty); set => SetValue(DiagramProperty, value); }
        public static readonly DependencyProperty CrosshairEnabledProperty = DependencyProperty.Register("CrosshairEnabled", typeof(bool?), typeof(ChartControl));
        public bool? CrosshairEnabled { get => (bool?)GetValue(CrosshairEnabledProperty); set => SetValue(CrosshairEnabledProperty, value); }
    }

    /// <summary>
    /// Series are never generated here from SeriesDataMember and SeriesTemplate, unlike DevExpress,
    /// which makes one series for each distinct value of that member.
    /// </summary>
    public abstract class Diagram : FrameworkElement
    {
        public static readonly DependencyProperty SeriesDataMemberProperty = DependencyProperty.Register("SeriesDataMember", typeof(string), typeof(Diagram));
        public string SeriesDataMember { get => (string)GetValue(SeriesDataMemberProperty); set => SetValue(SeriesDataMemberProperty, value); }
        public static readonly DependencyProperty SeriesTemplateProperty = DependencyProperty.Register("SeriesTemplate", typeof(Series), typeof(Diagram));
        public Series SeriesTemplate { get => (Series)GetValue(SeriesTemplateProperty); set => SetValue(SeriesTemplateProperty, value); }
    }

    public class XYDiagram2D : Diagram
    {
    }

    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty ArgumentDataMemberProperty = DependencyProperty.Register("ArgumentDataMember", typeof(string), typeof(Series));
        public string ArgumentDataMember { get => (string)GetValue(ArgumentDataMemberProperty); set => SetValue(ArgumentDataMemberProperty, value); }
        public static readonly DependencyProperty ValueDataMemberProperty = DependencyProperty.Register("ValueDataMember", typeof(string), typeof(Series));
        public string ValueDataMember { get => (string)GetValue(ValueDataMemberProperty); set => SetValue(ValueDataMemberProperty, value); }
        public static readonly DependencyProperty LabelsVisibilityProperty = DependencyProperty.Register("LabelsVisibility", typeof(bool), typeof(Series));
        public bool LabelsVisibility { get => (bool)GetValue(LabelsVisibilityProperty); set => SetValue(LabelsVisibilityProperty, value); }
    }

    public class BarSideBySideSeries2D : Series
    {
    }

    public class BarFullStackedSeries2D : Series
    {
    }

    public class LineSeries2D : Series
    {
    }

    public class AreaSeries2D : Series
    {
    }

    public class AreaStackedSeries2D : Series
    {
    }

    public class PointSeries2D : Series
    {
    }
}

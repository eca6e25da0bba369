/*
 * Edits a filter expression string as a boolean choice plus optional free-form expression text,
 * and keeps both in sync with the bindable Expression property. Incoming Expression values arrive
 * from binding, a DefaultValue change or the Loaded event. ExpressionChanged splits them into
 * m_expressionInternal and m_selected. Edits to ExpressionInternal or Selected go through Update,
 * which writes one string back to Expression. Blank values and the ErpSession.DbTrue and DbFalse
 * literals count as a plain boolean with no expression text, and both directions raise
 * PropertyChanged for ExpressionInternal and Selected so XAML bindings refresh.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    ///     Interaktionslogik für BoolExpressionSelection.xaml
    /// </summary>
    internal partial class BoolExpressionSelection : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Free-form expression text; null whenever the value is a plain boolean, so Update can
        /// tell which form to write back.
        /// </summary>
        private string m_expressionInternal;
        /// <summary>
        /// Boolean choice, used only while m_expressionInternal is null or empty; it keeps its last
        /// value while real expression text is present.
        /// </summary>
        private bool m_selected;

        public BoolExpressionSelection()
        {
            InitializeComponent();
            // Re-parses Expression on load and raises the notifications again, so bindings created
            // by the XAML pick up the current value.
            Loaded += (s, a) => ExpressionChanged();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Two-way by default so the write-back from Update reaches the bound source; every change,
        /// including the one Update makes, runs ExpressionChanged.
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty
            = DependencyProperty.Register(
                "Expression", typeof(string), typeof(BoolExpressionSelection),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    ExpressionChanged));

        public static readonly DependencyProperty EditModeProperty
            = DependencyProperty.Register("EditMode", typeof(bool), typeof(BoolExpressionSelection),
                new PropertyMetadata(true));

        public static readonly DependencyProperty CustomFunctionsProperty
            = DependencyProperty.Register("CustomFunctions", typeof(CustomFunctionCollection),
                typeof(BoolExpressionSelection));

        public static readonly DependencyProperty EmptyIfTrueProperty
            = DependencyProperty.Register("EmptyIfTrue", typeof(bool), typeof(BoolExpressionSelection),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowBorderProperty
            = DependencyProperty.Register("ShowBorder", typeof(bool), typeof(BoolExpressionSelection),
                new PropertyMetadata(true));

        /// <summary>
        /// Value Selected takes when ExpressionInternal is cleared; a change also re-runs the
        /// Expression parse through the shared callback.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty
            = DependencyProperty.Register("DefaultValue", typeof(bool), typeof(BoolExpressionSelection),
                new PropertyMetadata(true, ExpressionChanged));

        public static readonly DependencyProperty IsReadOnlyProperty
            = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(BoolExpressionSelection),
                new PropertyMetadata(false));

        public static readonly DependencyProperty DataInfoProperty
            = DependencyProperty.Register("DataInfo", typeof(ERPDataInfo), typeof(BoolExpressionSelection));

        /// <summary>
        /// Null, empty or DbTrue gives (null, true), DbFalse gives (null, false), and anything else
        /// is kept as expression text with m_selected unchanged. It never writes Expression, so the
        /// property callback cannot loop back through Update.
        /// </summary>
        private void ExpressionChanged()
        {
            if (string.IsNullOrEmpty(Expression) || Expression == ErpSession.DbTrue)
            {
                m_expressionInternal = null;
                m_selected = true;
            }
            else if (Expression == ErpSession.DbFalse)
            {
                m_expressionInternal = null;
                m_selected = false;
            }
            else
            {
                m_expressionInternal = Expression;
            }

            OnPropertyChanged(nameof(ExpressionInternal));
            OnPropertyChanged(nameof(Selected));
        }

        public string Expression
        {
            get => (string)GetValue(ExpressionProperty);
            set => SetValue(ExpressionProperty, value);
        }

        private static void ExpressionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BoolExpressionSelection control)
            {
                control.ExpressionChanged();
            }
        }

        public bool EditMode
        {
            get => (bool)GetValue(EditModeProperty);
            set => SetValue(EditModeProperty, value);
        }

        /// <summary>
        /// Builds Expression from the internal pair: the expression text if present, otherwise
        /// TrueValue or DbFalse depending on m_selected. Example: a null m_expressionInternal with
        /// m_selected false gives DbFalse. When the value differs, the write re-enters
        /// ExpressionChanged through the property callback before the notifications below.
        /// </summary>
        private void Update()
        {
            var newVal = m_expressionInternal;
            if (string.IsNullOrEmpty(m_expressionInternal))
            {
                newVal = m_selected ? TrueValue : ErpSession.DbFalse;
            }

            SetValue(ExpressionProperty, newVal);
            OnPropertyChanged(nameof(ExpressionInternal));
            OnPropertyChanged(nameof(Selected));
        }

        /// <summary>
        /// With EmptyIfTrue, a true choice is stored as an empty string instead of DbTrue;
        /// ExpressionChanged reads both back as true.
        /// </summary>
        private string TrueValue => EmptyIfTrue
            ? string.Empty
            : ErpSession.DbTrue;

        public string ExpressionInternal
        {
            get => m_expressionInternal;
            set
            {
                // Compares the raw incoming value, so setting the current text again does nothing
                // and no write-back happens.
                if (m_expressionInternal != value)
                {
                    // Clearing the text falls back to DefaultValue, while typing one of the
                    // boolean literals turns it into the matching choice with no expression text.
                    if (string.IsNullOrEmpty(value))
                    {
                        value = null;
                        m_selected = DefaultValue;
                    }
                    else if (value == ErpSession.DbTrue)
                    {
                        value = null;
                        m_selected = true;
                    }
                    else if (value == ErpSession.DbFalse)
                    {
                        value = null;
                        m_selected = false;
                    }

                    m_expressionInternal = value;
                    Update();
                }
            }
        }

        public bool Selected
        {
            get => m_selected;
            set
            {
                // Writes back only on an actual change. While expression text is present, Update
                // still writes that text, so the new choice is stored but does not alter
                // Expression.
                if (m_selected != value)
                {
                    m_selected = value;
                    Update();
                }
            }
        }

        public CustomFunctionCollection CustomFunctions
        {
            get => (CustomFunctionCollection)GetValue(CustomFunctionsProperty);
            set => SetValue(CustomFunctionsProperty, value);
        }

        public bool EmptyIfTrue
        {
            get => (bool)GetValue(EmptyIfTrueProperty);
            set => SetValue(EmptyIfTrueProperty, value);
        }

        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }

        public bool DefaultValue
        {
            get => (bool)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public ERPDataInfo DataInfo
        {
            get => (ERPDataInfo)GetValue(DataInfoProperty);
            set => SetValue(DataInfoProperty, value);
        }
    }
}

// Stand-in for DevExpress (DevExpress.Xpf.ExpressionEditor): the expression editor control as a plain WPF
// control; nothing of its own is rendered.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.ExpressionEditor
{
    public class ExpressionEditorControl : Control
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(string), typeof(ExpressionEditorControl), new PropertyMetadata(null, (d, e) => ((ExpressionEditorControl)d).Validate()));

        public ExpressionEditorControl()
        {
            SaveCommand = new DevExpress.Mvvm.DelegateCommand(() => Saved?.Invoke(this, EventArgs.Empty), () => Errors.Count == 0);
        }

        public DevExpress.Data.Controls.ExpressionEditor.ExpressionEditorContext Context { get; set; } = new DevExpress.Data.Controls.ExpressionEditor.ExpressionEditorContext();

        public string EditValue
        {
            get => (string)GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        // The errors of the current expression: its parse error, else what the context's validator reports.
        public IList<DevExpress.Data.Filtering.Helpers.CriteriaValidatorError> Errors { get; private set; } = new List<DevExpress.Data.Filtering.Helpers.CriteriaValidatorError>();

        public DevExpress.Mvvm.DelegateCommand SaveCommand { get; }

        public event EventHandler Saved;

        void Validate()
        {
            var errors = new List<DevExpress.Data.Filtering.Helpers.CriteriaValidatorError>();
            try
            {
                var criteria = DevExpress.Data.Filtering.CriteriaOperator.Parse(EditValue);
                var validator = Context?.CriteriaOperatorValidatorProvider?.GetCriteriaOperatorValidator(Context);
                if (validator != null && !ReferenceEquals(criteria, null))
                {
                    validator.Validate(criteria);
                    errors.AddRange(validator.Errors);
                }
            }
            catch (Exception ex)
            {
                errors.Add(new DevExpress.Data.Filtering.Helpers.CriteriaValidatorError(ex.Message));
            }
            Errors = errors;
            SaveCommand?.RaiseCanExecuteChanged();
        }
    }
}

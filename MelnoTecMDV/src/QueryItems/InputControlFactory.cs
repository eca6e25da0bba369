using TorroNix.FieldManagement.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Serialization;

namespace TorroNix.QueryItems
{
    /// <summary>
    /// Factory class for creating input controls in query statements.
    /// 
    /// </summary>
    internal class InputControlFactory
    {
        /// <summary>
        /// Maps each tracked control name to whether it currently has a validation error. The
        /// dictionary is shared with the caller, which reads it to know whether the form is valid.
        /// </summary>
        private IDictionary<string, bool> m_errorDict;

        /// <summary>
        /// Brushconverter for setting color of the errored controls
        /// </summary>
        /// <remarks>
        /// Can also be done using Brushes class but this is cleaner solution.
        /// Saves the need for XAML converter.
        /// </remarks>
        private BrushConverter m_brushConverter = new BrushConverter();

        /// <summary>
        /// Initializes a new instance of the InputControlFactory class.
        /// 
        /// </summary>
        /// <param name="errorDict">Errors</param>
        public InputControlFactory(IDictionary<string, bool> errorDict)
        {
            // The dictionary is kept by reference, so entries written here are visible to whoever
            // passed it in.
            m_errorDict = errorDict;
        }

        /// <summary>
        /// Returns the type of input control for the given query statement model.
        /// 
        /// </summary>
        /// <param name="qsc">Query statement model to create the control for.</param>
        /// <returns>The created Control</returns>
        public FrameworkElement GetControl(QueryStatementModel qsc)
        {
            // Any query type not listed falls back to a plain validated text box.
            switch (qsc.QueryType)
            {
                case QueryStatementQueryType.Date:
                    return GetDateControl(qsc, "d");
                case QueryStatementQueryType.DateTime:
                    // DateTime lines use the general date and short time pattern, so a date line
                    // and a datetime line differ only in the mask.
                    return GetDateControl(qsc, "g");
                case QueryStatementQueryType.State:
                    return GetStateControl(qsc);
                case QueryStatementQueryType.Selection:
                    return GetSelectionControl(qsc);
                case QueryStatementQueryType.YesNo:
                    return GetYesNoControl(qsc);
                default:
                    return GetTextControl(qsc);
            }
        }

        /// <summary>
        /// Updates the validation dictionary when validation errors occur.
        /// </summary>
        /// <param name="sender">The event publisher</param>
        /// <param name="e">Validation error arguments</param>
        private void OnValidation(object sender, ValidationErrorEventArgs e)
        {
            if (!(sender is Control))
                return;

            // The control is taken from the event source, not the sender, because the handler sits
            // on the control whose binding raised the error.
            Control ctrl = e.Source as Control;

            // Only controls registered through AddEntry are tracked; errors from other controls
            // are ignored.
            if (!m_errorDict.ContainsKey(ctrl.Name))
                return;

            // The current HasError state is read instead of the event action, so a removed error
            // that leaves others in place still counts as an error.
            bool hasError = Validation.GetHasError(ctrl);
            m_errorDict[ctrl.Name] = hasError;

            if (hasError)
            {
                ctrl.ToolTip = e.Error.ErrorContent;
                ctrl.Background = (Brush)m_brushConverter.ConvertFromString("pink");
            }
            else
            {
                ctrl.ToolTip = null;
                ctrl.Background = (Brush)m_brushConverter.ConvertFromString("white");
            }
        }

        /// <summary>
        /// Creates the error template for the control.
        /// </summary>
        private ControlTemplate CreateErrorTemplate(Control toSet, double offset)
        {
            ControlTemplate template = new ControlTemplate();

            FrameworkElementFactory stackpanel = new FrameworkElementFactory(typeof(StackPanel));
            stackpanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            FrameworkElementFactory adorner = new FrameworkElementFactory(typeof(AdornedElementPlaceholder));
            // The negative right margin pulls the info badge back over the control's own edge, so
            // the 13 pixel badge plus the offset fits without widening the layout.
            adorner.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, -(15 + offset), 0));

            FrameworkElementFactory circle = new FrameworkElementFactory(typeof(System.Windows.Shapes.Ellipse));
            circle.SetValue(FrameworkElement.WidthProperty, 13d);
            circle.SetValue(FrameworkElement.HeightProperty, 13d);
            circle.SetValue(System.Windows.Shapes.Ellipse.FillProperty, System.Windows.Media.Brushes.Black);
            circle.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            circle.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetValue(TextBlock.FontSizeProperty, 9d);
            text.SetValue(TextBlock.FontWeightProperty, FontWeights.Heavy);
            text.SetValue(TextBlock.ForegroundProperty, System.Windows.Media.Brushes.White);
            text.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            text.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            text.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            text.SetValue(TextBlock.TextProperty, "i");

            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            grid.SetValue(FrameworkElement.WidthProperty, 13d);
            grid.SetValue(FrameworkElement.HeightProperty, 13d);
            grid.AppendChild(circle);
            grid.AppendChild(text);

            // The badge tooltip shows the live error list of the adorned control.
            Binding bindingErrorText = new Binding("(Validation.Errors)");
            bindingErrorText.Source = toSet;
            bindingErrorText.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            grid.SetBinding(FrameworkElement.ToolTipProperty, bindingErrorText);

            stackpanel.AppendChild(adorner);
            stackpanel.AppendChild(grid);

            // The panel is sized to the adorned control so the badge lines up with its right edge.
            Binding bindingWidth = new Binding("(FrameworkElement.ActualWidth)");
            bindingWidth.Source = toSet;
            bindingWidth.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            stackpanel.SetBinding(FrameworkElement.WidthProperty, bindingWidth);

            Binding bindingHeight = new Binding("(FrameworkElement.ActualHeight)");
            bindingHeight.Source = toSet;
            bindingHeight.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            stackpanel.SetBinding(FrameworkElement.HeightProperty, bindingHeight);

            template.VisualTree = stackpanel;
            return template;
        }

        /// <summary>
        /// Creates a text control with validation rules applied.
        /// 
        /// </summary>
        /// <param name="qsc">Query statement model to create the control for.</param>
        /// <returns>The created Control</returns>
        private Control GetTextControl(QueryStatementModel qsc)
        {
            TextBox txtBox = new TextBox();

            txtBox = new TextBox();
            // A unique name is required because the error dictionary is keyed by control name; the
            // dashes are removed because a WPF element name may not contain them.
            txtBox.Name = $"ele{Guid.NewGuid().ToString().Replace("-", "")}";
            Binding bindingName = new Binding("Text");
            bindingName.Source = qsc;
            bindingName.NotifyOnValidationError = true;
            bindingName.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            var rule = new SearchTextValidationRule()
            {
                ValidatesOnTargetUpdated = true,
                ValidationStep = ValidationStep.CommittedValue
            };
            bindingName.ValidationRules.Add(rule);
            txtBox.SetBinding(TextBox.TextProperty, bindingName);

            Validation.AddErrorHandler(txtBox, OnValidation);
            Validation.SetErrorTemplate(txtBox, CreateErrorTemplate(txtBox, 5));

            // The control is registered before forcing the first update, so OnValidation finds its
            // entry and records an error for an invalid initial text.
            AddEntry(txtBox);
            // Pushing the initial value runs validation immediately, so a line loaded with invalid
            // text is flagged before the user edits it.
            txtBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            return txtBox;
        }

        /// <summary>
        /// Adds the control to error directory.
        /// </summary>
        /// <param name="ctrl">The control.</param>
        internal void AddEntry(FrameworkElement ctrl)
        {
            // Overwrites any earlier entry for the same name instead of throwing.
            m_errorDict[ctrl.Name] = Validation.GetHasError(ctrl);
        }

        /// <summary>
        /// Removes the control from error directory.
        /// </summary>
        /// <param name="ctrl">The control.</param>
        public void RemoveEntry(FrameworkElement ctrl)
        {
            m_errorDict.Remove(ctrl.Name);
        }

        /// <summary>
        /// Creates date controls.
        /// 
        /// </summary>
        /// <param name="qsc">Query statement model to create the control for.</param>
        /// <param name="mask">The mask for dates respectively datetimes</param>
        /// <returns>The created control.</returns>
        private Control GetDateControl(QueryStatementModel qsc, string mask)
        {
            var dateEdit = new DevExpress.Xpf.Editors.DateEdit();
            dateEdit.Mask = mask;
            dateEdit.AllowNullInput = false;
            dateEdit.MaskUseAsDisplayFormat = true;
            dateEdit.EditValueType = typeof(DateTime);
            dateEdit.ShowWeekNumbers = true;

            // When future dates are not allowed, the upper limit is fixed at the moment the
            // control is created.
            if (!qsc.CanDateBeInFuture)
                dateEdit.MaxValue = DateTime.Now;

            // An initial line stores its date as text in the form QueryStatementModel.Value writes
            // ("dd.MM.yyyy" or "dd.MM.yyyy HH:mm"). If parsing fails, the model's Date stays
            // unchanged and the error is swallowed.
            if (qsc.IsInitialTime)
            {
                try
                {
                    qsc.Date = DateTime.ParseExact(qsc.Text, new[] { "dd.MM.yyyy", "dd.MM.yyyy HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                }
                catch (Exception)
                {
                    // no need to do something specific here
                }
            }

            Binding bindingDate = new Binding("Date");
            bindingDate.Source = qsc;
            dateEdit.SetBinding(DevExpress.Xpf.Editors.DateEdit.EditValueProperty, bindingDate);

            if (dateEdit.EditValue == null)
            {
                // if not set, the last set date will still be displayed (hack...)
                dateEdit.EditValue = DateTime.Now;
            }

            dateEdit.HorizontalContentAlignment = HorizontalAlignment.Left;
            return dateEdit;
        }

        /// <summary>
        /// Creates state controls.
        /// 
        /// </summary>
        /// <param name="qsc">Query statement model to create the control for.</param>
        /// <returns>The created control.</returns>
        private Control GetStateControl(QueryStatementModel qsc)
        {
            ComboBox comboBoxState = new ComboBox
            {
                ItemsSource = TorroNix.FileView.Models.SearchViewModel.States.Keys,
                IsEditable = false
            };

            // The chosen state key is stored in the model's Text, the same property the other
            // controls use.
            Binding bindingState = new Binding("Text");
            bindingState.Source = qsc;
            comboBoxState.SetBinding(ComboBox.SelectedValueProperty, bindingState);

            return comboBoxState;
        }

        /// <summary>
        /// Creates selection controls.
        /// 
        /// </summary>
        /// <param name="qsc">Query statement model to create the control for.</param>
        /// <returns>The created control.</returns>
        private FrameworkElement GetSelectionControl(QueryStatementModel qsc)
        {
            SelectionConfiguration sc = null;

            try
            {
                XmlSerializer serializerConfig = new XmlSerializer(typeof(SelectionConfiguration));

                // The field config is XML for SelectionConfiguration; if it is missing or invalid,
                // the line falls back to a free text box and the exception is logged.
                sc = (SelectionConfiguration)serializerConfig.Deserialize(new StringReader(qsc.Field.Config));
            }
            catch (Exception e)
            {
                MelnoTec.Common.Logging.WriteException(e);
                return GetTextControl(qsc);
            }

            var comboBox = new ComboBox
            {
                Name = $"ele{Guid.NewGuid().ToString().Replace("-", "")}",
                ItemsSource = sc.Values,
                IsEditable = true
            };

            FrameworkElement retCtrl = comboBox;

            SetupCombo(comboBox, sc, qsc);

            // An image template is used only for display modes that include images.
            if (sc.DisplayMode == DisplayMode.ImageAndText || sc.DisplayMode == DisplayMode.ImageOnly)
            {
                comboBox.ItemTemplate = CreateImageTemplate(sc.CreateImageSourceDirectory());
            }

            AddEntry(retCtrl);

            return retCtrl;
        }

        /// <summary>
        /// Add binding and initial values for combo boxes.
        /// </summary>
        /// <param name="comboBox">The combo box.</param>
        /// <param name="sc">The selection config.</param>
        /// <param name="qsc">The query statement model for data binding.</param>
        private void SetupCombo(ComboBox comboBox, SelectionConfiguration sc, QueryStatementModel qsc)
        {
            // A value that is not among the configured values is still shown as typed text, since
            // the combo box is editable.
            if (!sc.Values.Contains(qsc.Text))
            {
                comboBox.Text = qsc.Text;
            }
            // data binding

            Binding bindingSelection = new Binding("Text")
            {
                Source = qsc,
                NotifyOnValidationError = true,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            var rule = new SearchTextValidationRule()
            {
                ValidatesOnTargetUpdated = true,
                ValidationStep = ValidationStep.CommittedValue
            };

            bindingSelection.ValidationRules.Add(rule);

            comboBox.SetBinding(ComboBox.TextProperty, bindingSelection);

            Validation.AddErrorHandler(comboBox, OnValidation);
            Validation.SetErrorTemplate(comboBox, CreateErrorTemplate(comboBox, 20));

            // Forces the initial validation, as for the text box, so invalid preset text is
            // flagged at once.
            comboBox.GetBindingExpression(ComboBox.TextProperty).UpdateSource();
        }

        /// <summary>
        /// Create a data template with images.
        /// </summary>
        /// <param name="imageDict">The dictionary mapping each possible value to the respective (local file) image uri.</param>
        /// <returns>The template</returns>
        private DataTemplate CreateImageTemplate(IDictionary<string, ImageSource> imageDict)
        {
            var comboTemplate = new DataTemplate();

            // Define root element 
            FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
            stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            // Setup converter
            var converter = new ImageDictConverter();
            // The converter turns each item value into its image through this dictionary.
            converter.Images = imageDict;

            // Template Image
            FrameworkElementFactory img = new FrameworkElementFactory(typeof(Image));
            img.SetValue(FrameworkElement.WidthProperty, 16d);
            img.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 5, 0));

            // Bind the data of the data template
            var imageBind = new Binding();
            imageBind.Converter = converter;

            img.SetBinding(Image.SourceProperty, imageBind);

            stackPanel.AppendChild(img);

            // Template Textblock
            FrameworkElementFactory comboText = new FrameworkElementFactory(typeof(TextBlock));
            comboText.SetBinding(TextBlock.TextProperty, new Binding());
            stackPanel.AppendChild(comboText);

            comboTemplate.VisualTree = stackPanel;

            return comboTemplate;
        }

        /// <summary>
        /// Create boolean controls
        /// </summary>
        /// <param name="qsc">The query model.</param>
        /// <returns>Resulting framework element for adding to parent.</returns>
        private FrameworkElement GetYesNoControl(QueryStatementModel qsc)
        {
            SelectionConfiguration sc = null;

            try
            {
                XmlSerializer serializerConfig = new XmlSerializer(typeof(SelectionConfiguration));

                sc = (SelectionConfiguration)serializerConfig.Deserialize(new StringReader(qsc.Field.Config));
            }
            catch (Exception e)
            {
                MelnoTec.Common.Logging.WriteException(e);

                return GetTextControl(qsc);
            }

            var comboBox = new ComboBox()
            {
                Name = $"ele{Guid.NewGuid().ToString().Replace("-", "")}",
                ItemsSource = new string[] {MelnoTec.Common.tr._("Ja"), MelnoTec.Common.tr._("Nein") },
                IsEditable = false
            };

            // filter images (only take those matching a yes or no value)
            var imagesToSet = sc.CreateImageSourceDirectory();
            var dictToSet = new Dictionary<string, ImageSource>();

            // Images are configured under the stored yes and no values but the items show
            // translated text, so they are keyed again by the displayed strings.
            if (imagesToSet.ContainsKey(SelectionConfiguration.YesValue))
                dictToSet.Add(MelnoTec.Common.tr._("Ja"), imagesToSet[SelectionConfiguration.YesValue]);

            if (imagesToSet.ContainsKey(SelectionConfiguration.NoValue))
                dictToSet.Add(MelnoTec.Common.tr._("Nein"), imagesToSet[SelectionConfiguration.NoValue]);

            SetupCombo(comboBox, sc, qsc);
            comboBox.ItemTemplate = CreateImageTemplate(dictToSet);

            AddEntry(comboBox);

            return comboBox;
        }

        /// <summary>
        /// Checks whether the text of a query statement is a valid search expression.
        /// </summary>
        private sealed class SearchTextValidationRule : ValidationRule
        {
            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                BindingExpression expression = value as BindingExpression;
                if (expression != null)
                {
                    QueryStatementModel qsc = expression.DataItem as QueryStatementModel;
                    if (qsc != null)
                    {
                        try
                        {
                            string text = qsc.Text;
                            // Empty text is always valid; only non-empty text is parsed as a
                            // search expression.
                            if (!string.IsNullOrEmpty(text))
                            {
                                var vars = new Dictionary<string, MelnoTec.DMS.SearchExpression>();
                                MelnoTec.DMS.SearchExpression.Var.Process(text, ref vars, false, true, false);
                            }
                        }
                        catch (MelnoTec.DMS.SearchException ex)
                        {
                            // Only search exceptions become validation messages; other exceptions
                            // from parsing are not caught here.
                            return new ValidationResult(false, QueryExceptionMessageHelper.GetMessage(ex.Code, ex.Message));
                        }
                    }
                }

                return new ValidationResult(true, string.Empty);
            }
        }
    }
}

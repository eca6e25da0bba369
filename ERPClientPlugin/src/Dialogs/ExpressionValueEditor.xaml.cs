/*
 * A user control that attaches an expression to a DevExpress ButtonEdit given through ValueEditor,
 * adding an ellipsis button that opens AutoCompleteExpressionEditorDlg. On Loaded it hooks the
 * host window's key preview events to track whether Ctrl is held. OpenEditExpressionDialog reads
 * CtrlPressed once: if it is set, Expression goes to and from the dialog as raw text; otherwise it
 * passes through Helper.ConvertExpression using DataInfo and CustomFunctions. CustomFunctions are
 * registered with CriteriaOperator only while the dialog runs. Changes are reported through
 * PropertyChanged under the names "ExpressionPropertyChanged", "CtrlPressedChanged" and
 * "DataInfoChanged", not the property names, so listeners must match those strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;
using System.ComponentModel;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
	/// <summary>
	/// Interaction logic for ExpressionValueEditor.xaml
	/// </summary>
	public partial class ExpressionValueEditor : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Backing field for ValueEditor; the ellipsis button and the border binding are attached
		/// to it when it is assigned.
		/// </summary>
		private ButtonEdit mEditor;
		/// <summary>
		/// The window found on Loaded, kept so Unloaded removes the handlers from that same window.
		/// </summary>
		private Window mParent;

		public ExpressionValueEditor()
		{
			// Reset clears Expression and is only enabled when the control is not read-only and an
			// expression is present.
			ExpressionResetCommand = new DelegateCommand(delegate
			{
				Expression = null;
			}, delegate
			{
				return !IsReadOnly && !string.IsNullOrEmpty(Expression);
			});
			// Opens the expression dialog; disabled while IsReadOnly is true.
			EditExpressionCommand = new DelegateCommand(delegate
			{
				OpenEditExpressionDialog();
			}, delegate
			{
				return !IsReadOnly;
			});
			// The commands are created before InitializeComponent because neither command property
			// raises a change notification, so XAML bindings must find them already assigned.
			InitializeComponent();
			Loaded += ExpressionValueEditor_Loaded;
            Unloaded += ExpressionValueEditor_Unloaded;
		}

        /// <summary>
        /// Both key events share one handler, so both are removed here.
        /// </summary>
        void ExpressionValueEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mParent != null)
            {
                // Weak subscriptions keep the window's events from holding this control alive
                // after it leaves the tree.
                WeakEventManager<Window, KeyEventArgs>.RemoveHandler(mParent, "PreviewKeyDown", ParentWindow_KeyDown);
                WeakEventManager<Window, KeyEventArgs>.RemoveHandler(mParent, "PreviewKeyUp", ParentWindow_KeyDown);
            }
        }

        void ExpressionValueEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the control is not hosted in a Window; CtrlPressed is
            // then never updated from the keyboard.
            mParent = Window.GetWindow(this);
            if (mParent != null)
            {
                WeakEventManager<Window, KeyEventArgs>.AddHandler(mParent, "PreviewKeyDown", ParentWindow_KeyDown);
                WeakEventManager<Window, KeyEventArgs>.AddHandler(mParent, "PreviewKeyUp", ParentWindow_KeyDown);
            }    
        }

        /// <summary>
        /// Handles both PreviewKeyDown and PreviewKeyUp and reads Keyboard.Modifiers instead of the
        /// event args, so a null argument is accepted. Pressing Ctrl sets CtrlPressed to true;
        /// releasing it sets it back to false.
        /// </summary>
        void ParentWindow_KeyDown(object sender, KeyEventArgs e)
        {
            CtrlPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
        }

        /// <summary>
        /// Shared change callback for Expression, ExpressionEditingEnabled and CtrlPressed, which
        /// turns a dependency property change into a PropertyChanged event with a fixed name.
        /// </summary>
        private static void ExpressionValueEditor_PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExpressionValueEditor editor = (ExpressionValueEditor)d;
            if (editor != null)
            {
                if (e.Property == ExpressionProperty || e.Property == ExpressionEditingEnabledProperty)
                {
                    editor.OnPropertyChanged("ExpressionPropertyChanged");
                }
                if (e.Property == CtrlPressedProperty)
                {
                    editor.OnPropertyChanged("CtrlPressedChanged");
                }
            }
        }

        /// <summary>
        /// Null by default and two-way by default, so the edited expression flows back to the bound
        /// source.
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty =
            DependencyProperty.Register("Expression", typeof(string), typeof(ExpressionValueEditor), 
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ExpressionValueEditor_PropertyChangedCallback));

        /// <summary>
        /// Written back after the dialog is confirmed; Undefined until then.
        /// </summary>
        public static readonly DependencyProperty ExpressionReturnTypeProperty =
            DependencyProperty.Register("ExpressionReturnType", typeof(ERPExpressionDataType),
                typeof(ExpressionValueEditor), new FrameworkPropertyMetadata(ERPExpressionDataType.Undefined, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Defaults to true; together with IsReadOnly it decides whether the ellipsis button is
        /// visible, and it also affects ShowEditor.
        /// </summary>
        public static readonly DependencyProperty ExpressionEditingEnabledProperty =
            DependencyProperty.Register("ExpressionEditingEnabled", typeof(Boolean),
                typeof(ExpressionValueEditor), new PropertyMetadata(true, ExpressionValueEditor_PropertyChangedCallback));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(Boolean),
                typeof(ExpressionValueEditor), new PropertyMetadata(false));

        public static readonly DependencyProperty NullTextProperty =
            DependencyProperty.Register("NullText", typeof(string),
                typeof(ExpressionValueEditor), new PropertyMetadata());

        public static readonly DependencyProperty NullTextForegroundProperty =
            DependencyProperty.Register("NullTextForeground", typeof(System.Windows.Media.Brush),
                typeof(ExpressionValueEditor), new PropertyMetadata());

        /// <summary>
        /// Derived from the keyboard state; its callback raises "CtrlPressedChanged".
        /// </summary>
        public static readonly DependencyProperty CtrlPressedProperty =
            DependencyProperty.Register("CtrlPressed", typeof(Boolean),
                typeof(ExpressionValueEditor), new PropertyMetadata(false, ExpressionValueEditor_PropertyChangedCallback));

        public static readonly DependencyProperty ShowBorderProperty =
            DependencyProperty.Register("ShowBorder", typeof(Boolean),
            typeof (ExpressionValueEditor), new PropertyMetadata(true));

        /// <summary>
        /// Passed to the dialog and to Helper.ConvertExpression; its callback raises
        /// "DataInfoChanged".
        /// </summary>
        internal static readonly DependencyProperty DataInfoProperty =
            DependencyProperty.Register("DataInfo", typeof(ERPDataInfo), typeof(ExpressionValueEditor),
                new PropertyMetadata(DataInfoChanged));


        public bool CtrlPressed
        {
            get { return (bool)GetValue(CtrlPressedProperty); }
            set { SetValue(CtrlPressedProperty, value); }
        }

        public Boolean IsReadOnly
		{
			get { return (Boolean)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}
		public string NullText
		{
			get { return (string)GetValue(NullTextProperty); }
			set { SetValue(NullTextProperty, value); }
		}

		public System.Windows.Media.Brush NullTextForeground
		{
			get { return (System.Windows.Media.Brush)GetValue(NullTextForegroundProperty); }
			set { SetValue(NullTextForegroundProperty, value); }
		}
		public Boolean ExpressionEditingEnabled
		{
			get { return (Boolean)GetValue(ExpressionEditingEnabledProperty); }
			set { SetValue(ExpressionEditingEnabledProperty, value); }
		}
		public string Expression
		{
			get { return (string)GetValue(ExpressionProperty); }
			set { SetValue(ExpressionProperty, value); }
		}

        public ERPExpressionDataType ExpressionReturnType
		{
            get { return (ERPExpressionDataType)GetValue(ExpressionReturnTypeProperty); }
            set { SetValue(ExpressionReturnTypeProperty, value); }
		}

		public ButtonEdit ValueEditor
		{
			get { return mEditor; }
			set
			{
				// Only a different reference triggers the setup, so assigning the same editor
				// again adds no second button.
				if (value != mEditor)
				{
					mEditor = value;
					if (mEditor != null)
					{
						ButtonInfo info = new ButtonInfo()
						{
							GlyphKind = GlyphKind.Ellipsis,
							Command = EditExpressionCommand
						};
						// Visible only when IsReadOnly is false and ExpressionEditingEnabled is
						// true; for example IsReadOnly false with editing enabled gives Visible,
						// and either condition failing gives Collapsed.
						info.SetBinding(ButtonInfoBase.VisibilityProperty, new MultiBinding()
						{
							Converter = new BooleanAndConverter(Visibility.Visible, Visibility.Collapsed),
							Bindings = { new Binding("IsReadOnly") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Converter = new BooleanNegationConverter() }, new Binding("ExpressionEditingEnabled")
								{ Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } },
							NotifyOnSourceUpdated = true,
						});
                        // The value editor's border follows this control's ShowBorder.
                        mEditor.SetBinding(BaseEdit.ShowBorderProperty, new Binding("ShowBorder")
                        {
                            Source = this,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        });
						mEditor.Buttons.Add(info);
					}
					OnPropertyChanged("ValueEditor");
					// Raised as well because ShowEditor depends on ValueEditor.
					OnPropertyChanged("ExpressionPropertyChanged");
				}
			}
		}

        /// <summary>
        /// Exposes the internal DataInfo as a plain object; it raises no change notification of its
        /// own.
        /// </summary>
        public Object DataInfoObject  
        {
            get { return DataInfo; }
        }

        public Boolean ShowBorder
        {
            get { return (Boolean)GetValue(ShowBorderProperty); }
            set {SetValue(ShowBorderProperty, value);}
        }

        internal ERPDataInfo DataInfo
        {
            get { return (ERPDataInfo)GetValue(DataInfoProperty); }
            set { SetValue(DataInfoProperty, value); }
        }

        internal void DataInfoChanged()
        {
            OnPropertyChanged("DataInfoChanged");
        }

        public static void DataInfoChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ExpressionValueEditor)
            {
                (o as ExpressionValueEditor)?.DataInfoChanged(); 
            }
        }

        /// <summary>
        /// Raised just before the dialog is built, so a handler can still assign DataInfo.
        /// </summary>
        public event EventHandler DataInfoNeeded;

        /// <summary>
        /// Opens the dialog directly, without the IsReadOnly check applied by
        /// EditExpressionCommand.
        /// </summary>
        void button_Click(object sender, RoutedEventArgs e)
        {
            OpenEditExpressionDialog();
        }

        private void OpenEditExpressionDialog()
        {
            if (CustomFunctions != null)
            {
                // Registration happens before the conversion and the dialog, so both see the
                // custom functions as known to CriteriaOperator.
                CriteriaOperator.RegisterCustomFunctions(CustomFunctions);
            }

            try
			{
                if (DataInfoNeeded != null)
                    DataInfoNeeded(this, EventArgs.Empty);

                // Captured once so the inbound and outbound conversions use the same mode even if
                // Ctrl changes while the dialog is open.
                bool ctrlPressed = CtrlPressed;
                AutoCompleteExpressionEditorDlg exprEditor =
                    new AutoCompleteExpressionEditorDlg(DataInfo, ShowTypeSelection, ctrlPressed);
                if (ctrlPressed)
                {
                    exprEditor.Expression = Expression;
                }
                else
                {
                    // Without Ctrl the stored text is converted with false going in, and the
                    // result is converted back with true at confirmation.
                    exprEditor.Expression = Helper.ConvertExpression(Expression, DataInfo, false, CustomFunctions);
                }

                exprEditor.DataType = ExpressionReturnType;
                // HostDialog yields a nullable bool; only true applies the result, so cancel or
                // null leaves Expression and ExpressionReturnType unchanged.
                if (ParentWindow.HostDialog(exprEditor) == true)
                {
                    if (ctrlPressed)
                    {
                        Expression = exprEditor.Expression;
                    }
                    else
                    {
                        Expression = Helper.ConvertExpression(exprEditor.Expression, DataInfo, true, CustomFunctions);
                    }
                    // A null DataType from the dialog becomes the enum's default value.
                    ExpressionReturnType = exprEditor.DataType.GetValueOrDefault();
                }
                // Refreshes CtrlPressed after the dialog closes, since key releases during the
                // dialog may not have reached the parent window.
                ParentWindow_KeyDown(this, null);
            }
            catch (InvalidOperationException ie)
            {
                // Only InvalidOperationException is caught and logged; other exceptions propagate
                // after the finally block runs.
                MelnoTec.Common.Logging.WriteException(ie);
            }
			finally
			{
			    // Unregistration runs even after an exception, so the custom functions do not
			    // remain registered globally.
			    if (CustomFunctions != null)
			    {
			        foreach (ICustomFunctionOperator customFunction in CustomFunctions)
			        {
			            CriteriaOperator.UnregisterCustomFunction(customFunction);
			        }
			    }
			}
		}

        private IParentWindow ParentWindow
        {
            // Looked up again on each access rather than cached.
            get { return WpfParentWindow.GetParentWindow(this, true); }
        }
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event with whatever name is given, including the synthetic names used by this
        /// control.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        #endregion

        public DelegateCommand ExpressionResetCommand { get; set; }

        public Boolean ShowEditor
        {
            // True when a value editor exists and either no expression is set or expression
            // editing is disabled. For example, Expression "x" with editing enabled gives false,
            // and a null Expression gives true. Its change is announced only as
            // "ExpressionPropertyChanged".
            get { return ValueEditor != null && (string.IsNullOrEmpty(Expression) || ! ExpressionEditingEnabled); }
        }

        public IEnumerable<ICustomFunctionOperator> CustomFunctions
        {
            get { return (IEnumerable<ICustomFunctionOperator>)GetValue(CustomFunctionsProperty); }
            set { SetValue(CustomFunctionsProperty, value); }
        }

        /// <summary>
        /// No default value, so it is null unless set, and the register and unregister steps are
        /// skipped.
        /// </summary>
        public static readonly DependencyProperty CustomFunctionsProperty =
            DependencyProperty.Register("CustomFunctions", typeof(IEnumerable<ICustomFunctionOperator>), typeof(ExpressionValueEditor));

        /// <summary>
        /// A plain CLR property with no change notification; it is read only when the dialog is
        /// constructed.
        /// </summary>
        public Boolean ShowTypeSelection
        {
            get { return mShowTypeSelection; }
            set { mShowTypeSelection = value; }
        }

        private Boolean mShowTypeSelection = false;

        public DelegateCommand EditExpressionCommand { get; private set; }
    }
}

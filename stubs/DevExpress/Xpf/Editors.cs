// Stand-in for DevExpress (DevExpress.Xpf.Editors): editors, their settings, buttons and events as plain WPF
// controls and objects holding the values callers set and read; nothing of their own is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Data.Helpers;
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Editors
{
    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    public abstract class EditStrategyBase
    {
        protected EditStrategyBase(BaseEdit editor) { Editor = editor; }
        public BaseEdit Editor { get; }
        public virtual bool DoValidate() => true;
        protected bool DoValidate(DevExpress.Xpf.Editors.Validation.Native.UpdateEditorSource source) => DoValidate();
    }

    public class DateEditStrategy : EditStrategyBase
    {
        protected virtual bool SpinUp() => false;
        protected virtual bool SpinDown() => false;
        public DateEditStrategy(DateEdit editor) : base(editor) { }
    }

    public class ProcessNewValueEventArgs : RoutedEventArgs
    {
        public string DisplayText { get; set; }
        public bool Handled { get; set; }
    }

    public interface IBaseEdit
    {
        object EditValue { get; set; }
        bool IsReadOnly { get; set; }
        event EditValueChangedEventHandler EditValueChanged;
        event RoutedEventHandler EditorActivated;
    }

    public abstract class BaseEdit : Control, IBaseEdit
    {
        /// <summary>
        /// EditValue is only a stored value here. Setting it raises neither EditValueChanging nor
        /// EditValueChanged and updates neither Text nor DisplayText, unlike DevExpress, which
        /// raises both events and keeps the text in step.
        /// </summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(BaseEdit));
        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(BaseEdit));
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public static readonly DependencyProperty DisplayFormatStringProperty = DependencyProperty.Register("DisplayFormatString", typeof(string), typeof(BaseEdit));
        public string DisplayFormatString { get => (string)GetValue(DisplayFormatStringProperty); set => SetValue(DisplayFormatStringProperty, value); }
        public static readonly DependencyProperty EditSettingsProperty = DependencyProperty.Register("EditSettings", typeof(BaseEditSettings), typeof(BaseEdit));
        public BaseEditSettings EditSettings { get => (BaseEditSettings)GetValue(EditSettingsProperty); set => SetValue(EditSettingsProperty, value); }
        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent("EditValueChanged", RoutingStrategy.Direct, typeof(EditValueChangedEventHandler), typeof(BaseEdit));
        public event EditValueChangedEventHandler EditValueChanged { add => AddHandler(EditValueChangedEvent, value); remove => RemoveHandler(EditValueChangedEvent, value); }
        public event EditValueChangingEventHandler EditValueChanging;
        public event RoutedEventHandler EditorActivated;
        public event ValidationEventHandler Validate;
        /// <summary>
        /// This is empty here, so the Validate event is never raised, unlike DevExpress, whose
        /// validation raises it.
        /// </summary>
        public virtual void DoValidate() { }
        public void Clear() { EditValue = null; }
        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText", typeof(string), typeof(BaseEdit));
        public string DisplayText { get => (string)GetValue(DisplayTextProperty); set => SetValue(DisplayTextProperty, value); }
        public static readonly DependencyProperty AllowNullInputProperty = DependencyProperty.Register("AllowNullInput", typeof(bool), typeof(BaseEdit));
        public bool AllowNullInput { get => (bool)GetValue(AllowNullInputProperty); set => SetValue(AllowNullInputProperty, value); }
        public static readonly DependencyProperty EditValueTypeProperty = DependencyProperty.Register("EditValueType", typeof(Type), typeof(BaseEdit));
        public Type EditValueType { get => (Type)GetValue(EditValueTypeProperty); set => SetValue(EditValueTypeProperty, value); }
        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register("ShowBorder", typeof(bool), typeof(BaseEdit), new PropertyMetadata(true));
        public bool ShowBorder { get => (bool)GetValue(ShowBorderProperty); set => SetValue(ShowBorderProperty, value); }
        public static readonly DependencyProperty InvalidValueBehaviorProperty = DependencyProperty.Register("InvalidValueBehavior", typeof(InvalidValueBehavior), typeof(BaseEdit));
        public InvalidValueBehavior InvalidValueBehavior { get => (InvalidValueBehavior)GetValue(InvalidValueBehaviorProperty); set => SetValue(InvalidValueBehaviorProperty, value); }
        public FrameworkElement EditCore { get; set; }
    }

    public abstract class TextEditBase : BaseEdit
    {
        /// <summary>
        /// Nothing is selected here, unlike DevExpress, which selects the editor's text.
        /// </summary>
        public void SelectAll() { }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextEditBase));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        /// <summary>
        /// Mask, MaskType and MaxLength are stored but never applied to input here, unlike
        /// DevExpress.
        /// </summary>
        public static readonly DependencyProperty MaskTypeProperty = DependencyProperty.Register("MaskType", typeof(MaskType), typeof(TextEditBase));
        public MaskType MaskType { get => (MaskType)GetValue(MaskTypeProperty); set => SetValue(MaskTypeProperty, value); }
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(TextEditBase));
        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }
        public static readonly DependencyProperty ShowToolTipForTrimmedTextProperty = DependencyProperty.Register("ShowToolTipForTrimmedText", typeof(bool), typeof(TextEditBase));
        public bool ShowToolTipForTrimmedText { get => (bool)GetValue(ShowToolTipForTrimmedTextProperty); set => SetValue(ShowToolTipForTrimmedTextProperty, value); }
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(TextEditBase));
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
    }

    public class TextEdit : TextEditBase
    {
        public static readonly DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register("MaskUseAsDisplayFormat", typeof(bool), typeof(TextEdit));
        public bool MaskUseAsDisplayFormat { get => (bool)GetValue(MaskUseAsDisplayFormatProperty); set => SetValue(MaskUseAsDisplayFormatProperty, value); }
        /// <summary>
        /// These reach the text only when EditCore holds a TextBox. Otherwise reads give 0 or an
        /// empty string and writes are dropped, unlike DevExpress, which works on its own text box.
        /// </summary>
        public int CaretIndex { get => EditCore is TextBox box ? box.CaretIndex : 0; set { if (EditCore is TextBox box) box.CaretIndex = value; } }
        public string SelectedText { get => EditCore is TextBox box ? box.SelectedText : string.Empty; set { if (EditCore is TextBox box) box.SelectedText = value; } }
        public int SelectionLength { get => EditCore is TextBox box ? box.SelectionLength : 0; set { if (EditCore is TextBox box) box.SelectionLength = value; } }
    }

    public class ButtonEdit : TextEdit
    {
        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register("IsTextEditable", typeof(bool), typeof(ButtonEdit), new PropertyMetadata(true));
        public bool IsTextEditable { get => (bool)GetValue(IsTextEditableProperty); set => SetValue(IsTextEditableProperty, value); }
        public ObservableCollection<ButtonInfoBase> Buttons { get; } = new ObservableCollection<ButtonInfoBase>();
        public static readonly DependencyProperty AllowDefaultButtonProperty = DependencyProperty.Register("AllowDefaultButton", typeof(bool), typeof(ButtonEdit), new PropertyMetadata(true));
        public bool AllowDefaultButton { get => (bool)GetValue(AllowDefaultButtonProperty); set => SetValue(AllowDefaultButtonProperty, value); }
    }

    public class PopupBaseEdit : ButtonEdit
    {
        /// <summary>
        /// Both are empty here. IsPopupOpen does not change and the popup events are never raised,
        /// unlike DevExpress, which opens and closes the popup.
        /// </summary>
        public void ShowPopup() { }
        public void ClosePopup() { }
        public virtual void CancelPopup() { }
        public event OpenPopupEventHandler PopupOpening;
        public event RoutedEventHandler PopupOpened;
        public event RoutedEventHandler PopupClosed;
        public static readonly DependencyProperty PopupContentTemplateProperty = DependencyProperty.Register("PopupContentTemplate", typeof(ControlTemplate), typeof(PopupBaseEdit));
        public ControlTemplate PopupContentTemplate { get => (ControlTemplate)GetValue(PopupContentTemplateProperty); set => SetValue(PopupContentTemplateProperty, value); }
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(PopupBaseEdit));
        public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }
        protected System.Windows.Controls.Primitives.Popup Popup { get; } = new System.Windows.Controls.Primitives.Popup();
    }

    public abstract class LookUpEditBase : PopupBaseEdit
    {
        /// <summary>
        /// This does nothing here, unlike DevExpress, which reloads the items from ItemsSource.
        /// CustomDisplayText is never raised either.
        /// </summary>
        public void RefreshData() { }
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(LookUpEditBase));
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register("DisplayMember", typeof(string), typeof(LookUpEditBase));
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public static readonly DependencyProperty ValueMemberProperty = DependencyProperty.Register("ValueMember", typeof(string), typeof(LookUpEditBase));
        public string ValueMember { get => (string)GetValue(ValueMemberProperty); set => SetValue(ValueMemberProperty, value); }
        public static readonly DependencyProperty AutoCompleteProperty = DependencyProperty.Register("AutoComplete", typeof(bool), typeof(LookUpEditBase));
        public bool AutoComplete { get => (bool)GetValue(AutoCompleteProperty); set => SetValue(AutoCompleteProperty, value); }
        public static readonly DependencyProperty ImmediatePopupProperty = DependencyProperty.Register("ImmediatePopup", typeof(bool), typeof(LookUpEditBase));
        public bool ImmediatePopup { get => (bool)GetValue(ImmediatePopupProperty); set => SetValue(ImmediatePopupProperty, value); }
        public event CustomDisplayTextEventHandler CustomDisplayText;
        public static readonly DependencyProperty ApplyItemTemplateToSelectedItemProperty = DependencyProperty.Register("ApplyItemTemplateToSelectedItem", typeof(bool), typeof(LookUpEditBase));
        public bool ApplyItemTemplateToSelectedItem { get => (bool)GetValue(ApplyItemTemplateToSelectedItemProperty); set => SetValue(ApplyItemTemplateToSelectedItemProperty, value); }
    }

    public class ComboBoxEdit : LookUpEditBase
    {
        protected virtual void OnPopupOpened() { }
        protected virtual bool ShouldApplyPopupSize => true;
    }

    public class DateEdit : PopupBaseEdit
    {
        protected virtual EditStrategyBase CreateEditStrategy() => new DateEditStrategy(this);
        public static readonly DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register("MaskUseAsDisplayFormat", typeof(bool), typeof(DateEdit));
        public bool MaskUseAsDisplayFormat { get => (bool)GetValue(MaskUseAsDisplayFormatProperty); set => SetValue(MaskUseAsDisplayFormatProperty, value); }
        /// <summary>
        /// MinValue and MaxValue are only stored here, and dates outside them are not rejected,
        /// unlike DevExpress.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(DateTime?), typeof(DateEdit));
        public DateTime? MaxValue { get => (DateTime?)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(DateTime?), typeof(DateEdit));
        public DateTime? MinValue { get => (DateTime?)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public static readonly DependencyProperty ShowClearButtonProperty = DependencyProperty.Register("ShowClearButton", typeof(bool), typeof(DateEdit), new PropertyMetadata(true));
        public bool ShowClearButton { get => (bool)GetValue(ShowClearButtonProperty); set => SetValue(ShowClearButtonProperty, value); }
        public static readonly DependencyProperty ShowWeekNumbersProperty = DependencyProperty.Register("ShowWeekNumbers", typeof(bool), typeof(DateEdit));
        public bool ShowWeekNumbers { get => (bool)GetValue(ShowWeekNumbersProperty); set => SetValue(ShowWeekNumbersProperty, value); }
    }

    public class MemoEdit : PopupBaseEdit
    {
    }

    public class SpinEdit : ButtonEdit
    {
        public static readonly DependencyProperty EditValueTypeProperty = DependencyProperty.Register("EditValueType", typeof(Type), typeof(SpinEdit));
        public Type EditValueType { get => (Type)GetValue(EditValueTypeProperty); set => SetValue(EditValueTypeProperty, value); }
        public static readonly DependencyProperty IsFloatValueProperty = DependencyProperty.Register("IsFloatValue", typeof(bool), typeof(SpinEdit));
        public bool IsFloatValue { get => (bool)GetValue(IsFloatValueProperty); set => SetValue(IsFloatValueProperty, value); }
        /// <summary>
        /// MinValue and MaxValue are only stored here, and Value is not linked to EditValue, unlike
        /// DevExpress, which keeps the value within the range and in step with EditValue.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(decimal?), typeof(SpinEdit));
        public decimal? MinValue { get => (decimal?)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(decimal?), typeof(SpinEdit));
        public decimal? MaxValue { get => (decimal?)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(SpinEdit));
        public decimal Value { get => (decimal)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public static readonly DependencyProperty MaskShowPlaceHoldersProperty = DependencyProperty.Register("MaskShowPlaceHolders", typeof(bool), typeof(SpinEdit), new PropertyMetadata(true));
        public bool MaskShowPlaceHolders { get => (bool)GetValue(MaskShowPlaceHoldersProperty); set => SetValue(MaskShowPlaceHoldersProperty, value); }
        public static readonly DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register("MaskUseAsDisplayFormat", typeof(bool), typeof(SpinEdit));
        public bool MaskUseAsDisplayFormat { get => (bool)GetValue(MaskUseAsDisplayFormatProperty); set => SetValue(MaskUseAsDisplayFormatProperty, value); }
    }

    public class PasswordBoxEdit : TextEditBase
    {
        public void SelectAll() { }
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBoxEdit));
        public string Password { get => (string)GetValue(PasswordProperty); set => SetValue(PasswordProperty, value); }
    }

    public class CheckEdit : BaseEdit
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(CheckEdit));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        /// <summary>
        /// IsChecked is not linked to EditValue here, and Checked and Unchecked are never raised,
        /// unlike DevExpress, which raises them when the check state changes.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CheckEdit), new PropertyMetadata(false));
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register("IsThreeState", typeof(bool), typeof(CheckEdit));
        public bool IsThreeState { get => (bool)GetValue(IsThreeStateProperty); set => SetValue(IsThreeStateProperty, value); }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
    }

    public class SearchControl : ButtonEdit
    {
        public static readonly DependencyProperty ColumnProviderProperty = DependencyProperty.Register("ColumnProvider", typeof(object), typeof(SearchControl));
        public object ColumnProvider { get => GetValue(ColumnProviderProperty); set => SetValue(ColumnProviderProperty, value); }
        public static readonly DependencyProperty FilterConditionProperty = DependencyProperty.Register("FilterCondition", typeof(DevExpress.Data.FilterCondition), typeof(SearchControl));
        public DevExpress.Data.FilterCondition FilterCondition { get => (DevExpress.Data.FilterCondition)GetValue(FilterConditionProperty); set => SetValue(FilterConditionProperty, value); }
        public static readonly DependencyProperty ParseModeProperty = DependencyProperty.Register("ParseMode", typeof(DevExpress.Data.SearchPanelParseMode), typeof(SearchControl));
        public DevExpress.Data.SearchPanelParseMode ParseMode { get => (DevExpress.Data.SearchPanelParseMode)GetValue(ParseModeProperty); set => SetValue(ParseModeProperty, value); }
    }

    public class FilterControl : Control
    {
        public static readonly DependencyProperty FilterColumnsProperty = DependencyProperty.Register("FilterColumns", typeof(IEnumerable), typeof(FilterControl));
        public IEnumerable FilterColumns { get => (IEnumerable)GetValue(FilterColumnsProperty); set => SetValue(FilterColumnsProperty, value); }
        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register("FilterCriteria", typeof(CriteriaOperator), typeof(FilterControl));
        public CriteriaOperator FilterCriteria { get => (CriteriaOperator)GetValue(FilterCriteriaProperty); set => SetValue(FilterCriteriaProperty, value); }
        /// <summary>
        /// This is always null here, unlike DevExpress, where it holds the root of the shown filter
        /// tree.
        /// </summary>
        public object RootNode { get; }
    }

    public class HyperlinkEdit : BaseEdit
    {
        public event HyperlinkEditRequestNavigationEventHandler RequestNavigation;
    }

    public abstract class ButtonInfoBase : ContentControl
    {
    }

    public class ButtonInfo : ButtonInfoBase
    {
        /// <summary>
        /// Click is never raised and Command is never executed here, since no button is shown,
        /// unlike DevExpress, which does both when the button is pressed.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonInfo));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonInfo));
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public static readonly DependencyProperty GlyphKindProperty = DependencyProperty.Register("GlyphKind", typeof(GlyphKind), typeof(ButtonInfo));
        public GlyphKind GlyphKind { get => (GlyphKind)GetValue(GlyphKindProperty); set => SetValue(GlyphKindProperty, value); }
        public event RoutedEventHandler Click;
    }

    public enum GlyphKind { None, Ellipsis, User, Apply, Cancel, Clear, DropDown, Edit, Down, Left, Next, Last, Plus, Minus, Redo, Refresh, Right, Search, Undo, Up, Prev, First, Regular }

    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, TimeSpan, TimeSpanAdvancingCaret }

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public object NewValue { get; set; }
        public object OldValue { get; set; }
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class EditValueChangingEventArgs : RoutedEventArgs
    {
        public bool IsCancel { get; set; }
        public object NewValue { get; set; }
        public object OldValue { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);

    public class OpenPopupEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }

    public delegate void OpenPopupEventHandler(object sender, OpenPopupEventArgs e);

    public class ClosePopupEventArgs : RoutedEventArgs
    {
    }

    public class ValidationEventArgs : RoutedEventArgs
    {
        public object ErrorContent { get; set; }
        public DevExpress.XtraEditors.DXErrorProvider.ErrorType ErrorType { get; set; }
        public bool IsValid { get; set; } = true;
        public object Value { get; set; }
    }

    public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);

    public class CustomDisplayTextEventArgs : RoutedEventArgs
    {
        public string DisplayText { get; set; }
        public object EditValue { get; set; }
        public bool Handled { get; set; }
    }

    public class HyperlinkEditRequestNavigationEventArgs : RoutedEventArgs
    {
        public string NavigationUrl { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void HyperlinkEditRequestNavigationEventHandler(object sender, HyperlinkEditRequestNavigationEventArgs e);

    public class ColorCollection : List<Color>
    {
        public ColorCollection() { }
        public ColorCollection(IEnumerable<System.Windows.Media.Color> colors) : base(colors) { }
    }

    public class ColorPalette
    {
        public ColorPalette(string name, IEnumerable<System.Windows.Media.Color> colors) { Name = name; Colors = new ColorCollection(colors); }
        public string Name { get; }
        public ColorCollection Colors { get; }
        public static ColorPalette CreateGradientPalette(string name, ColorCollection colors) => new CustomPalette(name, colors);
    }

    public class CustomPalette : ColorPalette
    {
        public CustomPalette(string name, IEnumerable<System.Windows.Media.Color> colors) : base(name, colors) { }
    }

    public class PaletteCollection : List<ColorPalette>
    {
        public PaletteCollection(string name, ColorPalette[] palettes) : base(palettes) { Name = name; }
        public string Name { get; }
    }

    public static class PredefinedColorCollections
    {
        public static ColorCollection Standard { get; } = new ColorCollection();
    }

    public class LookUpEditableItem
    {
        public object EditValue { get; set; }
        public string DisplayText { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    public abstract class BaseEditSettings : FrameworkContentElement
    {
    }

    public class TextEditSettings : BaseEditSettings
    {
    }

    public class ButtonEditSettings : TextEditSettings
    {
        public static readonly DependencyProperty AllowDefaultButtonProperty = DependencyProperty.Register("AllowDefaultButton", typeof(bool), typeof(ButtonEditSettings), new PropertyMetadata(true));
        public bool AllowDefaultButton { get => (bool)GetValue(AllowDefaultButtonProperty); set => SetValue(AllowDefaultButtonProperty, value); }
        public ObservableCollection<ButtonInfoBase> Buttons { get; } = new ObservableCollection<ButtonInfoBase>();
    }

    public abstract class PopupBaseEditSettings : ButtonEditSettings
    {
        /// <summary>
        /// This always returns null here, unlike DevExpress, which creates the editor these
        /// settings describe.
        /// </summary>
        public virtual IBaseEdit CreateEditor(bool assignEditorSettings, IDefaultEditorViewInfo defaultViewInfo, DevExpress.Xpf.Editors.Helpers.EditorOptimizationMode optimizationMode) => null;
        public static readonly DependencyProperty PopupContentTemplateProperty = DependencyProperty.Register("PopupContentTemplate", typeof(ControlTemplate), typeof(PopupBaseEditSettings));
        public ControlTemplate PopupContentTemplate { get => (ControlTemplate)GetValue(PopupContentTemplateProperty); set => SetValue(PopupContentTemplateProperty, value); }
    }

    public abstract class LookUpEditSettingsBase : PopupBaseEditSettings
    {
    }

    public class ComboBoxEditSettings : LookUpEditSettingsBase
    {
    }

    public class DateEditSettings : PopupBaseEditSettings
    {
    }

    public class SpinEditSettings : ButtonEditSettings
    {
        protected virtual void AssignToEditCore(IBaseEdit edit) { }
    }

    public class MemoEditSettings : PopupBaseEditSettings
    {
    }

    public class CheckEditSettings : BaseEditSettings
    {
    }

    public class HyperlinkEditSettings : BaseEditSettings
    {
        public event DevExpress.Xpf.Editors.HyperlinkEditRequestNavigationEventHandler RequestNavigation;
    }

    public interface IDefaultEditorViewInfo
    {
    }
}

namespace DevExpress.Xpf.Editors.Filtering
{
    public static class FilterControlHelpers
    {
        public static CriteriaOperator ToCriteria(object node) => node as CriteriaOperator;
    }

    public class ColumnFilterInfoBase
    {
    }

    public class DateAltColumnFilterInfo : ColumnFilterInfoBase
    {
        public DateAltColumnFilterInfo(ColumnBase column) { Column = column; }
        public ColumnBase Column { get; }
    }
}

namespace DevExpress.Xpf.Editors.Helpers
{
    public class AsyncVisibleListWrapper
    {
        public AsyncListWrapper Wrapper { get; }
    }

    public enum EditorOptimizationMode { Disabled, Simple, Extended }

    public class LocalaizableCriteriaToStringProcessor
    {
        public static string Process(CriteriaOperator op) => CriteriaOperator.ToString(op);
    }

    public interface ILookUpService
    {
        void Destroy();
        void RefreshData();
    }

    public interface IPopupContentOwner
    {
        FrameworkElement Child { get; }
    }
}

namespace DevExpress.Xpf.Editors.Validation
{
    public enum InvalidValueBehavior { AllowLeaveEditor, WaitForValidValue }

    public class BaseValidationError
    {
        public object ErrorContent { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.Validation.Native
{
    public enum UpdateEditorSource { TextInput, ValueChanging, DoValidate, EditValueChanged }
}

namespace DevExpress.Xpf.Editors.Popups
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Editors.EditStrategy
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Editors.Native
{
    public class FieldAndHighlightingString
    {
        public string Field { get; set; }
        public string Highlighting { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.Internal
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Editors.Services
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Editors.DateNavigator
{
    public class DateNavigator : Control
    {
        public static readonly DependencyProperty FocusedDateProperty = DependencyProperty.Register("FocusedDate", typeof(DateTime), typeof(DateNavigator));
        public DateTime FocusedDate { get => (DateTime)GetValue(FocusedDateProperty); set => SetValue(FocusedDateProperty, value); }
    }
}

namespace DevExpress.Xpf.Editors.DateNavigator.Controls
{
    public class DateNavigatorCalendarCellButton : Button
    {
    }
}

namespace DevExpress.Xpf.Editors.ExpressionEditor
{
    public class ExpressionEditorContainer : Control
    {
        protected virtual void InitializeContent() { }
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ExpressionEditorContainer));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }
}

namespace DevExpress.Xpf.Editors.ExpressionEditor.Parsing
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Editors.ExpressionEditor.VTreeBuilders
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for DevExpress (DevExpress.Xpf.Editors): editors, their settings, buttons and events as plain WPF
// controls and objects holding the values callers set and read; nothing of their own is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Editors
{
    public interface IBaseEdit
    {
    }

    public abstract class BaseEdit : Control, IBaseEdit
    {
    }

    public abstract class TextEditBase : BaseEdit
    {
    }

    public class TextEdit : TextEditBase
    {
    }

    public class ButtonEdit : TextEdit
    {
    }

    public abstract class PopupBaseEdit : ButtonEdit
    {
    }

    public abstract class LookUpEditBase : PopupBaseEdit
    {
    }

    public class ComboBoxEdit : LookUpEditBase
    {
    }

    public class DateEdit : PopupBaseEdit
    {
    }

    public class MemoEdit : PopupBaseEdit
    {
    }

    public class SpinEdit : TextEdit
    {
    }

    public class PasswordBoxEdit : TextEditBase
    {
    }

    public class CheckEdit : BaseEdit
    {
    }

    public class SearchControl : ButtonEdit
    {
    }

    public class FilterControl : Control
    {
    }

    public class HyperlinkEdit : BaseEdit
    {
    }

    public abstract class ButtonInfoBase : ContentControl
    {
    }

    public class ButtonInfo : ButtonInfoBase
    {
    }

    public enum GlyphKind { None, User, Apply, Cancel, Clear, DropDown, Edit, Down, Left, Next, Last, Plus, Minus, Redo, Refresh, Right, Search, Undo, Up, Prev, First, Regular }

    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, TimeSpan, TimeSpanAdvancingCaret }

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class EditValueChangingEventArgs : RoutedEventArgs
    {
    }

    public class OpenPopupEventArgs : RoutedEventArgs
    {
    }

    public delegate void OpenPopupEventHandler(object sender, OpenPopupEventArgs e);

    public class ClosePopupEventArgs : RoutedEventArgs
    {
    }

    public class ValidationEventArgs : RoutedEventArgs
    {
    }

    public class CustomDisplayTextEventArgs : RoutedEventArgs
    {
    }

    public class HyperlinkEditRequestNavigationEventArgs : RoutedEventArgs
    {
    }

    public class ColorCollection : List<Color>
    {
    }

    public class ColorPalette
    {
    }

    public class CustomPalette : ColorPalette
    {
    }

    public class PaletteCollection : List<ColorPalette>
    {
    }

    public static class PredefinedColorCollections
    {
    }

    public class LookUpEditableItem
    {
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    public abstract class BaseEditSettings : DependencyObject
    {
    }

    public class TextEditSettings : BaseEditSettings
    {
    }

    public class ButtonEditSettings : TextEditSettings
    {
    }

    public abstract class PopupBaseEditSettings : ButtonEditSettings
    {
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
    }

    public class MemoEditSettings : PopupBaseEditSettings
    {
    }

    public class CheckEditSettings : BaseEditSettings
    {
    }

    public class HyperlinkEditSettings : BaseEditSettings
    {
    }

    public interface IDefaultEditorViewInfo
    {
    }
}

namespace DevExpress.Xpf.Editors.Filtering
{
    public class ColumnFilterInfoBase
    {
    }

    public class DateAltColumnFilterInfo : ColumnFilterInfoBase
    {
    }
}

namespace DevExpress.Xpf.Editors.Helpers
{
    public interface ILookUpService
    {
    }

    public interface IPopupContentOwner
    {
    }
}

namespace DevExpress.Xpf.Editors.Validation
{
    public class BaseValidationError
    {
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
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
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
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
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

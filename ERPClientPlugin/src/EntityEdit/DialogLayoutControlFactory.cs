/*
 * Turns a DialogLayoutConfig's layout tree into a WPF control tree for a record dialog and returns
 * it inside a DialogLayoutControl. GetControl wraps the root element and then getControl
 * dispatches each element to an add… builder. Each builder returns an AnimationInfo holding the
 * built control, an optional label and prefix control, a margin and a deferred Initialize action.
 * Controls are created eagerly, but children are attached to their panels only when Initialize
 * runs, and this chains down from the root. One ConfigInfo per build is shared by all builders: it
 * supplies per-name property proxies and a running keyboard tab index. Tables are first placed on
 * a fine 4×4-per-cell grid, whose empty rows and columns are then pruned.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using MelnoTec.SME.SharedTypes.Layout;
using System.Windows.Media;
using DevExpress.Mvvm.UI;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using HeaderLocation = DevExpress.Xpf.Core.HeaderLocation;
using BooleanToVisibilityConverter = DevExpress.Mvvm.UI.BooleanToVisibilityConverter;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit {
    /// <summary>
    /// Fabrik-Klasse für Dialog-Layout-Controls
    /// </summary>
    internal static class DialogLayoutControlFactory {
        /// <summary>
        /// Erstelle Control zum Layoutelement; alles außer Tabelle oder TabControl wird in eine Tabelle gepackt
        /// </summary>
        /// <param name="element">Layoutelement</param>
        /// <param name="configInfo">Layoutinfo</param>
        /// <param name="withHeader">Informationskopf einfügen</param>
        private static AnimationInfo getWrappedControl(LayoutElement element, ConfigInfo configInfo, bool withHeader) {
            // Only a table or a tab control may be the top of a page or tab. Any other single
            // element is put into a new one-cell table, so getControl always receives a container
            // here.
            AnimationInfo info;
            if(element is LayoutTable || element is LayoutTabControl) {
                info = getControl(element, configInfo, withHeader);
            } else {
                // The wrapped element keeps its own settings, and the new cell only carries it.
                // The returned info therefore comes from addTable, and withHeader applies to that
                // table.
                info = getControl(new LayoutTable() { Content = { new LayoutTableCell() { Content = element } } }, configInfo, withHeader);
            }
            return info;
        }

        /// <summary>
        /// Erstelle UI-Control basierend auf der Layout-Konfiguration
        /// </summary>
        /// <param name="layoutConfig">Layout-Konfiguration</param>
        /// <param name="inlineDialog">Ohne Tab-Control erstellen</param>
        /// <returns>Dialog-Layout-Control</returns>
        public static DialogLayoutControl GetControl(this DialogLayoutConfig layoutConfig, bool inlineDialog = false) {
            //Eigentliches Layout-Control
            LayoutElement content = layoutConfig.Layout.Content;

            // One ConfigInfo for the whole build, so every builder shares the same proxies and
            // tab-index counter, all stored on this DialogLayoutControl.
            var configInfo = new ConfigInfo {
                Config = layoutConfig,
                Control = new DialogLayoutControl(layoutConfig)
            };

            //Seite darf nichts anderes als TableControl oder TabControl enthalten
            var control = getWrappedControl(content, configInfo, true);
            // getControl returns null for a null root or an element type it does not handle, and
            // in that case no dialog control is produced at all.
            if(control == null)
                return null;

            // When the root is a table built with a header, this info comes from addHeader and its
            // Margin is the default zero Thickness, so only the extra bottom pixel applies; the
            // table margin was copied to the header text instead.
            var mainMargin = control.Margin;
            mainMargin.Bottom += 1d;
            control.Control.Margin = mainMargin;
            // The DialogLayoutControl exposes the root visual and keeps the root AnimationInfo as
            // ReloadReceiver, which holds a strong reference to it while the control lives.
            configInfo.Control.Control = control.Control;
            configInfo.Control.ReloadReceiver = control;

            // After this, each DialogReloaded event from the dialog control raises the reset
            // events down this root's AnimationInfo tree (see ReloadFinished).
            control.RegisterReloadReceiver(configInfo.Control);

            // Non-inline dialogs always end up in a tab control, because the translations and
            // system-fields tabs are appended to it.
            if(!inlineDialog) {
                //Tab-Control immer verwenden
                var tabControl = control.Control as NoShrinkTabControl;
                // The cast succeeds only when the root layout element was itself a
                // LayoutTabControl. Any other root, such as a header-wrapped table Grid, is moved
                // into a new "general" tab inside a ScrollViewer and Border.
                if(tabControl == null) {
                    tabControl = new NoShrinkTabControl();
                    configInfo.Control.Control = tabControl;
                    tabControl.TabContentCacheMode = TabContentCacheMode.CacheAllTabs;
                    tabControl.Padding = new Thickness(0);

                    //Haupt-Tab
                    DXTabItem tab = new DXTabItem();
                    tab.Header = MelnoTec.Common.tr._("Dialog.General");
                    tabControl.Items.Add(tab);

                    var scroll = new ScrollViewer();
                    tab.Content = scroll;

                    var border = new System.Windows.Controls.Border();
                    scroll.Content = border;
                    border.Child = control.Control;
                }

                // The focus action runs later, so it reads SelectedIndex at call time and treats
                // -1 (nothing selected) as the first tab. It then moves focus to the first
                // focusable element inside that tab's content.
                configInfo.Control.InitialFocus = () => {

                    var selectedIndex = tabControl.SelectedIndex;
                    if(selectedIndex < 0)
                        selectedIndex = 0;

                    var tabItem = tabControl.GetTabItem(selectedIndex);

                    (tabItem.Content as FrameworkElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                };

                // This Initialize must run before the extra tabs are added. For a root layout tab
                // control it adds the configured tabs to Items, so the layout tabs come first and
                // translations and system fields follow them; for other roots it attaches the
                // table children.
                control.Initialize.Invoke();

                // The tab control itself is skipped in keyboard navigation, so Tab goes straight
                // into the fields.
                tabControl.IsTabStop = false;

                //Tab-Header ein/ausblenden wenn zweiter Tab vorhanden
                tabControl.Loaded += (s, e) => {
                    // At load time the header strip is shown only when more than one DXTabItem is
                    // visible. A dialog with just the general tab, and with the extra tabs hidden,
                    // shows no tab headers.
                    tabControl.View.HeaderLocation =  tabControl.Items.OfType<DXTabItem>().Count(c => c.IsVisible) > 1 ? HeaderLocation.Top : HeaderLocation.None;
                };


                //Übersetzungen anzeigen
                var translationsTab = new DXTabItem();
                // The translations tab is always added. Whether it shows depends on the Visibility
                // binding below.
                translationsTab.Header = MelnoTec.Common.tr._("Dialog.Translations");
                tabControl.Items.Add(translationsTab);

                // The DataContext path is relative to the DataContext inherited from the dialog,
                // so the editor gets nothing until that object provides the path.
                var translations = new EntityEditTranslations();
                // The record dialog's translation grid works on its field list's translation model.
                translations.SetBinding(FrameworkElement.DataContextProperty, new Binding("FieldList.TranslationModel") { });
                var translationsScroll = new ScrollViewer();
                translationsTab.Content = translationsScroll;
                translationsScroll.Content = translations;

                // The path has no Source, so HasTranslations is read from the tab's inherited
                // DataContext and mapped from a bool to Visible or Collapsed.
                Binding translationsVisibility = new Binding();
                translationsVisibility.Path = new PropertyPath("HasTranslations");
                translationsVisibility.Converter = new BooleanToVisibilityConverter();
                translationsTab.SetBinding(FrameworkElement.VisibilityProperty, translationsVisibility);


                //Systemfelder anzeigen
                var systemFieldsTab = new DXTabItem();
                systemFieldsTab.Header = MelnoTec.Common.tr._("ErpAddressSystem.SystemFields");
                tabControl.Items.Add(systemFieldsTab);

                // The system-fields view gets no own DataContext and works on the one it inherits
                // from the tab control.
                var systemFieldsUC = new EntityEditSystemFields();
                var systemFieldsScroll = new ScrollViewer();
                systemFieldsTab.Content = systemFieldsScroll;
                systemFieldsScroll.Content = systemFieldsUC;

                // Same pattern as the translations tab: a bool path on the inherited DataContext
                // controls the tab's Visibility.
                Binding systemFieldsVisibility = new Binding();
                // Shown as the dialog is configured in the designer (its "show system fields" setting).
                systemFieldsVisibility.Path = new PropertyPath("DialogConfig.ShowSystemFields");
                systemFieldsVisibility.Converter = new BooleanToVisibilityConverter();
                systemFieldsTab.SetBinding(FrameworkElement.VisibilityProperty, systemFieldsVisibility);

                //Alle Tabs mit ScrollViewer umschließen
                foreach(var tab in tabControl.Items.OfType<DXTabItem>()) {

                    // Every tab in this list already has a ScrollViewer as content (the general
                    // tab, the two extra tabs and the layout tabs set up by addTab's init), so the
                    // helper restyles them rather than nesting another one.
                    WrapTabInScrollViewer(tab);
                    // A tab hidden or shown later by its Visibility binding recounts the visible
                    // tabs, so that the headers appear as soon as a second tab becomes visible and
                    // disappear again when only one is left.
                    tab.IsVisibleChanged += (s, e) => {
                        //Tab-Header ein/ausblenden wenn zweiter Tab vorhanden
                        var count = tabControl.Items.OfType<DXTabItem>().Count(c => c.IsVisible);
                        tabControl.View.HeaderLocation = count > 1 ? HeaderLocation.Top : HeaderLocation.None;
                    };
                }
            } else {
                // Inline dialogs have no tab wrapper at all: the root control is used as is, and
                // focus goes to its first focusable descendant.
                control.Initialize.Invoke();
                configInfo.Control.InitialFocus = () => {
                    control.Control.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                };
            }

            // The DialogLayoutControl built at the start is returned. Its Control points either to
            // the root layout control (inline) or to the outer tab control.
            return configInfo.Control;
        }

        /// <summary>
        /// Packt das TabContent in einen ScrollViewer
        /// </summary>
        /// <param name="tabItem"></param>
        static void WrapTabInScrollViewer(DXTabItem tabItem) {
            // An existing ScrollViewer is reused. Only content that is not one is moved into a new
            // viewer, so calling this twice does not nest viewers.
            var scrollViewer = tabItem.Content as ScrollViewer;
            if (scrollViewer == null) {
                scrollViewer = new ScrollViewer();

                var oldContent = tabItem.Content;
                tabItem.Content = scrollViewer;
                scrollViewer.Content = oldContent;
            }

            // These settings replace whatever the tab's viewer had before. For layout tabs this
            // includes addTab's HorizontalScrollBarVisibility.Disabled, which becomes Auto here.
            scrollViewer.Padding = new Thickness(12);
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollViewer.VerticalAlignment = VerticalAlignment.Stretch;
            scrollViewer.VerticalContentAlignment = VerticalAlignment.Top;
            scrollViewer.HorizontalAlignment = HorizontalAlignment.Stretch;
            scrollViewer.HorizontalContentAlignment = HorizontalAlignment.Left;
            // The viewer stays out of keyboard focus and tab order, so focus traversal lands on
            // the controls inside it.
            scrollViewer.IsTabStop = false;
            scrollViewer.Focusable = false;


            if (scrollViewer.Content is FrameworkElement content) {
                // MaxWidth follows the viewer's ActualWidth, so the content cannot lay out wider
                // than the visible area. The viewer's Padding of 12 lies inside that width.
                content.SetBinding(FrameworkElement.MaxWidthProperty, new Binding("ActualWidth") {
                    Source = scrollViewer,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

                // This binding has no Source, so MinWidth is read from the content's DataContext;
                // if that object has no MinWidth property the binding yields no value.
                content.SetBinding(FrameworkElement.MinWidthProperty, new Binding("MinWidth") { });
            }
        }

        /// <summary>
        /// Informationskopf über dem Control einfügen
        /// </summary>
        /// <param name="content">Control unter dem Kopf</param>
        private static AnimationInfo addHeader(AnimationInfo content) {
            // The header grid has an Auto row for the text and a star row for the wrapped content,
            // so the content takes all the remaining height.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var lbl = new TextBlock();
            lbl.TextWrapping = TextWrapping.Wrap;
            KeyboardNavigation.SetIsTabStop(lbl, false);
            // Header is read from the inherited DataContext. When it is null or empty, the
            // converter hides the TextBlock and the Auto row takes no height.
            lbl.SetBinding(TextBlock.TextProperty, new Binding("Header"));
            lbl.SetBinding(TextBlock.VisibilityProperty, new Binding("Header") { Converter = new StringNullOrEmptyToVisibilityConverter() });

            // The header text uses the wrapped content's margin with the bottom side fixed to 10,
            // so the text lines up with the content's left edge and keeps a gap above it.
            var layoutMargin = content.Margin;
            layoutMargin.Bottom = 10;
            lbl.Margin = layoutMargin;

            Grid.SetRow(lbl, 0);
            Grid.SetRow(content.Control, 1);
            KeyboardNavigation.SetIsTabStop(grid, false);

            // A new info object is returned: its Margin is left at default and it has no label, so
            // a caller only sees the grid.
            var info = new AnimationInfo() { Control = grid };
            // The row indices are already set, but both children are added only when Initialize
            // runs. The inner Initialize then attaches the wrapped content's own children.
            info.Initialize = () => {
                grid.Children.Add(lbl);
                grid.Children.Add(content.Control);
                content.Initialize?.Invoke();
            };
            return info;
        }

        /// <summary>
        /// Label erstellen
        /// </summary>
        /// <param name="layoutLabel">Label Layoutelement</param>
        /// <param name="configInfo">Layoutinfo</param>
        static AnimationInfo addLabel(LayoutLabel layoutLabel, ConfigInfo configInfo) {
            var info = new AnimationInfo();
            var label = new Label();

            // A label tied to a field shows that field's display name. Without FieldName it shows
            // the static Text.
            if(!string.IsNullOrEmpty(layoutLabel.FieldName)) {
                // A field label is not built when the field is missing from the config, or when
                // the dialog is in preview mode; the null result makes addTable skip the cell.
                if(!configInfo.Config.Fields.ContainsKey(layoutLabel.FieldName) || configInfo.Config.IsPreview)
                    return null;

                Binding contentBinding = new Binding();
                contentBinding.Path = new PropertyPath("DisplayName");
                contentBinding.Source = configInfo.GetFieldProxy(layoutLabel.FieldName);
                // While the proxy's DisplayName is null, the configured Text is shown instead.
                contentBinding.TargetNullValue = layoutLabel.Text;
                label.SetBinding(Label.ContentProperty, contentBinding);
            } else {
                label.Content = layoutLabel.Text;
            }

            // Colours come from the control proxy registered under this element's name, so
            // anything that sets Foreground or Background on that proxy as a string recolours the
            // label at runtime.
            Binding foregroundBinding = new Binding();
            foregroundBinding.Path = new PropertyPath("Foreground");
            foregroundBinding.Source = configInfo.GetControlProxy(layoutLabel.LayoutElementName);
            foregroundBinding.Converter = new StringToBrushConverter();
            // The fallback brushes come from new ColorHelper instances and are used whenever the
            // proxy value is null.
            foregroundBinding.TargetNullValue = new ColorHelper().Foreground;
            label.SetBinding(Label.ForegroundProperty, foregroundBinding);

            Binding backgroundBinding = new Binding();
            backgroundBinding.Path = new PropertyPath("Background");
            backgroundBinding.Source = configInfo.GetControlProxy(layoutLabel.LayoutElementName);
            backgroundBinding.Converter = new StringToBrushConverter();
            backgroundBinding.TargetNullValue = new ColorHelper().Background;
            label.SetBinding(Label.BackgroundProperty, backgroundBinding);

            info.Control = label;

            setMargins(layoutLabel, info);

            return info;
        }

        /// <summary>
        /// Panelbutton erstellen
        /// </summary>
        /// <param name="button">Button Layoutelement</param>
        /// <param name="configInfo">Layoutinfo</param>
        private static DialogLayoutControlFactory.AnimationInfo addButton(LayoutButton button, ConfigInfo configInfo) {
            var info = new AnimationInfo();

            var btn = new SimpleButton();
            btn.Content = button.Text;
            // A click only does something when OnClick is set. The command is the Parent property
            // of the button's DataContext, and the OnClick text is passed as the parameter.
            if(!string.IsNullOrEmpty(button.OnClick)) {
                btn.SetBinding(SimpleButton.CommandProperty, new Binding("Parent") { });
                btn.CommandParameter = button.OnClick;
            }

            // This single Readonly binding is replaced by the MultiBinding set on the same
            // property below.
            Binding readonlyBinding = new Binding();
            readonlyBinding.Path = new PropertyPath("Readonly");
            readonlyBinding.Source = configInfo.GetControlProxy(button.LayoutElementName);
            readonlyBinding.Converter = new BooleanNegationConverter();
            btn.SetBinding(FrameworkElement.IsEnabledProperty, readonlyBinding);

            // The button is enabled only when EnableButtons on the DataContext is true and the
            // proxy's Readonly is false, because the second input is negated before the AND.
            MultiBinding enabledBinding = new MultiBinding();
            enabledBinding.Converter = new BooleanAndConverter();
            enabledBinding.Bindings.Add(new Binding() { Path = new PropertyPath("EnableButtons") });
            enabledBinding.Bindings.Add(new Binding() { Path = new PropertyPath("Readonly"), Source = configInfo.GetControlProxy(button.LayoutElementName), Converter = new BooleanNegationConverter() });
            enabledBinding.NotifyOnSourceUpdated = true;

            btn.SetBinding(FrameworkElement.IsEnabledProperty, enabledBinding);

            // The proxy's Visibility holds a bool, which the converter maps to Visible or
            // Collapsed.
            Binding visibilityBinding = new Binding();
            visibilityBinding.Path = new PropertyPath("Visibility");
            visibilityBinding.Source = configInfo.GetControlProxy(button.LayoutElementName);
            visibilityBinding.Converter = new BooleanToVisibilityConverter();
            btn.SetBinding(FrameworkElement.VisibilityProperty, visibilityBinding);


            info.Control = btn;

            setMargins(button, info);

            return info;
        }

        /// <summary>
        /// Only String and Text data types count here; addField uses this to let a configured
        /// height apply to text editors alone.
        /// </summary>
        private static bool isTextType(ERPDataType dataType) {
            if(dataType == ERPDataType.String || dataType == ERPDataType.Text)
                return true;
            return false;
        }

        /// <summary>
        /// Panelfeld erstellen
        /// </summary>
        /// <param name="field">Feld Layoutelement</param>
        /// <param name="configInfo">Layoutinfo</param>
        private static DialogLayoutControlFactory.AnimationInfo addField(LayoutField field, ConfigInfo configInfo) {
            AnimationInfo animInfo = new AnimationInfo();

            DialogLayoutFieldInfo config;
            // A field name that is not in the config gives null, and the table then leaves that
            // cell empty.
            if(!configInfo.Config.Fields.TryGetValue(field.FieldName, out config))
                return null;

            // The editor is the content of a DataTemplate chosen for this field's info. The
            // selector is called with no container, and the loaded template root is cast to
            // FrameworkElement.
            var control = new EditFieldTemplateSelector().SelectTemplate(config, null).LoadContent() as FrameworkElement;

            // Later bindings use this Value binding as the DataContext of the editor, label, hint
            // and checkbox. Their relative paths (Visibility, EnableMultiEdit, Enabled,
            // DisplayName and others) are therefore read from the object in the proxy's Value.
            Binding valueBinding = new Binding();

            valueBinding.Path = new PropertyPath("Value");
            valueBinding.Source = configInfo.GetFieldProxy(field.FieldName);

            // A positive Height applies only to String and Text editors. Any other type, or a
            // Height of 0 or less, keeps the template's own height.
            if(isTextType(config.DataType) && field.Height>0) {
                control.Height = field.Height;
            }


            //Sichtbarkeit an Konfiguration binden
            Binding visibilityBinding = null;
            // In preview mode no Visibility binding is made at all, so fields are always shown,
            // and the label further down gets no visibility binding either.
            if(!configInfo.Config.IsPreview) {
                visibilityBinding = new Binding("Visibility") { Converter = new BooleanToVisibilityConverter(),
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

                // In multi-edit mode each field is shown as an overlay of two things: the real
                // editor, visible while EnableMultiEdit is true, and a disabled hint box, visible
                // while it is false.
                if(configInfo.Config.MultiEdit) {
                    Binding multiEditVisibility = new Binding("EnableMultiEdit") { Converter = new BooleanToVisibilityConverter() };
                    control.SetBinding(FrameworkElement.VisibilityProperty, multiEditVisibility);

                    // The hint is a disabled TextEdit that is skipped by Tab and shows a
                    // translated hint text.
                    var lbl = new TextEdit();
                    lbl.IsTabStop = false;
                    lbl.Text = MelnoTec.Common.tr._("ErpField.MultiEdit.DisabledHint");

                    lbl.IsEnabled = false;
                    // The hint's border is shown only while Enabled on the value object is false.
                    lbl.SetBinding(BaseEdit.ShowBorderProperty, new Binding("Enabled"){ Converter = new BooleanNegationConverter() } );
                    // Inverse on the converter shows the hint exactly when the editor above is
                    // hidden.
                    lbl.SetBinding(FrameworkElement.VisibilityProperty, new Binding("EnableMultiEdit") { Converter = new BooleanToVisibilityConverter() { Inverse = true } });

                    // The tooltip comes from the value object and still appears on the disabled
                    // hint, because ShowOnDisabled is set.
                    var tooltip = new Binding() { Path = new PropertyPath("Tooltip") };
                    lbl.SetBinding(FrameworkElement.ToolTipProperty, tooltip);
                    ToolTipService.SetShowOnDisabled(lbl, true);

                    // A style with a DataTrigger turns the hint's text and border red while
                    // Invalid is true. A new TextEdit style is created only when the hint has
                    // none.
                    var style = lbl.Style ?? new Style(typeof(TextEdit));
                    DataTrigger trigger = new DataTrigger();
                    trigger.Binding = new Binding("Invalid") { };
                    trigger.Value = true;
                    trigger.Setters.Add(new Setter(TextEdit.ForegroundProperty, Brushes.Red));
                    trigger.Setters.Add(new Setter(TextEdit.BorderBrushProperty, Brushes.Red));
                    style.Triggers.Add(trigger);

                    if(lbl.Style == null)
                        lbl.Style = style;

                    // Both children share the grid's single cell, so only one of the two is
                    // visible at a time. The grid carries the value DataContext and the
                    // field-level Visibility for both of them.
                    var grid = new Grid();
                    grid.Children.Add(lbl);
                    grid.Children.Add(control);
                    grid.SetBinding(FrameworkElement.DataContextProperty, valueBinding);
                    grid.SetBinding(FrameworkElement.VisibilityProperty, visibilityBinding);

                    animInfo.Control = grid;

                }
                else {
                    control.SetBinding(FrameworkElement.DataContextProperty, valueBinding);
                    control.SetBinding(FrameworkElement.VisibilityProperty, visibilityBinding);

                    animInfo.Control = control;
                }
            } else {
                // Preview mode only binds the editor to the value and sets no visibility.
                control.SetBinding(FrameworkElement.DataContextProperty, valueBinding);
                animInfo.Control = control;
            }

            // Top alignment keeps the editor from stretching when its table row is taller, for
            // example next to a tall neighbour.
            animInfo.Control.VerticalAlignment = VerticalAlignment.Top;

            //Label
            if(field.LabelPosition != LabelPosition.None) {
                // The label shows DisplayName from the same value object as the editor. It is
                // placed in the table later according to LabelPlacement.
                var lbl = new Label();
                lbl.SetBinding(FrameworkElement.DataContextProperty, valueBinding);
                Binding displayNameBinding = new Binding();
                displayNameBinding.Path = new PropertyPath("DisplayName");
                lbl.SetBinding(Label.ContentProperty, displayNameBinding);
                lbl.ContentStringFormat = "{0}";
                lbl.VerticalAlignment = VerticalAlignment.Top;
                lbl.HorizontalAlignment = HorizontalAlignment.Left;
                animInfo.LabelControl = lbl;

                // The label hides together with its field, and this only happens when a visibility
                // binding exists, that is outside preview mode.
                if (visibilityBinding != null)
                {
                    lbl.SetBinding(FrameworkElement.VisibilityProperty, visibilityBinding);
                }
            }

            // The multi-edit checkbox toggles EnableMultiEdit, which switches the field between
            // the editor and the hint box.
            if(!configInfo.Config.IsPreview && configInfo.Config.MultiEdit) {
                var multiChk = new CheckBox();
                multiChk.SetBinding(FrameworkElement.DataContextProperty, valueBinding);
                Binding multiEditBinding = new Binding { Path = new PropertyPath("EnableMultiEdit") };
                multiChk.SetBinding(ToggleButton.IsCheckedProperty, multiEditBinding);
                // The checkbox is shown only when CanBeDisabled and Visibility are both true; the
                // converter's two arguments give Visible or Collapsed as the result.
                MultiBinding multiVisibilityBnd = new MultiBinding {
                    Converter = new BooleanAndConverter(Visibility.Visible, Visibility.Collapsed)
                };
                multiVisibilityBnd.Bindings.Add(new Binding { Path = new PropertyPath("CanBeDisabled") });
                multiVisibilityBnd.Bindings.Add(new Binding { Path = new PropertyPath("Visibility") });
                multiVisibilityBnd.NotifyOnSourceUpdated = true;
                multiChk.SetBinding(FrameworkElement.VisibilityProperty, multiVisibilityBnd);

                // The checkbox can be clicked only while EnableButtons is true and Enabled is
                // false.
                var multiChkEnabledBnd = new MultiBinding() {
                    Converter = new BooleanAndConverter()
                };

                multiChkEnabledBnd.Bindings.Add(new Binding { Path = new PropertyPath("EnableButtons") });
                multiChkEnabledBnd.Bindings.Add(new Binding { Path = new PropertyPath("Enabled"), Converter = new BooleanNegationConverter() });
                multiChkEnabledBnd.NotifyOnSourceUpdated = true;
                multiChk.SetBinding(FrameworkElement.IsEnabledProperty, multiChkEnabledBnd);

                multiChk.VerticalAlignment = VerticalAlignment.Top;
                multiChk.HorizontalAlignment = HorizontalAlignment.Left;
                animInfo.PrefixControl = multiChk;
            }

            //Label position richtig setzen
            switch(field.LabelPosition) {
                // The layout enum is mapped case by case. For any other value the default branch
                // leaves LabelPlacement at its field default, which is None because None is the
                // first member.
                case LabelPosition.None:
                    animInfo.LabelPlacement = AnimationInfo.LabelPositionEnum.None;
                    break;
                case LabelPosition.Top:
                    animInfo.LabelPlacement = AnimationInfo.LabelPositionEnum.Top;
                    break;
                case LabelPosition.Left:
                    animInfo.LabelPlacement = AnimationInfo.LabelPositionEnum.Left;
                    break;
                default:
                    break;
            }

            // NextTabIndex is one counter for the whole dialog, so the checkbox gets the index
            // before its editor, and fields are numbered in the order the tables are built. With
            // two multi-edit fields the indices run checkbox 0, editor 1, checkbox 2, editor 3.
            if(animInfo.PrefixControl != null)
                KeyboardNavigation.SetTabIndex(animInfo.PrefixControl, configInfo.NextTabIndex++);

            if(animInfo.Control != null)
                KeyboardNavigation.SetTabIndex(animInfo.Control, configInfo.NextTabIndex++);
            setMargins(field, animInfo);

            return animInfo;
        }

        private static void setMargins(LayoutElement ele, AnimationInfo info) {
            // Without a configured margin, elements get 1 on every side, and buttons get no bottom
            // margin.
            if(ele.Margin == null) {
                if(ele is LayoutButton)
                    info.Margin = new Thickness(1, 1, 1, 0);
                else
                    info.Margin = new Thickness(1);
            } else {
                // A configured margin is copied side by side into a new Thickness, so later
                // changes to the info do not touch the layout element.
                info.Margin = new Thickness(ele.Margin.Left, ele.Margin.Top, ele.Margin.Right, ele.Margin.Bottom);
            }
        }

        private static AnimationInfo addSpacer(LayoutSpacer spacer) {
            var info = new AnimationInfo();
            // The spacer is an empty FrameworkElement whose size holds the place in the table; it
            // draws nothing.
            FrameworkElement control = new FrameworkElement();
            control.Width = spacer.Width;
            control.Height = spacer.Height;

            info.Control = control;

            setMargins(spacer, info);

            return info;
        }

        /// <summary>
        /// Panelfelder: Tabelle
        /// </summary>
        /// <param name="table">Tabellen Layoutelement</param>
        /// <param name="configInfo">Layoutinfo</param>
        /// <param name="withHeader">Informationskopf einfügen</param>
        private static AnimationInfo addTable(LayoutTable table, ConfigInfo configInfo, bool withHeader) {
            // Each layout cell becomes a 4×4 block of the inner grid, minus the final spacing
            // column and row. A table whose widest cell ends at column 2 gets 2*4-1 = 7 inner
            // columns (0..6). An empty Content makes Max throw.
            var cols = table.Content.Max(c => c.Column + c.ColumnSpan - 1) * 4 - 1;
            var rows = table.Content.Max(c => c.Row + c.RowSpan - 1) * 4 - 1;


            var tableInfo = new TableInfo();
            // Every inner cell gets its own FlexSpaceFill, so Place and the pruning passes can
            // treat every slot the same way.
            tableInfo.Tables = new FlexSpaceFill[rows, cols];
            bool[] removeColumns = new bool[cols];
            bool[] removeRows = new bool[rows];
            // Slot 2 of every block (j % 4 == 2) is marked to become a star column. Columns 2 and
            // 6 in a 7-column grid are such columns; the others become Auto.
            bool[] evenColumns = new bool[cols];

            for(int i = 0; i < rows; i++) {
                for(int j = 0; j < cols; j++) {
                    tableInfo.Tables[i, j] = new FlexSpaceFill();
                    if(j % 4 == 2)
                        evenColumns[j] = true;
                }
            }

            tableInfo.Controls = new List<FlexSpaceFill>();

            // The rendered list is kept as this table's Children, so reset events reach the nested
            // elements.
            var rendered = new List<AnimationInfo>();

            foreach(var element in table.Content) {
                //Content einfügen
                var renderedElement = getControl(element.Content, configInfo, false);

                // Elements whose builder returned null (missing field, hidden field label, unknown
                // type) leave their block empty.
                if(renderedElement == null)
                    continue;

                rendered.Add(renderedElement);

                System.Windows.Thickness old;

                // The multi-edit checkbox goes into slot 0 of the block's first row, with 6 pixels
                // on its right toward the field.
                if(renderedElement.PrefixControl != null) {
                    tableInfo.Place((element.Row - 1) * 4, 1, (element.Column - 1) * 4/*Label*/, 1, renderedElement.PrefixControl, null);

                    renderedElement.PrefixControl.Margin = new Thickness(0, renderedElement.Margin.Top, 6/*Abstand zu Feld*/, renderedElement.Margin.Bottom);
                }

                // Without a label the control starts at slot 1 and covers ColumnSpan*4-2 columns
                // and RowSpan*4-1 rows. For a 1×1 cell at (1,1) that is row 0 with span 3 and
                // columns 1..2.
                if(renderedElement.LabelPlacement == AnimationInfo.LabelPositionEnum.None) {
                    //Falls kein Label, dann hole es weiter nach vorne
                    tableInfo.Place((element.Row - 1) * 4, element.RowSpan * 4 - 1, (element.Column - 1) * 4/*Label*/+1, element.ColumnSpan * 4 - 2, renderedElement.Control, renderedElement.Initialize);

                    renderedElement.Control.Margin = new Thickness(renderedElement.Margin.Left, renderedElement.Margin.Top, renderedElement.Margin.Right, renderedElement.Margin.Bottom);

                } else if(renderedElement.LabelPlacement == AnimationInfo.LabelPositionEnum.Left) {

                    // With a left label the control starts at slot 2 and the label takes slot 1. A
                    // cell at row 2, column 2 puts the label at inner (4,5) and the control at
                    // (4,6), spanning 3 rows.
                    tableInfo.Place((element.Row - 1) * 4, element.RowSpan * 4 - 1, (element.Column - 1) * 4/*Label*/+2, element.ColumnSpan * 4 -3, renderedElement.Control, renderedElement.Initialize);
                    renderedElement.Control.Margin = new Thickness(3, renderedElement.Margin.Top, renderedElement.Margin.Right, renderedElement.Margin.Bottom);


                    // A missing label is replaced by an empty 0×0 element, so the label slot is
                    // still taken and the grid keeps its shape.
                    var labelControl = renderedElement.LabelControl;
                    if(labelControl == null) {
                        labelControl = new FrameworkElement() { Width = 0, Height = 0
                        };
                    }

                    tableInfo.Place((element.Row - 1) * 4, element.RowSpan * 4 - 1, (element.Column - 1) * 4/*Label*/+1, 1, labelControl, null);
                    labelControl.Margin = new Thickness(renderedElement.Margin.Left, renderedElement.Margin.Top, 3, renderedElement.Margin.Bottom);



                } else if(renderedElement.LabelPlacement == AnimationInfo.LabelPositionEnum.Top) {
                    //Falls Label oben, dann verringere Reihe um 1
                    tableInfo.Place((element.Row - 1) * 4 + 1, element.RowSpan * 4 -2, (element.Column - 1) * 4/*Label*/+1, element.ColumnSpan * 4 - 2, renderedElement.Control, renderedElement.Initialize);

                    // With a top label the control starts one inner row lower, with RowSpan*4-2
                    // rows, and the label occupies the block's first row across the control's
                    // columns.
                    renderedElement.Control.Margin = new Thickness(renderedElement.Margin.Left, 3, renderedElement.Margin.Right, renderedElement.Margin.Bottom);


                    // A missing top label is filled with an empty 0×0 element, as in the
                    // left-label case.
                    var labelControl = renderedElement.LabelControl;
                    if(labelControl == null) {
                        labelControl = new FrameworkElement() { Width = 0, Height = 0
                        };
                    }

                    tableInfo.Place((element.Row - 1) * 4, 1, (element.Column - 1) * 4/*Label*/+1, element.ColumnSpan * 4 - 2, labelControl, null);
                    labelControl.Margin = new Thickness(renderedElement.Margin.Left, renderedElement.Margin.Top, renderedElement.Margin.Right, 3);




                }


                // Every element except the one at (1,1) places a spacer in the spacing row and
                // column in front of its block. An element at (1,2) uses inner row 0 and column 3,
                // and one at (2,1) uses row 3 and column 1.
                if(renderedElement.Control != null && !(element.Row == 1 && element.Column == 1)) {

                    //Abstand
                    var usedRow = Math.Max((element.Row - 1) * 4 - 1, 0);
                    var usedColumn = Math.Max((element.Column - 1) * 4 - 1, 1);

                    var space = new FrameworkElement();
                    // Negative spacings are clamped to zero. Width and height are both set, so the
                    // one spacer widens the spacing column and heightens the spacing row.
                    space.Width = Math.Max(table.ColumnSpacing, 0);
                    space.Height = Math.Max(table.RowSpacing, 0);

                    // In the first row the spacer takes the element's top and bottom margin, so
                    // that its height lines up with the element beside it.
                    if(element.Row == 1) {
                        old = renderedElement.Margin;
                        space.Margin = new Thickness(0, old.Top, 0, old.Bottom);
                    }

                    // The spacer hides whenever its element's control hides, so a collapsed field
                    // leaves no gap behind.
                    Binding visibilityBinding = new Binding();
                    visibilityBinding.Path = new PropertyPath(nameof(FrameworkElement.Visibility));
                    visibilityBinding.Source = renderedElement.Control;
                    space.SetBinding(FrameworkElement.VisibilityProperty, visibilityBinding);

                    // Place ignores a slot that is already taken, so when several elements target
                    // the same spacing slot only the first spacer is placed.
                    tableInfo.Place(usedRow, 1, usedColumn, 1, space, null);
                }
            }

            // A row is pruned when no slot in it holds a control or a stretch end, and rowClear is
            // set to true as soon as one is found. Each control spanning a pruned row loses one
            // row of span: a plain 1×1 cell with span 3 over rows 0..2 ends up with span 1,
            // because rows 1 and 2 are empty.
            for(int i = 0; i < rows; i++) {
                bool rowClear = false;
                for(int j = 0; j < cols; j++) {
                    if(tableInfo.Tables[i, j].Control != null || tableInfo.Tables[i, j].StretchEnds.Any()) {
                        rowClear = true;
                        break;
                    }
                }
                if(!rowClear) {
                    removeRows[i] = true;
                    for(int j = 0; j < cols; j++) {
                        foreach(var col in tableInfo.Tables[i, j].SpannedBy) {
                            col.RowSpan--;
                        }
                    }
                }
            }


            //schmeiße am Ende Spalten raus, die geradzahlig sind (also die "Abstandsspalten") und sich allein durch diese ergeben
            for(int i = cols - 1; i >= 0; i--) {
                // Columns are scanned from right to left and pruned when no row holds a control
                // there. Only controls count in this pass, not spanned cells or stretch ends.
                bool colClear = false;
                for(int j = 0; j < rows; j++) {
                    if(tableInfo.Tables[j, i].Control != null) {
                        colClear = true;
                        break;
                    }
                }
                if(!colClear) {
                    // An empty star column hands its star flag to its left neighbour before it is
                    // removed. With no label, slot 2 is empty, so slot 1 becomes the star column
                    // and the control's column span drops from 2 to 1. When the flag reaches slot
                    // 0 of a block, that empty column is kept.
                    if(evenColumns[i]) {
                        if(i % 4 == 0)
                            continue;
                        evenColumns[i] = false;
                        evenColumns[i - 1] = true;
                    }
                    removeColumns[i] = true;
                    for(int j = 0; j < rows; j++) {
                        foreach(var col in tableInfo.Tables[j, i].SpannedBy) {
                            int colSpan = col.ColumnSpan;
                            col.ColumnSpan = colSpan - 1;
                        }
                    }
                }
            }

            //Ausgabegrid

            var returnControl = new AnimationInfo();
            // All output is collected in a fresh Grid whose rows and columns include only what
            // survived pruning.
            tableInfo.Grid = new Grid();
            returnControl.Control = tableInfo.Grid;

            // Every surviving row is Auto, so rows take the height of their tallest content.
            for(int i = 0; i < rows; i++) {
                if(removeRows[i])
                    continue;
                tableInfo.Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }


            // Surviving columns that still carry the star flag share the spare width, and all the
            // others are sized to their content.
            for(int j = 0; j < cols; j++) {
                if(removeColumns[j])
                    continue;
                if(evenColumns[j])
                    tableInfo.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                else
                    tableInfo.Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }


            // gridRow and gridColumn count only surviving rows and columns. They turn inner
            // coordinates into real Grid indices, while the spans were already reduced during
            // pruning.
            int gridRow = 0;
            for(int i = 0; i < rows; i++) {
                if(removeRows[i])
                    continue;
                int gridColumn = 0;
                for(int j = 0; j < cols; j++) {
                    if(removeColumns[j])
                        continue;
                    var cell = tableInfo.Tables[i, j];
                    if(cell.Control != null) {
                        Grid.SetRow(cell.Control, gridRow);
                        Grid.SetRowSpan(cell.Control, cell.RowSpan);
                        Grid.SetColumn(cell.Control, gridColumn);
                        Grid.SetColumnSpan(cell.Control, cell.ColumnSpan);

                        // For a control stretched over several rows, the last row it covers is set
                        // to 0 pixels. That row survived pruning only because it holds the stretch
                        // end, and it then takes no space.
                        if(cell.RowSpan > 1 && cell.Stretched) {
                            tableInfo.Grid.RowDefinitions[gridRow + cell.RowSpan - 1].Height = new GridLength(0, GridUnitType.Pixel);
                        }
                    }


                    gridColumn++;
                }
                gridRow++;
            }

            // A final star row below all content takes the leftover height, so the Auto rows stay
            // packed at the top.
            tableInfo.Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            setMargins(table, returnControl);


            // Children are not added to the grid yet; AddChildren does that, in placement order,
            // when Initialize runs.
            returnControl.Initialize = tableInfo.AddChildren;

            // The header wraps the finished table, and the wrapper's Initialize then chains to
            // AddChildren.
            if(withHeader) {
                returnControl = addHeader(returnControl);
            }


            // Children is set on the returned object, so with a header the reset events still go
            // down into the table's elements.
            returnControl.Children = rendered.ToArray();

            return returnControl;
        }



        /// <summary>
        /// Erstelle Control zu einem Layoutelement
        /// </summary>
        /// <param name="element">Layoutelement</param>
        /// <param name="configInfo">Layoutinfo</param>
        /// <param name="withHeader">Informationskopf einfügen</param>
        private static AnimationInfo getControl(LayoutElement element, ConfigInfo configInfo, bool withHeader) {
            // A null element, or a type none of the branches handles, gives null, and callers
            // treat that as "no control".
            if(element == null)
                return null;

            AnimationInfo returnControl = null;

            // The type checks run in order and the first match wins, so a type deriving from two
            // of these classes would go to the earliest branch.
            if(element is LayoutTable) {
                returnControl = addTable(element as LayoutTable, configInfo, withHeader);
            }
            else if(element is LayoutLabel) {
                returnControl = addLabel(element as LayoutLabel, configInfo);
            }
            else if(element is LayoutField) {
                returnControl = addField(element as LayoutField, configInfo);
            }
            else if(element is LayoutSpacer) {
                returnControl = addSpacer(element as LayoutSpacer);
            }
            else if(element is LayoutButton) {
                returnControl = addButton(element as LayoutButton, configInfo);
            }
            else if(element is LayoutTabControl) {
                returnControl = addTabControl(element as LayoutTabControl, configInfo, withHeader);
            }

            return returnControl;
        }

        /// <summary>
        /// Tabs
        /// </summary>
        /// <param name="layoutTabControl">TabControl Layoutelement</param>
        /// <param name="configInfo">Layoutinfo</param>
        /// <param name="withHeader">Informationskopf im ersten Tab einfügen</param>
        static AnimationInfo addTabControl(LayoutTabControl layoutTabControl, ConfigInfo configInfo, bool withHeader) {

            //Tab-Control
            var outInfos = new AnimationInfo();
            // Tab contents are cached for all tabs, and the multi-line view wraps the headers into
            // extra lines instead of scrolling them.
            var tabControl = new NoShrinkTabControl();
            tabControl.LimitWidth = false;
            tabControl.TabContentCacheMode = TabContentCacheMode.CacheAllTabs;
            tabControl.View = new TabControlMultiLineView();

            // The shared layout enum is mapped to the DevExpress one; any other value falls back
            // to Top.
            switch (layoutTabControl.HeaderLocation) {
                case SME.SharedTypes.Layout.HeaderLocation.Top:
                    tabControl.View.HeaderLocation = HeaderLocation.Top;
                    break;
                case SME.SharedTypes.Layout.HeaderLocation.Bottom:
                    tabControl.View.HeaderLocation = HeaderLocation.Bottom;
                    break;
                case SME.SharedTypes.Layout.HeaderLocation.Left:
                    tabControl.View.HeaderLocation = HeaderLocation.Left;
                    break;
                case SME.SharedTypes.Layout.HeaderLocation.Right:
                    tabControl.View.HeaderLocation = HeaderLocation.Right;
                    break;
                default: tabControl.View.HeaderLocation = HeaderLocation.Top;
                    break;
            }

            tabControl.Padding = new Thickness(0);
            // A Height of 0 or less leaves the tab control's height automatic.
            if(layoutTabControl.Height>0) {
                tabControl.Height = layoutTabControl.Height;
            }

            // The whole tab control is shown or hidden through the bool Visibility of its named
            // proxy.
            Binding visibilityBinding = new Binding() {
                Path = new PropertyPath("Visibility"),
                Source = configInfo.GetControlProxy(layoutTabControl.LayoutElementName),
                Converter = new BooleanToVisibilityConverter()
            };

            tabControl.SetBinding(FrameworkElement.VisibilityProperty, visibilityBinding);


            // The two-way binding keeps the proxy's SelectedItemName and the control's selected
            // tab in step, so code can switch tabs by setting the name on the proxy.
            Binding bind = new Binding {
                Path = new PropertyPath(nameof(NoShrinkTabControl.SelectedItemName)),
                Source = configInfo.GetControlProxy(layoutTabControl.LayoutElementName),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.TwoWay,
            };

            tabControl.SetBinding(NoShrinkTabControl.SelectedItemNameProperty, bind);

            outInfos.Control = tabControl;

            setMargins(layoutTabControl, outInfos);

            // Every tab is built right away, content included. Adding each tab to Items and
            // filling its content wait until Initialize runs.
            var it = new List<Tuple<DXTabItem, Action>>();

            // The header, when it is requested, goes only into the first tab.
            for(int i = 0; i < layoutTabControl.Tabs.Count; i++) {
                it.Add(addTab(layoutTabControl.LayoutElementName, layoutTabControl.Tabs[i], configInfo, (withHeader && i == 0)));
            }

            // Tabs are added and initialised in configured order. Each tab's init creates its
            // ScrollViewer and attaches its layout's children.
            outInfos.Initialize = () => {
                foreach(var t in it) {
                    tabControl.Items.Add(t.Item1);
                    t.Item2();
                }
            };

            return outInfos;
        }

        static System.Tuple<DXTabItem, Action> addTab(string tabControlName, LayoutTab layoutTab, ConfigInfo configInfo, bool withHeader) {


            // The tab's Name comes from the layout element name, which is also the key the tab's
            // state uses on the tab control's proxy.
            var tab = new DXTabItem();
            tab.Header = layoutTab.Header;
            tab.Name = layoutTab.LayoutElementName;

            // Tab items take their keyboard index from the shared counter before their content is
            // built, so a tab is numbered before the fields inside it.
            KeyboardNavigation.SetTabIndex(tab, configInfo.NextTabIndex++);

            // Tag and Visibility come from the indexer path Controls[name] on the tab control's
            // proxy, so each tab's state sits under its tab control and not in the dialog-wide
            // Controls map.
            Binding tagBinding = new Binding() {
                Path = new PropertyPath("Controls[" + layoutTab.LayoutElementName + "].Tag"),
                Source = configInfo.GetControlProxy(tabControlName)
            };

            tab.SetBinding(FrameworkElement.TagProperty, tagBinding);


            Binding visibilityBinding = new Binding() {
                Path = new PropertyPath("Controls[" + layoutTab.LayoutElementName + "].Visibility"),
                Source = configInfo.GetControlProxy(tabControlName),
                Converter = new BooleanToVisibilityConverter()
        };

            tab.SetBinding(FrameworkElement.VisibilityProperty, visibilityBinding);


                Binding isSelectedBinding = new Binding {
                    Path = new PropertyPath(nameof(DXTabItem.Header)),
                RelativeSource = RelativeSource.Self,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Mode = BindingMode.TwoWay,
                };

                tab.SetBinding(DXTabItem.HeaderProperty, isSelectedBinding);


            // A tab's content follows the same rule as the page: a single non-container element is
            // wrapped in a one-cell table.
            var layout = getWrappedControl(layoutTab.Content, configInfo, false);

            // The header wraps the table's info. The header's Initialize then attaches the table's
            // children as well.
            if(withHeader) {
                //Informationskopf
                layout = addHeader(layout);
            }

            // The tab's content is created only when this action runs, inside a fresh ScrollViewer
            // and Border, and the layout's own Initialize is invoked last.
            var init = new Action(() => {
                var scrollViewer = new ScrollViewer();
                scrollViewer.Padding = new Thickness(12);
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                // Horizontal scrolling is off here. For root-level tabs, GetControl's
                // WrapTabInScrollViewer later sets it to Auto.
                scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                tab.Content = scrollViewer;
                var border = new System.Windows.Controls.Border();
                scrollViewer.Content = border;

                border.Child = layout.Control;

                layout.Initialize?.Invoke();
            });

            return new Tuple<DXTabItem, Action>(tab, init);
        }

        /// <summary>
        /// ConfigInfo holds the state shared by one build: the config, the resulting
        /// DialogLayoutControl and the next keyboard tab index.
        /// </summary>
        private class ConfigInfo {
            private DialogLayoutConfig config;

            private DialogLayoutControl control;

            private int nextTabIndex = 0;

            private int nextRow = 0;

            /// <summary>
            /// Config-Instanz aus GridControl-Generation.
            /// </summary>
            public DialogLayoutConfig Config { get => config; set => config = value; }
            /// <summary>
            /// Dialogcontrol-Instanz aus GridControl-Generation, wird als Base zurückgegeben.
            /// </summary>
            public DialogLayoutControl Control { get => control; set => control = value; }

            /// <summary>
            /// Every builder increments this counter, so its value reflects how many tab stops have
            /// been numbered so far.
            /// </summary>
            public int NextTabIndex { get => nextTabIndex; set => nextTabIndex = value; }

            public int NextRow { get => nextRow; set => nextRow = value; }

            /// <summary>
            /// The proxy for a name is created on first request and stored in the dialog control's
            /// Controls map. Later requests, from any element with the same name, get the same
            /// object back.
            /// </summary>
            public object GetControlProxy(string name) {
                if(!Control.Controls.ContainsKey(name)) {
                    Control.Controls[name] = new PropertyChangeProxy(Control);
                }

                return Control.Controls[name];
            }

            /// <summary>
            /// Field proxies live in a separate Fields map, so a field and a layout element may
            /// share a name without sharing a proxy.
            /// </summary>
            public object GetFieldProxy(string fieldName) {
                if(!Control.Fields.ContainsKey(fieldName)) {
                    Control.Fields[fieldName] = new PropertyChangeProxy(Control);
                }

                return Control.Fields[fieldName];
            }
        }

        /// <summary>
        /// Infoobjekt zu einem erzeugten Control.
        /// </summary>
        private class AnimationInfo {

            public enum LabelPositionEnum { None, Left, Top }

            private Thickness margin;

            private LabelPositionEnum labelPlacement;

            private FrameworkElement prefixControl;

            private FrameworkElement labelControl;

            private FrameworkElement control;

            /// <summary>
            /// Initialize holds the deferred work of attaching child controls. The caller that
            /// places this control must run it, or the children never appear.
            /// </summary>
            private Action initialize;

            /// <summary>
            /// Children is filled only by addTable, so reset events go down through tables and
            /// their elements.
            /// </summary>
            private AnimationInfo[] children;

            public Thickness Margin { get => margin; set => margin = value; }

            public LabelPositionEnum LabelPlacement { get => labelPlacement; set => labelPlacement = value; }

            public FrameworkElement PrefixControl { get => prefixControl; set => prefixControl = value; }

            public FrameworkElement LabelControl { get => labelControl; set => labelControl = value; }

            public FrameworkElement Control { get => control; set => control = value; }

            public Action Initialize { get => initialize; set => initialize = value; }

            public AnimationInfo[] Children { get => children; set => children = value; }

            /// <summary>
            /// The handler is registered through WeakEventManager, so the DialogLayoutControl's
            /// event holds no strong reference to this object.
            /// </summary>
            public void RegisterReloadReceiver(DialogLayoutControl reloadReceiver) {
                if(reloadReceiver != null)
                    WeakEventManager<DialogLayoutControl, DialogReloadedEventArgs>.AddHandler(reloadReceiver, nameof(DialogLayoutControl.DialogReloaded), ReloadFinished);
            }

            public void UnregisterReloadReceiver(DialogLayoutControl reloadReceiver) {
                if(reloadReceiver != null)
                    WeakEventManager<DialogLayoutControl, DialogReloadedEventArgs>.RemoveHandler(reloadReceiver, nameof(DialogLayoutControl.DialogReloaded), ReloadFinished);
            }

            /// <summary>
            /// Every reload resets the scroll positions, and only a full reload also resets the
            /// sizes. Both are raised through the whole Children tree.
            /// </summary>
            private void ReloadFinished(object sender, DialogReloadedEventArgs e) {
                RaiseResetEvent(DialogResetEvents.ResetScrollEvent, true);

                if(e.FullReload)
                    RaiseResetEvent(DialogResetEvents.ResetSizeEvent, true);
            }

            /// <summary>
            /// Rufe Event-Handler auf
            /// </summary>
            /// <param name="eventId">Event-Name</param>
            /// <param name="advanceToChildren">Event auch an Kinder weitergeben?</param>
            public void RaiseResetEvent(RoutedEvent eventId, bool advanceToChildren) {
                // A null event id is ignored before anything is raised.
                if(eventId == null)
                    return;

                if(Control != null) {
                    var rEvent = new RoutedEventArgs(eventId, Control);
                    Control.RaiseEvent(rEvent);
                }

                //Advance event to children
                if(advanceToChildren) {
                    // The recursion is depth-first, and each child passes advanceToChildren on to
                    // its own children.
                    if(Children is AnimationInfo[] childInfos && childInfos.Any()) {
                        foreach(var child in Children) {
                            child.RaiseResetEvent(eventId, advanceToChildren);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// TableInfo holds the fine grid of FlexSpaceFill slots used by addTable, the placed slots
        /// in order, and the output Grid.
        /// </summary>
        private class TableInfo {
            /// <summary>
            /// Tabellen-Feld Grid
            /// </summary>
            public FlexSpaceFill[,] Tables;

            /// <summary>
            /// Controls lists the placed origin slots in placement order, which is the order
            /// AddChildren attaches them in.
            /// </summary>
            public List<FlexSpaceFill> Controls;

            public Grid Grid;

            /// <summary>
            /// Place records a control in its origin slot and marks every slot it spans, so that
            /// pruning can fix up spans later.
            /// </summary>
            public void Place(int row, int rowSpan, int column, int columnSpan, FrameworkElement control, Action a) {
                var cd = Tables[row, column];
                // The first placement in a slot wins; any later control aimed at a taken slot is
                // dropped and never shown.
                if(cd.Control != null)
                    return;
                Controls.Add(cd);
                cd.Control = control;
                cd.RowSpan = rowSpan;
                cd.ColumnSpan = columnSpan;
                // A span of more than 4 inner rows, that is a layout RowSpan of 2 or more, counts
                // as stretched.
                cd.Stretched = rowSpan > 4;
                cd.Initialize = a;
                // Only the first column of the spanned rows and the first row of the spanned
                // columns are marked. The pruning passes need no more, because they only adjust
                // the spans.
                for(int i = 1; i < rowSpan; i++) {
                    Tables[row + i, column].SpannedBy.Add(cd);
                }
                for(int i = 1; i < columnSpan; i++) {
                    Tables[row, column + i].SpannedBy.Add(cd);
                }
                // The last spanned row records the stretched control, so that the row survives row
                // pruning.
                if(cd.Stretched) {
                    Tables[row + rowSpan - 1, column].StretchEnds.Add(cd);
                }
            }

            /// <summary>
            /// The controls are added to the Grid in placement order, and each control's own
            /// deferred Initialize runs right after it is added.
            /// </summary>
            public void AddChildren() {
                foreach(var cd in Controls) {
                    Grid.Children.Add(cd.Control);
                    cd.Initialize?.Invoke();
                }
            }
        }

        /// <summary>
        /// FlexSpaceFill is one slot of the fine table grid: the control that starts here, if any,
        /// its spans, and which controls cover or end in this slot.
        /// </summary>
        private class FlexSpaceFill {
            private FrameworkElement control;

            /// <summary>
            /// SpannedBy lists the controls that start elsewhere and reach into this slot; pruning
            /// this slot's row or column shrinks their spans.
            /// </summary>
            private List<FlexSpaceFill> spannedBy = new List<FlexSpaceFill>();

            /// <summary>
            /// StretchEnds lists stretched controls whose last row is this slot, and this keeps the
            /// row from being pruned.
            /// </summary>
            private List<FlexSpaceFill> stretchEnds = new List<FlexSpaceFill>();

            private bool stretched;

            /// <summary>
            /// Spans default to 1, so a slot that was never placed still has valid Grid spans.
            /// </summary>
            private int rowSpan = 1;

            private int columnSpan = 1;

            private Action initialize;

            public FrameworkElement Control { get => control; set => control = value; }

            public List<FlexSpaceFill> SpannedBy { get => spannedBy; set => spannedBy = value; }

            public List<FlexSpaceFill> StretchEnds { get => stretchEnds; set => stretchEnds = value; }

            public bool Stretched { get => stretched; set => stretched = value; }

            public int RowSpan { get => rowSpan; set => rowSpan = value; }

            public int ColumnSpan { get => columnSpan; set => columnSpan = value; }

            public Action Initialize { get => initialize; set => initialize = value; }
        }
    }
}

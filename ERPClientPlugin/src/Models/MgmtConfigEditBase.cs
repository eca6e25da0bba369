/*
 * Builds a settings editor for one configuration model. Init fetches the model from the derived
 * class's GetConfigModel. The first read of Controls or HasTabs then reflects over the model's
 * ConfigDialogAttribute list and turns it into WPF controls grouped into TabInfo pages. Simple
 * attributes become factory-made editors bound two-way to model properties, optionally wrapped in
 * an expression editor and a labelled grid. Control attributes create an instance of a given
 * control type, and a DevExpress tab control is split into its tab items. Parent supplies cache,
 * services, window and data info, and its ColumnsChanged event makes DataInfo re-read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.SME.GUI;
using MelnoTec.SME.SharedTypes;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Binding = System.Windows.Data.Binding;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
  internal abstract class MgmtConfigEditBase<T> : ViewModelBase, IConfigModelParent, IConfigEdit where T : IConfigEditParent
  {
    /// <summary>
    /// Cached content of the first tab; null means the controls must be built on next access, which
    /// Init forces by clearing it.
    /// </summary>
    private IEnumerable<FrameworkElement> m_controls;

    public abstract bool CheckForNewFields(out ConfigModelBase newConfig);
    
    protected abstract ConfigModelBase GetConfigModel();

    public MgmtConfigEditBase(T parent)
    {
      Parent = parent;

      ExtConfigCommand = new DelegateCommand(EditExtConfig);

      // A weak handler, so the parent's ColumnsChanged event does not keep this editor
      // alive.
      WeakEventManager<IConfigEditParent, EventArgs>.AddHandler(Parent, nameof(IConfigEditParent.ColumnsChanged), ParentColumnsChanged);
    }

    /// <summary>
    /// Must run before Controls or HasTabs is read, so that CreateControls sees the model; calling
    /// it again swaps the model and makes the next access rebuild all controls.
    /// </summary>
    protected void Init()
    {
      ConfigModel = GetConfigModel();

      m_controls = null;
    }

    public T Parent
    {
      get { return GetValue<T>(); }
      private set { SetValue(value); }
    }

    /// <summary>
    /// Is <see langword="true"/> if the current dialog has more than one <see cref="TabInfo"/>.
    /// </summary>
    public bool HasTabs
    {
      // Reading HasTabs builds the controls lazily, so Tabs is filled before it is counted.
      get
      {
        if (m_controls == null)
        {
          CreateControls();
        }

        var tabs = Tabs;

        if (tabs == null)
        {
          return false;
        }

        // The first, headerless tab is always present once a model exists, so any extra named tab
        // that kept at least one control makes this true.
        return tabs.Count() > 1;
      }
    }

    /// <summary>
    /// Returns the <see cref="TabInfo"/> objects that were created for the <see cref="ConfigDialogAttribute"/>s of <see cref="ConfigModel"/>
    /// once the controls have been created.
    /// Otherwise returns <see langword="null"/>.
    /// </summary>
    public IEnumerable<TabInfo> Tabs
    {
      get { return GetValue<IEnumerable<TabInfo>>(); }
      private set
      {
        if (SetValue(value))
        {
          RaisePropertyChanged(nameof(HasTabs));
        }
      }
    }

    public IEnumerable<FrameworkElement> Controls
    {
      get
      {
        if (m_controls == null)
        {
          CreateControls();
        }

        return m_controls;
      }
    }

    public ConfigModelBase ConfigModel
    {
      get { return GetValue<ConfigModelBase>(); }
      private set { SetValue(value); }
    }

    /// <summary>
    /// Command for opening the dialog box for extended configuration.
    /// </summary>
    public DelegateCommand ExtConfigCommand
    {
      get { return GetValue<DelegateCommand>(); }
      set { SetValue(value); }
    }

    public MgmtCache ElementCache
    {
      get { return Parent.ElementCache; }
    }

    public ISMEHelperService HelperService
    {
      get { return Parent.HelperService; }
    }
    
    public IParentWindow ParentWindow
    {
      get { return Parent.ParentWindow; }
    }

    /// <summary>
    /// Passes false, whereas expression editors ask the parent with the attribute's
    /// AllowFieldsInExpression flag.
    /// </summary>
    public virtual ERPDataInfo DataInfo
    {
      get { return Parent.GetDataInfo(false); }
    }

    #region Helper

    /// <summary>
    /// Walks the model's dialog attributes in Position order and places each one's controls into
    /// the tab named by the attribute. The result is stored in Tabs, and m_controls gets the first
    /// tab's controls.
    /// </summary>
    private void CreateControls()
    {
      var tabs = new List<TabInfo>();

      if (ConfigModel != null)
      {
        // A headerless tab is created first, so every attribute without a tab name, or with the
        // translated general name, lands on this first page.
        tabs.Add(new TabInfo { Header = null });

        var factory = new ControlFactory(ConfigModel);

        var dialogInfos = new List<ConfigDialogAttribute>();

        // Only attributes declared directly on the model's type are read, because inherit is
        // false.
        foreach (var dialogInfo in ConfigModel.GetType().GetCustomAttributes(typeof(ConfigDialogAttribute), false))
        {
          if (dialogInfo is ConfigDialogAttribute)
          {
            dialogInfos.Add(dialogInfo as ConfigDialogAttribute);
          }
        }

        foreach (var dialogInfo in dialogInfos.OrderBy(a => a.Position))
        {
          var tabName = dialogInfo.TabName;

          // Blank names and the translated general-tab name both map to null, so their controls
          // join the first tab. For example, positions 1 "Allgemein", 2 "Export" and 3 with no
          // name put 1 and 3 on the first tab and give 2 its own tab.
          if (string.IsNullOrWhiteSpace(tabName) || tabName == tr._("Allgemein"))
          {
            tabName = null;
          }

          var tab = tabs.FirstOrDefault(a => a.Header == tabName);

          // The tab is created before the skip checks below, so a tab whose only attributes are
          // skipped stays empty and is removed later.
          if (tab == null)
          {
            tab = new TabInfo();
            tab.Header = tabName;

            tabs.Add(tab);
          }

          if (dialogInfo.RequiredServerConfigs?.Length > 0)
          {
            // An attribute is skipped when any of its required server configuration keys is
            // missing from the element cache.
            if (dialogInfo.RequiredServerConfigs.Any(a => !ElementCache.ServerConfiguration.ContainsKey(a)))
            {
              continue;
            }
          }

          if (!string.IsNullOrEmpty(dialogInfo.AvailableProperty))
          {
            PropertyInfo prop = ConfigModel.GetType().GetProperty(dialogInfo.AvailableProperty);

            if (prop == null)
            {
              continue;
            }

            // A missing property, a null value or a non-bool value all count as false and skip the
            // attribute.
            if (!(prop.GetValue(ConfigModel) as bool?).GetValueOrDefault())
            {
              continue;
            }
          }

          if (dialogInfo is SimpleConfigDialogAttribute)
          {
            var asSimple = dialogInfo as SimpleConfigDialogAttribute;

            if (asSimple.SettingsType == SettingsType.Label)
            {
              Label label = new System.Windows.Controls.Label { Content = tr._(asSimple.DisplayName) };

              label.Margin = new Thickness(0, 0, 5, 0);

              tab.AddControl(label);
            }
            else
            {
              var withLabel = !asSimple.WithoutLabel;

              var bindings = new List<Binding>();

              // A null name still adds a null entry, so the array passed to the factory keeps one
              // slot per name in the same order.
              foreach (string propertyName in asSimple.PropertyNames)
              {
                Binding binding = null;
                if (propertyName != null)
                {
                  binding = new Binding();

                  binding.Source = ConfigModel;
                  binding.Path = new PropertyPath(propertyName);
                  binding.Mode = BindingMode.TwoWay;
                  binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                }
                bindings.Add(binding);
              }

              Binding tooltipBinding = null;

              if (!string.IsNullOrEmpty(asSimple.ToolTipProperty))
              {
                tooltipBinding = new Binding();

                tooltipBinding.Source = ConfigModel;
                tooltipBinding.Path = new PropertyPath(asSimple.ToolTipProperty);
              }

              // An expression property means the factory control is wrapped in an
              // ExpressionValueEditor bound two-way to that property.
              var withExpression = !string.IsNullOrEmpty(asSimple.ExpressionProperty);

              var control = factory.CreateControl(asSimple.SettingsType, bindings.ToArray(), ConfigModel.IsReadOnly, withExpression, tooltipBinding);

              if (withExpression)
              {
                var expressionBinding = new Binding();

                expressionBinding.Source = ConfigModel;
                expressionBinding.Path = new PropertyPath(asSimple.ExpressionProperty);
                expressionBinding.Mode = BindingMode.TwoWay;
                expressionBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                // Expressions get a data info that may include fields, depending on the
                // attribute's AllowFieldsInExpression, and use the addon's custom functions.
                var expValue = new ExpressionValueEditor
                {
                  ExpressionReturnType = FormsHelper.GetExpressionValueType(asSimple.SettingsType),
                  DataInfo = Parent.GetDataInfo(asSimple.AllowFieldsInExpression),
                  IsReadOnly = ConfigModel.IsReadOnly,
                  CustomFunctions = Parent.ElementCache.Addon.CustomFunctions,
                  ValueEditor = control as ButtonEdit
                };

                expValue.SetBinding(ExpressionValueEditor.ExpressionProperty, expressionBinding);

                control = expValue;
              }

              // Pressing Return on the control runs the global move-focus command.
              var keybinding = new KeyBinding { Command = GlobalCommands.MoveFocusCommand, Key = Key.Return };

              control.InputBindings.Add(keybinding);

              if (withLabel)
              {
                Label label = new Label { Content = tr._(asSimple.DisplayName) + ":", IsEnabled = !ConfigModel.IsReadOnly };

                label.Margin = new Thickness(0, 0, 15, 0);

                Grid grid = new Grid();

                grid.Margin = new Thickness(0, 5, 0, 5);

                ColumnDefinition columnLabel = new ColumnDefinition();
                columnLabel.Width = GridLength.Auto;
                // Label columns in the same shared-size scope get one common width, so the editors
                // of all labelled rows line up.
                columnLabel.SharedSizeGroup = "CONFIGLABEL";

                ColumnDefinition columnControl = new ColumnDefinition();
                columnControl.Width = new GridLength(1, GridUnitType.Star);

                grid.ColumnDefinitions.Add(columnLabel);
                grid.ColumnDefinitions.Add(columnControl);

                // In new-line mode the label sits in row 0 and the control spans both columns in
                // row 1; otherwise both share one row, label left and control right.
                if (asSimple.ControlInNewLine)
                {
                  RowDefinition rowLabel = new RowDefinition();
                  rowLabel.Height = GridLength.Auto;
                  RowDefinition rowControl = new RowDefinition();
                  rowControl.Height = GridLength.Auto;

                  grid.RowDefinitions.Add(rowLabel);
                  grid.RowDefinitions.Add(rowControl);

                  Grid.SetColumn(control, 0);
                  Grid.SetColumnSpan(control, 2);

                  Grid.SetRow(label, 0);
                  Grid.SetRow(control, 1);
                }
                else
                {
                  Grid.SetColumn(control, 1);
                }

                Grid.SetColumn(label, 0);

                grid.Children.Add(label);
                grid.Children.Add(control);

                tab.AddControl(grid);
              }
              else
              {
                control.Margin = new Thickness(0, 5, 0, 5);

                tab.AddControl(control);
              }
            }
          }
          else if (dialogInfo is ControlDialogAttribute)
          {
            // The control type must have a parameterless constructor, and its DataContext is set
            // to the model.
            FrameworkElement control = Activator.CreateInstance((dialogInfo as ControlDialogAttribute).ControlType) as FrameworkElement;

            control.DataContext = ConfigModel;

            // A DevExpress tab control is not added as a whole; each of its tab items is merged
            // into the TabInfo with the matching header.
            if (control is DXTabControl tabControl)
            {
              tabControl.ForEachTabItem(
                a =>
                {
                  // The same header mapping as for attributes applies, so an unnamed or general
                  // tab item adds its content to the first tab.
                  tabName = a.Header?.ToString();

                  if (string.IsNullOrWhiteSpace(tabName) || tabName == tr._("Allgemein"))
                  {
                    tabName = null;
                  }

                  var dxTab = tabs.FirstOrDefault(b => b.Header == tabName);

                  if (dxTab == null)
                  {
                    dxTab = new TabInfo();
                    dxTab.Header = tabName;

                    tabs.Add(dxTab);
                  }

                  // Only tab items whose Visibility is data-bound add a visibility source to the
                  // TabInfo.
                  if (BindingOperations.GetBinding(a, UIElement.VisibilityProperty) != null)
                  {
                    dxTab.IsVisibleBinding.Bindings.Add(new Binding("Visibility") { Source = a });
                  }

                  // Only content that is a FrameworkElement is moved over, with the model as its
                  // DataContext.
                  FrameworkElement asElement = a.Content as FrameworkElement;

                  if (asElement != null)
                  {
                    asElement.DataContext = ConfigModel;

                    dxTab.AddControl(asElement);
                  }
                });
            }
            else
            {
              tab.AddControl(control);
            }
          }
        }
      }

      tabs.ForEach(a => a.Finish());

      // Empty named tabs are dropped, but the first, headerless tab is kept even when empty.
      tabs.RemoveAll(a => a.Controls.Count() == 0 && a.Header != null);

      Tabs = tabs;

      m_controls = tabs.FirstOrDefault()?.Controls;
    }

    #endregion
    #region Event Handler

    /// <summary>
    /// Raising DataInfo lets bindings read the parent's data info again after its columns change.
    /// </summary>
    private void ParentColumnsChanged(object sender, EventArgs args)
    {
      RaisePropertyChanged(nameof(DataInfo));
    }

    #endregion
    #region Command Handler

    /// <summary>
    /// Edits ExtConfig as JSON in a dialog hosted by the parent window.
    /// </summary>
    private void EditExtConfig()
    {
      JsonEditorWindow window = new JsonEditorWindow();

      window.Title = tr._("Extended configuration");
      // A missing model or value shows an empty text.
      window.Value = ConfigModel?.ExtConfig ?? string.Empty;
      window.Owner = HelperService.CurrentWindow;

      // The edited value is written back only when the dialog returns true; cancel or null leaves
      // ExtConfig unchanged.
      if (Parent.ParentWindow.HostDialog(window) == true)
      {
        ConfigModel.ExtConfig = window.Value;
      }
    }

    #endregion
  }
}

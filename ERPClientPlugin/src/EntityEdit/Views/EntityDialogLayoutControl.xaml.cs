/*
 * Shows one dialog layout at a time for the current dialog model. It builds a layout control for
 * each DialogLayoutConfig through DialogLayoutControlFactory and keeps every control it builds for
 * reuse. When the config changes, the current control is hidden, unhooked and detached from its
 * model. A cached control with a compatible config is then shown again, or a new one is created
 * and added to contentCtrl. Only the current control's Loaded and SizeChanged events are forwarded
 * as ChildLoaded and ChildSizeChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views
{
    /// <summary>
    /// Interaction logic for EntityDialogLayoutControl.xaml
    /// </summary>
    internal partial class EntityDialogLayoutControl : UserControl
    {
        public EntityDialogLayoutControl()
        {
            InitializeComponent();
        }

        public event EventHandler ChildLoaded;
        public event SizeChangedEventHandler ChildSizeChanged;

        /// <summary>
        /// Every switch of the shown layout is driven by changes to this property, through
        /// OnDialogLayoutChanged.
        /// </summary>
        public static readonly DependencyProperty DialogLayoutConfigProperty =
            DependencyProperty.Register(nameof(DialogLayoutConfig), typeof(DialogLayoutConfig), typeof(EntityDialogLayoutControl),
                new FrameworkPropertyMetadata(null, (d,e) => (d as EntityDialogLayoutControl)?.OnDialogLayoutChanged(e)));

        /// <summary>
        /// Read only when a new layout control is created; changing it later does not affect
        /// controls that are already cached.
        /// </summary>
        public static readonly DependencyProperty InlineDialogProperty =
            DependencyProperty.Register(nameof(InlineDialog), typeof(bool), typeof(EntityDialogLayoutControl),
                new FrameworkPropertyMetadata(false));

        public DialogLayoutConfig DialogLayoutConfig
        {
            get { return (DialogLayoutConfig)GetValue(DialogLayoutConfigProperty); }
            set { SetValue(DialogLayoutConfigProperty, value); }
        }

        public bool InlineDialog
        {
            get { return (bool)GetValue(InlineDialogProperty); }
            set { SetValue(InlineDialogProperty, value); }
        }
        
        private DialogLayoutControl m_current = null;
        /// <summary>
        /// Holds every control ever created, one for each config that is not compatible with an
        /// earlier one. Entries are hidden, not removed, when another layout is shown, so this list
        /// only grows.
        /// </summary>
        private List<DialogLayoutControl> m_controls = new List<DialogLayoutControl>();

        private void OnDialogLayoutChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                // A null config only detaches the model. The current control stays shown and
                // remains m_current, so a later compatible config reuses it directly.
                m_current?.DetachModel();
                return;
            }
            
            // actual DialogLayoutConfig can often rebuild a new object, but config object might be physically identical (eq. # when fixed headers in-/remove)
            if (DialogLayoutConfig.IsCompatible(m_current?.Config, e.NewValue as DialogLayoutConfig))
            {
                // DialogLayout of current Entity is equal to current layout:
                //                  --> only the Model has to be set again to the DataContext
                if (DataContext is IDialogModel dataCtxt)
                {
                    // The model is attached again because the config may be a new object
                    // describing the same layout. If the DataContext is not an IDialogModel, the
                    // previous attachment is left as it is.
                    m_current.AttachModel(dataCtxt);
                }                

                // Focus is queued on the dispatcher rather than called at once, so it runs after
                // the current property change has been processed.
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    m_current.InitialFocus?.Invoke();
                }));
                return;
            }

            // remove current view:
            if (m_current != null)
            {
                m_current.Control.Visibility = Visibility.Collapsed;
                // Handlers are removed here and added back when a control becomes current again.
                // This way each control has them at most once, and hidden controls raise no
                // ChildLoaded or ChildSizeChanged.
                m_current.Control.Loaded -= ChildControlLoaded;
                m_current.Control.SizeChanged -= ChildControlSizeChanged;
                m_current.DetachModel();
            }
            m_current = null;

            // new config to set up:
            if (this.DialogLayoutConfig != null)
            {
                // are there existing controls that already match the config? use that instead of rebuild
                m_current = m_controls.FirstOrDefault(conf => DialogLayoutConfig.IsCompatible(conf.Config, this.DialogLayoutConfig));

                // Cached controls are searched in creation order, and the first compatible one
                // wins.
                if (m_current == null)
                {
                    //create new control:
                    m_current = DialogLayoutControlFactory.GetControl(this.DialogLayoutConfig, InlineDialog);
                    // The model is attached before the Loaded handler is hooked and before the
                    // control enters contentCtrl.
                    m_current.AttachModel(this.DataContext as IDialogModel);
                    m_current.Control.Loaded += ChildControlLoaded;
                    m_current.Control.SizeChanged += ChildControlSizeChanged;
                    m_controls.Add(m_current);
                    // Adding the control to contentCtrl places it in the tree so it can load; it
                    // is never removed from there afterwards.
                    this.contentCtrl.Items.Add(m_current.Control);
                }
                else
                {
                    // data model is not included in the control itself:
                    m_current.AttachModel(this.DataContext as IDialogModel);

                    m_current.Control.Loaded += ChildControlLoaded;
                    m_current.Control.SizeChanged += ChildControlSizeChanged;
                    // A reused control may already be loaded, so making it visible does not
                    // necessarily raise ChildLoaded again.
                    m_current.Control.Visibility = Visibility.Visible;
                }
            }
        }

        private void ChildControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ChildSizeChanged?.Invoke(this, e);
        }

        private void ChildControlLoaded(object sender, RoutedEventArgs e)
        {
            // Forwarded with this control as the sender, so listeners never see the inner layout
            // control.
            ChildLoaded?.Invoke(this, EventArgs.Empty);
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                m_current.InitialFocus?.Invoke();
            }));
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_current != null)
            {
                // Uses Equals instead of IsCompatible. A new model with an equal config keeps the
                // current control and attaches to it. Anything else, including a DataContext that
                // is not an IDialogModel, only detaches the current control and does not switch
                // layouts.
                if (m_current.Config.Equals(((e.NewValue as IDialogModel)?.DialogLayoutConfig)))
                {
                    m_current.AttachModel(e.NewValue as IDialogModel);
                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        m_current.InitialFocus?.Invoke();
                    }));
                }
                else
                {
                    m_current.DetachModel();
                }
            }
        }

        public bool IsChildLoaded
        {
            get
            {
                // False when no layout is current.
                return m_current?.Control.IsLoaded ?? false;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit
{
    /// <summary>
    /// Represents a visible layouted dialog control, that can be bound to an operation view model.
    /// </summary>
    internal class DialogLayoutControl : IPropertyChangeProxyParent, INotifyPropertyChanged
    {
        /// <summary>
        /// Keyed by field name; each proxy is rebound to the matching model object whenever a model
        /// is attached.
        /// </summary>
        public Dictionary<string, PropertyChangeProxy> Fields { get; } = new Dictionary<string, PropertyChangeProxy>();

        public Dictionary<string, PropertyChangeProxy> Controls { get; } = new Dictionary<string, PropertyChangeProxy>();

        public DialogLayoutControl(DialogLayoutConfig config)
        {
            Config = config;
        }

        /// <summary>
        /// The configuration used for generating this control.
        /// </summary>
        public DialogLayoutConfig Config { get; }

        /// <summary>
        /// The final WPF control. May be null if it's not created this session.
        /// </summary>
        /// <remarks>
        /// The WPF control is created by a sepcial IValueConverter <see cref="PropertyChangeProxyConverter"/>,
        /// called for generating the root control. At that point it will be assigned the control. <br/>
        /// If for example, a localization tag does not cause recreation of the control, a reuse of that control from the last
        /// operation will be known here. <br/>
        /// On the other hand, null might also mean, that the active control uses the same layout / fields, but it is simply
        /// the same, and true compatibility doesen't need to be checked.
        /// </remarks>
        public FrameworkElement Control { get; set; }
        
        /// <summary>
        /// The receiver of a <see cref=" DmsReloadingRequiredEventArgs"/> event. May be null.
        /// </summary>
        internal object ReloadReceiver { get; set; }

        /// <summary>
        /// Returns true, if no operation view model is attached to this control / no change notifications are sent at all.
        /// </summary>
        public bool SurpressChangeNotifications => m_model?.SurpressChangeNotifications ?? true;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DialogReloadedEventArgs> DialogReloaded;

        /// <summary>
        /// Gets or sets an optional initial focus delegate, that may be set by the underlying layout to this control.<br/>
        /// The owner of the control shall evaluate if this delegate exists, then push an action to focus the element
        /// onto the controls dispatcher queue. If the first DMS change reload is triggered as a result of that and the value validation / control trigger, the delegate needs to be reinvoked once.
        /// </summary>
        public Action InitialFocus { get; set; }

        /// <summary>
        /// Raises an event that the control was reloaded. At that point all current bindings will be invalid, since they
        /// refer to elements that no longer exist.
        /// </summary>
        /// <param name="fullReload">True, for an event notifying of content updates (e.g. language code changed), false for a standard reload.</param>
        public void RaiseDialogReloaded(bool fullReload)
        {
            DialogReloaded?.Invoke(this, new DialogReloadedEventArgs(fullReload));
        }

        /// <summary>
        /// Attaches to / updates to a new OperationViewModel. Recreates the binding to the models, but does not perform
        /// a reloading.
        /// </summary>
        /// <param name="model">The new OperationViewModel to use.</param>
        public void AttachModel(IDialogModel model)
        {
            // Unsubscribing from the previous model first keeps an old model from raising events
            // into this control after the switch.
            if (m_model != null)
            {
                m_model.PropertyChanged -= ModelPropertyChanged;
                m_model.ContentUpdated -= ModelContentUpdated;
            }

            m_model = model;

            if (m_model != null)
            {
                foreach (var field in Fields)
                {
                    if (m_model.Fields.TryGetValue(field.Key, out var o))
                    {
                        // Reassigning only on change avoids needless rebinding when the same model
                        // or objects are attached again.
                        if (field.Value.Object != o)
                        {
                            field.Value.AssignObject(o);
                        }
                    }
                    else
                    {
                        // A field the new model lacks is cleared so it does not keep pointing at
                        // an object from the previous model.
                        field.Value.AssignObject(null);
                    }
                }
                
                foreach (var control in Controls)
                {
                    if (m_model.Controls.TryGetValue(control.Key, out var o))
                    {
                        if (control.Value.Object != o)
                        {
                            control.Value.AssignObject(o);
                        }
                    }
                    else
                    {
                        control.Value.AssignObject(null);
                    }
                }
                
                // Subscribing only after all proxies are rebound means no handler runs against a
                // half-updated binding set.
                m_model.PropertyChanged += ModelPropertyChanged;
                m_model.ContentUpdated += ModelContentUpdated;
                
                // A full reload is raised because attaching a model can swap every bound object,
                // which invalidates existing bindings.
                RaiseDialogReloaded(true);
            }
        }

        /// <summary>
        /// Detaches the control from its operation view model.
        /// </summary>
        public void DetachModel()
        {
            // Without an attached model there are no subscriptions or bindings to undo, so a
            // repeated detach does nothing.
            if (m_model != null)
            {
                m_model.PropertyChanged -= ModelPropertyChanged;
                m_model.ContentUpdated -= ModelContentUpdated;
                foreach (var field in Fields.Values)
                {
                    field.AssignObject(null);
                }
                
                foreach (var control in Controls.Values)
                {
                    control.AssignObject(null);
                }
                
                m_model = null;
            }
        }

        /* IMPLEMENTATION *******************************************************/
        
        /// <summary>
        /// The <see cref="IDialogModel"/> this control is based on.
        /// </summary>
        private IDialogModel m_model;

        /// <summary>
        /// Called when a property on the OperationViewModel of this control changes. Forwards any changes
        /// triggered by the DisplayOnly property.
        /// </summary>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means all properties changed, so it is forwarded as a
            // DisplayOnly change as well.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(IDialogModel.DisplayOnly))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDialogModel.DisplayOnly)));
            }
        }

        /// <summary>
        /// Called when a content update has been triggered.
        /// </summary>
        private void ModelContentUpdated(object sender, EventArgs e)
        {
            // Content updates raise a full reload (true), as attaching a model
            // does.
            RaiseDialogReloaded(true);
        }
    }
}

/*
 * Keeps the filename editor's binding source in step with an EntityDirectoryPropertyModel. The
 * data context is either the model itself or a PropertyChangeProxy that wraps it. When the data
 * context changes, or the proxy's Object changes, the current model is resolved again and a weak
 * handler for its ValidationNeeded event is moved to it. When that event fires, the Text binding
 * of filenameEdit is pushed to its source.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    internal partial class DirectoryEdit : UserControl
    {
        /// <summary>
        /// The model whose ValidationNeeded event is currently subscribed; null when the data
        /// context holds no such model.
        /// </summary>
        private EntityDirectoryPropertyModel entityEditModel;

        public DirectoryEdit()
        {
            this.InitializeComponent();
        }

        public void ClosePopup()
        {
            ddButton.IsPopupOpen = false;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == FrameworkElement.DataContextProperty)
            {
                // The old proxy is unhooked before the new one is hooked, so a replaced data
                // context no longer triggers re-resolution.
                var oldProxy = e.OldValue as PropertyChangeProxy;
                if (oldProxy != null)
                {
                    oldProxy.PropertyChanged -= OnProxyPropertyChanged;
                }

                var newProxy = e.NewValue as PropertyChangeProxy;
                if (newProxy != null)
                {
                    newProxy.PropertyChanged += OnProxyPropertyChanged;
                }

                Dispatcher.Invoke(OnDataContextChanged);
            }

            base.OnPropertyChanged(e);
        }

        private void OnProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name is treated as a change to all properties, so it also causes
            // the model to be resolved again.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(PropertyChangeProxy.Object))
            {
                Dispatcher.Invoke(() =>
                {
                    SubscibePropertyModel(GetPropertyModel(this.DataContext));
                });
            }
        }

        private EntityDirectoryPropertyModel GetPropertyModel()
        {
            return entityEditModel;
        }

        private void SubscibePropertyModel(EntityDirectoryPropertyModel editModel)
        {
            // Subscribing the same model again is skipped, which keeps a single handler attached
            // across repeated change notifications.
            if (this.entityEditModel != editModel)
            {
                if (this.entityEditModel != null)
                {
                    // The weak subscription means the model's event does not keep this control
                    // alive.
                    WeakEventManager<EntityDirectoryPropertyModel, EventArgs>.RemoveHandler(
                        this.entityEditModel, nameof(EntityDirectoryPropertyModel.ValidationNeeded),
                        OnEntityEditModelFilenameTextChanged);
                }

                this.entityEditModel = editModel;

                if (this.entityEditModel != null)
                {
                    WeakEventManager<EntityDirectoryPropertyModel, EventArgs>.AddHandler(
                        this.entityEditModel, nameof(EntityDirectoryPropertyModel.ValidationNeeded),
                        OnEntityEditModelFilenameTextChanged);
                }
            }
        }

        private EntityDirectoryPropertyModel GetPropertyModel(object dataContext)
        {
            if (dataContext is EntityDirectoryPropertyModel)
            {
                return (EntityDirectoryPropertyModel)dataContext;
            }

            if (dataContext is PropertyChangeProxy)
            {
                var proxy = (PropertyChangeProxy)dataContext;
                if (proxy.Object is EntityDirectoryPropertyModel)
                {
                    return (EntityDirectoryPropertyModel)proxy.Object;
                }
            }

            return null;
        }

        private void OnEntityEditModelFilenameTextChanged(object sender, EventArgs e)
        {
            var expression = this.filenameEdit.GetBindingExpression(DevExpress.Xpf.Editors.TextEditBase.TextProperty);
            if (expression != null)
            {
                // UpdateSource writes the editor's current text into the bound source property
                // straight away, whatever the binding's update trigger is.
                expression.UpdateSource();
            }
        }

        private void OnDataContextChanged()
        {
            SubscibePropertyModel(GetPropertyModel(this.DataContext));
        }
    }
}

/*
 * Shows one ERPView as a read-only table inside a bordered control, with no default toolbar. Each
 * CreateControl detaches any previous ERPTableViewWrapper, attaches a new one, and fills the extra
 * toolbar items from the model's toolbar actions once attaching has finished. DisposeControl
 * clears those items on the control's dispatcher and runs the detach on a background task.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using DevExpress.Xpf.Grid;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid.Native;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Views;
using MelnoTec.DMS.ClientPlugin.Base;
using DevExpress.Data;
using MelnoTec.DMS.ClientPlugin.API;
using System.Collections.ObjectModel;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    class ERPViewControlWrapper : BaseControlWrapper
    {
        private ConnectionAddon m_addon;
        private ERPView m_view;
        private ERPTableViewWrapper m_wrapper;
        /// <summary>
        /// The same collection instance is reused and refilled, so anything holding
        /// AdditionalToolbarItems sees the updates.
        /// </summary>
        private ObservableCollection<IToolbarItemModel> m_additionalToolbarItems = new ObservableCollection<IToolbarItemModel>();
        public ERPViewControlWrapper(ConnectionAddon addon, ERPView view) : base(addon.ERPConnection)
        {
            this.m_addon = addon;
            this.m_view = view;
        }

        public override bool IsEditable
        {
            get { return false; }
            set { }
        }
        
        public override bool ShowDefaultToolbarItems
        {
            get { return false; }
        }

        public override ObservableCollection<IToolbarItemModel> AdditionalToolbarItems
        {
            get { return m_additionalToolbarItems; }
        }

        public override FrameworkElement CreateControl()
        {
            // Cleared first so that creating the control again does not duplicate the toolbar
            // items.
            m_additionalToolbarItems.Clear();

            if (m_wrapper != null)
            {
                m_wrapper.Detached();
            }

            this.m_wrapper = new ERPTableViewWrapper(m_addon, m_view, true, this.m_view.Name);
            m_wrapper.Attached();

            // Model.ToolbarActions is only read once attaching is done, and the collection is
            // filled on the control's dispatcher thread.
            this.m_wrapper.AttachTask.ContinueWith(a =>
            {
                this.m_wrapper.Control.Dispatcher.Invoke(() =>
                {
                    // DisposeControl may have set m_wrapper to null before this continuation runs.
                    if (m_wrapper != null && m_wrapper.Model != null)
                    {
                        foreach (var item in m_wrapper.Model.ToolbarActions)
                        {
                            m_additionalToolbarItems.Add(new APIToolbarItemWrapper(item));
                        }
                    }
                });
            });

            return new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = SystemColors.ActiveBorderBrush,
                Child = m_wrapper.Control
            }; ;
        }

        public override void DisposeControl()
        {
            if (m_wrapper != null)
            {
                Action detach = () =>
                {
                    // The wrapper is copied to a local because m_wrapper is set to null right
                    // after, before the background detach runs.
                    var wrapper = m_wrapper;
                    m_additionalToolbarItems.Clear();
                    Task.Run(() => wrapper?.Detached());
                };
                if (m_wrapper.Control != null)
                {
                    // Invoke runs synchronously, so the items are cleared on the UI thread before
                    // the field is reset below.
                    m_wrapper.Control.Dispatcher.Invoke(detach);
                } else
                {
                    detach();
                }

                m_wrapper = null;
            }
        }
    }
}

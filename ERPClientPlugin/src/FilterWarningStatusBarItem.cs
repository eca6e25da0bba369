/*
 * Keeps a status bar item visible while its grid model has an enabled, allowed filter with
 * criteria, or at any time while ShowAlways is set. Assigning Model moves a weak property-changed
 * subscription from the old model to the new one and recomputes visibility. Changes to ShowAlways,
 * or to the model's AllowFilter, IsFilterEnabled or FilterCriteria, also recompute it. The item
 * starts hidden, with ShowAlways off.
 */
using System.ComponentModel;
using System.Windows;
using DevExpress.Mvvm;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class FilterWarningStatusBarItem : StatusBarItemBase
    {
        ERPGridModelBase m_model;

        internal FilterWarningStatusBarItem() : base()
        {
            this.IsVisible = false;
            this.ShowAlways = false;
        }

        public ERPGridModelBase Model
        {
            get { return m_model; }
            set
            {
                // Reassigning the same model does nothing, so a second handler is never added to
                // one model.
                if (this.m_model != value)
                {
                    if (m_model != null)
                        PropertyChangedEventManager.RemoveHandler(m_model, ModelPropertyChanged, string.Empty);
                    m_model = value;
                    if (m_model != null)
                    {
                        PropertyChangedEventManager.AddHandler(m_model, ModelPropertyChanged, string.Empty);
                        this.IsVisible = ShouldShow;
                    }
                    else
                        this.IsVisible = this.ShowAlways;
                }
            }
        }

        public bool ShowAlways
        {
            get { return this.GetValue<bool>(); }
            set
            {
                // SetValue returns true only when the stored value actually changed, so visibility
                // is recomputed only then.
                if (this.SetValue<bool>(value))
                {
                    this.IsVisible = ShouldShow;
                }
            }
        }

        void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ShowAlways is included here, so a model change cannot hide the item while
            // ShowAlways is true.
            if (e.PropertyName == nameof(m_model.AllowFilter) || e.PropertyName == nameof(m_model.IsFilterEnabled) || e.PropertyName == nameof(m_model.FilterCriteria))
                IsVisible = ShouldShow;
        }

        /// <summary>
        /// Shown always when ShowAlways is set, else while the model has an active, allowed filter.
        /// </summary>
        private bool ShouldShow => this.ShowAlways || (m_model != null && m_model.IsFilterEnabled && m_model.FilterCriteria != null && m_model.AllowFilter);
    }
}

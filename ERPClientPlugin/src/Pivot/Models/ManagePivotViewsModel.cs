/*
 * View model for a dialog where saved pivot views are removed and renamed. The constructor calls
 * Clone twice on each incoming configuration: one result becomes the fixed baseline and the other
 * goes into the editable Views. Save only closes the window with a true dialog result. CanSave
 * enables it when Views differs from the baseline and every name is non-blank and unique.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using MelnoTec.Common.WPF.Models;
    using MelnoTec.SME.GUI;

    using DevExpress.Mvvm;
    using DevExpress.Mvvm.DataAnnotations;

    internal class ManagePivotViewsModel : ViewModelBase
    {
        /// <summary>
        /// Baseline for HasChanges. It never changes after construction.
        /// </summary>
        private readonly List<PivotViewConfiguration> m_initialConfigurations = new List<PivotViewConfiguration>();

        public ObservableCollection<PivotViewConfiguration> Views { get; } = new ObservableCollection<PivotViewConfiguration>();

        public ManagePivotViewsModel(IEnumerable<PivotViewConfiguration> configurations)
        {
            foreach (var configuration in configurations)
            {
                this.m_initialConfigurations.Add(configuration.Clone());
                this.Views.Add(configuration.Clone());
            }
        }

        /// <summary>
        /// Resolved from the view model's registered services on every access.
        /// </summary>
        public ISMEHelperService HelperService { get => this.GetService<ISMEHelperService>(); } // #HelperService

        public PivotViewConfiguration SelectedView
        {
            get => GetValue<PivotViewConfiguration>();
            set => SetValue(value);
        }

        [Command]
        public void Remove()
        {
            // The index is read before removal so the selection can move to the view that slides
            // into the same slot.
            var idx = this.Views.IndexOf(this.SelectedView);

            this.Views.Remove(this.SelectedView);

            // Example: removing index 2 of 5 views selects the view that was at index 3. Removing
            // the last of 5 selects the new last view at index 3.
            if (idx >= 0 && idx < this.Views.Count)
            {
                this.SelectedView = this.Views[idx];
            }
            else if (this.Views.Count > 0)
            {
                this.SelectedView = this.Views[this.Views.Count - 1];
            }
        }

        public bool CanRemove()
        {
            return this.SelectedView != null;
        }

        [Command]
        public void Save()
        {
            this.HelperService.CurrentWindow.DialogResult = true;
        }

        public bool CanSave()
        {
            // Save stays disabled while nothing differs from the baseline.
            if (!this.HasChanges())
            {
                return false;
            }

            // Check duplicate names
            if (this.Views.GroupBy(a => a.Name).Count() != this.Views.Count)
            {
                return false;
            }

            // Validate
            if (this.Views.Any(a => string.IsNullOrWhiteSpace(a.Name)))
            {
                return false;
            }

            return true;
        }

        private bool HasChanges()
        {
            if (this.m_initialConfigurations.Count != this.Views.Count)
            {
                return true;
            }

            // Only names are compared, position by position. Example: a baseline of [A, B] against
            // views [A, C] counts as a change. Other property edits are not seen.
            for (var i = 0; i < this.m_initialConfigurations.Count; i++)
            {
                if (this.m_initialConfigurations[i].Name != this.Views[i].Name) {
                    return true;
                }
            }

            return false;
        }
    }
}

/*
 * Carries a set of window options as settable properties: display name and icon, restore id and
 * parameter, a filter string, a state id, flags for loading and saving the layout, prefilter
 * visibility and state, and a callback.
 */
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
    internal class PivotWindowParams
    {
        public string DisplayName { get; set; }
        public string IconName { get; set; }
        public string RestoreId { get; set; }
        public string RestoreParam { get; set; }
        public string Filter { get; set; }
        public string StateId { get; set; }
        public bool LoadLastConfig { get; set; }
        public bool SaveConfig { get; set; }
        public bool? ShowPrefilter { get; set; }
        public Dictionary<string, string> PrefilterState { get; set; }
        public Func<EntityEditModel, Task, WaitWindowStatus, bool> Callback { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone and the original share the same
        /// PrefilterState dictionary and Callback delegate; changing the dictionary's contents
        /// affects both.
        /// </summary>
        public PivotWindowParams Clone()
        {
            return (PivotWindowParams)this.MemberwiseClone();
        }
    }
}

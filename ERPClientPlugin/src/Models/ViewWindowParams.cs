/*
 * Holds the settings for opening an ERP view window as a plain property bag: display name and
 * icon, restore and action identifiers, entity selection and filtering options, prefilter state,
 * and a callback. No logic acts on the values here, and the nullable flags can be left unset.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    using System;
    using System.Collections.Generic;

    using MelnoTec.Common.WPF.Models;
    using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
    using MelnoTec.ERP.Connection;

    internal class ViewWindowParams
    {
        /// <summary>
        /// Starts as true, while every other flag starts false or null.
        /// </summary>
        public bool DoSelection { get; set; } = true;
        public string DisplayName { get; set; }
        public string IconName { get; set; }

        public string RestoreId { get; set; }
        public string RestoreParam { get; set; }

        public string ActionName { get; set; }
        public string ActionParam { get; set; }

        public bool SelectEntities { get; set; }
        public string SelectionFilter { get; set; }
        public bool? ShowFilter { get; set; }
        public string Filter { get; set; }
        public bool? SaveConfig { get; set; }
        public bool? ShowPrefilter { get; set; }
        public Dictionary<string, string> PrefilterState { get; set; }
        /// <summary>
        /// Takes the edit model, a task and the wait-window status, and returns a bool.
        /// </summary>
        public Func<EntityEditModel, System.Threading.Tasks.Task, WaitWindowStatus, bool> Callback { get; set; }
    }
}

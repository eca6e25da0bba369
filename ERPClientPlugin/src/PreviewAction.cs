/*
 * Presents a named action for a preview, tied to the edit model and preview model that created it.
 * The constructor wraps the two supplied delegates so callers pass only the parameter, while the
 * delegates still receive this action as their first argument. GetSeparator builds a bare entry
 * that marks a divider and carries only the model.
 */
using System;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class PreviewAction : IPreviewAction, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal PreviewAction(EntityEditModel model, string type, PreviewModelBase prevModel, string name,
            string displayName, Action<PreviewAction, IPreviewActionParameter> performAction,
            Func<PreviewAction, IPreviewActionParameter, bool> canPerformAction = null)
        {
            Type = type;
            Model = model;
            PrevModel = prevModel;
            InternalName = name;
            DisplayName = displayName;
            // The lambda captures this, so the supplied delegate gets the action instance along
            // with the caller's parameter.
            PerformAction = new Action<IPreviewActionParameter>((p) => { performAction(this, p); });
            // If canPerformAction is omitted, the action always reports it can run:
            // CanPerformAction(p) returns true for any p.
            CanPerformAction = new Func<IPreviewActionParameter, bool>((p) => canPerformAction == null || canPerformAction(this, p));
        }
        private PreviewAction(EntityEditModel model)
        {
            Model = model;
        }


        /// <summary>
        /// A separator sets no Type, names or delegates, so callers must check IsSeparator before
        /// invoking PerformAction or CanPerformAction.
        /// </summary>
        internal static PreviewAction GetSeparator(EntityEditModel model)
        {
            return new PreviewAction(model) { IsSeparator = true };
        }

        internal EntityEditModel Model { get; }
        internal PreviewModelBase PrevModel { get; }
        public string Type { get; private set; }
        public Func<IPreviewActionParameter, bool> CanPerformAction { get; private set; }
        public bool IsSeparator { get; private set; }
        public string DisplayName { get; private set; }
        public string InternalName { get; private set; }
        public Action<IPreviewActionParameter> PerformAction { get; private set; }
    }
}

/*
 * View model for a picker dialog listing users and groups: the given models are wrapped in
 * AuthEntityWrapper for display, and the view fills SelectedObject and SelectedObjects. CloseOk
 * ends the dialog through the hosting window's DialogResult. After a true result, callers read
 * GetSelectedEntities. Without a title, a translated default is used.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using static MelnoTec.Common.tr;
namespace TorroNix.Config {
    internal class AuthEntityPickerModel : ViewModelBase {
        public AuthEntityPickerModel(IEnumerable<AuthEntityModelBase> entities, string title = null) {
            AuthObjects = new ObservableCollection<AuthEntityWrapper>();
            // A null or empty input leaves the list empty and does not fail.
            if (entities?.Any() == true) {
                foreach (var a in entities)
                    AuthObjects.Add(new AuthEntityWrapper(a));
            }
            if (!string.IsNullOrEmpty(title))
                DialogTitle = title;
            else
                DialogTitle = _("Nutzer und/oder Gruppen ausw\u00E4hlen");
        }
        public ISMEHelperService HelperService {
            get {
                return this.GetService<ISMEHelperService>();
            }
        }
        public string DialogTitle {
            get {
                return GetValue<string>(nameof(DialogTitle));
            }
            set {
                SetValue(value, nameof(DialogTitle));
            }
        }
        public ObservableCollection<AuthEntityWrapper> AuthObjects {
            get {
                return GetValue<ObservableCollection<AuthEntityWrapper>>(nameof(AuthObjects));
            }
            set {
                SetValue(value, nameof(AuthObjects));
            }
        }
        public AuthEntityWrapper SelectedObject {
            get {
                return GetValue<AuthEntityWrapper>(nameof(SelectedObject));
            }
            set {
                SetValue(value, nameof(SelectedObject));
            }
        }
        public List<AuthEntityWrapper> SelectedObjects { get; } = new List<AuthEntityWrapper>();
        /// <summary>
        /// The single selection and the multi-selection list are merged, and duplicates are
        /// removed, so an entity selected in both places is returned once.
        /// </summary>
        public IEnumerable<AuthEntityModelBase> GetSelectedEntities() {
            var list = new List<AuthEntityModelBase>();
            if (SelectedObject != null)
                list.Add(SelectedObject.AuthEntity);
            list.AddRange(SelectedObjects?.Select(a => a.AuthEntity));
            return list.Distinct();
        }
        [Command]
        public void CloseOk() {
            // Setting DialogResult to true closes the hosted dialog. CanCloseOk requires
            // SelectedObject, so choices made only through SelectedObjects do not enable OK.
            HelperService.CurrentWindow.DialogResult = true;
        }
        public bool CanCloseOk() {
            return HelperService?.CurrentWindow != null && SelectedObject != null;
        }
    }
}

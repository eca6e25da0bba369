/*
 * Backs a dialog that edits one DMS permission rule held by a parent model. The constructor copies
 * the parent's entity type, its entity or expression, and its Allow, Deny and Inheritable arrays
 * into editable properties and one RuleLine per credential. It also snapshots the rule flags for
 * later comparison. Save writes the edits back to the parent and sets the dialog result; CanSave
 * gates it.
 */
using MelnoTec.DMS.ClientPlugin.Base.Credentials;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Connection = MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models {
    using Connection = MelnoTec.ERP.Connection;
    using w = MelnoTec.DMS.ClientPlugin.ERP.MSG;
    class MgmtEditDMSPermissionConfigModel : ViewModelBase {
        private string m_initial;

        /// <summary>
        /// Edits a DMS permission rule: the kind of entity it applies to, the entity or the expression, and per DMS
        /// permission whether it is allowed, denied and inherited. The entities offered are the given ones (the
        /// application's virtual groups); the rule lines start from the rule's Allow, Deny and Inheritable.
        /// </summary>
        public MgmtEditDMSPermissionConfigModel(DMSPermissionConfigModel parent, CredentialObject[] entities) {
            Parent = parent;
            // Distinct drops repeats, since Enum.GetValues returns one entry per name and two
            // names sharing a value would otherwise show twice.
            Types = Enum.GetValues(typeof(Connection.MgmtDMSConfigEntityType)).Cast<Connection.MgmtDMSConfigEntityType>().Distinct().ToArray();
            Entities = new ObservableCollection<CredentialObject>(entities);
            SelectedType = parent.EntityType;
            // The parent's Entity string is loaded into EntityValue or Expression depending on the
            // type; for any other type neither is set.
            if (IsEntity) {
                EntityValue = parent.Entity;
            } else if (IsExpression) {
                Expression = parent.Entity;
            }
            // Every credential except All gets a row, so All can never be granted or denied
            // through this dialog.
            Rules = Enum.GetValues(typeof(Connection.DMSCredential)).Cast<Connection.DMSCredential>().Distinct()
                .Where(a => a != Connection.DMSCredential.All)
                .Select(a => new RuleLine {
                    Credential = a,
                    Name = a.ToString(),
                    Allow = parent.Allow?.Contains(a) == true,
                    Deny = parent.Deny?.Contains(a) == true,
                    Inheritable = parent.Inheritable?.Contains(a) == true
                }).ToArray();
            // The three flags of every row, formatted and joined in row order, are kept as a
            // string so HasChanges can compare the current flags against the loaded ones.
            m_initial = String.Join(w.tr + 19, Rules.Select(a => String.Format(w.tr + 65, a.Allow, a.Deny, a.Inheritable)));
        }

        public MelnoTec.SME.GUI.ISMEHelperService HelperService { get => GetService<MelnoTec.SME.GUI.ISMEHelperService>(); }

        public DMSPermissionConfigModel Parent { get; }

        public Connection.MgmtDMSConfigEntityType[] Types { get; }

        /// <summary>
        /// Reached through three levels of parents, so it needs the whole parent chain to be set.
        /// </summary>
        public ERPDataInfo DataInfo { get => Parent.Parent.Parent.DataInfo; }

        public Connection.MgmtDMSConfigEntityType SelectedType {
            get { return GetValue<Connection.MgmtDMSConfigEntityType>(w.tr + 71);}
            set {
                if (SetValue(value, w.tr + 71)) {
                    // Two further change notifications fire only when SetValue reports that the
                    // type really changed.
                    RaisePropertiesChanged(w.tr + 48, w.tr + 30);
                }
            }
        }

        /// <summary>
        /// These three types all store their text in Expression rather than EntityValue.
        /// </summary>
        public bool IsExpression { get => SelectedType == Connection.MgmtDMSConfigEntityType.Expression || SelectedType == Connection.MgmtDMSConfigEntityType.TableQuery || SelectedType == Connection.MgmtDMSConfigEntityType.StoredProcedure; }

        public string Expression {
            get => GetValue<string>(w.tr + 112);
            set => SetValue<string>(value, w.tr + 112);
        }

        public bool IsEntity { get => SelectedType == Connection.MgmtDMSConfigEntityType.Entity; }

        public string EntityValue {
            get => GetValue<string>(w.tr + 59);
            set => SetValue<string>(value, w.tr + 59);
        }

        public ObservableCollection<CredentialObject> Entities {
            get => GetValue<ObservableCollection<CredentialObject>>(w.tr + 26);
            set => SetValue<ObservableCollection<CredentialObject>>(value, w.tr + 26);
        }

        public RuleLine[] Rules { get; }

        /// <summary>
        /// The entity text is compared only for the type that uses it, so leftover text in the
        /// unused property does not count as a change.
        /// </summary>
        private bool HasChanges { get => SelectedType != Parent.EntityType || 
                SelectedType == Connection.MgmtDMSConfigEntityType.Entity && EntityValue != Parent.Entity || 
                (SelectedType == Connection.MgmtDMSConfigEntityType.Expression || 
                SelectedType == Connection.MgmtDMSConfigEntityType.TableQuery || 
                SelectedType == Connection.MgmtDMSConfigEntityType.StoredProcedure) && Expression != Parent.Entity ||
                m_initial != String.Join(w.tr + 19, Rules.Select(a => String.Format(w.tr + 65, a.Allow, a.Deny, a.Inheritable))); }

        /// <summary>
        /// One editable row per credential; Credential is a plain field without change
        /// notification, while the other properties notify bindings.
        /// </summary>
        public class RuleLine : ViewModelBase {
            private Connection.DMSCredential m_credential;
            public RuleLine()
            {
            }

            public Connection.DMSCredential Credential { get => m_credential; set => m_credential = value; }

            public string Name { get => GetValue<string>(w.tr + 43); set => SetValue<string>(value, w.tr + 43); }

            public bool Allow { get => GetValue<bool>(w.tr + 78); set => SetValue<bool>(value, w.tr + 78); }

            public bool Deny { get => GetValue<bool>(w.tr + 29); set => SetValue<bool>(value, w.tr + 29); }

            public bool Inheritable { get => GetValue<bool>(w.tr + 77); set => SetValue<bool>(value, w.tr + 77); }
        }

        /// <summary>
        /// With DevExpress's Command attribute, CanSave is picked up by name as this command's
        /// can-execute check.
        /// </summary>
        [Command]
        public void Save() {
            Parent.EntityType = SelectedType;
            if (SelectedType == Connection.MgmtDMSConfigEntityType.Entity) {
                Parent.Entity = EntityValue;
            } else if (SelectedType == Connection.MgmtDMSConfigEntityType.Expression || SelectedType == Connection.MgmtDMSConfigEntityType.TableQuery || SelectedType == Connection.MgmtDMSConfigEntityType.StoredProcedure) {
                Parent.Entity = Expression;
            } else {
                // Types that use neither an entity nor an expression clear the parent's Entity.
                Parent.Entity = null;
            }

            Parent.Allow = Rules.Where(a => a.Allow).Select(a => a.Credential).ToArray();
            Parent.Deny = Rules.Where(a => a.Deny).Select(a => a.Credential).ToArray();
            // Inheritable is saved only for rows that are allowed or denied; a row with only
            // Inheritable checked is dropped.
            Parent.Inheritable = Rules.Where(a => (a.Allow || a.Deny) && a.Inheritable).Select(a => a.Credential).ToArray();
            // Success is reported by setting DialogResult on the window the helper service
            // exposes.
            HelperService.CurrentWindow.DialogResult = true;
        }

        public bool CanSave() {
            if (IsEntity && String.IsNullOrEmpty(EntityValue)) {
                return false;
            }

            if (IsExpression && String.IsNullOrEmpty(Expression)) {
                return false;
            }

            // At least one row must be allowed or denied; a row with both flags set also passes.
            if (Rules.All(a => !a.Allow && !a.Deny)) {
                return false;
            }
            return true;
        }
    }
}

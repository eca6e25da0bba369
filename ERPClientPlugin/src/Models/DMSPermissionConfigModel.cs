/*
 * Holds one permission configuration entry (an entity with allowed, denied and inheritable
 * credentials) in editable form and turns it back into a configuration object. Update loads a
 * stored config and keeps it as the baseline. The setters of the credential arrays compare against
 * that baseline to set change flags, which HasChanges combines with direct comparisons of the
 * other fields. GetConfig builds either a new config or a clone of the baseline marked Modified or
 * unchanged. UpdateGUIElements derives the icon, display text and permission summary, which change
 * only when it runs.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;

using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class DMSPermissionConfigModel : ViewModelBase
    {
        private MgmtDMSPermissionConfig m_config;
        private bool m_changedAllow;
        private bool m_changedDeny;
        private bool m_changedInheritable;

        /// <summary>
        /// With no config the model starts as an unsaved entry with empty credential lists, and
        /// HasChanges reports true.
        /// </summary>
        public DMSPermissionConfigModel(DMSPermissionConfigsModel parent, MgmtDMSPermissionConfig config)
        {
            Parent = parent;
            if (config != null)
            {
                Update(config);
            }
            else
            {
                Allow = new DMSCredential[0];
                Deny = new DMSCredential[0];
                Inheritable = new DMSCredential[0];
            }
        }

        public DMSPermissionConfigsModel Parent { get; }

        public int? Id => m_config?.Id;

        public bool HasChanges
        {
            get
            {
                // An entry with no stored baseline is always treated as changed.
                if (m_config == null)
                    return true;

                if (m_config.EntityType != EntityType)
                    return true;

                if (m_config.Entity != Entity)
                    return true;

                if (m_changedAllow || m_changedDeny || m_changedInheritable)
                    return true;

                if (m_config.ExtendedConfiguration != ExtendedConfiguration)
                    return true;

                return false;
            }
        }

        public void Update(MgmtDMSPermissionConfig config)
        {
            ExtendedConfiguration = config.ExtendedConfiguration;
            // The baseline is stored before the credential arrays are assigned, so their setters
            // compare the new values against this config rather than the previous one.
            m_config = config;
            EntityType = config.EntityType;
            Entity = config.Entity;
            Allow = config.Allow.ToArray();
            Deny = config.Deny.ToArray();
            Inheritable = config.Inheritable.ToArray();
            UpdateGUIElements();
        }

        public MgmtDMSConfigEntityType EntityType
        {
            get => GetValue<MgmtDMSConfigEntityType>();
            set => SetValue(value);
        }

        public string Entity
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string ExtendedConfiguration
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public DMSCredential[] Allow
        {
            get => GetValue<DMSCredential[]>();
            set
            {
                if (SetValue(value))
                    m_changedAllow = !EqualCredentials(m_config?.Allow, value);
            }
        }

        public DMSCredential[] Deny
        {
            get => GetValue<DMSCredential[]>();
            set
            {
                if (SetValue(value))
                    m_changedDeny = !EqualCredentials(m_config?.Deny, value);
            }
        }

        public DMSCredential[] Inheritable
        {
            get => GetValue<DMSCredential[]>();
            set
            {
                if (SetValue(value))
                    m_changedInheritable = !EqualCredentials(m_config?.Inheritable, value);
            }
        }

        public MgmtDMSPermissionConfig GetConfig()
        {
            MgmtDMSPermissionConfig cfg;
            if (m_config == null)
            {
                cfg = new MgmtDMSPermissionConfig
                {
                    State = MgmtChangeState.New,
                };
            }
            else
            {
                // Starts from a clone of the baseline, then overwrites every edited field below.
                cfg = m_config.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);
                cfg.State = HasChanges ? MgmtChangeState.Modified : MgmtChangeState.None;
            }
            cfg.EntityType = EntityType;
            cfg.Entity = Entity;
            cfg.Allow = Allow;
            cfg.Deny = Deny;
            cfg.Inheritable = Inheritable;
            cfg.ExtendedConfiguration = ExtendedConfiguration;
            return cfg;
        }

        private bool EqualCredentials(DMSCredential[] a, DMSCredential[] b)
        {
            // Either side being null counts as different, so a model without a baseline always
            // flags its arrays as changed.
            if (a == null || b == null)
                return false;

            if (a.Length != b.Length)
                return false;
 
            // Sorting before joining makes the comparison order-insensitive: {A, B} and {B, A}
            // both give "A_B". Duplicates still count, so {A, A} and {A, B} differ.
            var strA = String.Join("_", a.OrderBy(d => d));
            var strB = String.Join("_", b.OrderBy(d => d));

            return strA == strB;
        }

        public string EntityIcon
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string EntityValue
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public Tuple<bool, string>[] Permissions
        {
            get => GetValue<Tuple<bool, string>[]>();
            set => SetValue(value);
        }

        public void UpdateGUIElements()
        {
            if (EntityType == MgmtDMSConfigEntityType.Credential)
            {
                if (String.IsNullOrEmpty(Entity))
                {
                    EntityIcon = "appbar_list"; // all
                    EntityValue = null;
                }
                else
                {
                    // Looks the entity id up among the credential objects fetched for this
                    // application.
                    var credObject = Parent.Parent.ElementCache.Addon.GetCredObjects($"CK.DMS.ERP.App Id {Parent.Parent.Parent.App.Id}").FirstOrDefault(c => c.Id == Entity);

                    if (credObject == null)
                    {
                        // Try non-CK.DMS.ERP credentials (i.e. virtual groups)
                        var app = Parent.Parent.Parent.ElementCache.GetMgmtApplications(Parent.Parent.Parent.App.Id).First();
                        // First() needs a management application with this id to exist. The
                        // virtual group whose EntityId matches is then wrapped as a credential
                        // object.
                        var group = app.VirtualGroups.FirstOrDefault(v => v.EntityId == Entity);
                        if (group != null)
                        {
                            credObject = new MgmtVirtualGroupCredentialObjectWrapper(app, group);
                            Parent.Parent.ElementCache.Addon.ResetCredObjects();
                        }
                    }

                    if (credObject != null)
                    {
                        // A type outside these four cases leaves EntityIcon at its previous value.
                        switch (credObject.Type)
                        {
                            case CredentialObjectType.Role:
                                EntityIcon = "User_Position";
                                break;

                            case CredentialObjectType.Group:
                                EntityIcon = "Windows_User_Group";
                                break;

                            case CredentialObjectType.User:
                                EntityIcon = "Office2013_User";
                                break;

                            case CredentialObjectType.VirtualGroup:
                                EntityIcon = "Users_Group_Add_Outline";
                                break;
                        }
                        EntityValue = credObject.Name;
                    }
                    else
                    {
                        // Ids that cannot be resolved still render, with the raw id shown in the
                        // placeholder text.
                        EntityIcon = "User_Position";
                        EntityValue = $"[Unknown (<{Entity}>)]";
                    }
                }
            }
            else if (EntityType == MgmtDMSConfigEntityType.FolderExpression || EntityType == MgmtDMSConfigEntityType.FileExpression || EntityType == MgmtDMSConfigEntityType.DocumentTypeExpression)
            {
                EntityIcon = "fx";
                // Expression entities are shown as text converted by Helper.ConvertExpression with
                // the parent's data info.
                EntityValue = Helper.ConvertExpression(Entity, Parent.Parent.DataInfo, false, null);
            }
            else
            {
                EntityIcon = null;
                EntityValue = null;
            }

            // Builds at most two summary rows: one tagged true listing allowed credential names
            // and one tagged false listing denied ones. Inheritable credentials are not
            // summarized, and empty lists add no row. Example: Allow {a, b} with an empty Deny
            // gives a single (true, "a, b") row.
            var list = new List<Tuple<bool, string>>();
            if (Allow.Any())
            {
                list.Add(new Tuple<bool, string>(true, String.Join(", ", Allow.Select(c => GetCredName(c)))));
            }
            if (Deny.Any())
            {
                list.Add(new Tuple<bool, string>(false, String.Join(", ", Deny.Select(c => GetCredName(c)))));
            }
            Permissions = list.ToArray();
        }

        private string GetCredName(DMSCredential credential)
        {
            // Names come from the file or folder table depending on the parent's ForFiles flag. A
            // credential missing from the table yields a default pair with a null Value, so the
            // value formatted with "X" is shown instead.
            if (Parent.ForFiles)
                return CredHelper.FileCredentials.FirstOrDefault(kvp => kvp.Key == credential).Value ?? credential.ToString("X");
            else
                return CredHelper.FolderCredentials.FirstOrDefault(kvp => kvp.Key == credential).Value ?? credential.ToString("X");
        }
    }
}

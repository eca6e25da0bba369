/*
 * View model for editing the Outlook and Office action links of one view. The configuration
 * strings are parsed into links, links with too-high versions are held back unseen, and each
 * visible link is initialized against the actions and fields computed from the view. GetConfig
 * rebuilds both configurations from the edited links plus the held-back ones. HasChanges compares
 * that result's serialized form with a snapshot taken at load, and the commands add links or
 * delete the selected one.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    internal class OfficeConfigurationModel : ViewModelBase
    {
        private string m_InitialString;
        private bool m_allowReferencesFields;

        /// <summary>
        /// All edit, create and custom actions of the view; Outlook links choose among these.
        /// </summary>
        private IList<OfficeActionDescription> m_actions;
        /// <summary>
        /// Only the actions that have at least one attachment field; Office links choose among
        /// these.
        /// </summary>
        private IList<OfficeActionDescription> m_officeActions;
        private IEnumerable<OfficeField> m_mailFields;
        private IEnumerable<OfficeField> m_docFields;

        /// <summary>
        /// The chained constructor runs first, so m_allowReferencesFields and the field lists are
        /// set before the actions are computed here. The initial snapshot is also taken there,
        /// before the links are initialized in this body.
        /// </summary>
        public OfficeConfigurationModel(MgmtCache elementCache, MgmtView view, string outlookConfiguration, string officeConfiguration) : this(outlookConfiguration, officeConfiguration, elementCache.DMSConnection)
        {
            m_actions = OfficeActionDescription.GetViewActions(elementCache, view, m_allowReferencesFields);
            m_officeActions = m_actions.Where(a => a.MailFields.Any(b => b.FieldType == ERPDataType.Attachment)).ToList();
            // Links loaded from configuration are initialized with false, while AddOutlookAction
            // and AddOfficeAction pass true for new links.
            foreach (IERPOfficeActionLinkModel link in Links)
            {
                if (link is ERPOfficeActionLinkModel)
                {
                    ((ERPOfficeActionLinkModel)link).Init(m_officeActions, m_docFields, false);
                }
                else if (link is ERPOutlookActionLinkModel)
                {
                    ((ERPOutlookActionLinkModel)link).Init(m_actions, m_mailFields, false);
                }
            }

            if (Links.Count > 0)
            {
                SelectedLink = Links[0];
            }
        }

        public ObservableCollection<IERPOfficeActionLinkModel> Links { get; private set; } = new ObservableCollection<IERPOfficeActionLinkModel>();

        /// <summary>
        /// Links with a version above the current one are kept here instead of in Links. They are
        /// neither shown nor edited, but GetConfig writes them back.
        /// </summary>
        private List<IERPOfficeActionLinkModel> m_InvalidLinks = new List<IERPOfficeActionLinkModel>();

        /// <summary>
        /// Either configuration string may be empty or fail to parse. A parse failure is logged,
        /// and that configuration then contributes no links. Outlook links are added before Office
        /// links.
        /// </summary>
        public OfficeConfigurationModel(string outlookConfiguration, string officeConfiguration, MelveVoConnection connection)
        {
            m_allowReferencesFields = !connection.Configuration.Infos.Contains(DMSConnection.NO_OUTLOOK_REFERENCE_FIELDS_FOR_ACTIONS);
            m_mailFields = OfficeField.GetMailFieldList(GetMailFieldListVersion(connection));
            m_docFields = OfficeField.GetDocumentFieldList(GetDocumentFieldListVersion(connection));
            if (!string.IsNullOrEmpty(outlookConfiguration))
            {
                try
                {
                    OutlookConfig outlookConfig = JsonConvert.DeserializeObject<OutlookConfig>(outlookConfiguration);
                    if (outlookConfig != null)
                    {
                        foreach (ERPOutlookActionLinkModel erpOutlookActionLinkModel in outlookConfig.ValidActions)
                        {
                            Links.Add(erpOutlookActionLinkModel);
                        }
                        foreach (ERPOutlookActionLinkModel invalidLink in outlookConfig.InValidActions)
                        {
                            m_InvalidLinks.Add(invalidLink);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }

            if (!string.IsNullOrEmpty(officeConfiguration))
            {
                try
                {
                    OfficeConfig officeConfig = JsonConvert.DeserializeObject<OfficeConfig>(officeConfiguration);
                    if (officeConfig != null)
                    {
                        foreach (ERPOfficeActionLinkModel erpOfficeActionLinkModel in officeConfig.ValidActions)
                        {
                            Links.Add(erpOfficeActionLinkModel);
                        }
                        foreach (ERPOfficeActionLinkModel invalidLink in officeConfig.InValidActions)
                        {
                            m_InvalidLinks.Add(invalidLink);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }

            // Snapshot for HasChanges, built with updateVersion false so that the loaded versions
            // stay as they are.
            m_InitialString = JsonConvert.SerializeObject(GetConfig(false), Formatting.Indented);

        }


        public IERPOfficeActionLinkModel SelectedLink
        {
            get
            {
                return GetValue<IERPOfficeActionLinkModel>();
            }
            set
            {
                if (SetValue<IERPOfficeActionLinkModel>(value))
                {
                    // OutlookLink and OfficeLink are casts of SelectedLink, so both change with
                    // it, and at most one of them is non-null.
                    RaisePropertiesChanged(nameof(OutlookLink), nameof(OfficeLink));
                }
            }
        }

        public ERPOutlookActionLinkModel OutlookLink
        {
            get
            {
                return SelectedLink as ERPOutlookActionLinkModel;
            }
        }

        public ERPOfficeActionLinkModel OfficeLink
        {
            get
            {
                return SelectedLink as ERPOfficeActionLinkModel;
            }
        }

        /// <summary>
        /// With updateVersion true, each visible link gets version 0 when reference fields are
        /// disabled for the connection, and otherwise its type's current version. SaveFields is
        /// called on every visible link before the arrays are built. Held-back links follow the
        /// visible ones, are sorted into Outlook or Office by type, and keep their versions.
        /// </summary>
        internal OfficeConfiguration GetConfig(bool updateVersion)
        {
            OfficeConfiguration officeConfiguration = new OfficeConfiguration();
            foreach (IERPOfficeActionLinkModel link in Links)
            {
                if (updateVersion)
                {
                    if (!m_allowReferencesFields)
                    {
                        link.Version = 0;
                    }
                    else if (link is ERPOutlookActionLinkModel)
                    {
                        link.Version = ERPOutlookActionLinkModel.CurrentVersion;
                    }
                    else
                    {
                        link.Version = ERPOfficeActionLinkModel.CurrentVersion;
                    }
                }
                link.SaveFields();
            }
            officeConfiguration.Outlook = new OutlookConfig();
            officeConfiguration.Outlook.Actions = Links.Concat(m_InvalidLinks).OfType<ERPOutlookActionLinkModel>().ToArray();
            officeConfiguration.Office = new OfficeConfig();
            officeConfiguration.Office.Actions = Links.Concat(m_InvalidLinks).OfType<ERPOfficeActionLinkModel>().ToArray();
            return officeConfiguration;
        }

        internal bool HasChanges
        {
            get
            {
                // Any difference in the indented JSON, including a change in link order, counts as
                // a change.
                return String.Compare(JsonConvert.SerializeObject(GetConfig(false), Formatting.Indented), m_InitialString) != 0;
            }
        }

        internal bool HasError
        {
            get
            {
                return Links.Any(a => a.HasError);
            }
        }

        [Command]
        public void AddOutlookAction()
        {
            ERPOutlookActionLinkModel prop = new ERPOutlookActionLinkModel();
            prop.Init(m_actions, m_mailFields, true);
            prop.Name = tr._("NewAction");
            Links.Add(prop);
            SelectedLink = prop;
        }

        [Command]
        public void AddOfficeAction()
        {
            ERPOfficeActionLinkModel prop = new ERPOfficeActionLinkModel();
            prop.Init(m_officeActions, m_docFields, true);
            prop.Name = tr._("NewAction");
            Links.Add(prop);
            SelectedLink = prop;
        }

        /// <summary>
        /// Under the DevExpress command convention this is the can-execute check for
        /// AddOfficeAction. The command is disabled when the view has no action with an attachment
        /// field.
        /// </summary>
        public bool CanAddOfficeAction()
        {
            return m_officeActions.Any();
        }

        [Command]
        public void DeleteAction()
        {
            Links.Remove(SelectedLink);
        }

        /// <summary>
        /// Can-execute check for DeleteAction, so Remove is only reached with a selected link.
        /// </summary>
        public bool CanDeleteAction()
        {
            return SelectedLink != null;
        }

        /// <summary>
        /// Picks the highest mail field list version the connection does not opt out of: 2 unless
        /// NO_MAILFIELDLIST_V2 is listed, else 1 unless NO_MAILFIELDLIST_V1 is listed, else 0.
        /// </summary>
        private static int GetMailFieldListVersion(MelveVoConnection connection)
        {
            int version = 0;
            if (!connection.Configuration.Infos.Contains(DMSConnection.NO_MAILFIELDLIST_V2))
            {
                version = 2;
            }
            else if (!connection.Configuration.Infos.Contains(DMSConnection.NO_MAILFIELDLIST_V1))
            {
                version = 1;
            }
            return version;
        }
        /// <summary>
        /// Returns 1 for every connection.
        /// </summary>
        private static int GetDocumentFieldListVersion(MelveVoConnection connection)
        {
            return 1;
        }
    }
}

/*
 * Dialog for adding a parameter to a configuration group: the user enters a display name and picks
 * a type from a fixed list. The dialog binds to itself. OK stays disabled until the existing
 * configuration accepts the entered name for the given group. DisplayName and ParameterType are
 * plain properties without change notification that hold what the bindings write.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration;
using MelnoTec.ERP.Configuration;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Configuration {
    /// <summary>
    /// Interaction logic for CreateNewParameter.xaml
    /// </summary>
    internal partial class CreateNewParameter
    {
        AppConfigurationTemplateModel m_existingConfig;
        ApplicationConfigParameterGroup m_group;
        string m_displayName;
        /// <summary>
        /// Shared by all instances and built on the first read of ParameterTypes, so the translated
        /// names keep the language that was active at that moment.
        /// </summary>
        static ParameterTypeWrapper[] m_parameterTypes;
        ERPConfigurationItemType m_parameterType;

        public CreateNewParameter(AppConfigurationTemplateModel existingConfig, ApplicationConfigParameterGroup group)
        {
            m_group = group;
            m_existingConfig = existingConfig;

            InitializeComponent();

            this.DataContext = this;
            // Keyboard focus is moved on Loaded, when nameInput is part of the shown window and
            // can take it.
            this.Loaded += (s, e) =>
            {
                Keyboard.Focus(this.nameInput);
            };
        }

        public string DisplayName
        {
            get => m_displayName;
            set => m_displayName = value;
        }

        /// <summary>
        /// Each entry pairs a configuration item type with its translated label; SubItem is offered
        /// as a group.
        /// </summary>
        public IEnumerable<ParameterTypeWrapper> ParameterTypes => m_parameterTypes ?? (m_parameterTypes = new List<ParameterTypeWrapper>
        {
            new ParameterTypeWrapper{ ParameterType = ERPConfigurationItemType.SubItem, DisplayName = tr._("Group") },
            new ParameterTypeWrapper{ ParameterType = ERPConfigurationItemType.String, DisplayName = tr._("String") },
            new ParameterTypeWrapper{ ParameterType = ERPConfigurationItemType.Bool, DisplayName = tr._("Bool") },
            new ParameterTypeWrapper{ ParameterType = ERPConfigurationItemType.Int, DisplayName = tr._("Integer") },
            new ParameterTypeWrapper{ ParameterType = ERPConfigurationItemType.Double, DisplayName = tr._("Double") },
            new ParameterTypeWrapper{ ParameterType = ERPConfigurationItemType.Date, DisplayName = tr._("Date") },
            new ParameterTypeWrapper{ ParameterType = ERPConfigurationItemType.Time, DisplayName = tr._("Time") },
            new ParameterTypeWrapper{ ParameterType = ERPConfigurationItemType.DateTime, DisplayName = tr._("Date and time") },
            new ParameterTypeWrapper{ ParameterType = ERPConfigurationItemType.MailProfile, DisplayName = tr._("E-Mail profile") },
        }.ToArray());

        public ERPConfigurationItemType ParameterType
        {
            get => m_parameterType;
            set => m_parameterType = value;
        }

        void OkCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        void OkCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Evaluated whenever the command system requeries; CheckNewParameterName alone decides
            // which names are valid for m_group.
            e.CanExecute = m_existingConfig.CheckNewParameterName(m_group, DisplayName);
        }
    }
}

/*
 * Presents one named permission of a credential rule as a pair of bindable allow and deny flags.
 * The flags read and write the rule's Allowed and Denied name sets, keyed by Info.Name. When
 * WithInheritance is on, names in the rule's inherited sets also count as set and lock the
 * matching flag. Changes to editability, inheritance or the rule raise PropertyChanged so bound
 * controls re-read the flags and their enabled state.
 */
using MelnoTec.ERP.Connection;
using System;
using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    public class CredRuleLine : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null means no rule is bound: both flags read false and both are disabled.
        /// </summary>
        private ERPCredRule m_rule;
        private bool m_withInheritance;

        public CredPermissionInfo Info { get; set; }

        private bool m_IsEditable;

        public bool IsEditable
        {
            get => m_IsEditable;
            set
            {
                m_IsEditable = value;

                OnPropertyChanged(nameof(Allowed));
                OnPropertyChanged(nameof(Denied));
                OnPropertyChanged(nameof(AllowEnabled));
                OnPropertyChanged(nameof(DenyEnabled));
            }
        }

        public bool WithInheritance
        {
            get => m_withInheritance;
            set
            {
                m_withInheritance = value;

                // Inheritance changes what the Allowed and Denied getters return, not just whether
                // they are enabled, so all four are refreshed.
                OnPropertyChanged(nameof(Allowed));
                OnPropertyChanged(nameof(Denied));
                OnPropertyChanged(nameof(AllowEnabled));
                OnPropertyChanged(nameof(DenyEnabled));
            }
        }

        public ERPCredRule Rule
        {
            get => m_rule;
            set
            {
                m_rule = value;
                // A null property name tells listeners that every property may have changed.
                OnPropertyChanged(null);
            }
        }

        public bool Allowed
        {
            // Example: with WithInheritance true and Info.Name only in InheritedAllowed, this
            // returns true while AllowEnabled is false.
            get => m_rule == null ? false : m_rule.Allowed.Contains(Info.Name) || (WithInheritance && m_rule.InheritedAllowed.Contains(Info.Name));
            set
            {
                if (m_rule != null && AllowEnabled)
                {
                    if (value)
                    {
                        m_rule.Allowed.Add(Info.Name);
                        // Allowing a name removes it from the explicit deny set, so these setters
                        // never leave a name explicitly both allowed and denied.
                        m_rule.Denied.Remove(Info.Name);
                    }
                    else
                        m_rule.Allowed.Remove(Info.Name);

                    m_rule.RaisePropertyChanged();
                }

                // Raised even when the guard skipped the change, so a control that was toggled
                // re-reads the unchanged value.
                OnPropertyChanged(nameof(Allowed));
                OnPropertyChanged(nameof(Denied));
            }
        }

        public bool Denied
        {
            get => m_rule == null ? false : m_rule.Denied.Contains(Info.Name) || (WithInheritance && m_rule.InheritedDenied.Contains(Info.Name));
            set
            {
                if (m_rule != null && DenyEnabled)
                {
                    if (value)
                    {
                        m_rule.Denied.Add(Info.Name);
                        m_rule.Allowed.Remove(Info.Name);
                    }
                    else
                        m_rule.Denied.Remove(Info.Name);

                    m_rule.RaisePropertyChanged();
                }

                OnPropertyChanged(nameof(Allowed));
                OnPropertyChanged(nameof(Denied));
            }
        }

        /// <summary>
        /// Disabled while the name is inherited as denied, because removing the explicit entry
        /// would not change what the Denied getter reports.
        /// </summary>
        public bool DenyEnabled => m_rule != null && IsEditable && (!WithInheritance || !m_rule.InheritedDenied.Contains(Info.Name));

        public bool AllowEnabled => m_rule != null && IsEditable && (!WithInheritance || !m_rule.InheritedAllowed.Contains(Info.Name));

        public void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}

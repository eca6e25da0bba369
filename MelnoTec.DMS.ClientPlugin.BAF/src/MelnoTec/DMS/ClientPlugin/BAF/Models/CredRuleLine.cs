/*
 * Binds one permission, Info.Name, of the assigned BAFCredRule to an allow flag and a deny flag
 * for the view. The getters combine the rule's own rights with its inherited ones while
 * WithInheritance is set. The setters change only the own sets and keep allow and deny exclusive.
 * The enabled flags block editing a right that comes from inheritance.
 */
using MelnoTec.BAF.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.BAF.Models
{
    public class CredRuleLine : System.ComponentModel.INotifyPropertyChanged
    {
		BAFCredRule m_rule;
		bool m_withInheritance;
		bool m_IsEditable;


		public CredRuleLine()
		{
		}

		public CredPermissionInfo Info { get; set; }


		public bool IsEditable
		{
			get { return m_IsEditable; }
			set
            {
                m_IsEditable = value;
				OnPropertyChanged("Allowed");
				OnPropertyChanged("Denied");
				OnPropertyChanged("AllowEnabled");
				OnPropertyChanged("DenyEnabled");
            }
		}
		public bool WithInheritance
		{
			get { return m_withInheritance; }
			set
            {
                m_withInheritance = value;
				OnPropertyChanged("Allowed");
				OnPropertyChanged("Denied");
				OnPropertyChanged("AllowEnabled");
				OnPropertyChanged("DenyEnabled");
            }
		}

        public BAFCredRule Rule
        {
            get { return m_rule; }
            // A null property name tells listeners that every property may have changed.
            set { m_rule = value; OnPropertyChanged(null); }
        }
		public bool Allowed
		{
			get
            {
                if (m_rule == null) return false;
                return m_rule.Allowed.Contains(Info.Name) || (WithInheritance && m_rule.InheritedAllowed.Contains(Info.Name));
            }
			// Setting true also removes the name from Denied, and setting false removes only the
			// own entry, so an inherited allow still reads as true. Both notifications fire even
			// when the edit was blocked, so a bound checkbox falls back to the real value.
			set
			{
                if (m_rule != null && AllowEnabled)
                {
                    if (value)
                    {
						m_rule.Allowed.Add(Info.Name);
						m_rule.Denied.Remove(Info.Name);
                    }
                    else
                    {
						m_rule.Allowed.Remove(Info.Name);
                    }
                }
				OnPropertyChanged("Allowed");
				OnPropertyChanged("Denied");
			}
		}

		public bool Denied
		{
			get
			{
                if (m_rule == null) return false;
                return m_rule.Denied.Contains(Info.Name) || (WithInheritance &&  m_rule.InheritedDenied.Contains(Info.Name));
		    }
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
                    {
						m_rule.Denied.Remove(Info.Name);
                 	}
                }
				OnPropertyChanged("Allowed");
				OnPropertyChanged("Denied");
            }
		}

		public bool DenyEnabled
		{
			// Disabled only when the deny is inherited and inheritance is shown; the own Denied
			// set does not affect this flag.
			get { return m_rule != null && IsEditable && (!WithInheritance || !m_rule.InheritedDenied.Contains(Info.Name)); }
		}
		public bool AllowEnabled
		{
			get { return m_rule != null && IsEditable && (!WithInheritance || !m_rule.InheritedAllowed.Contains(Info.Name)); }
		}


		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
            }
        }
    }
}

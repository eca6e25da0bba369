/*
 * Editable copy of an archive timespan. It remembers the loaded values and the entry's starting
 * index in a shared list, so it can report whether the entry was edited or moved. Edited values
 * are read back through TimeSpan as a new object.
 */
using MelnoTec.DMS.PAC;
using DevExpress.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
    public class ArchiveTimeSpan : ViewModelBase
    {
        private int m_initialPosition;
        private PacArchiveTimespan m_TimeSpan;
        private IList<ArchiveTimeSpan> m_All;

        internal ArchiveTimeSpan(IList<ArchiveTimeSpan> others, PacArchiveTimespan pacArchiveTimespan, int initialPosition)
        {
            m_initialPosition = initialPosition;
            m_TimeSpan = pacArchiveTimespan;
            // The shared list is held as a reference, not a copy, so later reordering of that list
            // affects HasChanges.
            m_All = others;

            this.Years = m_TimeSpan.Years;
            this.Months = m_TimeSpan.Months;
            this.Days = m_TimeSpan.Days;
            this.Name = m_TimeSpan.Name;
        }

        internal PacArchiveTimespan TimeSpan
        {
            get
            {
                // A new object is built from the edited values on each read. m_TimeSpan keeps the
                // loaded values so HasChanges can compare against them.
                return new PacArchiveTimespan()
                {
                    Name = this.Name,
                    Days = this.Days,
                    Months = this.Months,
                    Years = this.Years
                };
            }
        }

        public int Days { get { return GetValue<int>(); } set { SetValue(value); } }
        public int Months { get { return GetValue<int>(); } set { SetValue(value); } }
        public int Years { get { return GetValue<int>(); } set { SetValue(value); } }
        public string Name { get { return GetValue<string>(); } set { SetValue(value); } }

        internal bool HasChanges
        {
            get
            {
                if (m_TimeSpan.Years != this.Years || m_TimeSpan.Months != this.Months || m_TimeSpan.Days != this.Days || m_TimeSpan.Name != this.Name)
                    return true;
                // A moved entry counts as changed even if its values are the same, for example one
                // created at index 0 that is now at index 2. If the entry was removed, IndexOf
                // returns -1, which also counts as a change.
                if (m_initialPosition != m_All.IndexOf(this))
                    return true;
                return false;
            }
        }
    }
}

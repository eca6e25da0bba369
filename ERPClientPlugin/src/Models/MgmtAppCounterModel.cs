/*
 * View model for one number counter. It keeps a private copy of the counter, exposes display name,
 * mask, start value and next value as bindable edits, and derives HasChanges and State by
 * comparing the edits with that copy. GetCurrentCounter builds the object to save, UpdateCounter
 * refreshes the copy from newer data or drops it when name or application differ, and
 * MarkForDeletion flips the copy's state. CompareTo sorts global counters before application
 * counters, then by display name or internal name. A dropped copy is null, and several members
 * check for that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{ 
    internal class MgmtAppCounterModel : ViewModelBase, IComparable
    {
        MgmtCounter m_counter;
        MgmtAppCountersModel m_parent;

        public MgmtAppCounterModel(MgmtAppCountersModel parent, MgmtCounter counter)
        {
            m_parent = parent;
            // GetCounterCopy reads the source's members directly, so the counter passed in must
            // not be null; m_counter becomes null only through UpdateCounter.
            m_counter = GetCounterCopy(counter);
            CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);

            if (m_counter != null)
            {
                DisplayName = m_counter.DisplayName;
                Mask = m_counter.Mask;
                StartValue = m_counter.StartValue;
                NextValue = m_counter.NextValue;
            }
        }

        public DelegateCommand CopyInternalNameCommand
        {
            get => GetValue<DelegateCommand>();
            private set => SetValue(value);
        }
        public string DisplayName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public long? NextValue
        {
            get => GetValue<long?>();
            set => SetValue(value);
        }
        public string Mask
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public long StartValue
        {
            get => GetValue<long>();
            set => SetValue(value);
        }

        public string UniqueName => m_counter?.Name;
        /// <summary>
        /// New wins over Deleted: a New or unnamed counter stays New even after MarkForDeletion.
        /// Changed covers both a stored Changed state and local edits; a dropped counter reports
        /// Unmodified.
        /// </summary>
        public MgmtChangeState State
        {
            get
            {
                if (m_counter == null)
                {
                    return MgmtChangeState.Unmodified;
                }

                if (m_counter.State == MgmtChangeState.New || string.IsNullOrEmpty(m_counter.Name))
                {
                    return MgmtChangeState.New;
                }
                else if (m_counter.State == MgmtChangeState.Deleted)
                {
                    return MgmtChangeState.Deleted;
                }
                else if (m_counter.State == MgmtChangeState.Changed || HasChanges)
                {
                    return MgmtChangeState.Changed;
                }
                else
                {
                    return MgmtChangeState.Unmodified;
                }
            }
        }
        /// <summary>
        /// True only when a counter is present and has no ApplicationId; a dropped counter is not
        /// global.
        /// </summary>
        public bool IsGlobal => m_counter?.ApplicationId.HasValue == false;
        /// <summary>
        /// Requires a counter to be present.
        /// </summary>
        public bool IsReadOnly => m_counter.IsReadOnly;

        public bool HasChanges
        {
            get
            {
                // A dropped or New counter always counts as changed; otherwise the four edits are
                // compared with the copy.
                if (m_counter == null)
                {
                    return true;
                }
                if (m_counter.State == MgmtChangeState.New)
                {
                    return true;
                }
                // A null edited value is unchanged when the stored value is null too.
                if (!string.Equals(DisplayName, m_counter.DisplayName))
                {
                    return true;
                }
                if (!string.Equals(Mask, m_counter.Mask))
                {
                    return true;
                }
                if (StartValue != m_counter.StartValue)
                {
                    return true;
                }
                if (NextValue != m_counter.NextValue)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Only changes the copy's state; the edits stay, and State then reports Deleted unless the
        /// counter is New or unnamed.
        /// </summary>
        public void MarkForDeletion()
        {
            if (m_counter != null)
            {
                m_counter.State = MgmtChangeState.Deleted;
            }
        }

        
        /// <summary>
        /// Without changes the result is a plain copy with the stored state. With changes the edits
        /// and the derived State are copied, and NextValue is sent only when it differs from the
        /// stored one or the counter is New, otherwise null. Example: stored 100 and edited 100
        /// with only the mask changed gives NextValue null; edited 150 gives 150; a stored null
        /// always sends the edited value.
        /// </summary>
        public MgmtCounter GetCurrentCounter()
        {
            if (m_counter == null)
            {
                return null;
            }

            var result = GetCounterCopy(m_counter);
            if (!HasChanges)
            {
                return result;
            }
            result.DisplayName = DisplayName;
            result.Mask = Mask;
            result.State = State;
            result.StartValue = StartValue;
            result.NextValue = result.NextValue?.Equals(NextValue) != true || State == MgmtChangeState.New ? 
                NextValue : null;
            return result;
        }

        /// <summary>
        /// Discards all edits by reading the copy back; requires a counter to be present.
        /// </summary>
        public void Reset()
        {
            DisplayName = m_counter.DisplayName;
            Mask = m_counter.Mask;
            StartValue = m_counter.StartValue;
            NextValue = m_counter.NextValue;
        }

        public void UpdateCounter(MgmtCounter src)
        {
            // Any source with another name or another ApplicationId drops the counter. A global
            // counter is refreshed by a source that is global too.
            if (src == null || src.Name != m_counter?.Name ||
                src.ApplicationId != m_counter?.ApplicationId)
            {
                m_counter = null;
                return;
            }

            m_counter = GetCounterCopy(src);
            if (m_counter != null)
            {
                DisplayName = m_counter.DisplayName;
                Mask = m_counter.Mask;
                StartValue = m_counter.StartValue;
                NextValue = m_counter.NextValue;
            }
        }
        public void UpdateCounter(IEnumerable<MgmtCounter> src)
        {
            // Matches by name only; no match drops the counter, SingleOrDefault throws when the
            // name occurs more than once, and a match from another application is dropped by the
            // overload it calls.
            MgmtCounter counter = src.Where(cc => cc.Name?.Equals(m_counter.Name) ?? false).SingleOrDefault();
            UpdateCounter(counter);
        }

        private MgmtCounter GetCounterCopy(MgmtCounter src)
        {
            return new MgmtCounter()
            {
                DisplayName = src.DisplayName,
                Mask = src.Mask,
                Name = src.Name,
                StartValue = src.StartValue,
                State = src.State,
                NextValue = src.NextValue,
                Timestamp = src.Timestamp,
                ApplicationId = src.ApplicationId,
                IsReadOnly = src.IsReadOnly,
            };
        }

        /// <summary>
        /// Clipboard failures are logged and swallowed.
        /// </summary>
        private void DoCopyInternalName()
        {
            try
            {
                Clipboard.SetText(m_counter?.Name);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
        private bool CanCopyInternalName()
        {
            return m_counter != null && !string.IsNullOrWhiteSpace(m_counter.Name);
        }

        
        /// <summary>
        /// Order: null sorts first; a model without a counter sorts before one with a counter;
        /// global before application counters; then the display names with the culture-aware string
        /// comparison when both are non-blank, else the internal names. Example: a global Invoices
        /// sorts before an application Alpha despite the names. With neither pair usable it returns
        /// 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            MgmtAppCounterModel other = obj as MgmtAppCounterModel;
            if (other == null)
            {
                throw new ArgumentException(tr._("Object is not a MgmtAppCounterModel but a {0}", obj.GetType()));
            }

            if (m_counter == null)
            {
                return -1;
            }
            if (other.m_counter == null)
            {
                return 1;
            }

            if (IsGlobal ^ other.IsGlobal)
            {
                return IsGlobal ? -1 : 1;
            }

            if (!string.IsNullOrWhiteSpace(DisplayName) && !string.IsNullOrWhiteSpace(other.DisplayName))
            {
                // Both the check and the comparison use the edited DisplayName.
                return DisplayName.CompareTo(other.DisplayName);
            }
            else if (!string.IsNullOrWhiteSpace(m_counter.Name) && !string.IsNullOrWhiteSpace(other.UniqueName))
            {
                return m_counter.Name.CompareTo(other.UniqueName);
            }
            else
            {
                return 1;
            }
        }
    }
}

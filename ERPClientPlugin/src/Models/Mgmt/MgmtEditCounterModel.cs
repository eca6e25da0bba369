/*
 * View model for a dialog that creates or edits a counter made of a display name, mask, start
 * value and next value. One constructor wraps an existing counter, and the other builds a new
 * counter for an application id with start and next set to 1. Both call Init, which sets the mode
 * and the create command and then copies the counter's values into bindable properties. The create
 * command only closes the window with a true result. The caller then calls GetCounter for a copy
 * holding the edited values and the Added or Modified state.
 */
using System;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    class MgmtEditCounterModel : ViewModelBase
    {
        private MgmtCounter m_counter;
        private bool m_isCreate;
        private bool m_restrictedEdit;
        private MgmtCache m_elementCache;

        public MgmtEditCounterModel(MgmtCounter counter, MgmtCache elementCache, bool isReadOnly = false)
        {
            m_elementCache = elementCache;
            m_counter = counter;
            // This flag is only exposed through IsImported; nothing else in this class reads it.
            m_restrictedEdit = isReadOnly;
            Init(false);
        }

        public MgmtEditCounterModel(int appId, MgmtCache elementCache, bool isReadOnly = false)
        {
            m_elementCache = elementCache;
            m_restrictedEdit = isReadOnly;
            m_counter = new MgmtCounter()
            {
                ApplicationId = appId,
                StartValue = 1,
                NextValue = 1
            };

            Init(true);
        }

        private void Init(bool isCreate)
        {
            m_isCreate = isCreate;
            CreateCommand = new DelegateCommand(DoCreate, CanCreate);
            // Reload runs after CreateCommand exists, so the bound properties start out matching
            // the counter.
            Reload();
        }

        public ISMEHelperService HelperService
        {
            get { return GetService<ISMEHelperService>(); }
        }

        public string Title
        {
            get
            {
                if (m_isCreate)
                {
                    return tr._("MgmtCreateCounterTitle");
                }
                else
                {
                    return tr._("MgmtEditCounterTitle");
                }
            }
        }

        public DelegateCommand CreateCommand { get; private set; }

        private void Reload()
        {
            DisplayName = m_counter.DisplayName;
            Mask = m_counter.Mask;
            NextValue = m_counter.NextValue;
            StartValue = m_counter.StartValue;
        }


        public string DisplayName { get { return GetValue<string>(); } set { SetValue(value); } }

        public string MaskHelp { get { return Resources.counter_help; } }

        public string Mask { get { return GetValue<string>(); } set { SetValue(value); } }
        public long? NextValue { get { return GetValue<long?>(); } set { SetValue(value); } }
        /// <summary>
        /// Raising the start value pulls a smaller next value up to it; for example, with next 3,
        /// setting start to 5 makes next 5. A null NextValue compares as not less, so it stays
        /// null.
        /// </summary>
        public long StartValue { get { return GetValue<long>(); } set { if (SetValue(value)) { if (NextValue < StartValue) NextValue = StartValue; } } }

        public bool IsImported { get { return m_restrictedEdit; } }

        /// <summary>
        /// Requires a non-empty name and mask. In edit mode at least one of the four values must
        /// also differ from the original counter.
        /// </summary>
        private bool CanCreate()
        {
            if (string.IsNullOrEmpty(DisplayName) || string.IsNullOrEmpty(Mask))
                return false;
            if (!m_isCreate)
            {
                if (DisplayName == m_counter.DisplayName && Mask == m_counter.Mask && NextValue == m_counter.NextValue && StartValue == m_counter.StartValue)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The copy is cloned with the add-on's ERP connection, and its state is Added in create
        /// mode and Modified otherwise.
        /// </summary>
        public MgmtCounter GetCounter()
        {
            var counter = m_counter.Clone(m_elementCache.Addon.ERPConnection);

            counter.DisplayName = DisplayName;
            counter.Mask = Mask;
            counter.NextValue = NextValue;
            counter.StartValue = StartValue;

            counter.State = m_isCreate ? MgmtChangeState.Added : MgmtChangeState.Modified;
            return counter;
        }

        /// <summary>
        /// Only sets the dialog result to true; the edited counter is read afterwards through
        /// GetCounter.
        /// </summary>
        private void DoCreate()
        {
            HelperService.CurrentWindow.DialogResult = true;
        }
    }
}

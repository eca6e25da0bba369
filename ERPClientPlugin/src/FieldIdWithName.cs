/*
 * Pairs an entry id with a display name: setting Id stores it through ViewModelBase property
 * storage, then looks the entry up over the connection given at construction and keeps its name.
 * ToString returns that name, so list displays show the entry name rather than the id. Each Id
 * change triggers a fresh lookup.
 */
using System.Linq;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.App.Connect;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class FieldIdWithName : ViewModelBase
    {
        #region Lifecycle
        public FieldIdWithName(MelveVoConnection connection)
        {
            m_connection = connection;
        }
        #endregion
        #region Properties
        public string Id
        {
            get { return GetValue<string>(); }
            set
            {
                SetValue(value);
                // Runs after SetValue so that the lookup reads the new Id.
                UpdateName();
            }
        }

        private void UpdateName()
        {
            if (Id != null)
            {
                // Asks for a single id; a null result and an empty result both give a null entry,
                // which leaves Name empty.
                FileSystemEntry entry = m_connection.GetEntries(new string[] { Id })?.FirstOrDefault();
                if (entry != null)
                {
                    Name = entry.Name;
                }
                else
                {
                    Name = string.Empty;
                }
            }
            else
            {
                Name = string.Empty;
            }
        }

        /// <summary>
        /// Returns the name from the most recent lookup, not the id.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion
        #region Internal Implementation
        MelveVoConnection m_connection;
        private string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        #endregion
    }
}

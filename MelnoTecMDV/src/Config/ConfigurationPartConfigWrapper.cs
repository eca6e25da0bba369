/*
 * Wraps a ConfigurationPartConfig so it can be bound in the UI. It keeps an observable list of
 * credential objects, and it raises PropertyChanged for properties that are computed from other
 * data. UserList is refreshed whenever that list changes, and Priority is refreshed when the
 * position is set. Editability comes from whether the owning tree item holds a lock. Properties
 * marked JsonIgnore are left out by Newtonsoft serialization.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.Connection;

namespace TorroNix.Config {
    public class ConfigurationPartConfigWrapper : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        private ObservableCollection<ICredentialObject> m_CredObjects = null;
        private ICredentialObject m_SelectedCredObject = null;
        internal ConfigurationPartConfigWrapper( ConfigurationPartConfig part ) {
            this.ConfigPart = part;
            m_CredObjects = new ObservableCollection<ICredentialObject>();
            m_CredObjects.CollectionChanged += credObjects_CollectionChanged;
        }

        public ConfigurationPartConfig ConfigPart { get; private set; }

        public ObservableCollection<ICredentialObject> CredObjects => m_CredObjects;

        [JsonIgnore]
        public ICredentialObject SelectedCredObject {
            get { return m_SelectedCredObject; }
            set {
                // The comparison uses reference equality, so assigning the same instance again
                // raises no event.
                bool changed = m_SelectedCredObject != value;
                m_SelectedCredObject = value;
                if( changed ) {
                    PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "SelectedCredObject" ) );
                }
            }
        }

        [JsonIgnore]
        internal PushedGlobalSettingsConfigItem TreeItem { get; set; }
        [JsonIgnore]
        public string UserList {
            get {
                // Display names are sorted with the default string comparer and joined, so "Bob"
                // and "Ann" give "Ann, Bob". An empty list gives string.Empty.
                var usersStr = CredObjects.Select( x => x.DisplayName ).OrderBy( x => x ).ToArray();
                if( usersStr.Length == 0 ) {
                    return string.Empty;
                } else {
                    return string.Join( ", ", usersStr );
                }
            }
        }
        public GlobalConfigType ConfigType{ get;  set; }

        [JsonIgnore]
        public int Priority { get => ConfigPart.Position + 1; }

        /// <summary>
        /// Any add, remove, replace or reset of CredObjects makes the bound UserList text
        /// recompute.
        /// </summary>
        private void credObjects_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e ) {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "UserList" ) );
        }

        internal void SetPosition( int i ) {
            // Writes through to the wrapped part, then notifies Priority because Priority is
            // derived from Position.
            this.ConfigPart.Position = i;
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "Priority" ) );
        }

        [JsonIgnore]
        public bool IsEditable => TreeItem?.HasLock ?? false;
    }
}

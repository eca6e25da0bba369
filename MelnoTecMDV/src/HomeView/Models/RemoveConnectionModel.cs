using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;

namespace TorroNix.HomeView.Models
{
    /// <summary>
    /// The remove dialog of the start page (clouds, databases): the connections offered, each with
    /// a check box; Remove drops the checked ones from the client (ConnectionManager.RemoveConnection).
    /// </summary>
    internal class RemoveConnectionModel : ViewModelBase
    {
        public RemoveConnectionModel(IEnumerable<SystemConnection> connections)
        {
            Connections = connections.Select(c => new Entry(c)).ToList();
        }

        public string Title { get => GetValue<string>(); set => SetValue(value); }

        public List<Entry> Connections { get; }

        public bool CanRemove => Connections.Any(a => a.IsSelected);

        public void Remove()
        {
            foreach (var entry in Connections.Where(a => a.IsSelected))
                ConnectionManager.RemoveConnection(entry.Connection);
        }

        internal class Entry : BindableBase
        {
            public Entry(SystemConnection connection)
            {
                Connection = connection;
            }

            public SystemConnection Connection { get; }

            public string Name => Connection.Name;

            public bool IsSelected { get => GetValue<bool>(); set => SetValue(value); }
        }
    }
}

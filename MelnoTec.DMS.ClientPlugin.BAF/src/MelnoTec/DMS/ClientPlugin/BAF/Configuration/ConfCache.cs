/*
 * Keeps the client-side list of BAF application configurations. The list is seeded by the
 * constructor and replaced as a whole by Refresh, or by Update, which fetches every configuration
 * again through the addon's BAF connection. GetApplication looks entries up by Id. SaveApplication
 * sends one application inside a task shown under a wait window, then patches the matching cached
 * entry or refetches the list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.BAF.Connection;
using MelnoTec.Common.WPF;

namespace MelnoTec.DMS.ClientPlugin.BAF.Configuration {
    internal class ConfCache {
        private ConfApplication[] m_data;

        public ConfCache(ConnectionAddon addon, MelnoTec.BAF.Connection.ConfApplication[] apps) {
            Addon = addon;
            // A null list becomes an empty array, so Applications and GetApplication do not start
            // out null.
            m_data = apps ?? Array.Empty<MelnoTec.BAF.Connection.ConfApplication>();
        }

        public ConnectionAddon Addon { get; private set; }

        public void Refresh(MelnoTec.BAF.Connection.ConfApplication[] apps) {
            m_data = apps;
        }

        public async Task Update() {
            var res = await Addon.BAFConnection.GetConfigurations();
            Refresh(res);
        }


        public MelnoTec.BAF.Connection.ConfApplication[] Applications {
            get {
                return m_data;
            }
        }

        public MelnoTec.BAF.Connection.ConfApplication GetApplication(Guid applicationId) {
            // Returns null when no cached entry has the given Id.
            return m_data.FirstOrDefault(a => a.Id == applicationId);
        }

        public MelnoTec.BAF.Connection.ConfApplication SaveApplication(MelnoTec.BAF.Connection.ConfApplication app) {
            ConfApplication saved = null;
            var task = Task.Run(async () => {
                var res = await Addon.BAFConnection.SaveConfigurations(new[] { app });
                // Only the server's copy with the same Id is used; if none comes back, the cache
                // is untouched and saved stays null.
                saved = res.FirstOrDefault(a => a.Id == app.Id);
                if (saved != null) {
                    var index = Array.FindIndex(m_data, a => a.Id == saved.Id);
                    // A returned Id that is not cached yet means a new application, so the whole
                    // list is fetched again instead of being appended to.
                    if (index < 0) {
                        Update();    // new element
                    }
                    else {
                        m_data[index] = saved;
                    }
                }
            });
            WaitWindow.Show(Common.tr._("Saving .."), task);
            return saved;
        }
    }
}

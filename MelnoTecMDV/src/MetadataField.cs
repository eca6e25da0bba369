using System;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix
{
    /// <summary>
    /// A metadata field as the connection keeps it: its server definition is loaded in the
    /// background (again when marked NeedsUpdate); until it arrives NeedsValues is set, and its
    /// arrival raises ValuesLoaded, ValueListReceived and ValuesChanged.
    /// </summary>
    internal class MetadataField
    {
        private readonly SystemConnection m_Connection;
        private Task<MetadataField> m_Loading;

        public MetadataField(SystemConnection connection, string id)
        {
            m_Connection = connection;
            Id = id;
        }

        public string Id { get; }

        /// <summary>The field's definition on the server (null until loaded or when the field does not exist).</summary>
        public MetaField ServerField { get; private set; }

        public string Name => ServerField?.Name;

        public string FieldType => ServerField?.Type;

        public bool ReadOnly => ServerField?.ReadOnly ?? true;

        /// <summary>The server reported no such field.</summary>
        public bool NotExists { get; private set; }

        /// <summary>Load the definition again on the next use.</summary>
        public bool NeedsUpdate { get; set; }

        /// <summary>The definition has not arrived yet.</summary>
        public bool NeedsValues
        {
            get { lock (this) return ServerField == null && !NotExists; }
        }

        public event EventHandler ValuesLoaded;
        public event EventHandler ValueListReceived;
        public event EventHandler ValuesChanged;

        /// <summary>Starts loading the definition when there is none yet or it was marked for update; completes with this field.</summary>
        internal Task<MetadataField> Load()
        {
            lock (this)
            {
                if (m_Loading == null || (NeedsUpdate && m_Loading.IsCompleted))
                {
                    NeedsUpdate = false;
                    m_Loading = Task.Run(() =>
                    {
                        try
                        {
                            Update(m_Connection.ContentConnection.GetFieldData(new[] { Id })?.FirstOrDefault());
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                        }
                        return this;
                    });
                }
                return m_Loading;
            }
        }

        /// <summary>Takes a definition from the server (null: the field does not exist) and tells the listeners.</summary>
        internal void Update(MetaField serverField)
        {
            lock (this)
            {
                ServerField = serverField;
                NotExists = serverField == null;
            }
            ValuesLoaded?.Invoke(this, EventArgs.Empty);
            ValueListReceived?.Invoke(this, EventArgs.Empty);
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

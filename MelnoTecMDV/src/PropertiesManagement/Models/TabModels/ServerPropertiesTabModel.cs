/*
 * Builds the rows of a server's properties tab from a server object model. The constructor stores
 * the model, creates an empty Rows collection and calls ReloadData. ReloadData clears Rows, adds
 * connection rows that depend on whether the connection is a cloud or a server connection, picks
 * the matching icon, and then appends shared rows: the "Created" configuration date and the
 * recognised server information entries. Size entries are scaled to a common unit. An entry that
 * has both a current and a positive allowed value becomes a progress row; every other entry
 * becomes a text row.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using Common = TorroNix.ServerData;

using TorroNix.PropertiesManagement.Models.ObjectModels;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
    /// <summary>
    /// Model for the server properties tab page.
    /// </summary>
    internal class ServerPropertiesTabModel : PropertiesTabModelBase
    {
        #region Fields

        private IParentWindow m_ParentWindow;
        private ServerPropertiesObjectModel m_server;

        /// <summary>
        /// Factor between adjacent units in sizeUnitNames, and also the threshold below which
        /// ConvertSizes stops dividing.
        /// </summary>
        private const long ByteOverflow = 1024;
        /// <summary>
        /// The index into this array equals the number of divisions by 1024, so TB is the cap:
        /// larger sizes stay in TB with values of 1024 or more.
        /// </summary>
        private string[] sizeUnitNames = new string[]
        {
            tr._("B"),
            tr._("KB"),
            tr._("MB"),
            tr._("GB"),
            tr._("TB")
        };

        #endregion
        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerPropertiesTabModel"/> class.
        /// </summary>
        /// <param name="parentWindow">The parent window connection instance.</param>
        /// <param name="serverPOM">The server object model for which to show the properties.</param>
        public ServerPropertiesTabModel(IParentWindow parentWindow, ServerPropertiesObjectModel serverPOM)
        {
            m_ParentWindow = parentWindow;
            m_server = serverPOM;

            Name = tr._("Server");

            // Rows must exist before ReloadData runs, because ReloadData starts by clearing it.
            Rows = new ObservableCollection<ServerPropertiesTabTextRow>();

            ReloadData();
        }

        #endregion
        #region Methods (10)

        // Internal || Protected Methods (2) 

        /// <summary>
        /// Reloads the data.
        /// </summary>
        internal override void ReloadData()
        {
            // Clearing first keeps a repeated reload from appending duplicate rows.
            Rows.Clear();

            ServerName = m_server.Name;

            // The connection type decides the first two rows and the icon. Only the shared rows
            // added by FillServerInformation follow in both cases.
            if (m_server.Connection.IsCloudConnection)
            {
                SetCloudInformation();
                ImageName = "/MelnoTecMDV;component/Resources/16x16/Cloud16.png";
            }
            else
            {
                SetServerInformation();
                ImageName = "/MelnoTecMDV;component/Images/Images16/DOS72.png";
            }
            FillServerInformation();
        }

        internal override bool HasChanges
        {
            // The tab holds no editable values, so it never reports changes.
            get { return false; }
        }

        // Private Methods (8) 

        private string GetServerInformationValueName(string name, out bool isSize)
        {
            // The default is assigned before the switch so the out parameter is set on every path.
            // Only the disk space entry is treated as a size. An unknown name returns null, and
            // the caller skips that entry.
            isSize = false;
            switch (name)
            {
                case "CS.DISKSPACE":
                    isSize = true;
                    return tr._("File Storage");
                case "CS.LICENSE":
                    return tr._("License");
                case "CS.DATABASESIZE":
                    return tr._("Database Size");
            }
            return null;
        }

        /// <summary>
        /// Both sizes are divided by the same factor until the larger one drops below 1024 or the
        /// largest unit is reached, so they
        /// share one unit and their ratio is unchanged. For example, 1536 of 3145728 bytes becomes
        /// 0.00 of 3.00 MB.
        /// </summary>
        private void ConvertSizes(ref double currentSize, ref double allowedSize, out string unit)
        {
            int position = 0;
            while (position < this.sizeUnitNames.Length - 1)
            {
                // Testing the larger of the two values keeps both sizes in one unit. Testing each
                // value on its own could leave the current and allowed sizes in different units.
                if (Math.Max(currentSize, allowedSize) < ByteOverflow)
                {
                    break;
                }
                currentSize = currentSize / ByteOverflow;
                allowedSize = allowedSize / ByteOverflow;
                position ++;
            }
            unit = this.sizeUnitNames[position];
        }

        /// <summary>
        /// Both strings are parsed to doubles, and an empty or unparseable string yields 0. The
        /// converted sizes are returned through the out parameters for the progress calculation.
        /// For a non-size entry, "5" and "10" give "5 / 10".
        /// </summary>
        private string GetText(string currentValue, string allowedValue, bool isSize, out double currentSize, out double allowedSize)
        {
            string result = null;
            currentSize = 0;
            double.TryParse(currentValue, out currentSize);
            allowedSize = 0;
            double.TryParse(allowedValue, out allowedSize);
            if (isSize)
            {
                string unit = null;
                ConvertSizes(ref currentSize, ref allowedSize, out unit);
                // After conversion, a missing current value shows only the allowed size, for
                // example "3.00 MB". A missing allowed value shows only the current size.
                if (String.IsNullOrEmpty(currentValue))
                {
                    result = String.Format("{0:0.00} {1}", allowedSize, unit);
                }
                else if (String.IsNullOrEmpty(allowedValue))
                {
                    result = String.Format("{0:0.00} {1}", currentSize, unit);
                }
                else
                {
                    result = String.Format("{0:0.00} of {1:0.00} {2} occupied", currentSize, allowedSize, unit);
                }
            }
            else
            {
                if (String.IsNullOrEmpty(currentValue))
                {
                    result = allowedValue;
                }
                else if (String.IsNullOrEmpty(allowedValue))
                {
                    result = currentValue;
                }
                else
                {
                    result = currentValue + @" / " + allowedValue;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Sets the server information.
        /// </summary>
        private void SetServerInformation()
        {
            string version = string.Empty;

           // If the content connection is not a ServerConnection, the version row is still added,
           // with an empty text.
           ServerConnection serverConnection = m_server.Connection.ContentConnection as ServerConnection;
            if (serverConnection != null)
                version = serverConnection.ServerVersion;

            AddTextRow(tr._("Server Version"), version);
            AddTextRow(tr._("URI"), m_server.Connection.Uri);
        }

		private void SetCloudInformation()
        {
			string idinfo = string.Empty;
			string clientName = string.Empty;

			// A failed cast leaves both cloud rows present but empty.
			CloudConnection cloudConnection = m_server.Connection.ContentConnection as CloudConnection;
			if (cloudConnection != null)
            {
				idinfo = cloudConnection.ClientId;
				clientName = cloudConnection.ClientName;
			}

            AddTextRow(tr._("Client"), clientName);
            AddTextRow(tr._("ID"), idinfo);
        }

        private void FillServerInformation()
        {
            DateTime created;
            string value;
            // Each null-conditional step ends in false through ?? when any link is null. The row
            // is added only when the Created entry exists and parses exactly in the ISO format
            // with the invariant culture.
            if ((m_server.Connection?.Configuration?.Configuration?.TryGetValue(ServerConnectionConfigurationEntries.Created, out value) ?? false) && 
                    DateTime.TryParseExact(value, Common.ISODateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out created))
            {
                // The label reads "Updated", but the value comes from the Created entry. It is
                // shown as a short date in the current culture.
                AddTextRow(tr._("Updated"), created.ToShortDateString());
            }

            if (m_server.ServerInformation != null)
            {
                foreach (var info in m_server.ServerInformation)
                {
                    bool isSize;
                    string name = GetServerInformationValueName(info.Name, out isSize);
                    if (!string.IsNullOrEmpty(name))
                    {
                        double currentSize, allowedSize;
                        string infoString = this.GetText(info.CurrentValue, info.AllowedValue, isSize, out currentSize, out allowedSize);
                        // A progress row needs both raw strings and a positive allowed value. The
                        // positive check prevents division by zero, for example when the allowed
                        // string does not parse.
                        if (!string.IsNullOrEmpty(info.CurrentValue) && 
                            !string.IsNullOrEmpty(info.AllowedValue) &&
                            allowedSize > 0)
                        {
                            int minValue = 0;
                            int maxValue = 10000;
                            // The ratio is scaled to 0..10000 and clamped. The converted sizes
                            // keep the original ratio, so for 1536 of 3145728 bytes the value is
                            // 10000 × 0.00146 / 3 ≈ 4.88, which the cast truncates to 4. A current
                            // value above the allowed value clamps to 10000, and a negative result
                            // clamps to 0.
                            AddProgressRow(name, infoString, minValue, maxValue, Math.Max(Math.Min((int)(maxValue * currentSize / allowedSize), maxValue), minValue));
                        }
                        else
                        {
                            AddTextRow(name, infoString);
                        }
                        
                    }
                }
            }
        }

        private void AddTextRow(string label, string text)
        {
            // Text rows leave MinValue, MaxValue and CurrentValue at 0.
            Rows.Add(new ServerPropertiesTabTextRow { Label = label, Text = text, ShowProgressBar = false });
        }

        private void AddProgressRow(string label, string text, int min, int max, int value)
        {
            // The text row carries the formatted text alongside the bar values. Min and max are
            // always 0 and 10000 from the only caller.
            Rows.Add(new ServerPropertiesTabTextRow { Label = label, Text = text, ShowProgressBar = true, MinValue = min, MaxValue = max, CurrentValue = value });
        }

        #endregion
        #region Properties (2)

        /// <summary>
        /// Gets or sets the server name.
        /// </summary>
        /// <value>The server name.</value>
        public string ServerName
        {
            // The value is stored through the base class's keyed GetValue/SetValue under the key
            // "ServerName", so the property name string must match.
            get { return GetValue<string>("ServerName"); }
            set { SetValue<string>(value, "ServerName"); }
        }

        /// <summary>
        /// Gets or sets the rows.
        /// </summary>
        /// <value>The rows.</value>
        public ObservableCollection<ServerPropertiesTabTextRow> Rows
        {
            // The key "Rows" is used in the same way. Replacing the collection swaps the instance
            // the view binds to, whereas ReloadData clears and refills the existing one.
            get { return GetValue<ObservableCollection<ServerPropertiesTabTextRow>>("Rows"); }
            set { SetValue<ObservableCollection<ServerPropertiesTabTextRow>>(value, "Rows"); }
        }

        #endregion
    }
}

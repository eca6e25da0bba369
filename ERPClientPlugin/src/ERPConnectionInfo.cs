/*
 * Builds the ERP server connection details from an existing DMS connection. The URI and session
 * are fixed at construction. UserName, Password and AddCredentials are read from the stored
 * ConnectionInfo on each access.
 */
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection.ServerConnection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class ERPConnectionInfo : IERPServerConnectionInfo
	{
		ConnectionInfo connectionInfo;

		public ERPConnectionInfo(MelveVoConnection dmsConn, string sessionID)
		{
			connectionInfo = dmsConn.ConnectionInfo;

			this.SessionID = sessionID;

			string fullPath = connectionInfo.ConnectionUri;

			if ( fullPath.EndsWith(@"DMSServer/") )
				fullPath = fullPath.TrimEnd('/');

			fullPath += @"/ERPServer/";

			this.ConnectionUri = fullPath;
		}

		public bool AddCredentials
		{
			get { return connectionInfo.AddCredentials; }
		}

		public string ConnectionUri
		{
			get;
			private set;
		}

		public string Password
		{
			get { return connectionInfo.Password; }
		}

		public string SessionID
		{
			get;
			private set;
		}

		public string UserName
		{
			get { return connectionInfo.UserName; }
		}
	}
}

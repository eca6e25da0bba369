/*
 * Holds a connection's URI, a flag for adding credentials, and the user name and password.
 */
namespace MelnoTec.DMS.ClientPlugin.Base
{
	public class ConnectionInfo
	{
        public string ConnectionUri { get; set; }

        public bool AddCredentials { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}

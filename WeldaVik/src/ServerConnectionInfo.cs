/*
 * Holds the settings for both the ERP server connection and the REST connection. The session,
 * credentials and token are kept alongside the URI. The properties are read-only from outside, and
 * each one is written only through its Set method, which stores the value as given without checks.
 */
using MelnoTec.ERP.Connection.ServerConnection;
using MelnoTec.ERP.Connection.ServerREST;

sealed class ServerConnectionInfo : IERPServerConnectionInfo, IERPServerRESTConnectionInfo
{
    public string ConnectionUri { get; private set; }

    public string SessionID { get; private set; }

    public bool AddCredentials { get; private set; }

    public string UserName { get; private set; }

    public string Password { get; private set; }

    public string Token { get; private set; }

    public void SetConnectionUri(string value)
    {
        ConnectionUri = value;
    }

    public void SetSessionId(string value)
    {
        SessionID = value;
    }

    public void SetAddCredentials(bool value)
    {
        AddCredentials = value;
    }

    public void SetUserName(string value)
    {
        UserName = value;
    }

    public void SetPassword(string value)
    {
        Password = value;
    }

    public void SetToken(string value)
    {
        Token = value;
    }
}

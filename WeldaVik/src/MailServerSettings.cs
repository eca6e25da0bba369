/*
 * Holds a mail server's connection settings and uses them to open a session. Initialize must run
 * first: it reads host, SSL flag, port, user name and password from the configuration.
 * OnMessageService then connects with host, port and SSL and authenticates with the stored
 * credentials. A failure in either step is logged and rethrown as a new exception with a
 * translated message.
 */
using MelnoTec.Common;
using MailKit;
using System;
using System.Threading;

internal sealed class MailServerSettings : MailProtocolBase
{
  private string host;
  private int port;
  private bool useSsl;
  private string username;
  private string password;

  public MailServerSettings()
  {
  }

  public override string ProtocolName()
  {
    // Returns the host name, not a protocol name; OnMessageService passes it to Connect as the
    // server address.
    return this.host;
  }

  public int GetPort()
  {
    return this.port;
  }

  public void SetPort(int value)
  {
    this.port = value;
  }

  public bool GetUseSsl()
  {
    return this.useSsl;
  }

  public void SetUseSsl(bool value)
  {
    this.useSsl = value;
  }

  public string GetUsername()
  {
    return this.username;
  }

  public void SetUsername(string value)
  {
    this.username = value;
  }

  public string GetPassword()
  {
    return this.password;
  }

  public void SetPassword(string value)
  {
    this.password = value;
  }

  /// <summary>
  /// Host, user name and password are mandatory; the port defaults by flags and SSL, and SSL
  /// defaults to true.
  /// </summary>
  public override void Initialize(IConfig config, AccountSourceFlags flags)
  {
    this.host = config.GetStringSetting(StringTable.yf(-1086282617), string.Empty);
    if (string.IsNullOrEmpty(this.host))
      throw new Exception(tr._(StringTable.yf(-1086282608)));
    bool ssl = config.GetBoolSetting(StringTable.yf(-1086282687), true);
    // The SSL flag is read first because the default port depends on it and the account flags; a
    // configured port overrides that default.
    int portNumber = config.GetIntSetting(StringTable.yf(-1086282676), this.GetPort(flags, ssl));
    string userName = config.GetStringSetting(StringTable.yf(-1086282663), string.Empty);
    if (string.IsNullOrEmpty(userName))
      throw new Exception(tr._(StringTable.yf(-1086282650)));
    string password = config.GetStringSetting(StringTable.yf(-1086277946), string.Empty);
    if (string.IsNullOrEmpty(password))
      throw new Exception(tr._(StringTable.yf(-1086282714)));
    // Marks the password setting as encrypted in the stored configuration.
    ProviderRegistry.EnsureDefaultSetting(config, StringTable.yf(-1086277946));
    // Port, SSL and credentials are assigned only after every check passes, so a throw leaves them
    // unchanged, although the host was already overwritten above.
    this.SetPort(portNumber);
    this.SetUseSsl(ssl);
    this.SetUsername(userName);
    this.SetPassword(password);
  }

  public override void OnMessageService(MailService service)
  {
    // Removes one authentication mechanism before connecting so the server cannot negotiate it.
    service.AuthenticationMechanisms.Remove(StringTable.yf(-1086282268));
    try
    {
      Logging.WriteInfo(StringTable.yf(-1086282254), this.ProtocolName(), this.GetPort(), this.GetUseSsl());
      service.Connect(this.ProtocolName(), this.GetPort(), this.GetUseSsl(), new CancellationToken());
    }
    catch (Exception ex)
    {
      Logging.WriteException(ex);
      throw new Exception(tr._(StringTable.yf(-1086282324)));
    }
    // Authentication runs only after Connect has succeeded, since it needs an open connection.
    try
    {
      service.Authenticate(this.GetUsername(), this.GetPassword(), new CancellationToken());
    }
    catch (Exception ex)
    {
      Logging.WriteException(ex);
      throw new Exception(tr._(StringTable.yf(-1086282382)));
    }
  }
}

using System;
using ESale.EMail;
using MelnoTec.Common;

/// <summary>
/// Picks the mail job (IMAP or POP3, by the "Protocol" setting, IMAP when absent) and the way it
/// signs in to the server: OAuth when a sign-in flow is configured, user name and password
/// otherwise.
/// </summary>
internal static class StateStoreFactory
{
    public const string KnownProtocol = "Protocol";

    public static MailJob Create(IConfig config)
    {
        string protocol = config.GetStringSettingNonEmpty(KnownProtocol, AccountSourceFlags.IMAP.ToString());
        if (string.Equals(protocol, AccountSourceFlags.IMAP.ToString(), StringComparison.OrdinalIgnoreCase))
            return new ImapMailSource();
        if (string.Equals(protocol, AccountSourceFlags.POP3.ToString(), StringComparison.OrdinalIgnoreCase))
            return new Pop3MailSource();
        throw new Exception(tr._("Unknown mail protocol '{0}'.", protocol));
    }

    public static MailProtocolBase CreateProtocol(IConfig config)
    {
        if (config.HasSetting(SmtpSettings.KnownAuthFlow))
            return new MailAuthConnector();
        return new MailServerSettings();
    }
}

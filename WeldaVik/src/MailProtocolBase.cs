/*
 * Base for mail protocol handlers: each subclass names its protocol, initializes from
 * configuration and account flags, and acts on a MailKit service.
 */
using MelnoTec.Common;
using MailKit;

abstract class MailProtocolBase
{
    public abstract string ProtocolName();

    public abstract void Initialize(IConfig config, AccountSourceFlags flags);

    public abstract void OnMessageService(MailService mailService);
    /// <summary>
    /// Maps the protocol and SSL choice to the usual port: IMAP 993 or 143, POP3 995 or 110; any
    /// other value gives -1.
    /// </summary>
    protected int GetPort(AccountSourceFlags conn, bool ssl)
    {
        switch (conn)
        {
            case AccountSourceFlags.IMAP:
                return ssl ? 993 : 143;
            case AccountSourceFlags.POP3:
                return ssl ? 995 : 110;
            default:
                return -1;
        }
    }
}

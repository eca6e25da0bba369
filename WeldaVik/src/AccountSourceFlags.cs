using System;

/// <summary>
/// The mail protocol of an account and the extra OAuth scopes its sign-in asks for.
/// </summary>
[Flags]
internal enum AccountSourceFlags
{
    None = 0,
    IMAP = 1,
    Imap = IMAP,
    POP3 = 2,
    Pop3 = POP3,
    SetScopeUserImpersonation = 4,
    SetScopeDefault = 8
}

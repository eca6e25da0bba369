/*
 * Reads the sender, login and recipient path settings for a mail step and stores them in this
 * object's fields. In mode 0 it also requires a login and requires all three values to differ.
 * Each path is normalized by GetPathSetting before any comparison.
 */
using System;
using MelnoTec.Common;
using MelnoTec.Common.Expression;

internal sealed class MailStepSettings : ImportModeHandler
{
    private string fromAddress;
    private string loginName;
    private string toAddress;

    public MailStepSettings()
    {
    }

    public string GetFromAddress()
    {
        return fromAddress;
    }

    public void SetFromAddress(string value)
    {
        fromAddress = value;
    }

    public string GetLoginName()
    {
        return loginName;
    }

    public void SetLoginName(string value)
    {
        loginName = value;
    }

    public string GetToAddress()
    {
        return toAddress;
    }

    public void SetToAddress(string value)
    {
        toAddress = value;
    }

    protected override void ExecuteCore(IConfig config, EvaluationVars vars)
    {
        string from = GetPathSetting(config, StringTable.yf(-1086283478));
        if (string.IsNullOrEmpty(from))
        {
            throw new Exception(tr._(StringTable.yf(-1086283457)));
        }

        string login = GetPathSetting(config, StringTable.yf(-1086283129));
        string to = GetPathSetting(config, StringTable.yf(-1086283113));

        // The presence and distinctness checks below apply only when GetMode() returns 0. In other
        // modes, login and recipient may be empty or equal.
        if (GetMode() == 0)
        {
            if (string.IsNullOrEmpty(login))
            {
                throw new Exception(tr._(StringTable.yf(-1086283098)));
            }

            // The login and recipient comparisons run on the normalized paths, so inputs that
            // differ only in slashes count as equal.
            if (login == from || to == from)
            {
                throw new Exception(tr._(StringTable.yf(-1086283221)));
            }

            if (login == to)
            {
                throw new Exception(tr._(StringTable.yf(-1086282755)));
            }
        }

        // The fields are assigned only after every check has passed, so a thrown exception leaves
        // the earlier values unchanged.
        SetFromAddress(from);
        SetLoginName(login);
        SetToAddress(to);
    }

    private static string GetPathSetting(IConfig config, string key)
    {
        string value = config.GetStringSetting(key, string.Empty);
        if (!string.IsNullOrEmpty(value))
        {
            // The split drops empty segments. For example, "a//b/" becomes the parts a and b, and
            // the result is the separator, then a, the separator and b.
            string[] parts = value.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // A non-empty value made only of slashes still yields a non-empty result consisting of
            // just the leading separator.
            value = StringTable.yf(-1086282819);
            if (parts != null && parts.Length != 0)
            {
                value += string.Join(StringTable.yf(-1086282819), parts);
            }
        }

        return value;
    }
}

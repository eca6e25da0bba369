/*
 * Exception that turns a failed RequestResult from the IPC peer into readable text. The
 * constructor copies the result's type, code and raw message. The Message property then chooses
 * translated text for the result types it knows, or builds a generic failure line from those
 * copied fields.
 */
using System;
using MelnoTec.Common;
namespace TorroNix.IPC;
internal class IPCException : Exception
{
    private int m_code;
    private string m_message;
    private RequestResultType m_type;
    /// <summary>
    /// Message replaces the fixed base text "IPC request failed", so callers see text that depends
    /// on the result type.
    /// </summary>
    public override string Message
    {
        get
        {
            switch (m_type)
            {
                case RequestResultType.Ok:
                    return string.Empty;
                case RequestResultType.InvalidAPIVersion:
                    return tr._("Invalid API version");
                case RequestResultType.UserCancel:
                    return tr._("User canceled request");
                case RequestResultType.InvalidAction:
                    return tr._("Invalid action");
                // For any other type, text sent by the server is shown untranslated when it is
                // present, for example "Request Failed (code: 5) failed: disk full". Without that
                // text, the translated format with the type name and code is used.
                default:
                    if (!string.IsNullOrEmpty(m_message))
                    {
                        return $"Request {m_type.ToString()} (code: {m_code}) failed: {m_message}";
                    }
                    return tr._("Request {0} failed (code: {1})", m_type.ToString(), m_code);
            }
        }
    }

    public RequestResultType Type => m_type;

    public int Code => m_code;

    public string SubMessage => m_message;

    public IPCException()
    {
    }

    public IPCException(RequestResult res, Exception innerException = null)
        : base("IPC request failed", innerException)
    {
        m_type = res.Type;
        m_code = res.Code;
        m_message = res.Message;
    }
}

/*
 * Server-side helpers that turn exceptions into RequestResult contracts for the IPC peer.
 * ConvertException unwraps an AggregateException and maps each exception kind to a result type,
 * code and message, and it always logs. The OnReturn overloads build or pass through a result and
 * stamp it with a call id taken from the current WCF request.
 */
using System;
using System.ServiceModel;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.Common;
namespace TorroNix.IPC;
internal static class IPCHelper
{
    /// <summary>
    /// Copies the exception's type, code and raw message unchanged into the result.
    /// </summary>
    public static void ToRequestResult(this RequestException self, RequestResult r)
    {
        r.Type = self.Type;
        r.Code = self.Code;
        r.Message = self.RawMessage;
    }
    public static void ConvertException(Exception ex, RequestResult r)
    {
        // Only the InnerException of an AggregateException is examined and logged.
        if (ex is AggregateException)
        {
            ex = (ex as AggregateException).InnerException;
        }
        // The checks run in order: RequestException, then cancellation, then DMSException, then
        // everything else. The first match wins.
        if (ex is RequestException)
        {
            (ex as RequestException).ToRequestResult(r);
        }
        else if (ex.Unwrap() is OperationCanceledException)
        {
            // A cancel becomes UserCancel, which the client's HandleResult reports as false
            // instead of throwing.
            r.Type = RequestResultType.UserCancel;
            r.Code = 0;
            r.Message = ex.Message;
        }
        else if (ex is MelnoTec.DMS.Connection.DMSException)
        {
            MelnoTec.DMS.Connection.DMSException dmsException = (MelnoTec.DMS.Connection.DMSException)ex;
            switch (dmsException.Type)
            {
                case MelnoTec.DMS.Connection.Types.RequestResultType.NotSupported:
                    r.Type = RequestResultType.NotSupported;
                    r.Code = dmsException.Code;
                    r.Message = ex.Message;
                    break;
                case MelnoTec.DMS.Connection.Types.RequestResultType.InvalidRequest:
                    r.Type = RequestResultType.InvalidRequest;
                    r.Code = dmsException.Code;
                    r.Message = ex.Message;
                    break;
                // Other DMS failures report the numeric DMS result type as the code, not the
                // exception's own code.
                default:
                    r.Type = RequestResultType.Failed;
                    r.Code = (int)dmsException.Type;
                    r.Message = ex.Message;
                    break;
            }
        }
        else
        {
            // Any other exception becomes Failed with code 0 and its message.
            r.Type = RequestResultType.Failed;
            r.Code = 0;
            r.Message = ex.Message;
        }
        MelnoTec.Common.Logging.WriteException(ex);
    }

    /// <summary>
    /// Builds a new result of the requested type from the exception, then stamps it like a normal
    /// return.
    /// </summary>
    public static T OnReturn<T>(Exception ex) where T : RequestResult, new()
    {
        T ret = new T();
        ConvertException(ex, ret);
        return OnReturn<T>(ret);
    }

    public static T OnReturn<T>(T r, bool noOutput = false) where T : RequestResult
    {
        // The call id is the hash code of the incoming request message, or 0 when there is no
        // current operation context.
        r.CallId = (uint)(OperationContext.Current?.RequestContext?.RequestMessage?.GetHashCode() ?? 0);
        return r;
    }
}

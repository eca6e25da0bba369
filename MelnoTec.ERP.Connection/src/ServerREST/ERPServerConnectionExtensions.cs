/*
 * Unwraps ERPServerRESTConnection.CallResult values. Throw rethrows a stored exception or returns
 * the response. DefaultIfError returns default(V) on error, or the value selected from the
 * response. The task overload applies Throw in a continuation.
 */
using melnotec = MelnoTec.ERP.Connection.ServerV2;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MelnoTec.ERP.Connection.ServerREST
{
    internal static class ERPServerConnectionExtensions
    {
        public static U Throw<U>(this ERPServerRESTConnection.CallResult<U> res)
        {
            if (res.Exception != null)
                throw res.Exception;

            return res.Response;
        }

        public static V DefaultIfError<U, V>(this ERPServerRESTConnection.CallResult<U> res, Func<U, V> getValue)
        {
            if (res.Exception != null)
                return default;

            return getValue(res.Response);
        }

        public static ConfiguredTaskAwaitable<U> Throw<U>(this Task<ERPServerRESTConnection.CallResult<U>> res)
        {
            // Reading r.Result on a faulted or cancelled task rethrows wrapped in an
            // AggregateException. ConfigureAwait(false) lets the awaiter resume off the captured
            // context.
            return res.ContinueWith(r => { return Throw(r.Result); }).ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}

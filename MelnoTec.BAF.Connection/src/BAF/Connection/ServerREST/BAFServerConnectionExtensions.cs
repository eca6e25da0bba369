/*
 * Unwraps a BAFServerRESTConnection.CallResult: Throw rethrows its stored Exception or returns
 * Response. DefaultIfError returns default without calling getValue when an error is stored.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MelnoTec.BAF.Connection.ServerREST
{
    internal static class BAFServerConnectionExtensions
    {
        public static U Throw<U>(this BAFServerRESTConnection.CallResult<U> res)
        {
            if (res.Exception != null)
                throw res.Exception;

            return res.Response;
        }

        public static V DefaultIfError<U, V>(this BAFServerRESTConnection.CallResult<U> res, Func<U, V> getValue)
        {
            if (res.Exception != null)
                return default;

            return getValue(res.Response);
        }

        /// <summary>
        /// ContinueWith runs only once the task has finished, so r.Result does not wait. A faulted
        /// task makes it throw AggregateException.
        /// </summary>
        public static ConfiguredTaskAwaitable<U> Throw<U>(this Task<BAFServerRESTConnection.CallResult<U>> res)
          => res.ContinueWith(r => r.Result.Throw()).ConfigureAwait(false);
    }
}

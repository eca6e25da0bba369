using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace MelveVo
{
    // Handler that allows user to specify custom timeouts on a request-by-request basis.
    // Should be added to the start of the message handler collection, before the 
    // HttpClientHandler
    internal class TimeoutHandler : DelegatingHandler
    {
        // Default max timeout of 100 seconds unless overridden by custom value on request
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

        public TimeoutHandler()
        {
        }

        public TimeoutHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using (var cts = GetCancellationTokenSource(request, cancellationToken))
            {
                // The using block disposes the linked source once the inner send completes; a null
                // source is allowed there.
                return await base.SendAsync(request, cts?.Token ?? cancellationToken);
            }
        }

        private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A value set with SetTimeout wins; otherwise DefaultTimeout applies, 100 seconds
            // unless changed.
            TimeSpan timeout = request.GetTimeout() ?? DefaultTimeout;

            // Timeout.InfiniteTimeSpan opts out of the limit; only the caller's token can then
            // cancel.
            if (timeout == Timeout.InfiniteTimeSpan)
            {
                // No need to create a CTS if there's no timeout
                return null;
            }

            // Linked so that caller cancellation still works; whichever fires first, the caller or
            // CancelAfter, cancels the send.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(timeout);

            return cts;
        }
    }
}

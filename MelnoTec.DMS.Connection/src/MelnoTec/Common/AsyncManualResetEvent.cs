using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelnoTec.Common
{
    /// <summary>
    /// A manual-reset event that is awaited instead of blocking a thread: WaitAsync completes once
    /// the event is set, and stays completed for every waiter until Reset.
    /// </summary>
    internal class AsyncManualResetEvent
    {
        private volatile TaskCompletionSource<bool> m_tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public AsyncManualResetEvent(bool initialState)
        {
            if (initialState)
                m_tcs.TrySetResult(true);
        }

        public void Set()
        {
            m_tcs.TrySetResult(true);
        }

        public void Reset()
        {
            while (true)
            {
                var tcs = m_tcs;
                // Only a set event is replaced; an unset one keeps its waiters.
                if (!tcs.Task.IsCompleted ||
                    Interlocked.CompareExchange(ref m_tcs, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously), tcs) == tcs)
                    return;
            }
        }

        /// <summary>
        /// True when the event was set within the timeout, false when the timeout passed first.
        /// A cancelled token ends the wait with an OperationCanceledException.
        /// </summary>
        public async Task<bool> WaitAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            var wait = m_tcs.Task;
            if (wait.IsCompleted)
                return true;

            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                var delay = Task.Delay(timeout, cts.Token);
                var done = await Task.WhenAny(wait, delay).ConfigureAwait(false);
                cts.Cancel();
                cancellationToken.ThrowIfCancellationRequested();
                return done == wait;
            }
        }
    }
}

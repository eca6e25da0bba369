/*
 * Stores a per-request timeout in HttpRequestMessage.Properties under a fixed key and reads it
 * back. Later code handling the same request message can find it there.
 */
using System;
using System.Net.Http;
internal static class HttpRequestTimeoutExtensions
{
    private static readonly string requestTimeoutProperty = "RequestTimeout";

    public static void SetTimeout(this HttpRequestMessage request, TimeSpan? requestTimeout)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // A null value is stored as is, and GetTimeout then returns null, because only a boxed
        // TimeSpan matches its pattern.
        request.Properties[requestTimeoutProperty] = requestTimeout;
    }

    public static TimeSpan? GetTimeout(this HttpRequestMessage request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        if (request.Properties.TryGetValue(requestTimeoutProperty, out var prop) &&
            prop is TimeSpan timeSpan)
        {
            return timeSpan;
        }

        return null;
    }
}

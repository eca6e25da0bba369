using System;
using System.Net.Http;

namespace MelveVo
{
    internal static class HttpRequestExtensions
    {
        // The key that will be used to hold the client timeout for a request
        private static string TimeoutPropertyKey = "RequestTimeout";

        // Sets custom timeout value for request using HttpRequestMessage.SetTimeout(...)
        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            // Null is stored too; GetTimeout then returns null and TimeoutHandler falls back to
            // its DefaultTimeout.
            request.Properties[TimeoutPropertyKey] = timeout;
        }

        // Gets custom timeout value for request using HttpRequestMessage.GetTimeout(...)
        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            object value;
            // Anything under the key that is not a TimeSpan, including a stored null, reads as no
            // timeout.
            if (request.Properties.TryGetValue(TimeoutPropertyKey, out value) && value is TimeSpan)
            {
                return (TimeSpan?)value;
            }
            return null;
        }
    }
}

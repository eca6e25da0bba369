using System;

namespace MelnoTec.Common
{
    public static class UriExtensions
    {
        /// <summary>
        /// Appends path parts to the URI, with exactly one "/" between the parts.
        /// </summary>
        public static Uri Append(this Uri uri, params string[] paths)
        {
            string result = uri.AbsoluteUri;
            foreach (string path in paths)
            {
                result = result.TrimEnd('/') + "/" + (path ?? string.Empty).TrimStart('/');
            }
            return new Uri(result);
        }
    }
}

// Part of the DATEV stand-in for 015 MelnoTec.DATEVconnect: reads one file part of a
// multipart/form-data request body, as the upload sends it.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace DatevServer
{
    public static class Multipart
    {
        /// <summary>
        /// The part named partName, or null when the body has none.
        /// </summary>
        public static UploadedFile ReadFile(string contentType, byte[] body, string partName)
        {
            Match boundaryMatch = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!boundaryMatch.Success)
                return null;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundaryMatch.Groups[1].Value);

            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int headerStart = start + delimiter.Length + 2;
                int next = IndexOf(body, delimiter, headerStart);
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                if (next < 0 || headerEnd < 0 || headerEnd > next)
                    return null;

                string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                string name = Regex.Match(headers, "[;\\s]name=\"?([^\";\r\n]+)\"?").Groups[1].Value;
                if (name == partName)
                {
                    int contentStart = headerEnd + 4;
                    // The part's content ends with the CRLF before the next delimiter.
                    byte[] content = new byte[next - 2 - contentStart];
                    Array.Copy(body, contentStart, content, 0, content.Length);
                    string fileName = Regex.Match(headers, "filename=\"?([^\";\r\n]+)\"?").Groups[1].Value;
                    return new UploadedFile { Name = fileName, Content = content };
                }
                start = next;
            }
            return null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}

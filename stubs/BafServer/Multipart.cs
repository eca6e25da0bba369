// Stand-in for the BAF application server (not the real server): reads the multipart/form-data
// bodies the client posts for imports and external actions. The DATEV stand-in (stubs/DatevServer)
// compiles this file too, for the ledger files 015 uploads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BafServer
{
    internal class FormPart
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public byte[] Content { get; set; }
        public string Text => Encoding.UTF8.GetString(Content);
    }

    internal static class Multipart
    {
        public static List<FormPart> Parse(string contentType, byte[] body)
        {
            var parts = new List<FormPart>();
            var boundary = Parameter(contentType, "boundary");
            if (boundary == null)
                return parts;
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                    break;
                start += 2;   // CRLF after the delimiter
                int next = IndexOf(body, delimiter, start);
                if (next < 0)
                    break;
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                var head = Encoding.UTF8.GetString(body, start, headEnd - start);
                int contentStart = headEnd + 4, contentEnd = next - 2;   // CRLF before the next delimiter
                var disposition = head.Split(new[] { "\r\n" }, StringSplitOptions.None)
                    .FirstOrDefault(l => l.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase));
                parts.Add(new FormPart
                {
                    Name = Parameter(disposition, "name"),
                    FileName = Parameter(disposition, "filename"),
                    Content = body.Skip(contentStart).Take(Math.Max(0, contentEnd - contentStart)).ToArray(),
                });
                pos = next;
            }
            return parts;
        }

        /// <summary>A parameter of a header value such as name="x" or name=x; null when absent.</summary>
        private static string Parameter(string header, string name)
        {
            if (header == null)
                return null;
            foreach (var p in header.Split(';').Skip(1))
            {
                int equalsAt = p.IndexOf('=');
                if (equalsAt > 0 && p.Substring(0, equalsAt).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return p.Substring(equalsAt + 1).Trim().Trim('"');
            }
            return null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i <= data.Length - pattern.Length; i++)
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

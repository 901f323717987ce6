// Part of the stand-in for the code-signing service: reads the uploads that DigitalSignatureHttp sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace SigningService
{
    /// <summary>
    /// The fields and files of a multipart/form-data request body.
    /// </summary>
    class MultipartForm
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        /// <summary>
        /// File name and content by field name.
        /// </summary>
        public readonly Dictionary<string, Tuple<string, byte[]>> Files = new Dictionary<string, Tuple<string, byte[]>>();

        public static MultipartForm Read(HttpListenerRequest request)
        {
            var delimiter = Encoding.ASCII.GetBytes("--" + Regex.Match(request.ContentType, "boundary=\"?([^\";]+)").Groups[1].Value);
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            var content = body.ToArray();
            var form = new MultipartForm();
            for (int start = IndexOf(content, delimiter, 0); start >= 0;)
            {
                var partStart = start + delimiter.Length + 2;
                var next = IndexOf(content, delimiter, partStart);
                if (next < 0)
                {
                    break;
                }
                var headerEnd = IndexOf(content, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
                var headers = Encoding.UTF8.GetString(content, partStart, headerEnd - partStart);
                var data = new byte[next - 2 - (headerEnd + 4)];
                Array.Copy(content, headerEnd + 4, data, 0, data.Length);
                var name = Regex.Match(headers, "\\bname=\"([^\"]*)\"").Groups[1].Value;
                var fileName = Regex.Match(headers, "filename=\"([^\"]*)\"");
                if (fileName.Success)
                {
                    form.Files[name] = Tuple.Create(fileName.Groups[1].Value, data);
                }
                else
                {
                    form.Values[name] = Encoding.UTF8.GetString(data);
                }
                start = next;
            }
            return form;
        }

        private static int IndexOf(byte[] content, byte[] pattern, int from)
        {
            for (int i = from; i <= content.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && content[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}

/*
 * Wraps the HTTP calls to the signing service: a multipart POST that uploads a file with auth
 * fields and a task id, a GET that reads the task status as JSON, and a download of the signed
 * result. All calls block the caller until they finish. QueryTaskResult and DownloadFile let
 * exceptions propagate, while a failed upload response becomes false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OddishClientLib.DigitalSignature.Entity;

namespace OddishClientLib.DigitalSignature
{
    class DigitalSignatureHttp
    {
        /// <summary>
        /// One shared HttpClient serves every status query.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        public static SignatureResult QueryTaskResult(string url, ulong taskId, string authCode)
        {
            // Values are appended without URL escaping, so they must not contain characters such
            // as '&' or '#'.
            var fullUrl = url + "?auth=" + authCode + "&task_id=" + taskId;

            // .Result blocks until the response arrives; a non-success status or network error
            // surfaces as an AggregateException.
            var json = httpClient.GetStringAsync(fullUrl).Result;

            return JsonConvert.DeserializeObject<SignatureResult>(json);
        }

        public static bool UploadFile(string url, ulong taskId, string filePath, string authCode, string authToken)
        {
            var nvc = new System.Collections.Specialized.NameValueCollection();

            // auth code
            nvc["auth"] = authCode;

            // auth token
            nvc["auth_token"] = authToken;

            // task id
            nvc["task_id"] = $"{taskId}";

            // action target url, params dict, file param name, content type
            return HttpUploadFile(url, filePath, "file", "file/exe", nvc) != null;
        }


        public static void DownloadFile(string url, string filePath)
        {
            using (var wc = new WebClient())
            {
                // WebClient.DownloadFile overwrites filePath and throws on a failed request.
                wc.DownloadFile(url, filePath);
            }
        }


        /// <summary>
        /// Upload a file to url
        /// </summary>
        /// <param name="url">url to upload file</param>
        /// <param name="file">file path to upload</param>
        /// <param name="paramName">param name in POST method</param>
        /// <param name="contentType">content type in POST method</param>
        /// <param name="nvc">name value params</param>
        /// <returns>result msg string, or null when the upload failed</returns>
        private static string HttpUploadFile(string url, string file, string paramName, string contentType, System.Collections.Specialized.NameValueCollection nvc)
        {
            LogToFile.Print(string.Format("Uploading {0} to {1}", file, url));
            // The boundary comes from the current tick count in hex, so it differs between
            // uploads.
            var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            var beginBoundary = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Method = "POST";
            request.KeepAlive = true;
            request.Credentials = System.Net.CredentialCache.DefaultCredentials;

            using var requestStream = request.GetRequestStream();

            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            // Each field is written as CRLF, "--" and the boundary, CRLF, then its
            // Content-Disposition header, a blank line and the UTF-8 value; the CRLF before each
            // boundary also ends the previous part.
            foreach (string key in nvc.Keys)
            {
                requestStream.Write(beginBoundary, 0, beginBoundary.Length);
                string formitem = string.Format(formdataTemplate, key, nvc[key]);
                byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                requestStream.Write(formitembytes, 0, formitembytes.Length);
            }
            // This boundary opens the file part, whose header names the form field paramName and
            // the file's bare name.
            requestStream.Write(beginBoundary, 0, beginBoundary.Length);

            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
            string header = string.Format(headerTemplate, paramName, Path.GetFileName(file), contentType);
            byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
            requestStream.Write(headerbytes, 0, headerbytes.Length);

            using var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
            var buffer = new byte[4096];
            int bytesRead = 0;
            // The file is streamed in 4096-byte chunks rather than loaded whole.
            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                requestStream.Write(buffer, 0, bytesRead);
            }

            fileStream.Close();

            // The closing delimiter adds "--" after the boundary to mark the end of the multipart
            // body.
            var endBoundary = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            requestStream.Write(endBoundary, 0, endBoundary.Length);
            requestStream.Close();
            WebResponse resp = null;
            try
            {
                // GetResponse throws for HTTP error statuses as well as network errors, and both
                // end in the catch with a null result. Errors before this point, such as opening
                // the file or the request stream, are not caught here.
                using (resp = request.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Console.Write("Error uploading file", ex);
                if (resp != null)
                {
                    resp.Close();
                    resp = null;
                }
            }
            finally
            {
                request = null;
            }
            return null;
        }
    }
}

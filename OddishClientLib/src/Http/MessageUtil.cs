/*
 * Reads Content-Type and Content-Disposition from response content headers to decide whether a
 * body is a file download and to pull out its file name. Each overload that takes a response
 * message defers to the overload that takes the header collection.
 */
using System;


using System.Linq;

using System.Net.Http;

using System.Net.Http.Headers;




namespace OddishClientLib.Http

{
    class MessageUtil

    {

        public const string HeaderContentType = "Content-Type";

        public const string HeaderContentDisposition = "Content-Disposition";

        public const string ContentDispositionAttachmentPrefix = "attachment; filename=";



        public const string ContentTypeJson = "application/json";

        public const string ContentTypeFile = "application/octet-stream";



        public static string GetContentType(HttpContentHeaders headers)

        {

            // HttpHeaders.GetValues throws when the header is absent, so a reply without it raises
            // an exception instead of returning null.
            return headers.GetValues(HeaderContentType).FirstOrDefault();

        }



        public static string GetContentType(HttpResponseMessage message)

        {

            return GetContentType(message.Content.Headers);

        }



        public static string GetContentDisposition(HttpContentHeaders headers)

        {

            return headers.GetValues(HeaderContentDisposition).FirstOrDefault();

        }



        public static string GetContentDisposition(HttpResponseMessage message)

        {

            return GetContentDisposition(message.Content.Headers);

        }



        public static bool IsFileContentType(string contentType)

        {

            // This is a case-sensitive prefix test, so "application/octet-stream; name=x" counts
            // as a file; a null type throws.
            return contentType.StartsWith(ContentTypeFile);

        }



        public static bool IsFileContentType(HttpContentHeaders headers)

        {

            return IsFileContentType(GetContentType(headers));

        }



        public static bool IsFileContentType(HttpResponseMessage message)

        {

            return IsFileContentType(GetContentType(message));

        }



        public static string GetFileNameFromContentDisposition(string contentDisposition)

        {

            if (contentDisposition.StartsWith(ContentDispositionAttachmentPrefix))

            {

                // For example, "attachment; filename=report.pdf" gives "report.pdf"; a quoted name
                // keeps its quotes, and an inline or differently spaced header gives "".
                return contentDisposition.Substring(ContentDispositionAttachmentPrefix.Length);

            }

            return "";

        }

    }

}

/*
 * Turns an HttpResponseMessage into a FileResponse by one of three routes: a failed status keeps
 * just the status code, an octet-stream body is copied into memory along with its file name, and
 * anything else is read as a JSON code and message. Any exception, such as a missing header or a
 * malformed body, is logged and gives a null result.
 */
using MoltenCoreDotnet.Json;

using Newtonsoft.Json;

using System;

using System.IO;

using System.Net.Http;



namespace OddishClientLib.Http

{

    public class FileResponse

    {

        [JsonProperty("code")]

        public int Code { get; set; }



        [JsonProperty("message")]

        public string Message { get; set; }



        public string FileName { get; set; }

        public Stream FileStream { get; set; }



        public static async System.Threading.Tasks.Task<FileResponse> FromResponseMessage(HttpResponseMessage response)

        {

            try {

                var fileResponse = new FileResponse();

                // No body is read on this branch, so Message, FileName and FileStream stay null;
                // for example, a 500 reply gives a Code of 500 and nothing else.
                if (!response.IsSuccessStatusCode)

                {

                    fileResponse.Code = (int)response.StatusCode;

                }

                else if (MessageUtil.IsFileContentType(response))

                {

                    fileResponse.FileName = MessageUtil.GetFileNameFromContentDisposition(

                        MessageUtil.GetContentDisposition(response)

                    );

                    var fileStream = response.Content.ReadAsStreamAsync().Result;

                    // Copying into a MemoryStream and seeking back to 0 keeps the bytes readable
                    // from the start after the caller disposes the response.
                    fileResponse.FileStream = new MemoryStream();

                    fileStream.CopyTo(fileResponse.FileStream);

                    fileResponse.FileStream.Seek(0, SeekOrigin.Begin);

                }

                else

                {

                    fileResponse = (await response.Content.ReadAsStreamAsync()).ReadAsJson<FileResponse>();

                }



                return fileResponse;

            } catch (Exception ex) {

                Console.WriteLine("[Network.Error] parse FileResponse from response message error, {0}", ex.Message);

                return null;

            }

        }

    }

}

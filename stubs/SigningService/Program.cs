// Stand-in for the code-signing service that DigitalSignatureManager uploads to. It serves what
// DigitalSignatureHttp calls, on 127.0.0.1: POST /api/win_task signs the upload (its bytes
// followed by a trailer line holding their SHA-256), GET /api/win_stat tells a task's state, and
// GET /signed/<name> returns a signed file.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SigningService
{
    public class Program
    {
        /// <summary>
        /// Signed files by the uploaded file's name, and the file name of each signed task.
        /// </summary>
        public static readonly ConcurrentDictionary<string, byte[]> SignedFiles = new ConcurrentDictionary<string, byte[]>();
        private static readonly ConcurrentDictionary<string, string> TaskFiles = new ConcurrentDictionary<string, string>();

        public static void Main(string[] args)
        {
            HttpListener listener;
            // Shortly after another run on these ports, binding them can fail for a while.
            for (var tries = 1; ; tries++)
            {
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:8089/api/");
                listener.Prefixes.Add("http://127.0.0.1:8091/signed/");
                try
                {
                    listener.Start();
                    break;
                }
                catch (SocketException e) when (tries < 90)
                {
                    Console.WriteLine("[SigningService.Info] waiting for the ports: {0}", e.Message);
                    Thread.Sleep(1000);
                }
            }
            Console.WriteLine("[SigningService.Info] listening on http://127.0.0.1:8089/api/ and http://127.0.0.1:8091/signed/");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            try
            {
                var path = request.Url.AbsolutePath;
                if ("POST" == request.HttpMethod && "/api/win_task" == path)
                {
                    var form = MultipartForm.Read(request);
                    var upload = form.Files["file"];
                    var signed = upload.Item2.Concat(Encoding.ASCII.GetBytes(
                        "\n#signature sha256:" + Hex(SHA256.Create().ComputeHash(upload.Item2)) + "\n")).ToArray();
                    SignedFiles[upload.Item1] = signed;
                    TaskFiles[form.Values["task_id"]] = upload.Item1;
                    Console.WriteLine("[SigningService.Info] signed [{0}] for task [{1}]", upload.Item1, form.Values["task_id"]);
                    Reply(context, 200, "{\"status\":0,\"msg\":\"signed\"}");
                }
                else if ("GET" == request.HttpMethod && "/api/win_stat" == path)
                {
                    var taskId = request.QueryString["task_id"] ?? "";
                    Reply(context, 200, TaskFiles.TryGetValue(taskId, out string name)
                        ? string.Format("{{\"status\":0,\"msg\":\"signed\",\"md5\":\"{0}\"}}", Hex(MD5.Create().ComputeHash(SignedFiles[name])))
                        : "{\"status\":1,\"msg\":\"unknown task\"}");
                }
                else if ("GET" == request.HttpMethod && path.StartsWith("/signed/") && SignedFiles.TryGetValue(path.Substring("/signed/".Length), out byte[] file))
                {
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.OutputStream.Write(file, 0, file.Length);
                    context.Response.Close();
                }
                else
                {
                    Reply(context, 404, "{\"status\":404,\"msg\":\"not found\"}");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[SigningService.Error] {0} {1}: {2}", request.HttpMethod, request.Url, e.Message);
                Reply(context, 500, "{\"status\":500,\"msg\":\"error\"}");
            }
        }

        private static void Reply(HttpListenerContext context, int statusCode, string json)
        {
            var body = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
    }
}

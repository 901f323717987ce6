/*
 * Provides a throwaway HTTP server for tests. The constructor picks a free loopback port, starts
 * an HttpListener there and serves requests one at a time on a background thread until Dispose.
 * Each request body is read into LastBody before the handler runs, so tests can check what a
 * client sent, and the Reply helpers write status, content type and body.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OddishClientLib.Tests
{
    /// <summary>
    /// An HttpListener on a free port of 127.0.0.1 that answers each request with its handler.
    /// </summary>
    sealed class LocalHttpServer : IDisposable
    {
        public readonly string Url;
        /// <summary>
        /// Written by the listener thread and holds only the most recent request's body.
        /// </summary>
        public string LastBody;
        private readonly HttpListener listener = new HttpListener();

        public LocalHttpServer(Action<HttpListenerRequest, HttpListenerResponse> handler)
        {
            // Binding to port 0 lets the system choose a free port; the probe is stopped so that
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            this.listener.Prefixes.Add(this.Url);
            this.listener.Start();
            new Thread(() => {
                // After Dispose closes the listener, GetContext throws, the catch swallows it and
                // IsListening ends the loop.
                while (this.listener.IsListening) {
                    // A failing handler costs only that request; the loop carries on with the next
                    // one.
                    try {
                        var context = this.listener.GetContext();
                        // Reading the body here consumes the input stream before the handler sees
                        // the request.
                        this.LastBody = new StreamReader(context.Request.InputStream).ReadToEnd();
                        handler(context.Request, context.Response);
                        // Closing the response sends it; until then the client keeps waiting.
                        context.Response.Close();
                    } catch (Exception) {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public static void Reply(HttpListenerResponse response, int statusCode, string contentType, byte[] body)
        {
            response.StatusCode = statusCode;
            response.ContentType = contentType;
            response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// Encodes the text as UTF-8 and labels it application/json.
        /// </summary>
        public static void Reply(HttpListenerResponse response, int statusCode, string json)
        {
            Reply(response, statusCode, "application/json", Encoding.UTF8.GetBytes(json));
        }

        public void Dispose()
        {
            // Url stays readable after Dispose, which lets a test aim at a port with nothing
            // listening.
            this.listener.Close();
        }
    }
}

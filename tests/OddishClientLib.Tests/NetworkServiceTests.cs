/*
 * Tests NetworkService against a local REST server through ItemService, a subclass that hooks the
 * request and response steps. Replies are JSON envelopes carrying a code plus an entity, entities
 * with a total, or a message. The tests check which HTTP method and body each helper sends, how
 * results are decoded, and how failures surface as HttpException codes. The REST helpers are read
 * with Wait, while Load and PostMultiForm are read through Result.
 */
using OddishClientLib.Http;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using Xunit;

namespace OddishClientLib.Tests
{
    public class NetworkServiceTests
    {
        public class Item
        {
            /// <summary>
            /// Maps the JSON field name to Name, so the server's {"name":…} fills it.
            /// </summary>
            [JsonProperty("name")]
            public string Name { get; set; }
        }

        /// <summary>
        /// A caller's subclass: it signs each request with a header and keeps the last response body.
        /// </summary>
        class ItemService : NetworkService
        {
            public string LastResponseBody;

            protected override void ProcessBeforeSendingRequest(HttpRequestMessage request)
            {
                // The server answers 401 to any request without this header, so every successful
                // call proves the hook ran.
                request.Headers.Add("X-Token", "t0k");
            }

            protected override void ProcessAfterReceivedResponse(HttpResponseMessage response, byte[] responseBody)
            {
                // Keeps the raw body as UTF-8 text so tests can see the envelope that was decoded.
                this.LastResponseBody = Encoding.UTF8.GetString(responseBody);
            }
        }

        /// <summary>
        /// Answers like a REST server: the method and path pick the reply; a request without the
        /// subclass's header is refused.
        /// </summary>
        private static LocalHttpServer StartRestServer()
        {
            return new LocalHttpServer((request, response) => {
                // AbsolutePath leaves out the query string, so the file variant of /upload is
                // picked by QueryString below.
                var route = request.HttpMethod + " " + request.Url.AbsolutePath;
                if ("t0k" != request.Headers["X-Token"]) {
                    LocalHttpServer.Reply(response, 401, "");
                } else if (route.StartsWith("GET /items/_all") || route == "POST /items/_search") {
                    // Total is 7 while only two entities come back, showing that Total is read
                    // from the reply and not counted.
                    LocalHttpServer.Reply(response, 200, "{\"code\":0,\"entities\":[{\"name\":\"a\"},{\"name\":\"b\"}],\"total\":7}");
                } else if (route == "GET /items/1" || route == "POST /items" || route == "PATCH /items/1" || route == "DELETE /items/1") {
                    // The single-entity routes echo the HTTP method as the name, so each assertion
                    // shows which method a helper used.
                    LocalHttpServer.Reply(response, 200, "{\"code\":0,\"entity\":{\"name\":\"" + request.HttpMethod + "\"}}");
                } else if (route == "GET /forbidden") {
                    // An error envelope with its own code 1001 inside an HTTP 403.
                    LocalHttpServer.Reply(response, 403, "{\"code\":1001,\"message\":\"no real name\"}");
                } else if (route == "POST /upload" && request.QueryString["as"] == "file") {
                    response.AddHeader("Content-Disposition", "attachment; filename=result.bin");
                    LocalHttpServer.Reply(response, 200, "application/octet-stream", new byte[] { 1, 2, 3 });
                } else if (route == "POST /upload") {
                    LocalHttpServer.Reply(response, 200, "{\"code\":5,\"message\":\"stored\"}");
                } else {
                    LocalHttpServer.Reply(response, 404, "");
                }
            });
        }

        [Fact]
        public void RestCallsGiveTheServersEntities()
        {
            using (var server = StartRestServer()) {
                var service = new ItemService();
                // GetOne sends GET, and the response hook keeps the body containing "entity".
                Assert.Equal("GET", service.GetOne<Item>(server.Url + "items/1").Wait().Name);
                Assert.Contains("\"entity\"", service.LastResponseBody);

                var all = service.GetAll<Item>(server.Url + "items/_all").Wait();
                Assert.Equal(new[] { "a", "b" }, Array.ConvertAll(all.Entities, i => i.Name));
                Assert.Equal(7, all.Total);

                // The query object is posted as JSON: the ids go out as {"entity_ids":[…]}.
                var found = service.Query<Item, SearchByIdsQuery>(server.Url + "items/_search", new SearchByIdsQuery(new[] { "1", "2" })).Wait();
                Assert.Equal(2, found.Entities.Length);
                Assert.Equal("{\"entity_ids\":[\"1\",\"2\"]}", server.LastBody);

                // Create posts the entity's JSON; Update uses PATCH and Delete uses DELETE on the
                // same path.
                Assert.Equal("POST", service.Create(server.Url + "items", new Item { Name = "new" }).Wait().Name);
                Assert.Equal("{\"name\":\"new\"}", server.LastBody);
                Assert.Equal("PATCH", service.Update(server.Url + "items/1", new Item { Name = "x" }).Wait().Name);
                Assert.Equal("DELETE", service.Delete<Item>(server.Url + "items/1").Wait().Name);
                Assert.Equal("GET", service.Load<Item>(server.Url + "items/1").Result.Name);
            }
        }

        [Fact]
        public void FailuresReachOnErrorAsHttpException()
        {
            using (var server = StartRestServer()) {
                var service = new ItemService();
                // Code and Message come from the JSON envelope, not from the HTTP status 403.
                var error = Assert.Throws<HttpException>(() => service.GetOne<Item>(server.Url + "forbidden").Wait());
                Assert.Equal(1001, error.Code);
                Assert.Equal("no real name", error.Message);

                // An empty 404 body has no envelope, so the code falls back to the HTTP status.
                Assert.Equal(404, Assert.Throws<HttpException>(() => service.GetOne<Item>(server.Url + "missing").Wait()).Code);
                // Load reports the same failure as null instead of throwing.
                Assert.Null(service.Load<Item>(server.Url + "missing").Result);
            }
            // Creating and at once disposing a server gives a URL on a port with nothing
            // listening, which yields CannotConnection.
            var closedPort = new LocalHttpServer((request, response) => { });
            closedPort.Dispose();
            Assert.Equal(RestApiCode.CannotConnection, Assert.Throws<HttpException>(() => new ItemService().GetOne<Item>(closedPort.Url + "items/1").Wait()).Code);
        }

        [Fact]
        public void PostMultiFormGivesAFileOrAJsonBody()
        {
            // Every call sends the same file, which each call must have closed.
            var upload = new OddishPath(Path.Combine(TestDir.Create(), "photo.png"));
            File.WriteAllText(upload.ToString(), "png bytes");
            Func<Tuple<string, OddishPath>[]> files = () => new[] { Tuple.Create("file", upload) };
            using (var server = StartRestServer()) {
                var service = new ItemService();
                var values = new[] { Tuple.Create("title", "holiday") };

                // The Content-Disposition filename becomes FileName, and the body arrives in a
                // MemoryStream.
                var file = service.PostMultiForm(server.Url + "upload?as=file", values, files()).Result;
                Assert.Equal("result.bin", file.FileName);
                Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)file.FileStream).ToArray());
                // The multipart body carries the uploaded file's name and the form values.
                Assert.Contains("filename=photo.png", server.LastBody);
                Assert.Contains("holiday", server.LastBody);

                var json = service.PostMultiForm(server.Url + "upload", values, files()).Result;
                // A JSON reply fills Code and Message and leaves FileStream null.
                Assert.Equal(5, json.Code);
                Assert.Equal("stored", json.Message);
                Assert.Null(json.FileStream);

                // Unlike GetOne, PostMultiForm reports a 404 as a result with that code rather
                // than throwing.
                Assert.Equal(404, service.PostMultiForm(server.Url + "nothing", values, files()).Result.Code);
            }
        }
    }
}

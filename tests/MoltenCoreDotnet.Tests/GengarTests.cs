/*
 * Tests Gengar's Server, Router and Connection over a real named pipe. Each test uses a pipe name
 * made unique with a GUID, and the test itself plays the pipe client. Send, Read and ReadExactly
 * use the same 4-byte big-endian length framing as NamedPipeConnection. Each wait is bounded by
 * Timeout, so a silent server fails the test instead of hanging it. The first test checks routing
 * and error codes in both the Message and OldMessage formats. The second test answers requests
 * that a Connection sends, then checks that a call after disconnecting fails.
 */
using MoltenCoreDotnet.Gengar;
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MoltenCoreDotnet.Tests
{
    public class GengarTests
    {
        /// <summary>
        /// Bounds every connect, read and event wait in these tests.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The test's end of the pipe: a message is its UTF-8 bytes behind their length in 4 bytes, big-endian.
        /// </summary>
        private static NamedPipeClientStream Connect(string pipeName)
        {
            var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            client.Connect(10000);
            return client;
        }

        private static void Send(NamedPipeClientStream client, string message)
        {
            var body = Encoding.UTF8.GetBytes(message);
            // BitConverter gives the host's byte order. On a little-endian machine, 300 becomes 2C
            // 01 00 00, and reversing it gives the big-endian 00 00 01 2C that the server expects.
            var header = BitConverter.GetBytes(body.Length);
            Array.Reverse(header);
            client.Write(header, 0, 4);
            client.Write(body, 0, body.Length);
            client.Flush();
        }

        private static string Read(NamedPipeClientStream client)
        {
            var header = ReadExactly(client, 4);
            // Reverses back into host order before ToInt32, so 00 00 01 2C reads as 300 on a
            // little-endian machine.
            Array.Reverse(header);
            return Encoding.UTF8.GetString(ReadExactly(client, BitConverter.ToInt32(header, 0)));
        }

        private static byte[] ReadExactly(NamedPipeClientStream client, int length)
        {
            var buffer = new byte[length];
            // The read runs on a task so that Wait(Timeout) can give up. A failing Assert inside
            // the task faults it, so Wait throws and the test fails.
            var read = Task.Run(() => {
                for (int offset = 0; offset < length;) {
                    int n = client.Read(buffer, offset, length - offset);
                    Assert.NotEqual(0, n);
                    offset += n;
                }
            });
            Assert.True(read.Wait(Timeout));
            return buffer;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ServerAnswersRequestsThroughTheRouter(bool isOldMessage)
        {
            var router = new Router();
            // Four routes: a fixed path, a regex, a handler that throws and a handler that returns
            // null. The asserts below expect 500 for the last two.
            router.Register("users/_all", MethodEnum.Get, (c, request) => new Message(Error.Zero(), "all"));
            router.Register("users/[0-9]+", MethodEnum.Get, (c, request) => new Message(Error.Zero(), Util.GetEntityIdFromApi(request.Api)));
            router.Register("broken", MethodEnum.Get, (c, request) => throw new InvalidOperationException("broken"));
            router.Register("silent", MethodEnum.Get, (c, request) => null);
            // A fresh name per run keeps the two Theory cases, and any earlier runs, from meeting
            // the same server.
            var pipeName = "gengar-test-" + Guid.NewGuid();
            new Server(pipeName, router);

            using (var client = Connect(pipeName)) {
                Func<string, Message> ask = api => {
                    var request = new Message("7", MessageTypeEnum.Request, api, MethodEnum.Get, null, "");
                    // In old-message mode the request is converted to OldMessage, and the reply is
                    // expected back in that form. The check below tells the forms apart: the type
                    // is the number 1 in OldMessage and the string "RESPONSE" in Message.
                    Send(client, isOldMessage ? JsonConvert.SerializeObject(OldMessage.FromNewMessage(request)) : JsonConvert.SerializeObject(request));
                    var raw = Read(client);
                    Assert.Contains(isOldMessage ? "\"type\":1" : "\"type\":\"RESPONSE\"", raw);
                    return isOldMessage ? JsonConvert.DeserializeObject<OldMessage>(raw).ToNewMessage() : JsonConvert.DeserializeObject<Message>(raw);
                };

                var reply = ask("users/_all");
                Assert.Equal("all", reply.Body);
                // The request's id, 7, comes back on the reply.
                Assert.Equal("7", reply.Id);
                Assert.Equal(MessageTypeEnum.Response, reply.Type);
                Assert.Equal("42", ask("users/42").Body);
                // No route matches orders/1, so the server answers with code 404.
                Assert.Equal(404, ask("orders/1").Error.Code);
                Assert.Equal(500, ask("broken").Error.Code);
                Assert.Equal(500, ask("silent").Error.Code);
            }
        }

        [Fact]
        public void ConnectionGetsTypedResultsFromThePeerAndFailsWith600WhenThePipeIsGone()
        {
            var pipeName = "gengar-test-" + Guid.NewGuid();
            var server = new Server(pipeName, new Router());
            var connected = new TaskCompletionSource<Connection>();
            var disconnected = new ManualResetEventSlim();
            // TrySetResult is used so that any further ConnectionConnected event does not throw.
            server.ConnectionConnected += c => connected.TrySetResult(c);
            server.ConnectionDisconnected += c => disconnected.Set();

            Connection connection;
            using (var client = Connect(pipeName)) {
                Assert.True(connected.Task.Wait(Timeout));
                connection = connected.Task.Result;

                var entity = new TaskCompletionSource<string>();
                // The connection sends users/42 as a request to the peer. The test plays the peer,
                // reading that request and answering it.
                connection.GetOne<string>("users", "42", e => entity.SetResult(e));
                var rawRequest = Read(client);
                Assert.Contains("\"REQUEST\"", rawRequest);
                var request = JsonConvert.DeserializeObject<Message>(rawRequest);
                Assert.Equal("users/42", request.Api);
                // The reply reuses request.Id so the connection can match it to the pending call.
                // The callback receives "ann" unwrapped from the SingleEntity.
                Send(client, JsonConvert.SerializeObject(new Message(request.Id, MessageTypeEnum.Response, request.Api, request.Method,
                    Error.Zero(), JsonConvert.SerializeObject(new SingleEntity<string>("ann")))));
                Assert.True(entity.Task.Wait(Timeout));
                Assert.Equal("ann", entity.Task.Result);

                var collection = new TaskCompletionSource<QueryCollection<int>>();
                connection.GetAll<int>("users", c => collection.SetResult(c));
                request = JsonConvert.DeserializeObject<Message>(Read(client));
                Assert.Equal("users/_all", request.Api);
                Send(client, JsonConvert.SerializeObject(new Message(request.Id, MessageTypeEnum.Response, request.Api, request.Method,
                    Error.Zero(), JsonConvert.SerializeObject(new QueryCollection<int>(new[] { 1, 2 }, 5)))));
                Assert.True(collection.Task.Wait(Timeout));
                Assert.Equal(new[] { 1, 2 }, collection.Task.Result.Entities);
                Assert.Equal(5, collection.Task.Result.Total);
            }

            // Leaving the using block closes the client end, which should raise
            // ConnectionDisconnected on the server.
            Assert.True(disconnected.Wait(Timeout));
            Error error = null;
            // error is checked right after this call with no wait, so the failure callback with
            // code 600 is expected to run before Delete returns.
            connection.Delete<string>("users", "42", e => { }, e => error = e);
            Assert.Equal(600, error.Code);
        }
    }
}

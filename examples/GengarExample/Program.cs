/*
 * Runs both ends of a Gengar exchange in one process. A Router maps GET on users/<digits> to a
 * handler that wraps the id in a SingleEntity, and a Server serves that router on the pipe
 * gengar-example. Main then connects as a client and sends one framed request message as JSON. It
 * prints the framed reply. Write and Read use the same 4-byte big-endian length framing as
 * NamedPipeConnection.
 */
using MoltenCoreDotnet.Gengar;
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Text;

namespace GengarExample
{
    /// <summary>
    /// Serves GET users/[0-9]+ on a named pipe, then asks for one user as a pipe client would.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Defaults to 42. A non-numeric argument does not match the users/[0-9]+ pattern, so
            // the handler is not used.
            var userId = args.Length > 0 ? args[0] : "42";
            var router = new Router();
            router.Register("users/[0-9]+", MethodEnum.Get, (connection, request) =>
                new Message(Error.Zero(), JsonConvert.SerializeObject(new SingleEntity<string>("user " + Util.GetEntityIdFromApi(request.Api)))));
            new Server("gengar-example", router);

            using (var client = new NamedPipeClientStream(".", "gengar-example", PipeDirection.InOut))
            {
                // Throws a TimeoutException if the server is not listening within 10000 ms.
                client.Connect(10000);
                var request = new Message("1", MessageTypeEnum.Request, "users/" + userId, MethodEnum.Get, null, "");
                Write(client, JsonConvert.SerializeObject(request));
                Console.WriteLine("reply: {0}", Read(client));
            }
        }

        /// <summary>
        /// A message on the pipe is its UTF-8 bytes behind their length in 4 bytes, big-endian.
        /// </summary>
        static void Write(PipeStream pipe, string message)
        {
            var body = Encoding.UTF8.GetBytes(message);
            // The header matches NamedPipeConnection.PushMessage: a 300-byte body gives 0, 0, 1,
            // 44.
            pipe.Write(new[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length }, 0, 4);
            pipe.Write(body, 0, body.Length);
            pipe.Flush();
        }

        static string Read(PipeStream pipe)
        {
            var header = ReadExactly(pipe, 4);
            // The length is rebuilt from the header before the body is read, so 0, 0, 1, 44 reads
            // 300 bytes.
            return Encoding.UTF8.GetString(ReadExactly(pipe, (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3]));
        }

        static byte[] ReadExactly(PipeStream pipe, int length)
        {
            var buffer = new byte[length];
            for (int offset = 0, read; offset < length; offset += read)
            {
                read = pipe.Read(buffer, offset, length - offset);
                if (0 == read)
                {
                    // Unlike NamedPipeConnection.ReadExactly, which returns null, an early end
                    // throws here, so Read never returns a partial reply.
                    throw new Exception("the pipe closed");
                }
            }
            return buffer;
        }
    }
}

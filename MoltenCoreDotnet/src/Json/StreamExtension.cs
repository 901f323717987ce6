using Newtonsoft.Json;
using System.IO;

namespace MoltenCoreDotnet.Json
{
    public static class StreamExtension
    {
        /// <summary>
        /// Reads one JSON value from the stream, then disposes the stream.
        /// </summary>
        public static T ReadAsJson<T>(this Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream))) {
                return JsonSerializer.CreateDefault().Deserialize<T>(reader);
            }
        }
    }
}

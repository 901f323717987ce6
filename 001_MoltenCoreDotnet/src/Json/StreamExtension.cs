using Newtonsoft.Json;
using System.IO;

namespace MoltenCoreDotnet.Json
{
    public static class StreamExtension
    {
        /// <summary>
        /// Reads the whole stream as UTF-8 JSON and disposes it.
        /// </summary>
        public static T ReadAsJson<T>(this Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream)))
            {
                return JsonSerializer.CreateDefault().Deserialize<T>(reader);
            }
        }
    }
}

/*
 * Error payload serialized to JSON as code and message; Zero builds code 0 with an empty message,
 * which Util treats as success because it reports only non-zero codes.
 */
using MoltenCoreDotnet.DataStruct;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MoltenCoreDotnet.Gengar
{
    public class Error
    {
        [JsonProperty(PropertyName = "code")]
        public int Code { get; set; }
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        public Error(int code, string message)
        {
            this.Code = code;
            this.Message = message;
        }

        public static Error Zero()
        {
            return new Error(0, "");
        }
    }
}

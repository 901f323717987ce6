/*
 * The JSON envelope for requests and responses: id, type, api, method, an Error, and a body string
 * that itself holds JSON, such as a SingleEntity or QueryCollection that Util deserializes.
 * StringEnumConverter writes both enums as their names, not as numbers.
 */
using MoltenCoreDotnet.DataStruct;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MoltenCoreDotnet.Gengar
{
    public class Message
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        /// <summary>
        /// Populate sets a type missing from the JSON to its default when deserializing.
        /// </summary>
        [JsonProperty(PropertyName = "type", DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MessageTypeEnum Type { get; set; }
        [JsonProperty(PropertyName = "api")]
        public string Api { get; set; }
        [JsonProperty(PropertyName = "method", DefaultValueHandling = DefaultValueHandling.Populate)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MethodEnum Method { get; set; }
        [JsonProperty(PropertyName = "error")]
        public Error Error { get; set; }
        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }

        /// <summary>
        /// The parameterless constructor lets Json.NET create the object and fill its properties.
        /// </summary>
        public Message() { }

        public Message(string id, MessageTypeEnum type, string api, MethodEnum method, 
            Error error, string body)
        {
            this.Id = id;
            this.Type = type;
            this.Api = api;
            this.Method = method;
            this.Error = error;
            this.Body = body;
        }

        /// <summary>
        /// For replies that carry only an error and a body; the other fields stay unset.
        /// </summary>
        public Message(Error error, string body)
        {
            this.Error = error;
            this.Body = body;
        }
    }
}

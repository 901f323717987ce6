/*
 * Has the same fields and JSON names as Message, but without StringEnumConverter, so Json.NET
 * writes and reads type and method as numbers. ToNewMessage and FromNewMessage copy each field
 * across, letting code move between the two wire formats.
 */
using MoltenCoreDotnet.DataStruct;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MoltenCoreDotnet.Gengar
{
    public class OldMessage
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "type")]
        public MessageTypeEnum Type { get; set; }
        [JsonProperty(PropertyName = "api")]
        public string Api { get; set; }
        [JsonProperty(PropertyName = "method")]
        public MethodEnum Method { get; set; }
        [JsonProperty(PropertyName = "error")]
        public Error Error { get; set; }
        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }

        public OldMessage() { }

        public Message ToNewMessage()
        {
            return new Message(Id, Type, Api, Method, Error, Body);
        }

        /// <summary>
        /// The Error object is shared by reference between the two messages, not copied.
        /// </summary>
        public static OldMessage FromNewMessage(Message newMessage)
        {
            return new OldMessage
            {
                Id = newMessage.Id,
                Type = newMessage.Type,
                Api = newMessage.Api,
                Method = newMessage.Method,
                Error = newMessage.Error,
                Body = newMessage.Body,
            };
        }
    }
}

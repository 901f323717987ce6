/*
 * Maps the JSON reply of the status query; SignIntoCache treats status 0 as finished and prints
 * msg while waiting.
 */
using Newtonsoft.Json;

namespace OddishClientLib.DigitalSignature.Entity
{
    public class SignatureResult
    {
        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }
        [JsonProperty(PropertyName = "msg")]
        public string Message { get; set; }
        [JsonProperty(PropertyName = "md5")]
        public string MD5 { get; set; }
    }
}

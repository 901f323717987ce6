/*
 * A code and message pair read from JSON error bodies; Newtonsoft fills it through its only
 * constructor, matching the parameter names.
 */
using Newtonsoft.Json;






namespace OddishClientLib.Http

{
    public class Error

    {

        [JsonProperty("code")]

        public int Code { get; set; }



        [JsonProperty("message")]

        public string Message { get; set; }



        public Error(int code, string message)

        {

            Code = code;

            Message = message;

        }

    }

}

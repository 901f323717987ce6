using MoltenCoreDotnet.Json;

using Newtonsoft.Json;

using System;


using System.IO;




namespace OddishClientLib.Http

{
    public class QueryEntityResponse<T>

    {

        // Common query response items

        [JsonProperty("code")]

        public int Code { get; set; }



        [JsonProperty("message")]

        public string Message { get; set; }



        // result entity list

        [JsonProperty("entities")]

        public T[] Entities { get; set; }



        // total number of entities meets the given conditions with in a specific range (maybe there are more)

        [JsonProperty("total")]

        public int Total { get; set; }



        /// <summary>
        /// Returns null on parse failure instead of throwing.
        /// </summary>
        public static QueryEntityResponse<T> FromJsonStream(Stream stream)

        {

            try {

                return stream.ReadAsJson<QueryEntityResponse<T>>();

            } catch (Exception e) {

                Console.WriteLine("[Network.Error] QueryEntityResponse FromJsonStream error, {0}", e.Message);

                return null;

            }

        }

    }

}

/*
 * The {code, message, entity} envelope of a single-entity reply. NetworkService parses reply
 * bodies into it and passes on only Entity.
 */
using MoltenCoreDotnet.Json;

using Newtonsoft.Json;

using System;


using System.IO;




namespace OddishClientLib.Http

{
    public class SingleEntityResponse<T>

    {

        // Common query response items

        [JsonProperty("code")]

        public int Code { get; set; }



        [JsonProperty("message")]

        public string Message { get; set; }



        // Main load data of response

        [JsonProperty("entity")]

        public T Entity { get; set; }



        public static SingleEntityResponse<T> FromJsonStream(Stream stream)

        {

            // Any read or JSON error is logged and gives null, so a caller reading .Entity on the
            // result gets a NullReferenceException.
            try

            {

                return stream.ReadAsJson<SingleEntityResponse<T>>();

            }

            catch (Exception e)

            {

                Console.WriteLine("[Network.Error] SingleEntityResponse FromJsonStream error, {0}", e.Message);

                return null;

            }

        }

    }

}

/*
 * The request body for fetching entities by id; it serializes as, for example,
 * {"entity_ids":["a","b"]}.
 */
using Newtonsoft.Json;

using System;





namespace OddishClientLib.Http

{
    public class SearchByIdsQuery

    {

        // Array of entity's id to get

        [JsonProperty("entity_ids")]

        public string[] EntityIds { get; set; }



        public SearchByIdsQuery(string[] entityIds)

        {

            EntityIds = entityIds;

        }

    }

}

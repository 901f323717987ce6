/*
 * A page of query results for JSON bodies, with the entities under "entities" and a total under
 * "total"; Util.ToBodyHandler reads it back.
 */
using MoltenCoreDotnet.DataStruct;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MoltenCoreDotnet.Gengar
{
    public class QueryCollection<T>
    {
        [JsonProperty(PropertyName = "entities")]
        public T[] Entities { get; set; }
        [JsonProperty(PropertyName = "total")]
        public int Total { get; set; }

        public QueryCollection(T[] entities, int total)
        {
            this.Entities = entities;
            this.Total = total;
        }
    }
}

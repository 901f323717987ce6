/*
 * Wraps one query object under the JSON name "query" for a message body.
 */
using MoltenCoreDotnet.DataStruct;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MoltenCoreDotnet.Gengar
{
    public class SingleQuery<T>
    {
        [JsonProperty(PropertyName = "query")]
        public T Query { get; set; }

        public SingleQuery(T query)
        {
            this.Query = query;
        }
    }
}

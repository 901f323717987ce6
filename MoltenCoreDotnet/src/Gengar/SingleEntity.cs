/*
 * Wraps one entity under the JSON name "entity"; Util's entity body handler unwraps it.
 */
using MoltenCoreDotnet.DataStruct;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MoltenCoreDotnet.Gengar
{
    public class SingleEntity<T>
    {
        [JsonProperty(PropertyName = "entity")]
        public T Entity { get; set; }

        public SingleEntity(T entity)
        {
            this.Entity = entity;
        }
    }
}

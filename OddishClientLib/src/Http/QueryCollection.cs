/*
 * Pairs an array of entities with the server's total count; both are stored as given.
 */
namespace OddishClientLib.Http

{
    public class QueryCollection<T>

    {

        public QueryCollection(T[] entities, int total)

        {

            Entities = entities;

            Total = total;

        }



        public T[] Entities { get; set; }



        public int Total { get; set; }

    }

}

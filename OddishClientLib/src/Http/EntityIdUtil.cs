/*
 * Treats the string "0" as the id of an entity not yet created; a valid id is any other non-empty
 * string.
 */
namespace OddishClientLib.Http

{
    public class EntityIdUtil

    {

        public static string NewCreateEntityId()

        {

            return "0";

        }



        public static bool IsNewCreateEntityId(string entityId)

        {

            return "0" == entityId;

        }



        public static bool IsValidEntityId(string entityId)

        {

            return !string.IsNullOrEmpty(entityId) && !IsNewCreateEntityId(entityId);

        }

    }

}

using System.Runtime.Serialization;

namespace MoltenCoreDotnet.Gengar
{
    /// <summary>
    /// Travels by its EnumMember name in Message and as a number in OldMessage.
    /// </summary>
    public enum MethodEnum
    {
        [EnumMember(Value = "GET")]
        Get,
        [EnumMember(Value = "POST")]
        Post,
        [EnumMember(Value = "PATCH")]
        Patch,
        [EnumMember(Value = "DELETE")]
        Delete
    }
}

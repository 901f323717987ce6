using System.Runtime.Serialization;

namespace MoltenCoreDotnet.Gengar
{
    /// <summary>
    /// Travels by its EnumMember name in Message and as a number in OldMessage.
    /// </summary>
    public enum MessageTypeEnum
    {
        [EnumMember(Value = "REQUEST")]
        Request,
        [EnumMember(Value = "RESPONSE")]
        Response
    }
}

/*
 * Profile kinds, serialized through EnumMember as the short codes CU and TS.
 */
using System.Runtime.Serialization;

namespace SelraVik.Class
{
    public enum ProfileType
    {
        [EnumMember(Value = "CU")] Curve,
        [EnumMember(Value = "TS")] TimeSeries
    }
}

/*
 * Defines enums for print orientation, duplex and scaling; each member's EnumMember attribute
 * gives the string name used in serialized form.
 */
using System.Runtime.Serialization;



namespace MelnoTec.BAF
{
    public enum PrintOrientation
    {
        /// <summary>
        /// Auto is 0, so an unset orientation defaults to it.
        /// </summary>
        [EnumMember(Value = "auto")]
        Auto = 0,
        [EnumMember(Value = "portrait")]
        Portrait = 1,
        [EnumMember(Value = "landscape")]
        Landscape = 2,
    }

    /// <summary>
    /// The EnumMember values are the JSON names written and read through
    /// JsonStringEnumMemberConverter.
    /// </summary>
    public enum PrintDuplexMode
    {
        /// <summary>
        /// Simplex is written as "none" in serialized form, not after its member name.
        /// </summary>
        [EnumMember(Value = "none")]
        Simplex = 0,
        [EnumMember(Value = "shortEdge")]
        DuplexShortEdge = 1,
        [EnumMember(Value = "longEdge")]
        DuplexLongEdge = 2,
    }

    public enum PrintScaleMode
    {
        [EnumMember(Value = "fit")]
        Fit = 0,
        [EnumMember(Value = "actual")]
        ActualSize = 1,
        [EnumMember(Value = "custom")]
        CustomScale = 2,
    }
}

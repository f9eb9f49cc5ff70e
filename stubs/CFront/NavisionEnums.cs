// Stand-in for the enums of Microsoft's C/FRONT .NET client (Microsoft.Navision.CFront),
// with the members that velroza-navision and its shipped settings name.
namespace Microsoft.Navision.CFront
{
    public enum NavisionDriverType
    {
        Native
    }

    public enum NavisionNetType
    {
        Tcp
    }

    public enum NavisionAllowedError
    {
        RecordNotFound
    }

    public enum NavisionFieldType
    {
        NavisionText,
        NavisionBinary,
        NavisionBlob,
        NavisionDate,
        NavisionDateFormula,
        NavisionDecimal,
        NavisionRecordId,
        NavisionTableFilter,
        NavisionTime,
        NavisionOption,
        NavisionBigInteger,
        NavisionBoolean,
        NavisionCode,
        NavisionDateTime,
        NavisionDuration,
        NavisionGuid,
        NavisionInteger
    }
}

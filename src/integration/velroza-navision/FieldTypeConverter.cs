/*
 * Converts between text and the CFront Navision value types, in both directions. GetBytesByType
 * parses a string according to a field's type and returns the bytes that the provider's
 * SetFieldData hands to the client. GetNavisionTypedValue casts a value read from the database to
 * its concrete type, and ToString turns that into text for callers that work only with strings.
 * Both switches cover the same seventeen field types. Any other type yields an empty byte array or
 * a null value rather than an exception.
 */
using System;
using Microsoft.Navision.CFront;

namespace Selletec.ErpLink.Navision
{
    public class FieldTypeConverter
    {
        public static byte[] GetBytesByType(NavisionFieldType fieldType, string value)
        {
            // Most cases call the type's own Parse, so malformed text fails with whatever that
            // Parse throws; nothing is caught here.
            switch (fieldType)
            {
                case NavisionFieldType.NavisionText:
                    return NavisionText.Parse(value).GetBytes();
                case NavisionFieldType.NavisionBinary:
                    return NavisionBinary.Parse(value).GetBytes();
                case NavisionFieldType.NavisionBlob:
                    return NavisionBlob.Parse(value).GetBytes();
                case NavisionFieldType.NavisionDate:
                    return NavisionDate.Parse(value).GetBytes();
                case NavisionFieldType.NavisionDateFormula:
                    return NavisionDateFormula.Parse(value).GetBytes();
                case NavisionFieldType.NavisionDecimal:
                    return NavisionDecimal.Parse(value).GetBytes();
                case NavisionFieldType.NavisionRecordId:
                    return NavisionRecordId.Parse(value).GetBytes();
                case NavisionFieldType.NavisionTableFilter:
                    return NavisionTableFilter.Parse(value).GetBytes();
                case NavisionFieldType.NavisionTime:
                    return NavisionTime.Parse(value).GetBytes();
                case NavisionFieldType.NavisionOption:
                    // Option values are built from the option's integer index, so "2" becomes
                    // NavisionOption(2). Convert.ToInt32 turns a null string into 0 and throws
                    // FormatException on non-numeric text.
                    return new NavisionOption(Convert.ToInt32(value)).GetBytes();
                case NavisionFieldType.NavisionBigInteger:
                    return NavisionBigInteger.Parse(value).GetBytes();
                case NavisionFieldType.NavisionBoolean:
                    return NavisionBoolean.Parse(value).GetBytes();
                case NavisionFieldType.NavisionCode:
                    return NavisionCode.Parse(value).GetBytes();
                case NavisionFieldType.NavisionDateTime:
                    return NavisionDateTime.Parse(value).GetBytes();
                case NavisionFieldType.NavisionDuration:
                    return NavisionDuration.Parse(value).GetBytes();
                case NavisionFieldType.NavisionGuid:
                    return NavisionGuid.Parse(value).GetBytes();
                case NavisionFieldType.NavisionInteger:
                    // Int32.Parse, unlike the Option case, throws ArgumentNullException on null
                    // and FormatException on text such as "12.5".
                    return new NavisionInteger(Int32.Parse(value)).GetBytes();
            }

            // not supported
            return new byte[0];
        }

        public static string ToString(NavisionValue value)
        {
            // The text comes from the concrete type's own ToString, so dates, decimals and the
            // other types are formatted the way those types define.
            object typedValue = GetNavisionTypedValue(value);
            if (typedValue != null)
            {
                return typedValue.ToString();
            }

            // An unknown field type also gives an empty string, which callers cannot tell apart
            // from an empty text field.
            return "";
        }

        public static object GetNavisionTypedValue(NavisionValue value)
        {
            // The cast is chosen from the value's own FieldType tag, so the runtime type of the
            // returned object matches that tag.
            switch (value.FieldType)
            {
                case NavisionFieldType.NavisionText:
                    return (NavisionText)value;
                case NavisionFieldType.NavisionBinary:
                    return (NavisionBinary)value;
                case NavisionFieldType.NavisionBlob:
                    return (NavisionBlob)value;
                case NavisionFieldType.NavisionDate:
                    return (NavisionDate)value;
                case NavisionFieldType.NavisionDateFormula:
                    return (NavisionDateFormula)value;
                case NavisionFieldType.NavisionDecimal:
                    return (NavisionDecimal)value;
                case NavisionFieldType.NavisionRecordId:
                    return (NavisionRecordId)value;
                case NavisionFieldType.NavisionTableFilter:
                    return (NavisionTableFilter)value;
                case NavisionFieldType.NavisionTime:
                    return (NavisionTime)value;
                case NavisionFieldType.NavisionOption:
                    return (NavisionOption)value;
                case NavisionFieldType.NavisionBigInteger:
                    return (NavisionBigInteger)value;
                case NavisionFieldType.NavisionBoolean:
                    return (NavisionBoolean)value;
                case NavisionFieldType.NavisionCode:
                    return (NavisionCode)value;
                case NavisionFieldType.NavisionDateTime:
                    return (NavisionDateTime)value;
                case NavisionFieldType.NavisionDuration:
                    return (NavisionDuration)value;
                case NavisionFieldType.NavisionGuid:
                    return (NavisionGuid)value;
                case NavisionFieldType.NavisionInteger:
                    return (NavisionInteger)value;
            }

            return null;
        }
    }
}

using System;
using Microsoft.Navision.CFront;

namespace Selletec.ErpLink.Navision
{
    public class FieldTypeConverter
    {
        public static byte[] GetBytesByType(NavisionFieldType fieldType, string value)
        {
            switch (fieldType)
            {
                case NavisionFieldType.NavisionText:
                    var text = NavisionText.Parse(value);
                    return text.GetBytes();
                case NavisionFieldType.NavisionBinary:
                    var binary = NavisionBinary.Parse(value);
                    return binary.GetBytes();
                case NavisionFieldType.NavisionBlob:
                    var blob = NavisionBlob.Parse(value);
                    return blob.GetBytes();
                case NavisionFieldType.NavisionDate:
                    var date = NavisionDate.Parse(value);
                    return date.GetBytes();
                case NavisionFieldType.NavisionDateFormula:
                    var dateFormula = NavisionDateFormula.Parse(value);
                    return dateFormula.GetBytes();
                case NavisionFieldType.NavisionDecimal:
                    var decimalValue = NavisionDecimal.Parse(value);
                    return decimalValue.GetBytes();
                case NavisionFieldType.NavisionRecordId:
                    var recordId = NavisionRecordId.Parse(value);
                    return recordId.GetBytes();
                case NavisionFieldType.NavisionTableFilter:
                    var tableFilter = NavisionTableFilter.Parse(value);
                    return tableFilter.GetBytes();
                case NavisionFieldType.NavisionTime:
                    var time = NavisionTime.Parse(value);
                    return time.GetBytes();
                case NavisionFieldType.NavisionOption:
                    var option = new NavisionOption(Convert.ToInt32(value));
                    return option.GetBytes();
                case NavisionFieldType.NavisionBigInteger:
                    var biginteger = NavisionBigInteger.Parse(value);
                    return biginteger.GetBytes();
                case NavisionFieldType.NavisionBoolean:
                    var boolean = NavisionBoolean.Parse(value);
                    return boolean.GetBytes();
                case NavisionFieldType.NavisionCode:
                    var code = NavisionCode.Parse(value);
                    return code.GetBytes();
                case NavisionFieldType.NavisionDateTime:
                    var datetime = NavisionDateTime.Parse(value);
                    return datetime.GetBytes();
                case NavisionFieldType.NavisionDuration:
                    var duration = NavisionDuration.Parse(value);
                    return duration.GetBytes();
                case NavisionFieldType.NavisionGuid:
                    var guid = NavisionGuid.Parse(value);
                    return guid.GetBytes();
                case NavisionFieldType.NavisionInteger:
                    var integer = new NavisionInteger(Int32.Parse(value));
                    return integer.GetBytes();
            }

            // not supported
            return new byte[0];
        }

        public static string ToString(NavisionValue value)
        {
            object typedValue = GetNavisionTypedValue(value);
            if (typedValue != null)
            {
                return typedValue.ToString();
            }

            return "";
        }

        public static object GetNavisionTypedValue(NavisionValue value)
        {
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

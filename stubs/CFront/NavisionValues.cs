// Stand-in for the value types of Microsoft's C/FRONT .NET client (Microsoft.Navision.CFront):
// each holds a value of its field type, written and read as its invariant text in UTF-8.
using System;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Microsoft.Navision.CFront
{
    public abstract class NavisionValue
    {
        internal readonly object Value;

        public NavisionFieldType FieldType { get; private set; }

        protected NavisionValue(NavisionFieldType fieldType, object value)
        {
            FieldType = fieldType;
            var text = value as string;
            Value = text == null ? value : Decode(fieldType, text);
        }

        public byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes(ToString());
        }

        public override string ToString()
        {
            if (Value is DateTime)
                return ((DateTime) Value).ToString(FieldType == NavisionFieldType.NavisionDate ? "yyyy-MM-dd" : "s", CultureInfo.InvariantCulture);
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        internal static NavisionValue Create(NavisionFieldType fieldType, object value)
        {
            var type = typeof(NavisionValue).Assembly.GetType(typeof(NavisionValue).Namespace + "." + fieldType);
            return (NavisionValue) Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { value }, null);
        }

        internal static object Decode(NavisionFieldType fieldType, string text)
        {
            var culture = CultureInfo.InvariantCulture;
            switch (fieldType)
            {
                case NavisionFieldType.NavisionCode:
                    return text.ToUpperInvariant();
                case NavisionFieldType.NavisionInteger:
                case NavisionFieldType.NavisionOption:
                    return int.Parse(text, culture);
                case NavisionFieldType.NavisionBigInteger:
                case NavisionFieldType.NavisionDuration:
                    return long.Parse(text, culture);
                case NavisionFieldType.NavisionDecimal:
                    return decimal.Parse(text, NumberStyles.Number, culture);
                case NavisionFieldType.NavisionBoolean:
                    return text == "1" || (text != "0" && bool.Parse(text));
                case NavisionFieldType.NavisionDate:
                case NavisionFieldType.NavisionDateTime:
                    return DateTime.Parse(text, culture);
                case NavisionFieldType.NavisionTime:
                    return TimeSpan.Parse(text, culture);
                case NavisionFieldType.NavisionGuid:
                    return Guid.Parse(text);
            }
            return text;
        }
    }

    public class NavisionText : NavisionValue
    {
        internal NavisionText(object value) : base(NavisionFieldType.NavisionText, value) { }
        public static NavisionText Parse(string value) { return new NavisionText(value); }
    }

    public class NavisionBinary : NavisionValue
    {
        internal NavisionBinary(object value) : base(NavisionFieldType.NavisionBinary, value) { }
        public static NavisionBinary Parse(string value) { return new NavisionBinary(value); }
    }

    public class NavisionBlob : NavisionValue
    {
        internal NavisionBlob(object value) : base(NavisionFieldType.NavisionBlob, value) { }
        public static NavisionBlob Parse(string value) { return new NavisionBlob(value); }
    }

    public class NavisionDate : NavisionValue
    {
        internal NavisionDate(object value) : base(NavisionFieldType.NavisionDate, value) { }
        public static NavisionDate Parse(string value) { return new NavisionDate(value); }
    }

    public class NavisionDateFormula : NavisionValue
    {
        internal NavisionDateFormula(object value) : base(NavisionFieldType.NavisionDateFormula, value) { }
        public static NavisionDateFormula Parse(string value) { return new NavisionDateFormula(value); }
    }

    public class NavisionDecimal : NavisionValue
    {
        internal NavisionDecimal(object value) : base(NavisionFieldType.NavisionDecimal, value) { }
        public static NavisionDecimal Parse(string value) { return new NavisionDecimal(value); }
    }

    public class NavisionRecordId : NavisionValue
    {
        internal NavisionRecordId(object value) : base(NavisionFieldType.NavisionRecordId, value) { }
        public static NavisionRecordId Parse(string value) { return new NavisionRecordId(value); }
    }

    public class NavisionTableFilter : NavisionValue
    {
        internal NavisionTableFilter(object value) : base(NavisionFieldType.NavisionTableFilter, value) { }
        public static NavisionTableFilter Parse(string value) { return new NavisionTableFilter(value); }
    }

    public class NavisionTime : NavisionValue
    {
        internal NavisionTime(object value) : base(NavisionFieldType.NavisionTime, value) { }
        public static NavisionTime Parse(string value) { return new NavisionTime(value); }
    }

    public class NavisionOption : NavisionValue
    {
        public NavisionOption(int value) : base(NavisionFieldType.NavisionOption, value) { }
    }

    public class NavisionBigInteger : NavisionValue
    {
        internal NavisionBigInteger(object value) : base(NavisionFieldType.NavisionBigInteger, value) { }
        public static NavisionBigInteger Parse(string value) { return new NavisionBigInteger(value); }
    }

    public class NavisionBoolean : NavisionValue
    {
        internal NavisionBoolean(object value) : base(NavisionFieldType.NavisionBoolean, value) { }
        public static NavisionBoolean Parse(string value) { return new NavisionBoolean(value); }
    }

    public class NavisionCode : NavisionValue
    {
        internal NavisionCode(object value) : base(NavisionFieldType.NavisionCode, value) { }
        public static NavisionCode Parse(string value) { return new NavisionCode(value); }
    }

    public class NavisionDateTime : NavisionValue
    {
        internal NavisionDateTime(object value) : base(NavisionFieldType.NavisionDateTime, value) { }
        public static NavisionDateTime Parse(string value) { return new NavisionDateTime(value); }
    }

    public class NavisionDuration : NavisionValue
    {
        internal NavisionDuration(object value) : base(NavisionFieldType.NavisionDuration, value) { }
        public static NavisionDuration Parse(string value) { return new NavisionDuration(value); }
    }

    public class NavisionGuid : NavisionValue
    {
        internal NavisionGuid(object value) : base(NavisionFieldType.NavisionGuid, value) { }
        public static NavisionGuid Parse(string value) { return new NavisionGuid(value); }
    }

    public class NavisionInteger : NavisionValue
    {
        public NavisionInteger(int value) : base(NavisionFieldType.NavisionInteger, value) { }
    }
}

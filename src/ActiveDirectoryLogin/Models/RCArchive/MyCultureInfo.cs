/*
 * Normalises decimal text by parsing it under the current thread culture and rewriting it with a
 * "." decimal separator, falling back to the original text when parsing fails.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace ActiveDirectoryLogin.Models.RCArchive
{
    public static class MyCultureInfo
    {
        [DataMember]
        static CultureInfo ci;
        static NumberFormatInfo numberFormat;
        static MyCultureInfo()
        {
            ci = CultureInfo.CreateSpecificCulture("en-US");
            numberFormat = new NumberFormatInfo();
            numberFormat.NumberDecimalSeparator = ".";
        }
        public static CultureInfo Get()
        {
            return ci;
        }
        public static bool ParseDecimal(dynamic value, out decimal parsedValue)
        {
            var culture = CultureInfo.CurrentCulture;
            // Float allows a sign, decimal point and exponent but no thousands separators, so
            // "1,000.5" fails under en-US.
            var numStyle = NumberStyles.Float;
            return Decimal.TryParse((Convert.ToString(value)), numStyle, culture, out parsedValue);
        }
        public static string DecimalToString(decimal value)
        {
            return value.ToString(numberFormat);
        }
        public static string ParseDecimalToString(dynamic value)
        {
            decimal resultValue;
            // Under a comma-decimal culture, "1,5" becomes "1.5"; unparsable input comes back
            // unchanged.
            if (ParseDecimal(value, out resultValue))
                return DecimalToString(resultValue);
            else return Convert.ToString(value);
        }
    }
}

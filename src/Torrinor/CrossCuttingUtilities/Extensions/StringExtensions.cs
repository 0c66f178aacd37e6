using System;
using System.Linq;
using System.Text;

namespace Torrinor.CrossCuttingUtilities.Extensions
{
    /// <summary>
    /// Conversions of strings to bytes.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The bytes a hexadecimal string spells, two digits a byte, such as the RSA-encrypted
        /// passwords the browser sends: "0aff" gives { 0x0A, 0xFF }.
        /// </summary>
        public static byte[] StringToByteArray(this string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = Convert.ToByte(hex.Substring(index * 2, 2), 16);
            }

            return bytes;
        }

        /// <summary>
        /// The UTF-8 bytes of the string, as response bodies are sent.
        /// </summary>
        public static byte[] GetBytes(this string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// The UTF-8 bytes of the string, one character each, as a panel that takes single-byte
        /// text stores UTF-8 text: "é" gives "\u00C3\u00A9".
        /// </summary>
        public static string UnicodeToUTF8(this string value)
        {
            return value == null ? null : new string(Encoding.UTF8.GetBytes(value).Select(b => (char)b).ToArray());
        }

        /// <summary>
        /// The text whose UTF-8 bytes the characters are (the reverse of UnicodeToUTF8); the string
        /// itself when its characters are no UTF-8 bytes.
        /// </summary>
        public static string UTF8ToUnicode(this string value)
        {
            if (value == null || value.Any(c => c > 255))
            {
                return value;
            }

            try
            {
                return new UTF8Encoding(false, true).GetString(value.Select(c => (byte)c).ToArray());
            }
            catch (ArgumentException)
            {
                return value;
            }
        }

        /// <summary>
        /// Whether the text contains the value, compared as the comparison says.
        /// </summary>
        public static bool Contains(this string text, string value, StringComparison comparisonType)
        {
            return text.IndexOf(value, comparisonType) >= 0;
        }
    }
}

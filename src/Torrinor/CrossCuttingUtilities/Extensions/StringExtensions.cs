using System;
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
    }
}

using System;
using System.Text;

namespace brivatro
{
    /// <summary>
    /// Reads the Endtime that the rights table keeps: Base64 of the UTF-8 date text.
    /// </summary>
    internal static class MD5MY
    {
        /// <summary>
        /// Turns a stored Endtime back into the date text that QX parses. Text that is not Base64
        /// throws FormatException.
        /// </summary>
        public static string Decode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}

using System;
using System.Text;

namespace Garlatix
{
    /// <summary>
    /// Obfuscates short texts (user names, passwords) as Base64 of
    /// <see cref="ByteArrayObfuscationHelper"/>, so the result is safe in XML. Decrypt returns
    /// null when the text is not in that form.
    /// </summary>
    public static class StringObfuscationHelper
    {
        public static string Encrypt(string text)
        {
            if (text == null)
                return null;
            return Convert.ToBase64String(ByteArrayObfuscationHelper.Encrypt(Encoding.UTF8.GetBytes(text)));
        }

        public static string Decrypt(string text)
        {
            if (text == null)
                return null;
            try
            {
                var data = ByteArrayObfuscationHelper.Decrypt(Convert.FromBase64String(text));
                return data == null ? null : Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}

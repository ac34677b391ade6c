namespace Garlatix
{
    /// <summary>
    /// Obfuscation of stored texts (device passwords) in the format the service reads back, see
    /// <see cref="StringObfuscationHelper"/>.
    /// </summary>
    public static class StringExtention
    {
        public static string Encrypt(this string text)
        {
            return StringObfuscationHelper.Encrypt(text);
        }

        public static string Decrypt(this string text)
        {
            return StringObfuscationHelper.Decrypt(text);
        }
    }
}

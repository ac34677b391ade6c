using System;
using System.Text;

namespace Garlatix
{
    /// <summary>
    /// Obfuscates the project's own data files (projects, users, configuration, control logs)
    /// that the service and the tool both read. The form is a 4-byte mark followed by the data
    /// XOR-ed with a key stream; Decrypt returns null for anything not in that form.
    /// </summary>
    public static class ByteArrayObfuscationHelper
    {
        private static readonly byte[] Mark = Encoding.ASCII.GetBytes("GXO1");
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("Garlatix.AuthoringService");

        public static byte[] Encrypt(byte[] data)
        {
            if (data == null)
                return null;
            var result = new byte[Mark.Length + data.Length];
            Buffer.BlockCopy(Mark, 0, result, 0, Mark.Length);
            Transform(data, 0, result, Mark.Length, data.Length);
            return result;
        }

        public static byte[] Decrypt(byte[] data)
        {
            if (data == null || data.Length < Mark.Length)
                return null;
            for (var i = 0; i < Mark.Length; i++)
            {
                if (data[i] != Mark[i])
                    return null;
            }
            var result = new byte[data.Length - Mark.Length];
            Transform(data, Mark.Length, result, 0, result.Length);
            return result;
        }

        private static void Transform(byte[] source, int sourceOffset, byte[] dest, int destOffset, int length)
        {
            for (var i = 0; i < length; i++)
            {
                dest[destOffset + i] = (byte)(source[sourceOffset + i] ^ Key[i % Key.Length] ^ (byte)(i * 31));
            }
        }
    }
}

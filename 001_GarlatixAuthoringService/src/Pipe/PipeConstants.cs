/*
 * Defines the 16-byte frame header that pipe requests and responses share, and the helpers that
 * read it and build replies. Fields sit at fixed offsets in the byte order BitConverter uses on
 * the platform: magic at 0, version at 2, command at 4, result code at 6, and a 32-bit payload
 * length at 12. Bytes 8 to 11 stay zero in responses.
 */
using System;

namespace Garlatix.AuthoringService.Pipe
{
    public static class PipeConstants
    {
        public const int HeaderSize = 16;

        private const UInt16 RequestMagicId = 16757;
        private const UInt16 ResponseMagicId = 24917;

        private const int MagicIdIndex = 0;

        private const UInt16 Version = 0x0100;
        private const int VersionIndex = 2;

        private const int CommandIdIndex = 4;

        private const int ResultCodeIndex = 6;

        private const int DataSizeIndex = 12;

        public static UInt16 GetMagicId(byte[] header)
        {
            return BitConverter.ToUInt16(header, MagicIdIndex);
        }

        public static CommandId GetCommandId(byte[] header)
        {
            var id = BitConverter.ToUInt16(header, CommandIdIndex);
            // Enum.ToObject does not check the value, so an unlisted id comes back as an unnamed
            // CommandId that later falls to the default branch of AnalyzeRequest.
            return (CommandId) Enum.ToObject(typeof (CommandId), id);
        }

        public static Int32 GetDataSize(byte[] header)
        {
            return BitConverter.ToInt32(header, DataSizeIndex);
        }

        public static byte[] CreateResponse(CommandId id, ResultCode resulctCode, byte[] data)
        {
            var size = data != null ? data.Length : 0;
            // The buffer holds the header plus the payload. A 5-byte payload gives 21 bytes, with
            // the length 5 written at offset 12 and the data starting at offset 16.
            var response = new byte[HeaderSize + size];

            Buffer.BlockCopy(BitConverter.GetBytes(ResponseMagicId), 0, response, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(Version), 0, response, 2, 2);
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16) id), 0, response, 4, 2);
            Buffer.BlockCopy(BitConverter.GetBytes((UInt16) resulctCode), 0, response, 6, 2);

            Buffer.BlockCopy(BitConverter.GetBytes(size), 0, response, DataSizeIndex, 4);

            if (size > 0)
            {
                Buffer.BlockCopy(data, 0, response, HeaderSize, size);
            }
            return response;
        }

        public static bool ValidateHeader(byte[] header)
        {
            // Only the length and the request magic are checked; the version field is not read.
            if (header == null || header.Length < HeaderSize)
                return false;
            if (GetMagicId(header) != RequestMagicId)
                return false;
            return true;
        }
    }
}

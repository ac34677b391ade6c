using System;
using System.IO;
using System.Linq;

namespace Garlatix
{
    /// <summary>
    /// Provides the ability to identify AAC format
    /// </summary>
    public static class AacFileHelper
    {
        /// <summary>
        /// An ADTS header is 7 bytes, followed by 2 CRC bytes when protection is present.
        /// </summary>
        private const int AdtsHeaderSize = 7;
        private const UInt16 SyncWord = 0xfff;


        private class AdtsHeader
        {
            public byte MpegVersion
            {
                get;
            }

            public byte Layer
            {
                get;
            }

            public bool CrcProtectAbsent
            {
                get;
            }

            public sbyte Profile
            {
                get;
            }

            public byte FrequencyIndex
            {
                get;
            }

            public bool Private
            {
                get;
            }

            public byte ChannelConfiguration
            {
                get;
            }

            public bool Originality
            {
                get;
            }

            public bool Home
            {
                get;
            }

            public bool Copyrighted
            {
                get;
            }

            public bool CopyrightId
            {
                get;
            }

            public int FrameLength
            {
                get;
            }

            public int BufferFullness
            {
                get;
            }

            public byte RawDataBlockCount
            {
                get;
            }

            public AdtsHeader(byte[] data)
            {
                if (data == null || data.Length < AdtsHeaderSize)
                {
                    throw new ArgumentException();
                }

                // Pattern Check
                UInt16 syncWord = (UInt16)((data[0] << 4) | ((data[1] & 0xf0) >> 4));
                // The 12-bit sync word is the first byte plus the high nibble of the second, and
                // it must be all ones.
                if ((syncWord & SyncWord) != SyncWord)
                {
                    throw new FormatException();
                }

                // In ADTS this bit is 0 for MPEG-4 and 1 for MPEG-2.
                MpegVersion        = (byte)    ((data[1] & 0x08) >  0 ? 1 : 0);
                Layer              = (byte)    ((data[1] & 0x06) >> 1);
                CrcProtectAbsent   = (bool)    ((data[1] & 0x01) >  0);

                // Profile is the MPEG-4 audio object type minus one.
                Profile             = (sbyte)   ((data[2] & 0xc0) >> 6);
                FrequencyIndex      = (byte)    ((data[2] & 0x3c) >> 2 );
                Private             = (bool)    ((data[2] & 0x02) > 0 );
                // Channel configuration spans the last bit of byte 2 and the top two bits of byte
                // 3.
                ChannelConfiguration = (byte)   (((data[2] & 0x01) << 2) | ((data[3] & 0xc0) >> 6));

                Originality         = (bool)    ((data[3] & 0x20) > 0 );
                Home                = (bool)    ((data[3] & 0x10) > 0 );
                Copyrighted         = (bool)    ((data[3] & 0x08) > 0 );
                CopyrightId         = (bool)    ((data[3] & 0x04) > 0 );
                // FrameLength is 13 bits across bytes 3 to 5 and includes the header. For example,
                // low bits 0 with byte 4 0x2E and byte 5 0x60 give 368 + 3 = 371.
                FrameLength         = (int)     (((data[3] & 0x03) << 11) | (data[4] << 3) | ((data[5] & 0xe0) >> 5));
                BufferFullness      = (int)     (((data[5] & 0x1f) << 6) | ((data[6] & 0xfc) >> 2));
                RawDataBlockCount   = (byte)    ((data[6] & 0x03));


                Console.WriteLine($"Ver[{MpegVersion}] Profile[{Profile}] FrequencyIndex[{FrequencyIndex}] FrameLength[{FrameLength}] CRC Absent[{CrcProtectAbsent}]");
            }
        }

        private class AdtsFrame
        {
            public AdtsHeader Header
            {
                get;
                set;
            }

            public UInt16 CrcCheck
            {
                get;
                set;
            }

            // Raw Data
            public byte[] RawData
            {
                get;
                set;
            }
        }

        private static bool ValidateFormat(AdtsFrame frame)
        {

            // Layer is always 0 in ADTS
            if (frame.Header.Layer != 0)
            {
                return false;
            }

            // Frequency index 15 is not allowed in ADTS
            if (frame.Header.FrequencyIndex == 0xF)
            {
                return false;
            }

            return true;
        }

        //
        // Ref: https://wiki.multimedia.cx/index.php/ADTS
        //

        public static bool IsAacFormatFile(String filePath)
        {
            if (File.Exists(filePath) == false)
            {
                return false;
            }

            // The extension check ignores case, so ".AAC" passes, and other names are rejected
            // without opening the file.
            if (filePath.EndsWith(".aac", true, null) == false)
            {
                return false;
            }

            try
            {
                using (System.IO.FileStream fstream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // Only files longer than one bare header are parsed.
                    if (fstream.Length <= AdtsHeaderSize)
                    {
                        return false;
                    }

                    AdtsFrame frame = new AdtsFrame();
                    byte[] buffer = new byte[AdtsHeaderSize];
                    fstream.Read(buffer, 0, AdtsHeaderSize);
                    // A sync word mismatch throws FormatException, which the catch below turns
                    // into false.
                    frame.Header = new AdtsHeader(buffer);

                    // A cleared protection-absent bit means two CRC bytes follow the header.
                    if (!frame.Header.CrcProtectAbsent)
                    {
                        byte[] crcBuffer = new byte[2];
                        fstream.Read(crcBuffer, 0, 2);

                        frame.CrcCheck = BitConverter.ToUInt16(crcBuffer.Reverse().ToArray(), 0);
                    }

                    int rawDataSize = frame.Header.CrcProtectAbsent ? 7 : 9;

                    byte[] rawBuffer = new byte[rawDataSize];
                    fstream.Read(rawBuffer, 0, rawDataSize);

                    frame.RawData = rawBuffer;
                    
                    // Only the first frame header is checked, and the rest of the file is not
                    // read.
                    if (ValidateFormat(frame))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return false;
            }

            return false;
        }
    }
}

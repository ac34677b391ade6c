using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Garlatix
{
    public static class OggHelper
    {
        public enum VideoCodecType
        {
            Invalid,
            Theora,
            Unknown
        }

        private static readonly byte[] OggHeaderSignature = Encoding.ASCII.GetBytes("fishead");
        private static readonly byte[] TheoraSignature = Encoding.ASCII.GetBytes("theora");
        #region Classes

        /// <summary>
        /// A first packet byte of 0x80 marks the Theora identification header; any other value
        /// means the page is not that header.
        /// </summary>
        private const byte TheoraIndentificationCode = 0x80;

        private class OggPage
        {
            #region Signature

            private static readonly byte[] OggMagic = Encoding.ASCII.GetBytes("OggS");

            #endregion

            [Flags]
            public enum PacketFlagType : byte
            {
                Continue = 0x01,
                First = 0x02,
                Last = 0x04
            }

            public PacketFlagType PacketFlag { get; set; }

            public ulong EndPcmPosition { get; set; }

            public uint Serial { get; set; }

            public uint Page { get; set; }

            public uint CheckSum { get; set; }

            public List<byte[]> Segments { get; set; }

            /// <summary>
            /// Returns null when the magic, version or flag byte does not match, or when reading
            /// throws. It only consumes the bytes of one page, so calling it again continues with
            /// the next page.
            /// </summary>
            public static OggPage CreatePage(Stream reader)
            {
                try
                {
                    // MAGIC
                    var buffOggS = new byte[4];
                    reader.Read(buffOggS, 0, 4);
                    if (!buffOggS.SequenceEqual(OggMagic)) return null;

                    // STREAM_STRUCTURE_VERSION
                    if ((byte) reader.ReadByte() != 0x00) return null;

                    // PacketFlag
                    var buffPacketFlag = (byte) reader.ReadByte();
                    // Only a value equal to one named flag (1, 2 or 4) passes; zero or a
                    // combination such as 0x06 makes this return null.
                    if (!Enum.IsDefined(typeof(PacketFlagType), buffPacketFlag)) return null;

                    var buffEndPcmPosition = new byte[8];
                    reader.Read(buffEndPcmPosition, 0, 8);

                    var buffSerial = new byte[4];
                    reader.Read(buffSerial, 0, 4);

                    var buffPage = new byte[4];
                    reader.Read(buffPage, 0, 4);

                    var buffCheckSum = new byte[4];
                    reader.Read(buffCheckSum, 0, 4);

                    // Segments
                    var nSegmentCount = (byte) reader.ReadByte();
                    var segments = new List<byte[]>(nSegmentCount);
                    var segmentSizeArray = new byte[nSegmentCount];

                    // With a byte counter, the loop stops at 255 at the latest, because the
                    // condition fails there, so i never wraps.
                    for (byte i = 0; i < nSegmentCount; i++)
                        segmentSizeArray[i] = (byte) reader.ReadByte();

                    for (byte i = 0; i < nSegmentCount; i++)
                    {
                        var buff = new byte[segmentSizeArray[i]];
                        reader.Read(buff, 0, buff.Length);
                        segments.Add(buff);
                    }

                    // 終了
                    return new OggPage
                    {
                        PacketFlag = (PacketFlagType) Enum.ToObject(typeof(PacketFlagType), buffPacketFlag),
                        EndPcmPosition = BitConverter.ToUInt64(buffEndPcmPosition.Reverse().ToArray(), 0),
                        Serial = BitConverter.ToUInt32(buffSerial.Reverse().ToArray(), 0),
                        Page = BitConverter.ToUInt32(buffPage.Reverse().ToArray(), 0),
                        CheckSum = BitConverter.ToUInt32(buffCheckSum.Reverse().ToArray(), 0),
                        Segments = segments
                    };
                }
                catch (Exception e)
                {
                    // A parse failure is only logged, and callers treat the null as the end of the
                    // file.
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                    return null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Theora IdentificationHeaderを解析して、解像度を返します。
        /// </summary>
        /// <param name="data">IdentificationHeaderのパケット</param>
        /// <returns>解像度</returns>
        private static Size AnalyzeTheoraIdentificationHeader(byte[] data)
        {
            uint height = 0;
            // Packets shorter than 42 bytes give Size.Empty, which also keeps the reads at offsets
            // 14 to 19 within the array.
            if (data.Length < 42)
            {
                return Size.Empty;
            }

            var offset = 14;
            var widthBytes = new byte[4];
            var heightBytes = new byte[4];

            // The 3-byte big-endian value goes into slots 1 to 3 and is reversed for BitConverter
            // on a little-endian machine, e.g. 00 05 00 becomes 1280.
            Array.Copy(data, offset, widthBytes, 1, 3);
            var width = BitConverter.ToUInt32(widthBytes.Reverse().ToArray(), 0);
            offset = offset + 3;

            Array.Copy(data, offset, heightBytes, 1, 3);
            height = BitConverter.ToUInt32(heightBytes.Reverse().ToArray(), 0);

            return new Size(width, height);
        }


        /// <summary>
        /// Theora動画の場合、Ogg_Pageの中にIdentificationHeaderがあるため、
        /// それを読み出して、そこから解像度を返します。
        /// </summary>
        /// <param name="filePath">動画ファイル</param>
        /// <returns>解像度</returns>
        public static Size AnalyzeFrameSize(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return Size.Empty;
            }

            try
            {
                using (var reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    while (true)
                    {
                        var page = OggPage.CreatePage(reader);

                        // A missing page or a page without segments ends the search with
                        // Size.Empty.
                        if (!(page?.Segments?.Count > 0))
                        {
                            return Size.Empty;
                        }

                        // パケットサイズは1バイトであり、0x80以上のものはヘッダパケットであるため
                        var packetSize = page.Segments[0][0];

                        // ヘッダパケットでないなら解析終了
                        if (packetSize != TheoraIndentificationCode)
                        {
                            // Pages whose first packet starts with "fishead" are skipped; any
                            // other non-header page ends the search.
                            if (!page.Segments[0].Take(OggHeaderSignature.Length)
                                .SequenceEqual(OggHeaderSignature)) break;
                            continue;
                        }

                        // theora以外のヘッダパケットで始まるoggを拒否
                        if (!page.Segments[0].Skip(1).Take(TheoraSignature.Length)
                            .SequenceEqual(TheoraSignature))
                        {
                            // A header packet from another codec is skipped and the next page is
                            // read, whereas AnalyzeFile answers Unknown for it.
                            continue;
                        }

                        return AnalyzeTheoraIdentificationHeader(page.Segments[0]);
                    }
                    // Only reached through the break above.
                    return Size.Empty;
                }
            }
            catch (Exception e)
            {

                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return Size.Empty;
        }

        /// <summary>
        /// Theora動画を表しているかを判定します。
        /// </summary>
        /// <param name="filePath">動画ファイル</param>
        /// <returns>動画のコーデック種別</returns>
        public static VideoCodecType AnalyzeFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return VideoCodecType.Invalid;
            }

            try
            {
                using (var reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    while (true)
                    {
                        var page = OggPage.CreatePage(reader);

                        // An unreadable first page or a page without segments counts as Invalid,
                        // not Unknown.
                        if (!(page?.Segments?.Count > 0))
                        {
                            return VideoCodecType.Invalid;
                        }

                        // パケットサイズは1バイトであり、0x80以上のものはヘッダパケットであるため
                        var packetSize = page.Segments[0][0];

                        // ヘッダパケットでないなら解析終了
                        if (packetSize != TheoraIndentificationCode)
                        {
                            if (!page.Segments[0].Take(OggHeaderSignature.Length)
                                .SequenceEqual(OggHeaderSignature)) break;
                            continue;
                        }

                        // Skipで最初の1byteのみスルー
                        return page.Segments[0].Skip(1).Take(TheoraSignature.Length)
                                   .SequenceEqual(TheoraSignature)
                                   ? VideoCodecType.Theora
                                   : VideoCodecType.Unknown;
                    }
                    // Only reached when a page neither starts with 0x80 nor with "fishead".
                    return VideoCodecType.Unknown;
                }
            }
            catch (Exception e)
            {

                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return VideoCodecType.Invalid;
        }
    }
}

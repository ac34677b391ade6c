using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Garlatix
{
    /// <summary>
    /// Reads MP4 (ISO base media) boxes: each has a 4-byte big-endian size that counts the 8-byte
    /// header, then a 4-character type.
    /// </summary>
    public static class MpegHelper
    {
        private const string SignatureFtyp = "ftyp";
        private const string SignatureMoov = "moov";
        private const string SignatureTrak = "trak";
        private const string SignatureTkhd = "tkhd";
        private const string SignatureMdia = "mdia";
        private const string SignatureHdlr = "hdlr";
        private const string SignatureMinf = "minf";
        private const string SignatureStbl = "stbl";
        private const string SignatureStsd = "stsd";
        private const string SignatureAvc1 = "avc1";
        private const string SignatureHvc1 = "hvc1";
        private const string SignatureHev1 = "hev1";
        private const string SignatureHvc2 = "hvc2";
        private const string SignatureHev2 = "hev2";
        private const string SignatureLhv1 = "lhv1";
        private const string SignatureLhe1 = "lhe1";

        public enum MpegFileType
        {
            Invalid,
            Video_H264,
            Video_H265,
            Other
        }

        /// <summary>
        /// Returns Size.Empty for a missing file, a non-.mp4 name, any read error, or when no tkhd
        /// gives a positive width and height.
        /// </summary>
        public static Size AnalyzeFrameSize(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return Size.Empty;
            }

            // Case-insensitive suffix check; a null culture means the current culture.
            if (!filePath.EndsWith(".mp4", true, null))
            {
                return Size.Empty;
            }

            try
            {
                using (var reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var offset = 0;
                    while (offset < reader.Length)
                    {
                        // The lambda ignores pos and reads from the stream's current position, so
                        // top-level boxes must be consumed strictly in order for offset to match
                        // the stream.
                        var box = CreateBox((dest, pos) => reader.Read(dest, 0, dest.Length), ref offset, reader.Length);
                        if (box != null)
                        {
                            if (MpegHelper.TryGetFrameSize(box, out var size))
                            {
                                return size;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            return Size.Empty;
        }

        /// <summary>
        /// Invalid means the file is missing, not .mp4 or unreadable; Other means no H.264 or H.265
        /// sample entry was found.
        /// </summary>
        public static MpegFileType AnalyzeFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return MpegFileType.Invalid;
            }

            if (!filePath.EndsWith(".mp4", true, null))
            {
                return MpegFileType.Invalid;
            }

            try
            {
                using (var reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var offset = 0;
                    while (offset < reader.Length)
                    {
                        var box = CreateBox((dest, pos) => reader.Read(dest, 0, dest.Length), ref offset, reader.Length);
                        if (box != null)
                        {
                            if (MpegHelper.TryGetFileType(box, out var fileType))
                            {
                                return fileType;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                return MpegFileType.Invalid;
            }
            return MpegFileType.Other;
        }

        private class MpegBox
        {
            public string Signature { get; set; }
            public byte[] Data { get; set; }
            public MpegBox(byte[] signature, byte[] data)
            {
                this.Signature = Encoding.ASCII.GetString(signature);
                this.Data = data;
                Console.WriteLine("Create " + this.Signature);
            }
        }

        private delegate void ReadByteArrayAction(byte[] dest, int offset);

        /// <summary>
        /// pos advances by the full buffer length; the delegate is expected to fill dest
        /// completely.
        /// </summary>
        private static void read(byte[] dest, ref int pos, ref ReadByteArrayAction a)
        {
            a(dest, pos);
            pos += dest.Length;
        }

        private static MpegBox CreateBox(ReadByteArrayAction readBytes, ref int offset)
        {
            return CreateBox(readBytes, ref offset, int.MaxValue);
        }

        /// <summary>
        /// limit is the total byte count available to this box level; offset moves past the box
        /// only on success.
        /// </summary>
        private static MpegBox CreateBox(ReadByteArrayAction readBytes, ref int offset, long limit)
        {
            var currentPos = offset;

            var lengthSign = new byte[4];
            read(lengthSign, ref currentPos, ref readBytes);

            // BitConverter is little-endian here, so the big-endian size is reversed. Example:
            // bytes 00 00 01 00 give 256, so 248 payload bytes follow the header.
            var length = BitConverter.ToInt32(lengthSign.Reverse().ToArray(), 0) - 8;

            var signatureBytes = new byte[4];
            read(signatureBytes, ref currentPos, ref readBytes);
            
            byte[] data = null;
            // A stored size of 8 or less reads only the header, leaves Data null and advances
            // offset by 8.
            if (length > 0)
            {
                // Stops a corrupt size from allocating or reading past the data; public callers
                // catch this exception.
                if (length > limit - currentPos)
                {
                    throw new InvalidDataException("Box length exceeds the available data.");
                }
                data = new byte[length];
                read(data, ref currentPos, ref readBytes);
            }

            offset = currentPos;

            return new MpegBox(signatureBytes, data);
        }

        private static Size AnalyzeTkhdBox(MpegBox tkhdBox)
        {
            var widthBytes = new byte[4];
            // Width and height are 16.16 fixed-point at payload offsets 76 and 80; dividing by
            // 2<<15 (65536) drops the fraction. Example: 0x07800000 gives 1920.
            Array.Copy(tkhdBox.Data, 76, widthBytes, 0, widthBytes.Length);
            var width = BitConverter.ToInt32(widthBytes.Reverse().ToArray(), 0)/(2<<15);

            var heightBytes = new byte[4];
            Array.Copy(tkhdBox.Data, 80, heightBytes, 0, heightBytes.Length);
            var height = BitConverter.ToInt32(heightBytes.Reverse().ToArray(), 0)/(2<<15);
            // Tracks with zero size, such as audio, yield Empty so the search moves on to the next
            // track.
            if (width <= 0 || height <= 0)
            {
                return Size.Empty;
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Descends only moov and trak, so the first tkhd in file order with a positive size wins.
        /// </summary>
        private static bool TryGetFrameSize(MpegBox box, out Size size)
        {
            switch (box.Signature)
            {
                case "tkhd":
                    {
                        size = AnalyzeTkhdBox(box);
                        return !size.IsEmpty;
                    }
                case "moov":
                case "trak":
                    {
                        var offset = 0;
                        while (box.Data?.Length > offset)
                        {
                            // Child boxes are copied out of the parent's Data, so pos is honoured
                            // here and limit is the parent payload length.
                            var subBox = CreateBox((dest, pos) => Array.Copy(box.Data, pos, dest, 0, dest.Length), ref offset, box.Data.Length);
                            if (subBox != null)
                            {
                                if (MpegHelper.TryGetFrameSize(subBox, out size))
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    }
            }
            size = Size.Empty;
            return false;
        }

        /// <summary>
        /// Follows moov, trak, mdia, minf, stbl and stsd down to the sample entry, whose type names
        /// the codec.
        /// </summary>
        private static bool TryGetFileType(MpegBox box, out MpegFileType fileType)
        {
            switch (box.Signature)
            {
                case "avc1":
                    {
                        fileType = MpegFileType.Video_H264;
                        return true;
                    }
                case "hev1":
                case "hev2":
                case "hvc1":
                case "hvc2":
                case "lhe1":
                case "lhv1":
                    {
                        fileType = MpegFileType.Video_H265;
                        return true;
                    }
                case "stsd":
                    {
                        // The stsd payload starts with 4 bytes of version and flags and a 4-byte
                        // entry count, so entries begin at 8.
                        var offset = 8;
                        while (box.Data?.Length > offset)
                        {
                            var subBox = CreateBox((dest, pos) => Array.Copy(box.Data, pos, dest, 0, dest.Length), ref offset, box.Data.Length);
                            if (subBox != null)
                            {
                                if (MpegHelper.TryGetFileType(subBox, out fileType))
                                {
                                    return true;
                                }
                            }
                        }
                        // Returns true even with no recognised entry, so the first video track's
                        // stsd ends the whole search.
                        fileType = MpegFileType.Other;
                        return true;
                    }
                case "mdia":
                    {

                        // Add throws on a repeated child type; AnalyzeFile then reports Invalid.
                        var dic = new System.Collections.Generic.Dictionary<string, MpegBox>();
                        {
                            var offset = 0;
                            while (box.Data?.Length > offset)
                            {
                                var mediaBox = CreateBox((dest, pos) => Array.Copy(box.Data, pos, dest, 0, dest.Length), ref offset, box.Data.Length);
                                dic.Add(mediaBox.Signature, mediaBox);
                            }
                        }
                        if (!dic.ContainsKey("hdlr") || !dic.ContainsKey("minf"))
                        {
                            break;
                        }

                        var mdhrBox = dic["hdlr"];
                        var trackType = new byte[4];
                        // In hdlr the handler type follows 4 bytes of version and flags and 4
                        // pre-defined bytes; only "vide" tracks are inspected further.
                        Array.Copy(mdhrBox.Data, 8, trackType, 0, trackType.Length);

                        if (Encoding.ASCII.GetString(trackType) != "vide")
                        {
                            break;
                        }
                        return MpegHelper.TryGetFileType(dic["minf"], out fileType);
                    }
                case "moov":
                case "trak":
                case "minf":
                case "stbl":
                    {
                        var offset = 0;
                        while (box.Data?.Length > offset)
                        {
                            var subBox = CreateBox((dest, pos) => Array.Copy(box.Data, pos, dest, 0, dest.Length), ref offset, box.Data.Length);
                            if (subBox != null)
                            {
                                if (MpegHelper.TryGetFileType(subBox, out fileType))
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    }
            }
            fileType = MpegFileType.Other;
            return false;
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Garlatix
{
    /// <summary>
    /// Walks a WebM file's EBML element tree (the EBML header, then the Segment, then Tracks and
    /// each TrackEntry) to reach the first video track. Failures come back as Invalid or Size.Empty
    /// instead of being thrown.
    /// </summary>
    public static class WebmHelper
    {
        // Define ElementType
        private const int ROOT_EBML_ID      = 0x1A45DFA3;
        private const int ROOT_SEGMENT_ID   = 0x18538067;
        private const int SEGMENT_TRACKS_ID = 0x1654AE6B;
        private const int TRACKS_ENTRY_ID   = 0xAE;
        private const int ENTRY_TRACKTYPE_ID= 0x83;
        private const int ENTRY_AUDIO_ID    = 0xE1;
        private const int ENTRY_VIDEO_ID    = 0xE0;
        private const int ENTRY_CODECID_ID  = 0x86;
        private const int VIDEO_PXWIDTH_ID  = 0xB0;
        private const int VIDEO_PXHEIGHT_ID = 0xBA;


        /// <summary>
        /// Invalid means the file is missing, lacks the EBML header and Segment, or threw while
        /// reading. Unknown means the structure parsed but no VP8 or VP9 video track was found.
        /// </summary>
        public enum CodecType
        {
            Invalid = 0,
            V8 = 1,
            V9 = 2,
            Unknown = 3,
        }


        private class Container
        {
            public ulong ElementId
            {
                get;
                set;
            }

            public ulong Length
            {
                get;
                set;
            }

            // Raw Data
            public byte[] Data
            {
                get;
                set;
            }
        }

        //
        // Read a VInt from stream. The length of VInt is between 1 to 8 bytes.
        // Count continuous zero bits in Marker bit position from left to right, the count number N indicates there are
        // N bytes left. The Data is represented by rest bit in the first byte and all N bytes.
        //
        static private UInt64 ReadVint(Stream reader, bool ignoreBit=false)
        {
            // Example with the marker kept: first byte 0x1A has its first set bit at i = 3, so
            // three more bytes follow. The bytes 1A 45 DF A3 then shift right by (8 - 4) * 8 = 32
            // bits to give 0x1A45DFA3. A size byte 0x84 read with ignoreBit gives 4.
            byte[] buffer = new byte[8];
            try
            {
                // At end of stream nothing is read and buffer[0] stays zero, so no marker bit is
                // found and 0 is returned. A read failure below ends the same way, and callers
                // treat 0 as the end of the element list.
                reader.Read(buffer, 0, 1);

                byte value = 0x80;  // Marker Bit Position
                for (byte i = 0; i < 8; i++)
                {
                    if ((buffer[0] & value >> i) > 0)
                    {
                        // Sizes drop the marker bit to get their value, while IDs keep it so they
                        // match the constants above as written.
                        if (ignoreBit)
                        {
                            buffer[0] -= (byte)(value >> i) ;
                        }

                        if (i > 0)
                        {
                            reader.Read(buffer, 1, i);
                        }

                        // Interpret the read bytes as a big-endian value
                        return BitConverter.ToUInt64(buffer.Reverse().ToArray(), 0) >> ((8 - (i + 1)) * 8);
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

            return 0;
        }

        //
        // type depends on Element Id
        //
        static private long ConvertArrayValue(byte[] data)
        {
            // Longer payloads cannot fit a long and read as 0. An empty payload also gives 0.
            if (data.Length > 8)
            {
                return 0;
            }

            // Make sure length == 8
            int startPos = 8 - data.Length;
            // Right-aligning pads the high-order bytes with zeros, e.g. payload 02 80 becomes 640.
            byte[] target = new byte[8];

            Array.Copy(data, 0, target, startPos, data.Length);

            return BitConverter.ToInt64(target.Reverse().ToArray(), 0);
        }

        /// <summary>
        /// Reads one element: ID, then size with its marker stripped, then the payload. Returns
        /// null when the ID or size is 0, which every caller uses to stop at the current level.
        /// </summary>
        static private Container ReadContainer(Stream reader)
        {
            ulong id = ReadVint(reader);
            if (id == 0)
            {
                return null;
            }

            ulong size = ReadVint(reader, true);
            if (size == 0)
            {
                return null;
            }

            byte[] data = null;
            if (size > 0)
            {
                // The element cannot hold more bytes than the stream has left
                ulong dataSize = size;
                if (reader.CanSeek)
                {
                    ulong remaining = (ulong)Math.Max(0L, reader.Length - reader.Position);
                    dataSize = Math.Min(size, remaining);
                }

                data = new byte[dataSize];
                reader.Read(data, 0, (int)dataSize);
            }

            return new Container() { ElementId = id, Length = size, Data = data };
        }

        /// <summary>
        /// A later PixelWidth or PixelHeight overrides an earlier one. If either is absent the
        /// result is Size.Empty.
        /// </summary>
        private static Size AnalyzeVideoTag(Container video)
        {
            long width = -1;
            long height = -1;

            using (MemoryStream memoryReader = new MemoryStream(video.Data))
            {
                Container container = ReadContainer(memoryReader);

                while (container != null)
                {
                    switch (container.ElementId)
                    {
                        case VIDEO_PXWIDTH_ID:
                            width = ConvertArrayValue(container.Data);
                            break;
                        case VIDEO_PXHEIGHT_ID:
                            height = ConvertArrayValue(container.Data);
                            break;
                    }

                    container = ReadContainer(memoryReader);
                }
            }

            // element is empty or invalid
            if (width < 0 || height < 0)
            {
                return Size.Empty;
            }

            return new Size(width, height);
        }

        /// <summary>
        /// One recursive method serves the Segment, Tracks and TrackEntry levels, since each ID is
        /// expected only at its own level.
        /// </summary>
        private static bool TryGetFrameSize(Container container, out Size size)
        {
            size = Size.Empty;

            bool find = false;

            using (MemoryStream memoryReader = new MemoryStream(container.Data))
            {
                while (find == false)
                {
                    Container curContainer = ReadContainer(memoryReader);
                    if (curContainer == null)
                    {
                        break;
                    }

                    switch (curContainer.ElementId)
                    {
                        case TRACKS_ENTRY_ID:
                            // A video TrackEntry ends the loop, while other entries return false
                            // and the next sibling is tried.
                            find = TryGetFrameSize(curContainer, out size);
                            break;
                        case ENTRY_TRACKTYPE_ID:
                            // Track type 1 is video in Matroska, and any other type abandons this
                            // entry.
                            if (ConvertArrayValue(curContainer.Data) != 1)
                            {
                                return false;
                            }
                            break;
                        case ENTRY_VIDEO_ID:
                            size = AnalyzeVideoTag(curContainer);
                            // Returns true on the first Video element even when AnalyzeVideoTag
                            // yields Size.Empty.
                            return true;
                        case ENTRY_AUDIO_ID:
                            return false;
                        case SEGMENT_TRACKS_ID:
                            return TryGetFrameSize(curContainer, out size);
                    }
                }
            }

            return find;
        }

        private static bool TryGetCodec(Container container, out CodecType codec)
        {
            codec = CodecType.Unknown;

            bool find = false;

            using (MemoryStream memoryReader = new MemoryStream(container.Data))
            {
                while (find == false)
                {
                    Container curContainer = ReadContainer(memoryReader);
                    if (curContainer == null)
                    {
                        break;
                    }

                    switch (curContainer.ElementId)
                    {
                        case TRACKS_ENTRY_ID:
                            find = TryGetCodec(curContainer, out codec);
                            break;
                        case ENTRY_TRACKTYPE_ID:
                            if (ConvertArrayValue(curContainer.Data) != 1)
                            {
                                return false;
                            }
                            break;
                        case ENTRY_VIDEO_ID:
                            // The codec ID is a sibling of the Video element, so the Video payload
                            // itself is not searched.
                            break;
                        case ENTRY_AUDIO_ID:
                            return false;
                        case ENTRY_CODECID_ID:
                            // The ID is compared case-insensitively. Any other codec ID keeps the
                            // loop running, and the entry ends as not found.
                            string codecString = Encoding.UTF8.GetString(curContainer.Data);
                            Console.WriteLine("Find Codec Id : {0}", codecString);
                            if (String.Compare(codecString, "V_VP8", true) == 0)
                            {
                                codec = CodecType.V8;
                                return true;
                            }
                            else if (String.Compare(codecString, "V_VP9", true) == 0)
                            {
                                codec = CodecType.V9;
                                return true;
                            }
                            break;
                        case SEGMENT_TRACKS_ID:
                            return TryGetCodec(curContainer, out codec);
                    }
                }
            }

            return find;
        }

        //
        // Analyze webm file to retrive video frame size
        //
        static public Size AnalyzeFrameSize(String filePath)
        {
            if (File.Exists(filePath) == false)
            {
                return Size.Empty;
            }

            try
            {
                using (System.IO.FileStream fstream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // 1st Container
                    Container container = ReadContainer(fstream);
                    // The EBML header must be the first element and the Segment the very next one.
                    // Anything between them gives Size.Empty.
                    if (container == null || container.ElementId != ROOT_EBML_ID)
                    {
                        return Size.Empty;
                    }

                    // 2nd Container through Root of Segment
                    container = ReadContainer(fstream);
                    if (container == null || container.ElementId != ROOT_SEGMENT_ID)
                    {
                        return Size.Empty;
                    }

                    Size size;
                    if (TryGetFrameSize(container, out size))
                    {
                        return size;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

            return Size.Empty;
        }



        //
        // Check whether codec type is valid.
        static public CodecType AnalyzeFile(String filePath)
        {
            if (File.Exists(filePath) == false)
            {
                return CodecType.Invalid;
            }

            try
            {
                using (System.IO.FileStream fstream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // 1st Container
                    Container container = ReadContainer(fstream);
                    if (container == null || container.ElementId != ROOT_EBML_ID)
                    {
                        return CodecType.Invalid;
                    }

                    // 2nd Container through Root of Segment
                    container = ReadContainer(fstream);
                    if (container == null || container.ElementId != ROOT_SEGMENT_ID)
                    {
                        return CodecType.Invalid;
                    }

                    CodecType codecType;
                    if (TryGetCodec(container, out codecType))
                    {
                        return codecType;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);

                return CodecType.Invalid;
            }

            return CodecType.Unknown;
        }
    }
}

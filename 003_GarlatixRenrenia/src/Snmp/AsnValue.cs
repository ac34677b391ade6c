/*
 * Base for ASN.1 BER values used in SNMP messages. GetBytes writes a value as tag, length and
 * content, taking the tag and content from the subclass. Parse reads one such element from a byte
 * array and dispatches on its tag to the subclass parsers. It moves the caller's index past the
 * element, so successive calls walk through a buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garlatix.Renrenia.Snmp
{
    abstract class AsnValue
    {
        public List<byte> GetBytes()
        {
            var data = GetDataBytes();

            // A null content list, as NullValue returns, encodes as length 0 with no content
            // bytes.
            var dataLength = data?.Count ?? 0;

            var bytes = new List<byte>();

            bytes.Add(this.GetTag());
            bytes.AddRange(FieldLengthToBytes(dataLength));

            if(data != null)
            {
                bytes.AddRange(data);
            }

            return bytes;
        }

        /// <summary>
        /// BER length: a length below 128 takes a single byte. Otherwise the length is written as
        /// big-endian bytes, preceded by 0x80 plus their count, so 300 = 0x012C becomes 0x82 0x01
        /// 0x2C.
        /// </summary>
        private static List<byte> FieldLengthToBytes(int length)
        {
            if(length < (1 << 7))
            {
                return new List<byte>() { (byte)length };
            }

            var returnByte = new List<byte>();

            for (var i = length; i > 0; i /= (1 << 8)) {
                returnByte.Insert(0, (byte)(i % (1 << 8)));
            }

            returnByte.Insert(0, (byte)(returnByte.Count + (1 << 7)));

            return returnByte;
        }

        /// <summary>
        /// Reverses FieldLengthToBytes. byteLength also counts the first byte, so for 0x82 0x01
        /// 0x2C it is 3 and the result is 1*256 + 0x2C = 300.
        /// </summary>
        private static int BytesToFieldLength(byte[] data, int index, out int byteLength)
        {
            var firstByte = data[index];
            if (firstByte < (1 << 7))
            {
                byteLength = 1;
                return firstByte;
            }
            else
            {
                byteLength = firstByte - (1 << 7) + 1;
                var fieldLength = 0;

                for (var i = 0; i < byteLength - 1; i++)
                {
                    fieldLength = (fieldLength * 256) + data[index + 1 + i];
                }

                return fieldLength;
            }
        }

        public static AsnValue Parse(byte[] data, ref int index)
        {
            var dataGetIndex = index;
            try
            {
                if (data.Length <= index)
                {
                    // 終了
                    return null;
                }

                var type = data[dataGetIndex++];

                var length = BytesToFieldLength(data, dataGetIndex, out var byteLength);

                dataGetIndex += byteLength;

                // The caller's index moves past the whole element before the content is decoded,
                // so an unknown tag still advances it while returning null.
                index = dataGetIndex + length;

                // Take stops at the end of the array, so a length larger than what remains yields
                // a shorter content slice rather than an error.
                var bytes = data.Skip(dataGetIndex).Take(length).ToArray();

                switch (type)
                {
                    case 0x02:  // Integer
                        return IntegerValue.Parse(bytes);
                    case 0x04:  // OctetString
                        return OctetStringValue.Parse(bytes);
                    case 0x05:  // Null
                        return NullValue.Parse(bytes);
                    case 0x06: // ObjectIdentifier
                        return ObjectIdentifierValue.Parse(bytes);
                    case 0x30: // Sequence
                        return SequenceValue.Parse(bytes);
                    case 0xA0: // GetRequest type
                    case 0xA1: // GetNextRequest type
                    case 0xA2: // GetResponse type
                        return SnmpDataValue.Parse(bytes, type);
                }
            }
            catch(Exception e)
            {
                // Any decoding error is written to the console with the offset and a hex dump of
                // the whole buffer, and null is returned. The index may already have moved by
                // then.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(string.Format("Length {0} Offset {1}", data.Length, dataGetIndex));
                Console.WriteLine(string.Join(" ", data.Select(d => d.ToString("X2"))));
            }
            return null;
        }

        protected abstract List<byte> GetDataBytes();
        protected abstract byte GetTag();
    }
}

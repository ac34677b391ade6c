/*
 * Converts an ASN.1 OBJECT IDENTIFIER (tag 0x06) between its dotted string form and its content
 * bytes. The first two arcs share one number, first*40+second, and each arc is written in 7-bit
 * groups; Parse reads received bytes back into dotted form.
 */
using System.Collections.Generic;
using System.Linq;

namespace Garlatix.Renrenia.Snmp
{
    internal class ObjectIdentifierValue : AsnValue
    {
        public string ObjectId
        {
            get;
            private set;
        }

        public ObjectIdentifierValue(string oid)
        {
            ObjectId = oid;
        }

        protected override byte GetTag() => 0x06;

        private int GetFirstByte(int first, int second)
        {
            return (first * 40) + second;
        }

        private List<byte> ToBytes(int value)
        {
            // Groups are taken from low to high and inserted at the front, so the output is most
            // significant first. Values below 128, such as 6, become a single byte.
            var l = new List<byte>();

            int i = value;

            do
            {
                byte b = (byte)(i % (1 << 7));
                i /= (1 << 7);
                if (i > 0)
                {
                    b += (1 << 7);
                }
                l.Insert(0, b);
            } while (i > 0);

            return l;
        }

        protected override List<byte> GetDataBytes()
        {
            var intIdList = ObjectId.Split('.').Select(part => int.Parse(part)).ToArray();
            // Fewer than three arcs, such as "1.3", yield null, and a non-numeric arc makes
            // int.Parse throw.
            if (intIdList == null || intIdList.Length <= 2)
            {
                return null;
            }

            var byteList = new List<byte>();
            byteList.AddRange(ToBytes(GetFirstByte(intIdList[0], intIdList[1])));
            for (int i = 2; i < intIdList.Length; i++)
            {
                byteList.AddRange(ToBytes(intIdList[i]));
            }
            return byteList;
        }

        private static int ToInt(byte[] buffer, ref int index)
        {
            int i = index;
            int value = 0;
            // A byte with the high bit set adds its low seven bits and shifts the total; the first
            // byte below 0x80 ends the number. For example, 0x86 0x48 gives 6*128+72 = 840, and
            // index is left just past the last byte read.
            while (i < buffer.Length)
            {
                var b = buffer[i++];
                if (b < 0x80)
                {
                    value += b;
                    break;
                }
                value += (b - 0x80);
                value *= 0x80;
            }
            index = i;
            return value;
        }

        public static ObjectIdentifierValue Parse(byte[] buffer)
        {
            var intList = new List<int>();
            int i = 0;
            while (i < buffer.Length)
            {
                var value = ToInt(buffer, ref i);
                if (intList.Count == 0)
                {
                    // The first number splits back into two arcs, for example 43 into 1 and 3.
                    intList.Add(value / 40);
                    intList.Add(value % 40);
                }
                else
                {
                    intList.Add(value);
                }
            }
            return new ObjectIdentifierValue(string.Join(".", intList));
        }
    }
}

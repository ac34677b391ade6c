/*
 * Holds an ordered list of ASN.1 values as a SEQUENCE (tag 0x30). Its content bytes are each
 * child's full GetBytes output in list order, and parsing reads child values back one after
 * another.
 */
using System.Collections.Generic;

namespace Garlatix.Renrenia.Snmp
{
    internal class SequenceValue : AsnValue
    {
        public List<AsnValue> SequenceList
        {
            get;
            private set;
        }


        public SequenceValue(List<AsnValue> sequence = null)
        {
            // A null argument gets a fresh list, so SequenceList is never null after construction.
            SequenceList = sequence ?? new List<AsnValue>();
        }

        protected override List<byte> GetDataBytes()
        {
            var bytes = new List<byte>();
            SequenceList.ForEach(value => bytes.AddRange(value.GetBytes()));
            return bytes;
        }

        protected override byte GetTag() => 0x30;

        public void AddValue(AsnValue value)
        {
            SequenceList.Add(value);
        }

        protected static List<AsnValue> ToAsnValueList(byte[] buffer)
        {
            var result = new List<AsnValue>();
            int i = 0;
            while (i < buffer.Length)
            {
                // AsnValue.Parse moves i past each value. The first null stops the loop, and the
                // values parsed up to then are still returned.
                var value = AsnValue.Parse(buffer, ref i);
                if (value == null)
                {
                    // エラー
                    break;
                }
                result.Add(value);
            }
            return result;
        }

        public static SequenceValue Parse(byte[] buffer)
        {
            return new SequenceValue(ToAsnValueList(buffer));
        }
    }
}

/*
 * ASN.1 NULL: it encodes as tag 0x05 with length 0, and parsing ignores any content bytes.
 */
using System.Collections.Generic;

namespace Garlatix.Renrenia.Snmp
{
    class NullValue : AsnValue
    {
        protected override List<byte> GetDataBytes()
        {
            return null;
        }

        protected override byte GetTag()
        {
            return 0x05;
        }

        public static NullValue Parse(byte[] buffer)
        {
            return new NullValue();
        }
    }
}

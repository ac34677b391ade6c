/*
 * ASN.1 INTEGER backed by BigInteger. BigInteger bytes are little-endian two's complement, so both
 * directions reverse them into BER's big-endian order; 300 gives 0x01 0x2C, and 128 gives 0x00
 * 0x80, which keeps it positive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Garlatix.Renrenia.Snmp
{
    class IntegerValue : AsnValue
    {
        public BigInteger Value { get; private set; }

        public IntegerValue(BigInteger value)
        {
            this.Value = value;
        }

        protected override List<byte> GetDataBytes()
        {
            return Value.ToByteArray().Reverse().ToList();
        }

        protected override byte GetTag()
        {
            return 0x02;
        }

        public static IntegerValue Parse(byte[] buffer)
        {
            return new IntegerValue(new BigInteger(buffer.Reverse().ToArray()));
        }
    }
}

/*
 * Wraps raw bytes as an ASN.1 OCTET STRING (tag 0x04). At construction it decides once whether
 * ToString shows the bytes as ASCII text or as uppercase hex pairs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Garlatix.Renrenia.Snmp
{
    internal class OctetStringValue : AsnValue
    {
        public string OctetString
        {
            get
            {
                return Encoding.ASCII.GetString(RawData);
            }
        }

        public string HexString
        {
            get
            {
                // Each byte becomes two uppercase hex digits with no separator; for example, 0x0A
                // 0xFF gives "0AFF".
                return string.Join("", RawData.Select(b => b.ToString("X2")));
            }
        }

        public byte[] RawData
        {
            get;
            private set;
        }

        public bool IsHex
        {
            get;
            private set;
        }

        /// <summary>
        /// The string is converted with ASCII, which turns characters outside that range into '?';
        /// the next overload takes another encoding.
        /// </summary>
        public OctetStringValue(string value)
            : this(Encoding.ASCII.GetBytes(value))
        {
        }

        public OctetStringValue(string value, Encoding encoding)
            : this(encoding.GetBytes(value))
        {
        }

        public OctetStringValue(byte[] buffer)
        {
            RawData = buffer;
            IsHex = IsHexString(RawData);
        }

        private static bool IsHexString(byte[] buffer)
        {
            // Any byte below 0x20 or above 0x7f marks the value as binary. An empty array counts
            // as text and prints as "".
            return buffer.Any(b => b < 0x20 || b > 0x7f);
        }

        protected override List<byte> GetDataBytes() => RawData.ToList();

        protected override byte GetTag() => 0x04;

        public static OctetStringValue Parse(byte[] buffer)
        {
            return new OctetStringValue(buffer);
        }

        public override string ToString()
        {
            if (!IsHex)
            {
                return OctetString;
            }
            else
            {
                return HexString;
            }
        }
    }
}

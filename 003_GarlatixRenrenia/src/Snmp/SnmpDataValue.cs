/*
 * A SEQUENCE variant for SNMP PDUs whose tag follows the PDU type: 0xa0 for get request, 0xa1 for
 * get-next request and 0xa2 for get response. Parse maps a tag read from the wire back to its type
 * and reads the contents as a list of values.
 */
using System;
using System.Collections.Generic;

namespace Garlatix.Renrenia.Snmp
{
    internal class SnmpDataValue : SequenceValue
    {
        public enum SnmpDataType
        {
            GetRequest = 0,
            GetNextRequest,
            GetResponse,
        };

        public SnmpDataType DataType
        {
            get;
            private set;
        }

        public SnmpDataValue(SnmpDataType dataType, List<AsnValue> sequence)
            : base(sequence)
        {
            DataType = dataType;
        }

        protected override byte GetTag()
        {
            switch (DataType)
            {
                case SnmpDataType.GetRequest:
                    return 0xa0;
                case SnmpDataType.GetNextRequest:
                    return 0xa1;
                case SnmpDataType.GetResponse:
                    return 0xa2;
                default:
                    // Only a value cast from outside the three declared types reaches this and
                    // gets tag 0.
                    return 00;
            }
        }

        private static SnmpDataType GetDataType(byte tag)
        {
            switch (tag)
            {
                case 0xa0:
                    return SnmpDataType.GetRequest;
                case 0xa1:
                    return SnmpDataType.GetNextRequest;
                case 0xa2:
                    return SnmpDataType.GetResponse;
                default:
                    // Any other tag throws ArgumentException instead of yielding null.
                    throw new ArgumentException();
            }
        }

        public static SnmpDataValue Parse(byte[] buffer, byte tag)
        {
            return new SnmpDataValue(GetDataType(tag), SequenceValue.ToAsnValueList(buffer));
        }
    }
}

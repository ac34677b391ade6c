/*
 * Builds SNMPv1 Get and GetNext request messages. CreateMessage nests version 0, the community
 * string and a PDU. The PDU holds a random request id, zero error fields and an empty
 * variable-binding sequence. AddRequestOid then appends one (OID, NULL) binding per requested
 * variable, so a factory method is called first and the OIDs are added afterwards.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Garlatix.Renrenia.Snmp
{
    class GetMessage : SequenceValue
    {
        /// <summary>
        /// The binding sequence that CreateMessage passes into the PDU list, kept so bindings can
        /// be appended later.
        /// </summary>
        public SequenceValue RequestBindings { get; set; }

        private GetMessage(List<AsnValue> requestValue)
            : base(requestValue)
        {
        }

        private static GetMessage CreateMessage(string communityName, SnmpDataValue.SnmpDataType dataType)
        {
            var requestBindings = new SequenceValue(null);

            var message = new GetMessage(
                   new List<AsnValue>()
                   {
                        new IntegerValue(0), // Version 1
                        new OctetStringValue(communityName),
                        new SnmpDataValue(
                            dataType,
                            new List<AsnValue>()
                            {
                                new IntegerValue(new Random().Next()),   // Request ID
                                new IntegerValue(0),    // Error Status
                                new IntegerValue(0),    // Error Index
                                requestBindings
                            })
                   });

            message.RequestBindings = requestBindings;

            return message;
        }

        public static GetMessage CreateGetNext(string communityName) => CreateMessage(communityName, SnmpDataValue.SnmpDataType.GetNextRequest);
        public static GetMessage CreateGetRequest(string communityName) => CreateMessage(communityName, SnmpDataValue.SnmpDataType.GetRequest);

        public void AddRequestOid(string oid)
        {
            this.RequestBindings.AddValue(
                new SequenceValue(
                    new List<AsnValue>() {
                        new ObjectIdentifierValue(oid),
                        new NullValue()
                    }
                )
            );
        }
    }
}

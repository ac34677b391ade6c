/*
 * Discovers devices over SNMP in two round trips per address and reports each completed one
 * through NodeFound. FindNode sends a GetNext for three system OIDs. OnSnmpReceived, fed by the
 * client's SnmpReceived event, flattens each reply into an OID-to-text map. When the system values
 * arrive with a version token in the contact field, it caches them by IP and sends a GetRequest
 * for an interface address. When that second reply arrives, the cached entry is removed and
 * combined with the address into a NodeInfo.
 */
using Garlatix.Renrenia.Common;
using Garlatix.Renrenia.Snmp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garlatix.Renrenia
{
    public sealed class NodeFinder : IDisposable
    {
        /// <summary>
        /// Raised once per address after both replies have arrived, from inside OnSnmpReceived.
        /// </summary>
        public event NodeFoundEventHandler NodeFound;

        public NodeFinder()
        {
            _nodeStore = new Dictionary<string, NodeSystemInfo>();

            _client = new SnmpClient();
            _client.SnmpReceived += OnSnmpReceived;
        }

        /// <summary>
        /// After Dispose, FindNode returns false because the client reference is null.
        /// </summary>
        public void Dispose()
        {
            if (_client != null)
            {
                _client.SnmpReceived -= OnSnmpReceived;
                _client.Close();
                _client = null;
            }

            _nodeStore.Clear();
        }

        public bool FindNode(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }

            // GetNext asks the agent for the variable that follows each OID, so the OIDs in the
            // reply are not these exact strings.
            var findList = new List<string>()
                {
                    "1.3.6.1.2.1.1.1",         // Model Name OID
                    "1.3.6.1.2.1.1.4",         // System Contact OID
                    "1.3.6.1.2.1.1.5",         // System Name OID

                };

            DebugLog.Output("FindNode : " + ipAddress);

            // Returns false on a disposed finder, otherwise GetNext's result. The device's answer
            // arrives later through OnSnmpReceived.
            return _client?.GetNext(ipAddress, findList) ?? false;
        }

        #region Private Method
        /// <summary>
        /// This second round trip is issued only from OnSnmpReceived, once system values for
        /// ipAddress are cached.
        /// </summary>
        private bool GetInterfaceInfo(string ipAddress)
        {
            var getList = new List<string>()
            {
                SnmpObjectId.OID_IF_PHYSADDRESS_VALUE(2),
            };

            DebugLog.Output("GetInterfaceInfo : " + ipAddress);

            return _client?.GetRequest(ipAddress, getList) ?? false;
        }

        /// <summary>
        /// Walks a decoded ASN.1 list depth-first and collects each OID with the value that follows
        /// it; for example, a binding sequence [OID, OctetString] becomes one entry. Entries from
        /// nested sequences are added only when the key is not present yet, so the first occurrence
        /// wins.
        /// </summary>
        private Dictionary<string, string> GetMibData(List<AsnValue> asnList)
        {
            var returnMib = new Dictionary<string, string>();
            for (int i = 0; i < asnList.Count; i++)
            {
                var asn = asnList[i];
                var seq = asn as SequenceValue;
                if (seq != null)
                {
                    var mibData = GetMibData(seq.SequenceList);
                    if (mibData.Count > 0)
                    {
                        foreach (var item in mibData)
                        {
                            if (!returnMib.ContainsKey(item.Key))
                            {
                                returnMib.Add(item.Key, item.Value);
                            }
                        }
                    }
                }

                var obj = asn as ObjectIdentifierValue;
                if (obj != null)
                {
                    // A binding's value directly follows its OID, so the index steps past it and
                    // the value is not examined again as an element of its own.
                    var next = asnList[++i];
                    var obj_val = next as IntegerValue;
                    if (obj_val != null)
                    {
                       returnMib.Add(obj.ObjectId, obj_val.Value.ToString());
                        continue;
                    }

                    var str_val = next as OctetStringValue;
                    if (str_val != null)
                    {
                        returnMib.Add(obj.ObjectId, str_val.ToString());
                        continue;
                    }

                    var null_val = next as NullValue;
                    if (null_val != null)
                    {
                        // A NULL value is stored as a null string. The key still exists, so a
                        // lookup finds it, and TryParseVersion then rejects the null contact.
                        returnMib.Add(obj.ObjectId, null);
                        continue;
                    }

                    returnMib.Add(obj.ObjectId, next.ToString());
                }
            }

            return returnMib;
        }

        /// <summary>
        /// Takes the text after "ftc=" from the first ';'-separated item that contains it, so
        /// "admin;ftc=2.1" gives "2.1". Returns false for null or empty input, or when no item has
        /// the token.
        /// </summary>
        private bool TryParseVersion(string value, out string version)
        {
            version = null;

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            var valueInfo = value.Split(VersionSeparator);
            if (valueInfo == null || valueInfo.Length == 0)
            {
                return false;
            }

            foreach (var item in valueInfo)
            {
                if (item.Contains(VersionFormat))
                {
                    version = item.Replace(VersionFormat, "");
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Event Method
        private void OnSnmpReceived(SnmpData data)
        {
            var mibData = GetMibData(data.Data);

            // Braces are doubled because DebugLog.Output treats the message as a composite format
            // string, and a single brace coming from a device value would throw a FormatException
            // there.
            DebugLog.Output("OnSnmpReceived from " + data.IpAddress.ToString() + " : " + String.Join(",", mibData.Select(kv => kv.Key + "=" + kv.Value)).Replace("{", "{{").Replace("}", "}}"));

            var key = data.IpAddress.ToString();

            // All three system values must be present in one reply. A device whose contact lacks
            // the version token is ignored and never reaches the interface step.
            if (mibData.TryGetValue("1.3.6.1.2.1.1.1", true, out string modelName) && mibData.TryGetValue("1.3.6.1.2.1.1.4", true, out string contact) && mibData.TryGetValue("1.3.6.1.2.1.1.5", true, out string hostName))
            {
                if (!TryParseVersion(contact, out string version))
                {
                    return;
                }
                // A repeated FindNode for the same address replaces the earlier cached entry.
                if (_nodeStore.ContainsKey(key))
                {
                    _nodeStore.Remove(key);
                }

                _nodeStore.Add(key, new NodeSystemInfo(data.IpAddress, modelName, hostName, version));

                GetInterfaceInfo(key);
            }
            else if(mibData.TryGetValue(SnmpObjectId.OID_IF_PHYSADDRESS_VALUE(2), out string etherAddress))
            {
                // An interface reply counts only if a system reply for the same address came
                // first. The entry is removed, so each system reply yields at most one NodeFound.
                if (!_nodeStore.TryGetValue(key, out NodeSystemInfo systemInfo))
                {
                    return;
                }

                _nodeStore.Remove(key);

                var result = new NodeInfo(systemInfo, etherAddress);

                NodeFound?.Invoke(result);
            }
        }

        #endregion

        #region Private member
        /// <summary>
        /// The token and separator TryParseVersion looks for in the contact string.
        /// </summary>
        private const string VersionFormat = "ftc=";
        private const char VersionSeparator = ';';

        private SnmpClient _client;
        /// <summary>
        /// Keyed by IP address text; holds system info between the first reply and the interface
        /// reply.
        /// </summary>
        private Dictionary<string, NodeSystemInfo> _nodeStore;
        #endregion
    }
}

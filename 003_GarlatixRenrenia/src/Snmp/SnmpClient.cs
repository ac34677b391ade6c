/*
 * Sends SNMP GetNext and Get requests over UDP to port 161, and raises SnmpReceived for each reply
 * datagram that parses into at least one ASN value. The constructor binds an ephemeral local port
 * and starts a background loop that blocks on ReceiveAsync. The send methods and that loop share
 * one UdpClient. Close cancels the token and closes the socket, after which sends return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Garlatix.Renrenia.Snmp
{
    internal class SnmpClient : IDisposable
    {
        private UdpClient _client;
        private CancellationTokenSource _tokenSource = null;

        public event SnmpReceivedEventHandler SnmpReceived;

        public SnmpClient()
        {
            _client = new UdpClient(0);
            // On Windows these constants build SIO_UDP_CONNRESET, which is switched off here.
            // Otherwise an ICMP port-unreachable caused by an earlier send would make a later
            // receive fail with a connection reset.
            const uint IOC_IN = 0x80000000;
            const uint IOC_VENDOR = 0x18000000;
            const uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                _client.Client.IOControl(
                unchecked((int)SIO_UDP_CONNRESET),
                new byte[] { Convert.ToByte(false) },
                null
            );

            _tokenSource = new CancellationTokenSource();

            if (_client != null)
            {
                Task.Run(() =>
                {
                    ReceiveTask(_tokenSource.Token);
                });
            }
        }

        public void Dispose()
        {
            Close();
        }

        public void Close()
        {
            if (_tokenSource != null)
            {
                // The loop only checks cancellation between datagrams. Closing the client below is
                // what makes a pending receive fail, which then ends the loop through the outer
                // catch.
                _tokenSource.Cancel();
                _tokenSource = null;
            }
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        private bool SendData(string ipAddress, List<byte> data)
        {
            if (_client == null)
            {
                return false;
            }
            try
            {
                // The agent port is fixed at 161. The address string may be an IP address or a
                // host name that Send resolves.
                _client.Send(data.ToArray(), data.Count, ipAddress, 161);
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Output(LogLevel.Error, "SendData : {0}", ex.Message);
                DebugLog.Output(ex.StackTrace);
                return false;
            }
        }

        private void ReceiveTask(CancellationToken token)
        {
            try
            {
                DebugLog.Output("Start ReceiveTask");

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Blocks the pool thread until a datagram arrives. Exceptions from the
                        // receive come back wrapped by Result.
                        var response = _client.ReceiveAsync().Result;
                        DebugLog.Output("Receive from " + response.RemoteEndPoint.ToString());
                        DebugLog.Output("Data : " + string.Join(" ", response.Buffer.Select(b => b.ToString("X02"))));
                        List<AsnValue> valueList = new List<AsnValue>();
                        int offset = 0;
                        // One datagram may hold several top-level ASN values, and Parse advances
                        // offset past each one. For example, a 40-byte datagram holding one
                        // 40-byte SEQUENCE moves offset from 0 to 40, so the list ends with one
                        // value.
                        while (offset < response.Buffer.Length)
                        {
                            var value = AsnValue.Parse(response.Buffer, ref offset);
                            if (value == null)
                            {
                                DebugLog.Output("No Parse Data");
                                // Any unparsable value discards the whole datagram, including
                                // values parsed before it, so a partial reply is never raised.
                                valueList.Clear();
                                break;
                            }
                            valueList.Add(value);
                            DebugLog.Output(string.Format("Parsed {0} Offset {1}", value.GetType(), offset));
                        }
                        if (valueList.Count > 0)
                        {
                            var data = new SnmpData(valueList, response.RemoteEndPoint.Address);
                            if (SnmpReceived != null)
                            {
                                // Handlers run on the receive thread, and no further datagram is
                                // read until they return.
                                SnmpReceived(data);
                            }
                        }
                    }
                    catch (SocketException sex)
                    {
                        if (sex.ErrorCode == 10054)        // 切断
                        {
                            continue;
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (Exception ex) when (!(ex is AggregateException))
                    {
                        // A datagram that cannot be handled, or a handler that throws, loses only
                        // that datagram; a failed receive (wrapped by Result) still ends the task.
                        DebugLog.Output(LogLevel.Error, "ReceiveTask : " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Output(LogLevel.Error, "ReceiveTask : " + ex.Message);
                DebugLog.Output(LogLevel.Error, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns false for a null or empty OID list without sending anything; the community name
        /// comes from SxftcConfiguration.
        /// </summary>
        public bool GetNext(string ipAddress, IEnumerable<string> oidList)
        {
            // Count() enumerates the sequence once here, and the foreach enumerates it a second
            // time.
            if (oidList == null || oidList.Count() <= 0)
            {
                DebugLog.Output("No OID List");
                return false;
            }

            var message = GetMessage.CreateGetNext(SxftcConfiguration.SnmpCommunityName);
            foreach (var oid in oidList)
            {
                message.AddRequestOid(oid);
            }

            // True only means the datagram was handed to the socket. Any reply arrives later and
            // separately through SnmpReceived.
            return SendData(ipAddress, message.GetBytes());
        }

        public bool GetRequest(string ipAddress, IEnumerable<string> oidList)
        {
            // Uses the same checks and return rules as GetNext, but builds a Get-request PDU,
            // which asks for the listed OIDs themselves rather than their successors.
            if (oidList == null || oidList.Count() <= 0)
            {
                DebugLog.Output("No OID List");
                return false;
            }
            var message = GetMessage.CreateGetRequest(SxftcConfiguration.SnmpCommunityName);
            foreach (var oid in oidList)
            {
                message.AddRequestOid(oid);
            }

            return SendData(ipAddress, message.GetBytes());
        }
    }
}

// Stand-in for a signage player: its SNMP v1 agent. It answers Get and GetNext from a small MIB
// (sysDescr, sysContact with "ftc=VERSION", sysName, ifPhysAddress.2), from the device's own address.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SignageDevice
{
    public class SnmpAgent
    {
        private readonly UdpClient _socket;
        private readonly List<(int[] Oid, byte[] Value)> _mib;

        public SnmpAgent(Device device)
        {
            _socket = new UdpClient(new IPEndPoint(IPAddress.Parse(device.Ip), 161));
            _mib = new List<(int[], byte[])>
            {
                ([1, 3, 6, 1, 2, 1, 1, 1, 0], Tlv(0x04, Encoding.ASCII.GetBytes(device.Model))),
                ([1, 3, 6, 1, 2, 1, 1, 4, 0], Tlv(0x04, Encoding.ASCII.GetBytes("root;ftc=" + device.Ftc))),
                ([1, 3, 6, 1, 2, 1, 1, 5, 0], Tlv(0x04, Encoding.ASCII.GetBytes(device.Host))),
                ([1, 3, 6, 1, 2, 1, 2, 2, 1, 6, 2], Tlv(0x04, device.Mac)),
            };
        }

        public async Task RunAsync()
        {
            while (true)
            {
                var request = await _socket.ReceiveAsync();
                try
                {
                    var reply = Answer(request.Buffer);
                    await _socket.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                }
                catch (Exception ex) when (ex is IndexOutOfRangeException || ex is ArgumentException)
                {
                    Console.Error.WriteLine("SNMP: unreadable request from " + request.RemoteEndPoint);
                }
            }
        }

        /// <summary>message = SEQUENCE { version, community, PDU { request-id, error-status, error-index, SEQUENCE OF { oid, value } } }</summary>
        private byte[] Answer(byte[] datagram)
        {
            var position = 0;
            var message = Children(Read(datagram, ref position).Value);
            var pdu = message[2];
            var fields = Children(pdu.Value);
            var bindings = new List<byte[]>();
            int status = 0, index = 0;
            foreach (var binding in Children(fields[3].Value))
            {
                var oid = DecodeOid(Children(binding.Value)[0].Value);
                var found = _mib.FirstOrDefault(entry => pdu.Tag == 0xA1 ? Compare(entry.Oid, oid) > 0 : Compare(entry.Oid, oid) == 0);
                if (found.Oid == null)
                {
                    // noSuchName, pointing at the first binding that has no answer.
                    (status, index) = status == 0 ? (2, bindings.Count + 1) : (status, index);
                    found = (oid, [0x05, 0x00]);
                }
                bindings.Add(Tlv(0x30, Tlv(0x06, EncodeOid(found.Oid)), found.Value));
            }
            return Tlv(0x30, Tlv(0x02, message[0].Value), Tlv(0x04, message[1].Value),
                Tlv(0xA2, Tlv(0x02, fields[0].Value), Tlv(0x02, [(byte)status]), Tlv(0x02, [(byte)index]), Tlv(0x30, bindings.ToArray())));
        }

        private static (byte Tag, byte[] Value) Read(byte[] data, ref int position)
        {
            var tag = data[position++];
            int length = data[position++];
            if (length > 0x80)
            {
                var count = length - 0x80;
                for (length = 0; count-- > 0;)
                    length = (length << 8) + data[position++];
            }
            var value = data[position..(position + length)];
            position += length;
            return (tag, value);
        }

        private static List<(byte Tag, byte[] Value)> Children(byte[] data)
        {
            var children = new List<(byte, byte[])>();
            for (var position = 0; position < data.Length;)
                children.Add(Read(data, ref position));
            return children;
        }

        private static byte[] Tlv(byte tag, params byte[][] parts)
        {
            var value = parts.SelectMany(part => part).ToArray();
            byte[] length = value.Length < 0x80 ? [(byte)value.Length]
                : value.Length < 0x100 ? [0x81, (byte)value.Length] : [0x82, (byte)(value.Length >> 8), (byte)value.Length];
            return [tag, .. length, .. value];
        }

        private static int[] DecodeOid(byte[] data)
        {
            var arcs = new List<int> { data[0] / 40, data[0] % 40 };
            for (int i = 1, arc = 0; i < data.Length; i++)
            {
                arc = (arc << 7) + (data[i] & 0x7F);
                if (data[i] < 0x80)
                {
                    arcs.Add(arc);
                    arc = 0;
                }
            }
            return arcs.ToArray();
        }

        private static byte[] EncodeOid(int[] oid)
        {
            var bytes = new List<byte> { (byte)(oid[0] * 40 + oid[1]) };
            foreach (var arc in oid.Skip(2))
            {
                var groups = new List<byte> { (byte)(arc & 0x7F) };
                for (var rest = arc >> 7; rest > 0; rest >>= 7)
                    groups.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                bytes.AddRange(groups);
            }
            return bytes.ToArray();
        }

        private static int Compare(int[] left, int[] right)
        {
            for (var i = 0; i < Math.Min(left.Length, right.Length); i++)
            {
                if (left[i] != right[i])
                    return left[i].CompareTo(right[i]);
            }
            return left.Length.CompareTo(right.Length);
        }
    }
}

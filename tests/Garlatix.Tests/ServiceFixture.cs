using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Garlatix.AuthoringService;
using Garlatix.AuthoringService.Pipe;
using Xunit;

namespace Garlatix.Tests
{
    /// <summary>
    /// The service started through its own console start path, on an empty data folder.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public SXSignControlService Service { get; private set; }

        public ServiceFixture()
        {
            Start(clean: true);
        }

        public void Start(bool clean)
        {
            Service = new SXSignControlService();
            if (clean && Directory.Exists(ServiceCore.ProgramDataPath))
                Directory.Delete(ServiceCore.ProgramDataPath, true);
            Service.OnStartConsole(new string[0]);
        }

        public void Stop()
        {
            Service?.OnStopConsole();
            Service = null;
        }

        /// <summary>Stops the service and starts it again on the data it saved.</summary>
        public void Restart()
        {
            Stop();
            Start(clean: false);
        }

        /// <summary>One request on a connection of its own, as the tool sends each.</summary>
        public static (ushort Result, byte[] Data) Send(CommandId command, byte[] data = null)
        {
            using (var client = new PipeClient())
                return client.Send(command, data);
        }

        /// <summary>
        /// Sets the device search: the addresses given (broadcast off), or with none the defaults
        /// (broadcast only), which leave nothing to find inside the test's network namespace.
        /// </summary>
        public static void Configure(params string[] addresses)
        {
            var config = new ServiceConfiguration { UseBroadCastAddress = addresses.Length == 0, UseSpecificAddress = addresses.Length > 0, SpecificAddressList = addresses.ToList() };
            XmlHelper.Serialize(config, out byte[] data);
            Assert.Equal((ushort)ResultCode.Success, Send(CommandId.SetConfiguration, data).Result);
        }

        /// <summary>A time as the tool sends it: seconds since 2000-01-01 UTC.</summary>
        public static byte[] LogTime(DateTime time) => BitConverter.GetBytes((uint)(time.ToUniversalTime() - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);

        public void Dispose() => Stop();
    }

    /// <summary>The service and the device stand-in, in one collection so that the service sees the devices.</summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<DeviceFixture>, ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// A pipe client that frames requests as the tool does and reads the service's responses.
    /// </summary>
    public sealed class PipeClient : IDisposable
    {
        private readonly NamedPipeClientStream _pipe;

        public PipeClient(string name = "Common", int timeout = 5000)
        {
            _pipe = new NamedPipeClientStream(".", @"garlatix\AuthoringService\" + name, PipeDirection.InOut);
            _pipe.Connect(timeout);
        }

        public (ushort Result, byte[] Data) Send(CommandId command, byte[] data = null)
        {
            var size = data?.Length ?? 0;
            var request = new byte[PipeConstants.HeaderSize + size];
            BitConverter.GetBytes((ushort)0x4175).CopyTo(request, 0);
            BitConverter.GetBytes((ushort)0x0100).CopyTo(request, 2);
            BitConverter.GetBytes((ushort)command).CopyTo(request, 4);
            BitConverter.GetBytes(size).CopyTo(request, 12);
            data?.CopyTo(request, PipeConstants.HeaderSize);
            _pipe.Write(request, 0, request.Length);
            _pipe.Flush();

            var reading = Task.Run(() => ReadExactly(PipeConstants.HeaderSize));
            Assert.True(reading.Wait(20000), $"no response to {command}");
            var header = reading.Result;
            Assert.Equal(0x6155, BitConverter.ToUInt16(header, 0));
            Assert.Equal((ushort)command, BitConverter.ToUInt16(header, 4));
            return (BitConverter.ToUInt16(header, 6), ReadExactly(BitConverter.ToInt32(header, 12)));
        }

        private byte[] ReadExactly(int size)
        {
            var buffer = new byte[size];
            for (var offset = 0; offset < size;)
            {
                var read = _pipe.Read(buffer, offset, size - offset);
                if (read <= 0)
                    throw new EndOfStreamException();
                offset += read;
            }
            return buffer;
        }

        public void Dispose()
        {
            _pipe.Dispose();
        }
    }

    /// <summary>
    /// The service's events as the tool receives them: a Linux listener binds 0.0.0.0:57700 and
    /// joins 239.99.20.19 on the loopback interface.
    /// </summary>
    public sealed class EventListener : IDisposable
    {
        public const ushort NodeFound = 1, CheckVolumeResult = 2, TransferStatus = 3;

        private readonly UdpClient _client = new UdpClient();
        private readonly List<(ushort Id, XElement Data)> _events = new List<(ushort, XElement)>();

        public EventListener()
        {
            _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _client.Client.Bind(new IPEndPoint(IPAddress.Any, 57700));
            _client.JoinMulticastGroup(IPAddress.Parse("239.99.20.19"), IPAddress.Loopback);
            new Thread(Receive) { IsBackground = true }.Start();
        }

        private void Receive()
        {
            try
            {
                for (var from = new IPEndPoint(IPAddress.Any, 0); ;)
                {
                    var packet = _client.Receive(ref from);
                    var data = XElement.Parse(System.Text.Encoding.UTF8.GetString(packet, 12, BitConverter.ToInt32(packet, 8)));
                    lock (_events)
                    {
                        _events.Add((BitConverter.ToUInt16(packet, 4), data));
                        Monitor.PulseAll(_events);
                    }
                }
            }
            catch (Exception)
            {
                // Dispose closed the socket.
            }
        }

        /// <summary>The events of one kind for one device, in arrival order.</summary>
        public List<XElement> Of(ushort id, string ethernet)
        {
            lock (_events)
                return _events.Where(e => e.Id == id && (string)e.Data.Element("EthernetAddress") == ethernet).Select(e => e.Data).ToList();
        }

        /// <summary>Waits for an event of that kind and device matching <paramref name="match"/>.</summary>
        public XElement WaitFor(ushort id, string ethernet, Func<XElement, bool> match = null, int timeout = 30000)
        {
            var end = DateTime.Now.AddMilliseconds(timeout);
            lock (_events)
            {
                for (;;)
                {
                    var found = Of(id, ethernet).FirstOrDefault(data => match?.Invoke(data) ?? true);
                    if (found != null)
                        return found;
                    var left = end - DateTime.Now;
                    Assert.True(left > TimeSpan.Zero, $"no event {id} for {ethernet}");
                    Monitor.Wait(_events, left);
                }
            }
        }

        public void Dispose()
        {
            _client.Close();
        }
    }
}

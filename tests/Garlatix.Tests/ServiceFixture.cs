using System;
using System.IO;
using System.IO.Pipes;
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

        public void Dispose() => Stop();
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// A pipe client that frames requests as the tool does and reads the service's responses.
    /// </summary>
    public sealed class PipeClient : IDisposable
    {
        private readonly NamedPipeClientStream _pipe;

        public PipeClient(string name = "Common")
        {
            _pipe = new NamedPipeClientStream(".", @"garlatix\AuthoringService\" + name, PipeDirection.InOut);
            _pipe.Connect(5000);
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

            var header = ReadExactly(PipeConstants.HeaderSize);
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
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Garlatix.Tests
{
    /// <summary>
    /// The signage-device stand-in (stubs/SignageDevice) started once as a child process, playing
    /// two devices on 127.0.0.2 and 127.0.0.3, each with its own storage folder.
    /// </summary>
    public sealed class DeviceFixture : IDisposable
    {
        public const string Password = "secret";
        public const long Capacity = 64L << 20;
        public static readonly string[] Addresses = { "127.0.0.2", "127.0.0.3" };

        private readonly Process _process;
        private readonly string _root = Path.Combine(Path.GetTempPath(), "garlatix-devices-" + Guid.NewGuid().ToString("N"));

        public DeviceFixture()
        {
            // This assembly runs from tests/Garlatix.Tests/bin/<configuration>/net48/.
            var binary = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var program = Path.Combine(binary.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "SignageDevice", "bin", binary.Parent.Name, "net10.0", "SignageDevice.dll");
            var devices = Addresses.Select(ip => $"ip={ip},password={Password},storage={Storage(ip)},capacity={Capacity},"
                + $"mac=00:11:22:33:44:0{ip.Last()},model=SX-{ip.Last()},host=sign-{ip.Last()},ftc=1.{ip.Last()}");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{program}\" {string.Join(" ", devices)}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            var ready = _process.StandardOutput.ReadLine();
            Assert.StartsWith("ready", ready ?? "(the device stand-in ended)");
        }

        public string Storage(string ip) => Path.Combine(_root, ip);

        /// <summary>A path on this side for a file sent or fetched; removed with the storage folders.</summary>
        public string Local(string name) => Path.Combine(Directory.CreateDirectory(Path.Combine(_root, "local")).FullName, name);

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(_root, true);
        }
    }
}

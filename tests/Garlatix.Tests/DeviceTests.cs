/*
 * Exercises SxftcService and NodeFinder against the device fixture, one fact per device call. Each
 * test first puts files straight into a device's storage folder through OnDevice, or into a local
 * folder through the fixture. It then calls the service and checks both the returned result and
 * the files left in storage. All tests share one fixture and one storage folder per address, so
 * totals such as used space include files that other tests wrote. Most tests use the first
 * address. The clock and storage-wipe tests use the second address, so the first device's files
 * stay in place.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Garlatix.AuthoringService.Schedule;
using Garlatix.Renrenia;
using Xunit;

namespace Garlatix.Tests
{
    /// <summary>
    /// The library's device calls (SxftcService, NodeFinder) against the device stand-in.
    /// </summary>
    [Collection("Service")]
    public class DeviceTests
    {
        /// <summary>
        /// Device address used by most facts here; the clock and initialisation facts use the
        /// second configured address instead.
        /// </summary>
        private const string Ip = "127.0.0.2";
        private const string Password = DeviceFixture.Password;
        private readonly DeviceFixture _device;
        /// <summary>
        /// The xUnit runner builds a new instance of the class for each fact, so each test gets its
        /// own service object. The device fixture is shared between them.
        /// </summary>
        private readonly SxftcService _service = new SxftcService();

        public DeviceTests(DeviceFixture device)
        {
            _device = device;
        }

        /// <summary>The path of <paramref name="name"/> in a device's storage folder, its folder made.</summary>
        private string OnDevice(string name, string ip = Ip)
        {
            // The name may contain subfolders, such as "list/media/clip.bin". The directory of the
            // combined path is created so the caller can write the file at once.
            var path = Path.Combine(_device.Storage(ip), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        private static byte[] RandomBytes(int size)
        {
            var data = new byte[size];
            // Seeding with the size makes the content the same on every run for a given length.
            // Two buffers of the same size are therefore identical.
            new Random(size).NextBytes(data);
            return data;
        }

        [Fact]
        public void GetStatusReportsFirmwareCapacityAndFreeSpace()
        {
            // Makes sure at least one file is in storage, so the free space differs from the
            // capacity.
            File.WriteAllBytes(OnDevice("status.bin"), new byte[1000]);
            var result = _service.GetStatusAsync(Ip).Result;

            Assert.Equal(SxftcResultCode.OK, result.ResultCode);
            Assert.Equal("1.0.0", result.StatusInfo["General Status"]["Firmware Version"]);
            // Used space is the total length of every file under this device's storage, including
            // files left by other facts. Reported free space must equal capacity minus this total.
            var used = new DirectoryInfo(_device.Storage(Ip)).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
            Assert.Equal(DeviceFixture.Capacity.ToString(), result.StatusInfo["Storage Status"]["Size(byte)"]);
            Assert.Equal((DeviceFixture.Capacity - used).ToString(), result.StatusInfo["Storage Status"]["Space(byte)"]);
        }

        [Fact]
        public void GetFileListListsAFolderWithItsSubFoldersOnlyWhenAsked()
        {
            File.WriteAllBytes(OnDevice("list/media/clip.bin"), new byte[42]);

            // With SubDirectory true, names are relative to "list" and include nested entries.
            // "media" itself is listed as a directory, and the clip is listed as "media/clip.bin"
            // with its 42 bytes.
            var all = _service.GetFileListAsync(Ip, Password, new ParameterBuilder.GetFiLeList { DirectoryPath = "list", SubDirectory = true }).Result;
            Assert.Equal(SxftcResultCode.OK, all.ResultCode);
            var clip = Assert.Single(all.FileList, item => item.Name == "media/clip.bin");
            Assert.Equal(42, clip.Size);
            Assert.False(clip.IsDirectory);
            Assert.True(all.FileList.Single(item => item.Name == "media").IsDirectory);

            var top = _service.GetFileListAsync(Ip, Password, new ParameterBuilder.GetFiLeList { DirectoryPath = "list", SubDirectory = false }).Result;
            // Without subfolders, only the direct child "media" is returned. The clip inside it is
            // not.
            Assert.Equal(new[] { "media" }, top.FileList.Select(item => item.Name));
        }

        [Fact]
        public void StartAndEndTransferReachTheDevice()
        {
            // The device's status page shows the transfer state, so each call is checked by
            // reading it back from "General Status".
            Assert.Equal(SxftcResultCode.OK, _service.StartTransferAsync(Ip, Password).Result.ResultCode);
            Assert.Equal("Started", _service.GetStatusAsync(Ip).Result.StatusInfo["General Status"]["Transfer"]);
            Assert.Equal(SxftcResultCode.OK, _service.EndTransferAsync(Ip, Password).Result.ResultCode);
            Assert.Equal("Ended", _service.GetStatusAsync(Ip).Result.StatusInfo["General Status"]["Transfer"]);
        }

        [Fact]
        public void SendFileSendsAFileInGrowingBlocksAndReportsEachOne()
        {
            // 3 << 20 is 3 MiB (3,145,728 bytes).
            var data = RandomBytes(3 << 20);
            var source = _device.Local("source.bin");
            File.WriteAllBytes(source, data);
            var progress = new List<Tuple<long, long>>();

            var result = _service.SendFileAsync(Ip, Password, source, "media/sent.bin", (sent, total) => progress.Add(Tuple.Create(sent, total))).Result;

            Assert.Equal(SxftcResultCode.OK, result.ResultCode);
            // The callback receives the running total sent each time. Here it reports 512 KiB,
            // then 1.5 MiB, then the full 3 MiB: three blocks of 512 KiB, 1 MiB and 1.5 MiB. The
            // total passed with each report is always the file length.
            Assert.Equal(new long[] { 512 << 10, 3 << 19, 3 << 20 }, progress.Select(step => step.Item1));
            Assert.All(progress, step => Assert.Equal(data.Length, step.Item2));
            Assert.Equal(data, File.ReadAllBytes(OnDevice("media/sent.bin")));

            // Past 32 MiB the blocks would grow beyond what Mono's client sends in time.
            var large = RandomBytes(64 << 20);
            File.WriteAllBytes(source, large);
            // No progress callback is passed for this 64 MiB send. Only the result and the stored
            // bytes are checked, and the file is then removed so it does not count against storage
            // in other facts.
            Assert.Equal(SxftcResultCode.OK, _service.SendFileAsync(Ip, Password, source, "media/large.bin").Result.ResultCode);
            Assert.True(large.SequenceEqual(File.ReadAllBytes(OnDevice("media/large.bin"))));
            File.Delete(OnDevice("media/large.bin"));
        }

        [Fact]
        public void GetFileFetchesAFileOfSeveralBlocksByteForByte()
        {
            // The device sends at most 1 MiB a reply, so this takes three ranges.
            var data = RandomBytes(5 << 19);
            // 5 << 19 is 2.5 MiB, so the ranges are 1 MiB, 1 MiB and 0.5 MiB.
            File.WriteAllBytes(OnDevice("media/fetched.bin"), data);
            var store = _device.Local("fetched.bin");

            var result = _service.GetFileAsync(Ip, Password, "media/fetched.bin", store).Result;

            Assert.Equal(SxftcResultCode.OK, result.ResultCode);
            Assert.Equal(data, File.ReadAllBytes(store));
        }

        [Fact]
        public void DeleteFileRemovesAFileAndForcedAFolderWithItsContent()
        {
            File.WriteAllBytes(OnDevice("old.bin"), new byte[1]);
            File.WriteAllBytes(OnDevice("old/inner.bin"), new byte[1]);

            Assert.Equal(SxftcResultCode.OK, _service.DeleteFileAsync(Ip, Password, "old.bin").Result.ResultCode);
            // The true argument is needed for a folder that still holds "inner.bin". The plain
            // call is enough for a single file.
            Assert.Equal(SxftcResultCode.OK, _service.DeleteFileAsync(Ip, Password, "old", true).Result.ResultCode);
            Assert.False(File.Exists(OnDevice("old.bin")));
            Assert.False(Directory.Exists(Path.Combine(_device.Storage(Ip), "old")));
        }

        [Fact]
        public void SetSysTimeSetsTheClockTheDeviceShows()
        {
            var time = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);

            // The target is built in UTC and passed as local time. The device's displayed clock is
            // then parsed back to UTC and compared.
            Assert.Equal(SxftcResultCode.OK, _service.SetSysTimeAsync("127.0.0.3", time.ToLocalTime()).Result.ResultCode);

            var shown = _service.GetStatusAsync("127.0.0.3").Result.StatusInfo["General Status"]["System Time"];
            // The device clock keeps running after it is set, so the shown time may be later than
            // the target by up to 30 seconds. It must never be earlier.
            var drift = DateTime.Parse(shown, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) - time;
            Assert.InRange(drift, TimeSpan.Zero, TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void InitStorageEmptiesTheStorage()
        {
            // The second device is used because initialisation wipes its whole storage, which
            // would remove files that other facts put on the first device.
            File.WriteAllBytes(OnDevice("media/clip.bin", "127.0.0.3"), new byte[10]);

            Assert.Equal(SxftcResultCode.OK, _service.InitStorageAsync("127.0.0.3", Password).Result.ResultCode);
            Assert.Empty(Directory.EnumerateFileSystemEntries(_device.Storage("127.0.0.3")));
        }

        [Fact]
        public void NodeFinderFindsBothDevicesWithAddressModelHostAndVersion()
        {
            // Handlers may run on other threads, so found nodes go into a concurrent map keyed by
            // address text.
            var found = new ConcurrentDictionary<string, NodeInfo>();
            using (var finder = new NodeFinder())
            {
                // The first answer's handler throws: only that answer is lost, so asking again finds it.
                var failOnce = 1;
                finder.NodeFound += node =>
                {
                    // Interlocked.Exchange lets exactly one call see the value 1, even if two
                    // answers arrive at once. Only that call throws.
                    if (Interlocked.Exchange(ref failOnce, 0) == 1)
                        throw new InvalidOperationException("handler fault");
                    found[node.IpAddress.ToString()] = node;
                };
                Assert.All(DeviceFixture.Addresses, ip => Assert.True(finder.FindNode(ip)));
                // Waits up to 10 seconds for the single answer that was not lost.
                SpinWait.SpinUntil(() => found.Count == 1, 10000);
                // Asks again only the addresses that are still missing, which after the first
                // round is the device whose answer was dropped.
                Assert.All(DeviceFixture.Addresses.Where(ip => !found.ContainsKey(ip)), ip => Assert.True(finder.FindNode(ip)));
                SpinWait.SpinUntil(() => found.Count == 2, 10000);
            }

            // Keys are sorted so the comparison does not depend on the order the answers arrived
            // in.
            Assert.Equal(DeviceFixture.Addresses, found.Keys.OrderBy(ip => ip));
            foreach (var node in found.Values)
            {
                // The last character of the address picks the expected values. The device ending
                // in 3 must report model SX-3, host sign-3 and version 1.3, and a hardware address
                // ending in 03.
                var n = node.IpAddress.ToString().Last();
                Assert.Equal($"00:11:22:33:44:0{n}", node.EthernetAddress);
                Assert.Equal($"SX-{n}", node.ModelName);
                Assert.Equal($"sign-{n}", node.HostName);
                Assert.Equal($"1.{n}", node.SxftcVersion);
            }
        }

        [Fact]
        public void AWrongPasswordFailsTheStepAsAnAuthenticationFailure()
        {
            var source = _device.Local("source.bin");
            File.WriteAllBytes(source, new byte[10]);

            // The list call uses the overload without a parameter object, and the send goes to a
            // name that must not appear in storage.
            var list = _service.GetFileListAsync(Ip, "wrong").Result;
            var send = _service.SendFileAsync(Ip, "wrong", source, "refused.bin").Result;

            foreach (SxftcResult result in new SxftcResult[] { list, send })
            {
                Assert.Equal(HttpStatusCode.Unauthorized, result.StatusCode);
                Assert.NotEqual(SxftcResultCode.OK, result.ResultCode);
                // JobHelper maps this result to AuthFail, the job status the service reports for a
                // refused password.
                Assert.Equal(JobStatus.AuthFail, JobHelper.GetStatus(result));
            }
            // The refused send must leave nothing behind in storage.
            Assert.False(File.Exists(OnDevice("refused.bin")));
        }

        [Fact]
        public void AMissingFileIsReportedAsFileNotFound()
        {
            var store = _device.Local("missing.bin");

            // A fetch of an absent file must report FileNotFound and must not create the local
            // target file.
            Assert.Equal(SxftcResultCode.FileNotFound, _service.GetFileAsync(Ip, Password, "missing.bin", store).Result.ResultCode);
            Assert.False(File.Exists(store));
            // Deleting the same absent name must report FileNotFound as well.
            Assert.Equal(SxftcResultCode.FileNotFound, _service.DeleteFileAsync(Ip, Password, "missing.bin").Result.ResultCode);
        }
    }
}

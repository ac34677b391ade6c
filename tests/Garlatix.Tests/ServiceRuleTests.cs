using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Garlatix.AuthoringService.Pipe;
using Garlatix.AuthoringService.Schedule;
using Garlatix.Renrenia;
using Xunit;
using static Garlatix.Tests.ServiceFixture;

namespace Garlatix.Tests
{
    /// <summary>
    /// The rules the service's jobs rest on: reserved times, device statuses, what a transfer
    /// skips, the volume arithmetic and the lock lifetime.
    /// </summary>
    [Collection("Service")]
    public class ServiceRuleTests
    {
        private const ushort Success = (ushort)ResultCode.Success, Failed = (ushort)ResultCode.Failed;
        private readonly DeviceFixture _devices;
        private readonly string _folder;

        public ServiceRuleTests(DeviceFixture devices)
        {
            _devices = devices;
            _folder = devices.Local("rule-" + Guid.NewGuid().ToString("N"));
        }

        private string Source(string name, string text)
        {
            var path = Path.Combine(_folder, "src", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private string SparseSource(string name, long size)
        {
            var path = Path.Combine(_folder, "src", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
                stream.SetLength(size);
            return path;
        }

        private string OnDevice(string ip, string name) => Path.Combine(_devices.Storage(ip), name);

        private string Write(string name, string ip, params FileTag[] files) =>
            Sending.Write(Path.Combine(_folder, Guid.NewGuid().ToString("N")), name, new Dictionary<string, FileTag[]> { [ip] = files });

        private static DateTime Seconds(DateTime time) => time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond));

        [Fact]
        public void AReservedTimeComesFromTheFileNameAPastOneIsOverAndAnyOtherNameAnswersFailed()
        {
            const string ip = "127.0.0.2";
            var file = new FileTag { SourcePath = Source("late.txt", "late"), DestPath = "late.txt" };
            var past = Write(Sending.Name(DateTime.Now.AddHours(-1)), ip, file);

            Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(1, past)).Result);
            Assert.DoesNotContain(Sending.Reserved(), tag => tag.Path == past);
            Assert.Equal(JobResult.DateTimeOver, Sending.DeviceStatus(ip).Result);
            Assert.False(File.Exists(past));

            // The handler fails on a name without a time in the form, and the tool still gets an answer.
            Assert.Equal(Failed, Send(CommandId.SendFiles, Sending.Request(1, Write("other.xml", ip, file))).Result);
            Assert.Equal(Failed, Send(CommandId.SendFiles, Sending.Request(1, Path.Combine(_folder, "missing", "sending.xml"))).Result);
            Assert.False(File.Exists(OnDevice(ip, "late.txt")));
        }

        [Fact]
        public void ACancelledReservationsTimeNoLongerShowsInTheDeviceStatus()
        {
            const string ip = "127.0.0.2";
            var file = new FileTag { SourcePath = Source("r.txt", "r"), DestPath = "r.txt" };
            var first = Write(Sending.Name(DateTime.Now.AddHours(1)), ip, file);
            var later = Seconds(DateTime.Now.AddHours(2));
            var second = Write(Sending.Name(later), ip, file);
            try
            {
                Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(1, first)).Result);
                Assert.Equal(Success, Send(CommandId.CancelReserve, Encoding.UTF8.GetBytes(first)).Result);
                using (var events = new EventListener())
                {
                    Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(1, second)).Result);

                    Assert.Equal(later, (DateTime)events.WaitFor(EventListener.TransferStatus, Sending.Mac(ip)).Element("DateTime"));
                }
                var status = Sending.DeviceStatus(ip);
                Assert.Equal(JobResult.Reserved, status.Result);
                Assert.Equal(later, status.LastUpdated);
            }
            finally
            {
                Send(CommandId.CancelReserve, Encoding.UTF8.GetBytes(second));
            }
        }

        [Fact]
        public void AReservationWhoseSendingCannotBeReadIsListedCancelledAndFiredWithoutStoppingTheOthers()
        {
            const string ip = "127.0.0.3";
            string Unreadable(DateTime time)
            {
                var path = Path.Combine(_folder, Guid.NewGuid().ToString("N"), Sending.Name(time));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "not a sending list");
                return path;
            }
            // Far enough ahead that the three requests are all in before it passes.
            var time = DateTime.Now.AddSeconds(10);
            var later = Unreadable(DateTime.Now.AddHours(1));
            var file = Source("beside.txt", "beside " + Guid.NewGuid());
            var requests = new[] { later, Unreadable(time), Write(Sending.Name(time), ip, new FileTag { SourcePath = file, DestPath = "beside.txt" }) };

            using (var events = new EventListener())
            {
                Assert.All(requests, path => Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(1, path)).Result));
                Assert.Contains(Sending.Reserved(), tag => tag.Path == later);
                Assert.Equal(Success, Send(CommandId.CancelReserve, Encoding.UTF8.GetBytes(later)).Result);

                Assert.Equal((int)JobStatus.Completed, Sending.Status(events.WaitFor(EventListener.TransferStatus, Sending.Mac(ip), Sending.Ended, 40000)));
            }
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(OnDevice(ip, "beside.txt")));
        }

        [Fact]
        public void ASecondSendSkipsFilesTheDeviceIndexHoldsUnchangedAlsoInSubFoldersButNotChangedOrForcedOnes()
        {
            const string ip = "127.0.0.3";
            var keep = Source("set/sub/keep.txt", "keep");
            var changed = Source("changed.txt", "first");
            var files = new[]
            {
                new FileTag { SourcePath = Path.Combine(_folder, "src", "set"), DestPath = "set", IsDirectory = true },
                new FileTag { SourcePath = changed, DestPath = "changed.txt" },
                new FileTag { SourcePath = keep, DestPath = "forced.txt", ForceUpdate = true },
            };
            foreach (var round in new[] { 1, 2 })
            {
                if (round == 2)
                {
                    // Changed on the device behind the index's back: only what is sent again is restored.
                    foreach (var name in new[] { "set/sub/keep.txt", "forced.txt", "changed.txt" })
                        File.WriteAllText(OnDevice(ip, name), "tampered");
                    File.WriteAllText(changed, "second");
                }
                using (var events = new EventListener())
                {
                    Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(1, Write("sending.xml", ip, files))).Result);
                    Assert.Equal((int)JobStatus.Completed, Sending.Status(events.WaitFor(EventListener.TransferStatus, Sending.Mac(ip), Sending.Ended)));
                }
            }

            Assert.Equal("tampered", File.ReadAllText(OnDevice(ip, "set/sub/keep.txt")));
            Assert.Equal("keep", File.ReadAllText(OnDevice(ip, "forced.txt")));
            Assert.Equal("second", File.ReadAllText(OnDevice(ip, "changed.txt")));
        }

        [Fact]
        public void TheVolumeCheckCountsTheReplacedFileAsFreedAndReportsNoSpaceOnceTheSendSizeReachesTheSpace()
        {
            const string ip = "127.0.0.2";
            File.WriteAllBytes(OnDevice(ip, "replaced.bin"), new byte[1000]);
            var free = long.Parse(new SxftcService().GetStatusAsync(ip).Result.StatusInfo["Storage Status"]["Space(byte)"]);

            foreach (var (size, status) in new[] { (free + 999, JobStatus.Completed), (free + 1000, JobStatus.NoSpace) })
            {
                var sending = Write("sending.xml", ip, new FileTag { SourcePath = SparseSource($"replacing{size}.bin", size), DestPath = "replaced.bin" });
                using (var events = new EventListener())
                {
                    Assert.Equal(Success, Send(CommandId.CheckVolumeBeforeSend, Encoding.UTF8.GetBytes(sending)).Result);

                    var result = events.WaitFor(EventListener.CheckVolumeResult, Sending.Mac(ip), timeout: 60000);
                    Assert.Equal((int)status, Sending.Status(result));
                    Assert.Equal(size, (long)result.Element("SendSize"));
                    Assert.Equal(1000, (long)result.Element("DeleteSize"));
                    Assert.Equal(free, (long)result.Element("UseableSize"));
                }
            }
        }

        [Fact]
        public void ALockWithALifetimeExpiresAndOneWithoutLastsUntilReleased()
        {
            var locks = DeviceLockManager.GetManager();
            try
            {
                Assert.True(locks.TryGetLock("lifetime", 1));
                Assert.True(locks.TryGetLock("forever", 0));
                Assert.False(locks.TryGetLock("lifetime", 1));

                Thread.Sleep(1100);

                Assert.True(locks.TryGetLock("lifetime", 1));
                Assert.False(locks.TryGetLock("forever", 0));
                locks.ReleaseLock("forever");
                Assert.True(locks.TryGetLock("forever", 0));
            }
            finally
            {
                locks.ReleaseLock("lifetime");
                locks.ReleaseLock("forever");
            }
        }
    }
}

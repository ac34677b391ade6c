using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Garlatix.AuthoringService;
using Garlatix.AuthoringService.Pipe;
using Garlatix.AuthoringService.Schedule;
using Garlatix.Renrenia;
using Xunit;
using static Garlatix.Tests.ServiceFixture;

namespace Garlatix.Tests
{
    /// <summary>
    /// A sending folder as the tool writes it: sending.xml naming, per device, its files.xml and
    /// its delete list, each device's password obfuscated.
    /// </summary>
    internal static class Sending
    {
        /// <summary>
        /// The hardware address is built from the last character of the address, matching what the
        /// device fixture reports.
        /// </summary>
        public static string Mac(string ip) => "00:11:22:33:44:0" + ip.Last();

        public static string Write(string folder, string name, IDictionary<string, FileTag[]> files, string[] delete = null, string password = DeviceFixture.Password)
        {
            Directory.CreateDirectory(folder);
            var infos = files.Select(device =>
            {
                var mac = Mac(device.Key).Replace(":", "");
                var list = Path.Combine(folder, $"_fileList_{mac}.xml");
                XmlHelper.Serialize(new FileListXml { FileList = device.Value.ToList() }, list);
                var deleteList = delete == null ? null : Path.Combine(folder, $"_deleteList_{mac}.xml");
                if (delete != null)
                    XmlHelper.Serialize(new FileListXml { FileList = delete.Select(path => new FileTag { DestPath = path }).ToList() }, deleteList);
                return new SendInfoTag { EthernetAddress = Mac(device.Key), IpAddress = device.Key, Password = StringObfuscationHelper.Encrypt(password), ScheduleId = 7, FileListPath = list, DeleteListPath = deleteList };
            }).ToList();
            var path = Path.Combine(folder, name);
            XmlHelper.Serialize(new SendingXml { SendInfoList = infos }, path);
            return path;
        }

        /// <summary>
        /// The reserved time travels in the file name, to the second. For example, 13:05:09 gives
        /// sending_…_130509.xml. Times compared with it must therefore be cut to whole seconds.
        /// </summary>
        public static string Name(DateTime time) => time.ToString("'sending'_yyyyMMdd_HHmmss'.xml'");

        /// <summary>
        /// A SendFiles request is one type byte followed by the UTF-8 path of the sending XML. The
        /// facts use 1 to send at once, 2 to reserve, and 3 for a reserved send that later reports
        /// SendType 3.
        /// </summary>
        public static byte[] Request(byte type, string path) => new[] { type }.Concat(Encoding.UTF8.GetBytes(path)).ToArray();

        /// <summary>
        /// Reads the Status element of an event as its numeric job status.
        /// </summary>
        public static int Status(XElement data) => (int)data.Element("Status");

        /// <summary>The end of a transfer: Completed or an error status.</summary>
        public static bool Ended(XElement data) => Status(data) == (int)JobStatus.Completed || Status(data) >= 100;

        /// <summary>
        /// GetDeviceStatus takes the hardware address as UTF-8 and answers with a serialized
        /// DeviceStatusTag.
        /// </summary>
        public static DeviceStatusTag DeviceStatus(string ip) => XmlHelper.Deserialize<DeviceStatusTag>(Send(CommandId.GetDeviceStatus, Encoding.UTF8.GetBytes(Mac(ip))).Data);

        /// <summary>
        /// Lists the reservations the service currently holds, used to check whether a sending is
        /// still queued.
        /// </summary>
        public static List<ReservedJobTag> Reserved() => XmlHelper.Deserialize<ReservedListXml>(Send(CommandId.GetReservedList).Data).JobList;
    }

    /// <summary>
    /// Each pipe command of the service, sent as the tool sends it, with the device stand-in on
    /// 127.0.0.2 and 127.0.0.3.
    /// </summary>
    [Collection("Service")]
    public class ServiceJobTests
    {
        /// <summary>
        /// Pipe answers are compared as ushort, so both result codes are converted once here.
        /// </summary>
        private const ushort Success = (ushort)ResultCode.Success, Failed = (ushort)ResultCode.Failed;
        private readonly ServiceFixture _service;
        private readonly DeviceFixture _devices;
        private readonly string _folder;

        public ServiceJobTests(ServiceFixture service, DeviceFixture devices)
        {
            _service = service;
            _devices = devices;
            // The runner creates a new instance for each fact, so every fact gets its own uniquely
            // named folder. Reusing a folder would mix sending files between facts.
            _folder = devices.Local("job-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>A file on this side, in a folder the service does not delete after a job.</summary>
        private string Source(string name, byte[] data)
        {
            // Source files go under "src", away from the sending XML, so they remain after the
            // service handles the sending folder.
            var path = Path.Combine(_folder, "src", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return path;
        }

        private string OnDevice(string ip, string name) => Path.Combine(_devices.Storage(ip), name);

        private static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file be opened while another writer still holds it
            // open, as the service may do with its log.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The device's displayed clock, parsed as UTC, used to see whether the service has set it.
        /// </summary>
        private static DateTime DeviceTime(string ip) => DateTime.Parse(new SxftcService().GetStatusAsync(ip).Result.StatusInfo["General Status"]["System Time"],
            CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

        [Fact]
        public void WriteLogOnTheLogPipeAddsTheLineToTheDaysSystemLog()
        {
            var message = "tool log " + Guid.NewGuid();
            var text = Encoding.UTF8.GetBytes(message);
            var now = DateTime.Now;
            var data = LogTime(now).Concat(new byte[] { 1, 3 }).Concat(BitConverter.GetBytes((ushort)text.Length)).Concat(text).Concat(new byte[] { 0 }).ToArray();

            using (var client = new PipeClient("Log"))
                Assert.Equal(Success, client.Send(CommandId.WriteLog, data).Result);

            // The system log is kept in a folder named after the local day, so the same now is
            // used for both the path and the expected timestamp.
            var log = ReadShared(Path.Combine(ServiceCore.ProgramDataPath, now.ToString("yyyyMMdd"), "syslog.txt"));
            Assert.Contains(now.ToString("yyyy/MM/dd HH:mm:ss") + "   1 I : " + message, log);
        }

        [Fact]
        public void FindNodesAsksTheListedAddressesOrWithNoneTheConfiguredOnes()
        {
            var address = IPAddress.Parse("127.0.0.3").GetAddressBytes();
            using (var events = new EventListener())
            {
                // The request starts with a count of addresses, here 1, followed by the four bytes
                // of each address. Only that one device should be asked.
                Assert.Equal(Success, Send(CommandId.FindNodes, new byte[] { 1 }.Concat(address).ToArray()).Result);

                var node = events.WaitFor(EventListener.NodeFound, Sending.Mac("127.0.0.3"));
                Assert.Equal("127.0.0.3", (string)node.Element("IpAddress"));
                Assert.Equal("SX-3", (string)node.Element("ModelName"));
                Assert.Equal("sign-3", (string)node.Element("HostName"));
                Assert.Equal("1.3", (string)node.Element("SxftcVersion"));
                // The other device was not listed, so no NodeFound event for it is expected.
                Assert.Empty(events.Of(EventListener.NodeFound, Sending.Mac("127.0.0.2")));
            }
            try
            {
                // Sets the configured address list. Configure() in finally puts the default back
                // so later facts are not affected.
                Configure(DeviceFixture.Addresses);
                using (var events = new EventListener())
                {
                    // A count of 0 means no listed addresses, so the service asks every configured
                    // one.
                    Assert.Equal(Success, Send(CommandId.FindNodes, new byte[] { 0 }).Result);
                    foreach (var ip in DeviceFixture.Addresses)
                        Assert.Equal(ip, (string)events.WaitFor(EventListener.NodeFound, Sending.Mac(ip)).Element("IpAddress"));
                }
            }
            finally
            {
                Configure();
            }
        }

        [Fact]
        public void TheConfigurationIsSavedObfuscatedReadBackAfterARestartAndUsedForTimeProviding()
        {
            // Both clocks are first moved far from now, so a clock near now later can only come
            // from the service's time providing.
            foreach (var ip in DeviceFixture.Addresses)
                Assert.Equal(SxftcResultCode.OK, new SxftcService().SetSysTimeAsync(ip, new DateTime(2001, 1, 1)).Result.ResultCode);
            try
            {
                Configure(DeviceFixture.Addresses);
                // The answer comes just before the save.
                var file = Path.Combine(ServiceCore.ProgramDataPath, "E64BCA80-0823-4F70-BD9B-6AEA3DFE9CB3.dat");
                // Configure returns before the file is written, so the fact polls for up to 5
                // seconds until the file exists and has content.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(file) && new FileInfo(file).Length > 0, 5000));
                var saved = File.ReadAllBytes(file);
                Assert.DoesNotContain("127.0.0.2", Encoding.UTF8.GetString(saved));
                Assert.Contains("127.0.0.2", Encoding.UTF8.GetString(ByteArrayObfuscationHelper.Decrypt(saved)));

                // After the restart, the configuration can only come from the saved file.
                _service.Restart();

                var (result, data) = Send(CommandId.GetConfiguration);
                Assert.Equal(Success, result);
                var config = XmlHelper.Deserialize<ServiceConfiguration>(data);
                Assert.False(config.UseBroadCastAddress);
                Assert.True(config.UseSpecificAddress);
                Assert.Equal(DeviceFixture.Addresses, config.SpecificAddressList);
                // Time providing at start finds the configured devices and sets their clocks.
                foreach (var ip in DeviceFixture.Addresses)
                    Assert.True(SpinWait.SpinUntil(() => { Thread.Sleep(200); return Math.Abs((DeviceTime(ip) - DateTime.UtcNow).TotalMinutes) < 1; }, 20000), ip);
            }
            finally
            {
                Configure();
            }
        }

        [Fact]
        public void ProjectsOfEveryTypeAreSavedObfuscatedAndLoadedBack()
        {
            var saved = new List<string>();
            // Saves one project for each of the types 0 to 4. The first request byte is the type
            // and the rest is the text. A fresh Guid keeps each text unique for the check on disk.
            for (byte type = 0; type < 5; type++)
            {
                var text = $"<Project Type=\"{type}\" Id=\"{Guid.NewGuid()}\"/>";
                saved.Add(text);
                Assert.Equal(Success, Send(CommandId.SaveProject, new[] { type }.Concat(Encoding.UTF8.GetBytes(text)).ToArray()).Result);
            }

            for (byte type = 0; type < 5; type++)
            {
                var (result, data) = Send(CommandId.LoadProject, new[] { type });
                Assert.Equal(Success, result);
                Assert.Equal(saved[type], Encoding.UTF8.GetString(data));
            }
            // No .dat file in the data folder may contain any saved text verbatim.
            var files = Directory.GetFiles(ServiceCore.ProgramDataPath, "*.dat").Select(File.ReadAllText).ToList();
            Assert.All(saved, text => Assert.DoesNotContain(files, file => file.Contains(text)));
        }

        [Fact]
        public void RestoreProjectBringsBackTheProjectsThatBackupProjectCopied()
        {
            for (byte type = 0; type < 5; type++)
                Assert.Equal(Success, Send(CommandId.SaveProject, new[] { type, (byte)'a' }).Result);

            Assert.Equal(Success, Send(CommandId.BackupProject).Result);
            // The backup folder must hold exactly one file with a 14-character name, the backup
            // just made.
            Assert.Single(Directory.GetFiles(ServiceCore.BackupDataPath), file => Path.GetFileName(file).Length == 14);
            // Type 1 is overwritten with "b" after the backup, so reading "a" again proves that
            // restore replaced it.
            Assert.Equal(Success, Send(CommandId.SaveProject, new byte[] { 1, (byte)'b' }).Result);
            Assert.Equal(Success, Send(CommandId.RestoreProject).Result);

            Assert.Equal(new[] { (byte)'a' }, Send(CommandId.LoadProject, new byte[] { 1 }).Data);
        }

        [Fact]
        public void TheUserListIsSavedObfuscatedAndLoadedBackAndAFailedWriteAnswersFailed()
        {
            var users = Encoding.UTF8.GetBytes($"<Users><User Name=\"{Guid.NewGuid()}\"/></Users>");
            var file = Path.Combine(ServiceCore.ProgramDataPath, "EA54A6F0-881C-46C9-8CA7-0DE21F757013.dat");
            // The user list's data file is replaced by a directory of the same name, so the
            // service cannot write it and the save must answer Failed. The directory is removed in
            // finally so the next save succeeds.
            File.Delete(file);
            Directory.CreateDirectory(file);
            try
            {
                Assert.Equal(Failed, Send(CommandId.SaveUserList, users).Result);
            }
            finally
            {
                Directory.Delete(file);
            }

            Assert.Equal(Success, Send(CommandId.SaveUserList, users).Result);

            var (result, data) = Send(CommandId.GetUserList);
            Assert.Equal(Success, result);
            Assert.Equal(users, data);
            Assert.NotEqual(users, File.ReadAllBytes(file));
        }

        [Fact]
        public void BeginReadControlLogNamesTheMemoryMapHoldingTheWrittenRecordsUntilEndReadControlLog()
        {
            // Each record as the tool writes it: its length, then the (obfuscated) XML.
            var records = Enumerable.Range(0, 2).Select(i => ByteArrayObfuscationHelper.Encrypt(Encoding.UTF8.GetBytes($"<Log Id=\"{Guid.NewGuid()}\"/>")))
                .Select(record => BitConverter.GetBytes((ushort)record.Length).Concat(record).ToArray()).ToList();
            foreach (var record in records)
                Assert.Equal(Success, Send(CommandId.WriteControlLog, LogTime(DateTime.Now).Concat(record).ToArray()).Result);

            // The answer is the UTF-8 name of a memory-mapped file that holds the control log.
            var (result, key) = Send(CommandId.BeginReadControlLog);
            Assert.Equal(Success, result);
            var name = Encoding.UTF8.GetString(key);
            var content = new MemoryStream();
            using (var map = MemoryMappedFile.OpenExisting(name))
            using (var view = map.CreateViewStream())
                view.CopyTo(content);
            // ISO-8859-1 turns each byte into exactly one character and back. The byte records can
            // therefore be searched for in the mapped content with a plain string Contains.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            Assert.Contains(latin1.GetString(records.SelectMany(record => record).ToArray()), latin1.GetString(content.ToArray()));

            Assert.Equal(Success, Send(CommandId.EndReadControlLog).Result);
            // After EndReadControlLog the map no longer exists by that name, so opening it throws.
            Assert.ThrowsAny<IOException>(() => MemoryMappedFile.OpenExisting(name).Dispose());
        }

        [Fact]
        public void SendFilesNowPutsEveryFileOnTheDevicesWritesTheIndexAndReportsEachStep()
        {
            var a = Source("a.txt", Encoding.UTF8.GetBytes("alpha"));
            // 300,000 bytes of i modulo 256, large enough to need more than one block.
            var clip = Source("media/clip.bin", Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray());
            var note = Source("media/sub/note.txt", Encoding.UTF8.GetBytes("note"));
            // Three tags: a plain file, a whole folder sent as "media" with its nested
            // "sub/note.txt", and a ForceUpdate copy of a's content stored as schedule.xml.
            var files = new[]
            {
                new FileTag { SourcePath = a, DestPath = "a.txt" },
                new FileTag { SourcePath = Path.GetDirectoryName(clip), DestPath = "media", IsDirectory = true },
                new FileTag { SourcePath = a, DestPath = "schedule.xml", ForceUpdate = true },
            };
            // Each device gets old.txt, which the delete list must remove.
            foreach (var ip in DeviceFixture.Addresses)
                File.WriteAllText(OnDevice(ip, "old.txt"), "old");
            var sending = Sending.Write(Path.Combine(_folder, "now"), "sending.xml", DeviceFixture.Addresses.ToDictionary(ip => ip, ip => files), new[] { "old.txt" });

            using (var events = new EventListener())
            {
                Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(1, sending)).Result);

                foreach (var ip in DeviceFixture.Addresses)
                {
                    // Waits for the end event of each device, either Completed or a status of 100
                    // or more, and requires Completed.
                    Assert.Equal((int)JobStatus.Completed, Sending.Status(events.WaitFor(EventListener.TransferStatus, Sending.Mac(ip), Sending.Ended)));
                    var statuses = events.Of(EventListener.TransferStatus, Sending.Mac(ip)).Select(Sending.Status).ToList();
                    // The event sequence must start with Preparing, then InProgress, and finish
                    // with Completed.
                    Assert.Equal((int)JobStatus.Preparing, statuses.First());
                    Assert.Equal((int)JobStatus.InProgress, statuses[1]);
                    Assert.Equal((int)JobStatus.Completed, statuses.Last());

                    // The expected device files mapped to their sources. The folder tag expands
                    // into its two files, and schedule.xml holds a's content.
                    var sent = new Dictionary<string, string> { ["a.txt"] = a, ["media/clip.bin"] = clip, ["media/sub/note.txt"] = note, ["schedule.xml"] = a };
                    Assert.All(sent, file => Assert.Equal(File.ReadAllBytes(file.Value), File.ReadAllBytes(OnDevice(ip, file.Key))));
                    Assert.False(File.Exists(OnDevice(ip, "old.txt")));
                    // The device's _files.xml index must list each sent path with the hash
                    // FileHelper computes for its source.
                    var index = XmlHelper.Deserialize<FileIndexXml>(OnDevice(ip, "_files.xml")).FileList.ToDictionary(info => info.Path);
                    Assert.All(sent, file => Assert.Equal(FileHelper.CalcurateHash(file.Value), index[file.Key].Hash));
                    Assert.Equal(JobResult.Success, Sending.DeviceStatus(ip).Result);
                }
            }
        }

        [Fact]
        public void AWrongPasswordEndsTheTransferInAuthFail()
        {
            const string ip = "127.0.0.2";
            var files = new[] { new FileTag { SourcePath = Source("refused.txt", new byte[] { 1 }), DestPath = "refused.txt" } };
            var sending = Sending.Write(Path.Combine(_folder, "wrong"), "sending.xml", new Dictionary<string, FileTag[]> { [ip] = files }, password: "WRONG");

            using (var events = new EventListener())
            {
                Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(1, sending)).Result);

                Assert.Equal((int)JobStatus.AuthFail, Sending.Status(events.WaitFor(EventListener.TransferStatus, Sending.Mac(ip), Sending.Ended)));
            }
            Assert.False(File.Exists(OnDevice(ip, "refused.txt")));
            // The stored device status records the refused password as DeviceAuthFail.
            Assert.Equal(JobResult.DeviceAuthFail, Sending.DeviceStatus(ip).Result);
        }

        [Fact]
        public void UpdateDeviceStatusReplacesTheStatusGetDeviceStatusShowsAlsoAfterARestart()
        {
            // A hardware address no fixture device uses, so only UpdateDeviceStatus can have set
            // its status.
            const string mac = "00:11:22:33:44:09";
            var updated = DateTime.Now.AddMinutes(-5);
            // Cut to whole seconds, so the time survives the round trip through the service
            // unchanged.
            updated = updated.AddTicks(-(updated.Ticks % TimeSpan.TicksPerSecond));
            XmlHelper.Serialize(new DeviceStatusTag { EthernetAddress = mac, LastUpdated = updated, Result = JobResult.NoSpace, Tag = "tag" }, out byte[] data);

            Assert.Equal(Success, Send(CommandId.UpdateDeviceStatus, data).Result);

            // Checked once directly, then again after a restart, which proves the status was
            // persisted.
            foreach (var restart in new[] { false, true })
            {
                if (restart)
                    _service.Restart();
                var (result, shown) = Send(CommandId.GetDeviceStatus, Encoding.UTF8.GetBytes(mac));
                Assert.Equal(Success, result);
                var status = XmlHelper.Deserialize<DeviceStatusTag>(shown);
                Assert.Equal(JobResult.NoSpace, status.Result);
                Assert.Equal("tag", status.Tag);
                // Both sides are compared in UTC, so a different Kind on the read-back value does
                // not matter.
                Assert.Equal(updated.ToUniversalTime(), status.LastUpdated.ToUniversalTime());
            }
        }

        [Fact]
        public void AReservedSendingIsListedByGetReservedListUntilCancelReserve()
        {
            var time = DateTime.Now.AddHours(1);
            // Cut to whole seconds because the reserved time is carried in the file name, which
            // holds only seconds.
            time = time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond));
            var files = new[] { new FileTag { SourcePath = Source("r.txt", new byte[] { 1 }), DestPath = "r.txt" } };
            var sending = Sending.Write(Path.Combine(_folder, "reserved"), Sending.Name(time), DeviceFixture.Addresses.ToDictionary(ip => ip, ip => files));

            using (var events = new EventListener())
            {
                // Type 2 reserves the sending for the time in its name instead of running it.
                Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(2, sending)).Result);

                foreach (var ip in DeviceFixture.Addresses)
                {
                    var reserved = events.WaitFor(EventListener.TransferStatus, Sending.Mac(ip));
                    Assert.Equal((int)JobStatus.Reserved, Sending.Status(reserved));
                    Assert.Equal(time, (DateTime)reserved.Element("DateTime"));
                }
                var job = Assert.Single(Sending.Reserved(), tag => tag.Path == sending);
                Assert.Equal(time, job.ReservedDateTime);
                // The reserved job lists the devices in the order the sending XML gave them, each
                // with schedule id 7 from Sending.Write.
                Assert.Equal(DeviceFixture.Addresses.Select(Sending.Mac), job.DeviceList.Select(device => device.Address));
                Assert.All(job.DeviceList, device => Assert.Equal(7, device.ScheduleId));

                Assert.Equal(Success, Send(CommandId.CancelReserve, Encoding.UTF8.GetBytes(sending)).Result);

                // Waits for the first status of the first device that is no longer Reserved. After
                // the cancel it must be Nothing.
                Assert.Equal((int)JobStatus.Nothing, Sending.Status(events.WaitFor(EventListener.TransferStatus, Sending.Mac("127.0.0.2"), data => Sending.Status(data) != (int)JobStatus.Reserved)));
            }
            Assert.DoesNotContain(Sending.Reserved(), tag => tag.Path == sending);
            // Cancelling removes both the reservation and its sending folder. A second cancel of
            // the same path then answers Failed.
            Assert.False(Directory.Exists(Path.GetDirectoryName(sending)));
            Assert.Equal(Failed, Send(CommandId.CancelReserve, Encoding.UTF8.GetBytes(sending)).Result);
        }

        [Fact]
        public void AReservedSendingKeptOverARestartRunsWhenItsTimeComesWithItsSendType()
        {
            const string ip = "127.0.0.3";
            var file = Source("timed.txt", Encoding.UTF8.GetBytes("timed " + Guid.NewGuid()));
            var files = new[] { new FileTag { SourcePath = file, DestPath = "timed.txt" } };
            // The name sets the run time six seconds ahead, so the restart below happens before
            // the job is due.
            var sending = Sending.Write(Path.Combine(_folder, "timed"), Sending.Name(DateTime.Now.AddSeconds(6)), new Dictionary<string, FileTag[]> { [ip] = files });

            using (var events = new EventListener())
            {
                Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(3, sending)).Result);
                _service.Restart();

                // Up to 40 seconds are allowed for the restart, the wait for the reserved time,
                // and the transfer.
                var end = events.WaitFor(EventListener.TransferStatus, Sending.Mac(ip), Sending.Ended, 40000);
                Assert.Equal((int)JobStatus.Completed, Sending.Status(end));
                // The send type given in the request must still be reported after the restart.
                Assert.Equal(3, (int)end.Element("SendType"));
            }
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(OnDevice(ip, "timed.txt")));
            Assert.DoesNotContain(Sending.Reserved(), tag => tag.Path == sending);
        }

        [Fact]
        public void CheckVolumeBeforeSendReportsCompletedWhenTheFilesFitAndNoSpaceWhenNot()
        {
            var small = Source("small.bin", new byte[1000]);
            var large = Path.Combine(_folder, "src", "large.bin");
            // SetLength makes a file one byte larger than the device's whole capacity without
            // writing its content, so it can never fit.
            using (var stream = File.Create(large))
                stream.SetLength(DeviceFixture.Capacity + 1);
            var sending = Sending.Write(Path.Combine(_folder, "volume"), "sending.xml", new Dictionary<string, FileTag[]>
            {
                ["127.0.0.2"] = new[] { new FileTag { SourcePath = small, DestPath = "volume/small.bin" } },
                ["127.0.0.3"] = new[] { new FileTag { SourcePath = large, DestPath = "volume/large.bin" } },
            });
            // Free space is read before the check, so the service's UseableSize can be compared
            // with it.
            var free = long.Parse(new SxftcService().GetStatusAsync("127.0.0.2").Result.StatusInfo["Storage Status"]["Space(byte)"]);

            using (var events = new EventListener())
            {
                Assert.Equal(Success, Send(CommandId.CheckVolumeBeforeSend, Encoding.UTF8.GetBytes(sending)).Result);

                var fits = events.WaitFor(EventListener.CheckVolumeResult, Sending.Mac("127.0.0.2"));
                Assert.Equal((int)JobStatus.Completed, Sending.Status(fits));
                Assert.Equal(1000, (long)fits.Element("SendSize"));
                // No delete list was written, so nothing is counted as freed.
                Assert.Equal(0, (long)fits.Element("DeleteSize"));
                Assert.Equal(free, (long)fits.Element("UseableSize"));
                Assert.Equal(DeviceFixture.Capacity, (long)fits.Element("TotalSize"));
                // The larger device is given up to 60 seconds to answer.
                var full = events.WaitFor(EventListener.CheckVolumeResult, Sending.Mac("127.0.0.3"), timeout: 60000);
                Assert.Equal((int)JobStatus.NoSpace, Sending.Status(full));
                Assert.Equal(DeviceFixture.Capacity + 1, (long)full.Element("SendSize"));
            }
        }

        [Fact]
        public void TryGetLockTakesAFreeDeviceUntilReleaseLock()
        {
            var mac = Encoding.UTF8.GetBytes("00:11:22:33:44:08");
            // A TryGetLock request is the four bytes of the int 600 followed by the UTF-8 hardware
            // address. ReleaseLock takes only the address.
            var request = BitConverter.GetBytes(600).Concat(mac).ToArray();

            Assert.Equal(Success, Send(CommandId.TryGetLock, request).Result);
            // A second TryGetLock on an address that is already held answers Failed until
            // ReleaseLock.
            Assert.Equal(Failed, Send(CommandId.TryGetLock, request).Result);
            Assert.Equal(Success, Send(CommandId.ReleaseLock, mac).Result);
            Assert.Equal(Success, Send(CommandId.TryGetLock, request).Result);
            Assert.Equal(Success, Send(CommandId.ReleaseLock, mac).Result);
        }

        [Fact]
        public void PollingAnswersSuccessWhileAJobRunsAndFailedOnceItEnded()
        {
            const string ip = "127.0.0.2";
            var mac = Encoding.UTF8.GetBytes(Sending.Mac(ip));
            var files = new[] { new FileTag { SourcePath = Source("polled.txt", new byte[] { 1 }), DestPath = "polled.txt" } };
            var sending = Sending.Write(Path.Combine(_folder, "polled"), "sending.xml", new Dictionary<string, FileTag[]> { [ip] = files });
            // The tool holds the device, so the job waits for it.
            Assert.Equal(Success, Send(CommandId.TryGetLock, BitConverter.GetBytes(600).Concat(mac).ToArray()).Result);

            using (var events = new EventListener())
            {
                Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(1, sending)).Result);
                // While the job waits for the lock, Polling answers Success.
                Assert.True(SpinWait.SpinUntil(() => Send(CommandId.Polling).Result == Success, 10000));

                // Releasing the lock lets the job run to Completed. After that, Polling answers
                // Failed.
                Assert.Equal(Success, Send(CommandId.ReleaseLock, mac).Result);
                Assert.Equal((int)JobStatus.Completed, Sending.Status(events.WaitFor(EventListener.TransferStatus, Sending.Mac(ip), Sending.Ended)));
                Assert.True(SpinWait.SpinUntil(() => Send(CommandId.Polling).Result == Failed, 10000));
            }
        }

        [Fact]
        public void LoadProgramContentAnswersFailed()
        {
            // The request is a program file name and a folder joined by ";". The service answers
            // Failed.
            Assert.Equal(Failed, Send(CommandId.LoadProgramContent, Encoding.UTF8.GetBytes("program.xml;" + _folder)).Result);
        }

        [Fact]
        public void StopAndSuspendLeaveNoPipeAndStartAndResumeServeAgainWithTheReservationsKept()
        {
            var files = new[] { new FileTag { SourcePath = Source("kept.txt", new byte[] { 1 }), DestPath = "kept.txt" } };
            var sending = Sending.Write(Path.Combine(_folder, "kept"), Sending.Name(DateTime.Now.AddHours(1)), new Dictionary<string, FileTag[]> { ["127.0.0.2"] = files });
            Assert.Equal(Success, Send(CommandId.SendFiles, Sending.Request(1, sending)).Result);
            // OnPowerEvent is protected on ServiceBase, so it is found by reflection and invoked
            // on the service instance to simulate suspend and resume.
            var power = typeof(ServiceBase).GetMethod("OnPowerEvent", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                // Each pair takes the service down and brings it back: first a suspend and resume
                // through power events, then a stop and a start that keeps the existing data.
                foreach (var (down, up) in new (Action, Action)[]
                {
                    (() => power.Invoke(_service.Service, new object[] { PowerBroadcastStatus.Suspend }), () => power.Invoke(_service.Service, new object[] { PowerBroadcastStatus.ResumeSuspend })),
                    (_service.Stop, () => _service.Start(clean: false)),
                })
                {
                    // A tool that stays connected does not hold up the stop.
                    using (new PipeClient())
                        Assert.True(Task.Run(down).Wait(20000), "the stop did not end");
                    // While the service is down no pipe server accepts, so connecting with a 500
                    // ms timeout throws.
                    Assert.ThrowsAny<Exception>(() => new PipeClient(timeout: 500).Dispose());

                    up();
                    // The reservation made before the down step is still listed after the up step.
                    Assert.Contains(Sending.Reserved(), tag => tag.Path == sending);
                }
            }
            finally
            {
                // Removes the one-hour reservation so it does not stay queued for later facts.
                Send(CommandId.CancelReserve, Encoding.UTF8.GetBytes(sending));
            }
        }
    }
}

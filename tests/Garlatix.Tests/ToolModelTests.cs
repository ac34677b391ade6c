/*
 * Drives the authoring tool's schedule, source, program, device and selector managers directly and
 * reads what they produce with the service's own readers. xUnit builds a new instance of the class
 * for each test, so each test gets its own folder under the temp path; the constructor creates it
 * and Dispose removes it with its contents. Time lines are placed on Day, two days after today,
 * and compared as whole hours through Hours. The send-package and export tests both add to
 * ProjectManager.Instance, so each looks up its own items by path or name instead of assuming the
 * manager holds nothing else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AuthoringTool;
using Garlatix.AuthoringService.Schedule;
using Xunit;
using ToolFiles = AuthoringTool.Files;
using ScheduleManager = AuthoringTool.ScheduleManager;

namespace Garlatix.Tests
{
    /// <summary>
    /// The tool's model and managers (nothing is started): time lines, repeat settings, the
    /// project files' round trip and the send package, read back with the service's own types.
    /// </summary>
    public class ToolModelTests : IDisposable
    {
        /// <summary>
        /// A fresh Guid for each instance keeps each test's files apart from every other test's.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "garlatix-tool-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Static and computed once from today, so lines on Day fall after DateTime.Today, which
        /// the merge test uses as its start, while Day minus three days falls before it.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(2);

        public ToolModelTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Sorts by start and keeps only (start hour, end hour, program id), so minutes and dates
        /// drop out: a 12:30 to 13:30 line for program 4 compares as (12, 13, 4).
        /// </summary>
        private static (int, int, long)[] Hours(IEnumerable<TimeLine> lines)
        {
            return lines.OrderBy(t => t.StartTime).Select(t => (t.StartTime.Hour, t.EndTime.Hour, t.ProgramID)).ToArray();
        }

        /// <summary>
        /// Builds a folder holding index.html and img/a.png and returns its root; registering
        /// index.html with that root brings the subfolder along, and the package and export tests
        /// check for both files.
        /// </summary>
        private string WebContent(string name)
        {
            var root = Path.Combine(_dir, name);
            Directory.CreateDirectory(Path.Combine(root, "img"));
            File.WriteAllText(Path.Combine(root, "index.html"), "<html></html>");
            File.WriteAllText(Path.Combine(root, "img", "a.png"), "png");
            return root;
        }

        [Fact]
        public void NewTimeLineCutsTheOnesItOverlapsAndOnlyOverlapsAreDuplicates()
        {
            // A single-layer schedule with no multi-display info; its time line manager edits the
            // schedule's own lines.
            var manager = new Schedule("s", ProgramType.SingleLayer, null).GetTimeLineManager();
            // The arguments are start, minutes and program id, so this line runs from 9:00 to
            // 12:00.
            manager.AddTimeLine(new TimeLine(Day.AddHours(9), 180, 1));
            // Splits program 1 into 9 to 10 and 11 to 12 instead of removing it.
            manager.AddTimeLine(new TimeLine(Day.AddHours(10), 60, 2));
            manager.AddTimeLine(new TimeLine(Day.AddHours(13), 60, 3));
            // Runs 12:30 to 13:30, so it misses program 1's piece that ends at 12:00 but reaches
            // into program 3, which is cut back.
            manager.AddTimeLine(new TimeLine(Day.AddHours(12).AddMinutes(30), 60, 4));

            Assert.Equal(new[] { (9, 10, 1L), (10, 11, 2L), (11, 12, 1L), (12, 13, 4L), (13, 14, 3L) }, Hours(manager.GetAllTimeLines()));
            // Single shows that program 3 survives as one piece: trimmed from the front, it still
            // starts within hour 13, so it reads 13 to 14.
            Assert.Equal(new[] { 13, 14 }, manager.GetAllTimeLines().Where(t => t.ProgramID == 3).Select(t => new[] { t.StartTime.Hour, t.EndTime.Hour }).Single());
            // A 10:30 to 11:30 probe overlaps program 2 and program 1's 11 to 12 piece, but not
            // the 9 to 10 piece, which ends before 10:30; sorted by start, the result is 2 then 1.
            Assert.Equal(new long[] { 2, 1 }, manager.GetDuplicateLines(new TimeLine(Day.AddHours(10).AddMinutes(30), 60, 9)).OrderBy(t => t.StartTime).Select(t => t.ProgramID));
        }

        [Fact]
        public void RepeatSettingExpandsOnItsDaysAndFindsOnlyOverlappingRepeats()
        {
            var schedule = new Schedule();
            var manager = schedule.GetRepeatSettingManager();
            // The first Monday on or after Day: if Day is a Thursday, (1 - 4 + 7) % 7 = 4 days
            // ahead; if Day is a Monday, 0.
            var monday = Day.AddDays(((int)DayOfWeek.Monday - (int)Day.DayOfWeek + 7) % 7);
            // The period runs from that Monday to the Wednesday nine days later.
            var weekly = new RepeatSetting { Name = "weekly", ScheduleType = ScheduleType.EveryWeek, DayOfWeeks = { DayOfWeek.Monday, DayOfWeek.Wednesday }, PeriodStart = monday, PeriodEnd = monday.AddDays(9) };
            // Only the time of day is used, because the expansion takes its dates from the
            // setting's days.
            weekly.TimeLines.Add(new TimeLine(new DateTime(2000, 1, 1, 8, 0, 0), 60, 5));
            // Adding the setting expands it into schedule.RepeatTimeLines.
            Assert.True(manager.AddSetting(weekly));

            // The Mondays and Wednesdays in the period fall on days 0, 2, 7 and 9 after monday, so
            // the period's last day is included.
            Assert.Equal(new[] { 0, 2, 7, 9 }, schedule.RepeatTimeLines.Collection.Select(t => (int)(t.StartTime.Date - monday).TotalDays).OrderBy(d => d));
            // Each copy keeps the template's 8:00 start and 60 minutes and refers back to its
            // setting by Id.
            Assert.All(schedule.RepeatTimeLines.Collection, t => { Assert.Equal(8, t.StartTime.Hour); Assert.Equal(60, t.PlayTime); Assert.Equal(weekly.Id, t.RepeatSettingID); });

            // Covers days 2 and 3 after monday, a Wednesday and a Thursday.
            var daily = new RepeatSetting { Name = "daily", ScheduleType = ScheduleType.EveryDay, PeriodStart = monday.AddDays(2), PeriodEnd = monday.AddDays(3) };
            daily.TimeLines.Add(new TimeLine(new DateTime(2000, 1, 1, 8, 30, 0), 60, 6));
            // Works on a setting that was never added. The 8:30 to 9:30 line on day 2 overlaps the
            // weekly 8:00 to 9:00 copy, and day 3 has no weekly copy, so exactly one line is
            // reported.
            Assert.Equal(new[] { weekly.Id }, manager.GetDuplicateTimelines(daily, false).Select(t => t.RepeatSettingID));
            daily.TimeLines.Clear();
            daily.TimeLines.Add(new TimeLine(new DateTime(2000, 1, 1, 9, 0, 0), 60, 6));
            // A line starting at 9:00, exactly where the weekly copy ends, counts as no overlap.
            Assert.Empty(manager.GetDuplicateTimelines(daily, false));
        }

        [Fact]
        public void MergedTimeLinesCutRepeatsAroundSingleOnesAndKeepTheFirstStart()
        {
            var schedule = new Schedule();
            // Added straight to the repeat lines without a setting: program 1 from 8:00 to 12:00.
            schedule.GetRepeatTimeLineManager().AddTimeLine(new TimeLine(Day.AddHours(8), 240, 1));
            schedule.GetTimeLineManager().AddTimeLine(new TimeLine(Day.AddHours(9), 60, 2));
            // Day minus three days is yesterday, which is before the merge's start.
            schedule.GetTimeLineManager().AddTimeLine(new TimeLine(Day.AddDays(-3), 60, 3));

            // Merges from the start of today, so yesterday's line is left out.
            var merged = ScheduleHelper.GetMergedTimeLines(schedule, DateTime.Today).ToList();

            // The single line cuts the repeat into 8 to 9 and 10 to 12.
            Assert.Equal(new[] { (8, 9, 1L), (9, 10, 2L), (10, 12, 1L) }, Hours(merged));
            // Read in merged's own order, so the merge returns pieces already sorted by start.
            // Only the repeat piece that resumes after the cut records its first start, 8:00, as
            // OriginalStartTime.
            Assert.Equal(new DateTime?[] { null, null, Day.AddHours(8) }, merged.Select(t => t.OriginalStartTime));
        }

        [Fact]
        public void ProjectFilesRoundTripThroughTheManagersAndTheObfuscation()
        {
            // Each manager is created empty, filled, written to a file from its exported bytes and
            // imported back from that file; the imported copies are then compared with the
            // originals.
            var sources = SourceFileManager.Create();
            var root = WebContent("web");
            Assert.Equal(AddSourceStatus.Added, sources.AddSourceFile(Path.Combine(root, "index.html"), root, "web"));
            // A URL source has no file on disk and is looked up again by the URL itself.
            Assert.Equal(AddSourceStatus.Added, sources.AddSourceFile_Html("http://127.0.0.1/page", "page"));
            var web = sources.GetSourceFile(Path.Combine(root, "index.html"));

            var programs = ProgramManager.Create();
            // Set to vertical but given no resolution, so the import below shows the default.
            var program = new Program("p") { Direction = LayoutDirection.Vertical };
            program.InitializeSingleLayer();
            // The layer's only content refers to the web page's source.
            program.GetLayerManager().GetAllLayers().First().GetContentFileManager().AddNewContentFile(new ContentFile(web));
            Assert.True(programs.AddProgram(program));
            // A wall of 2 rows by 3 columns of 720p monitors, set to vertical.
            Assert.True(programs.AddProgram(new Program("wall", new MultiDisplayInfo(2, 3) { MonitorResolution = ResolutionKey._720p, MonitorDirection = LayoutDirection.Vertical })));

            var schedules = ScheduleManager.Create();
            var schedule = new Schedule("s", ProgramType.SingleLayer, null) { DefaultProgramID = program.Id };
            schedule.GetTimeLineManager().AddTimeLine(new TimeLine(Day.AddHours(9), 30, program.Id));
            // Repeats on Sundays and Fridays over fourteen days, from Day to Day plus 13.
            var repeat = new RepeatSetting { Name = "r", ScheduleType = ScheduleType.EveryWeek, DayOfWeeks = { DayOfWeek.Sunday, DayOfWeek.Friday }, PeriodStart = Day, PeriodEnd = Day.AddDays(13) };
            repeat.TimeLines.Add(new TimeLine(Day.AddHours(20), 15, program.Id));
            schedule.GetRepeatSettingManager().AddSetting(repeat);
            Assert.True(schedules.AddSchedule(schedule));
            Assert.True(schedules.AddSchedule(new Schedule("m", ProgramType.MultiDisplay, new MultiDisplayInfo(2, 3) { MonitorResolution = ResolutionKey._720p, MonitorDirection = LayoutDirection.Vertical })));

            var devices = DeviceManager.Create();
            // The password is given in plain text; after the import it is read both as Password
            // and as EncryptedPassword.
            var device = new Device { MACAddress = "00:11:22:AA:BB:CC", Name = "d", IPAddress = "127.0.0.2", Password = "secret", ScheduleId = schedule.Id };
            devices.AddNewDevice(device);
            devices.AddDeviceGroup("g");
            devices.GetDeviceGroup("g").AddDevice(device);
            // ScheduleId here is a plain number, and the import keeps it as it is.
            var wall = new MultiDisplayGroup("w") { Resolution = ResolutionKey._720p, Direction = LayoutDirection.Vertical, ScheduleId = 2 };
            // The device takes monitor index 3 in the wall.
            wall.AddDevice(device, 3);
            devices.AddMultiDisplayGroup(wall);

            var selectors = SelectorSettingManager.Create();
            // Key code 4 selects program p.
            selectors.AddSetting(new SelectorSetting("sel") { ProgramKeyPairs = { new ProgramKeyPair(4, program.Id) } });

            // Writes the bytes to a named file in the test folder and returns the path for
            // ImportAsync.
            string Write(string name, byte[] data) { var path = Path.Combine(_dir, name); File.WriteAllBytes(path, data); return path; }
            // .Result blocks until each import finishes and rethrows any failure wrapped in an
            // AggregateException.
            var sources2 = SourceFileManager.ImportAsync(Write("sources", sources.GetSourceFilesEncData())).Result;
            var programs2 = ProgramManager.ImportAsync(Write("programs", programs.GetProgramEncData())).Result;
            var schedules2 = ScheduleManager.ImportAsync(Write("schedules", schedules.GetSchedulesEncData())).Result;
            var devices2 = DeviceManager.ImportAsync(Write("devices", devices.GetDevicesEncData())).Result;
            var selectors2 = SelectorSettingManager.ImportAsync(Write("selectors", selectors.GetSelectorSettingsEncData())).Result;

            var web2 = sources2.GetSourceFile(web.Id);
            // The page keeps its Guid, path and root and is still typed Html.
            Assert.Equal((web.Guid, web.FilePath, root, ContentType.Html), (web2.Guid, web2.FilePath, web2.RootDir, web2.ContentType));
            Assert.Equal(ContentType.Url, sources2.GetSourceFile("http://127.0.0.1/page").ContentType);

            var program2 = programs2.GetProgram("p");
            // With no resolution set, the program is FullHD, and vertical makes its single layer
            // 1080 wide by 1920 high.
            Assert.Equal((LayoutDirection.Vertical, ResolutionKey.FullHD, 1080m, 1920m), (program2.Direction, program2.Resolution, program2.GetLayerManager().GetAllLayers().First().Width, program2.GetLayerManager().GetAllLayers().First().Height));
            Assert.Equal(web.Id, program2.GetLayerManager().GetAllLayers().Single().GetContentFileManager().GetAllContentFiles().Single().SourceFileID);
            var wallInfo = programs2.GetProgram("wall").MultiDisplayInfo;
            // The wall's rows, columns and monitor settings survive the import.
            Assert.Equal((2, 3, ResolutionKey._720p, LayoutDirection.Vertical), (wallInfo.Rows, wallInfo.Columns, wallInfo.MonitorResolution, wallInfo.MonitorDirection));

            var schedule2 = schedules2.GetSchedule(schedule.Id);
            Assert.Equal(program.Id, schedule2.DefaultProgramID);
            // The single time line keeps its start.
            Assert.Equal(Day.AddHours(9), schedule2.TimeLines.Collection.Single().StartTime);
            var repeat2 = schedule2.RepeatSettings.Collection.Single();
            Assert.Equal((ScheduleType.EveryWeek, Day, Day.AddDays(13)), (repeat2.ScheduleType, repeat2.PeriodStart, repeat2.PeriodEnd));
            Assert.Equal(new List<DayOfWeek> { DayOfWeek.Sunday, DayOfWeek.Friday }, repeat2.DayOfWeeks);
            // The expanded repeat lines come back with the same starts in the same order.
            Assert.Equal(schedule.RepeatTimeLines.Collection.Select(t => t.StartTime), schedule2.RepeatTimeLines.Collection.Select(t => t.StartTime));
            // GetSchedule also takes a name: "m" keeps its monitor resolution, and "s" stays
            // without multi-display info.
            Assert.Equal(ResolutionKey._720p, schedules2.GetSchedule("m").MultiDisplayInfo.MonitorResolution);
            Assert.Null(schedules2.GetSchedule("s").MultiDisplayInfo);
            // Only the single-layer schedule uses the program, so it is the program's only parent.
            Assert.Equal(new[] { schedule }, schedules2.GetParent(program2));

            // Looked up in lower case, the device stored with upper-case letters is still found.
            var device2 = devices2.GetDevice("00:11:22:aa:bb:cc");
            Assert.Equal(("secret", schedule.Id), (device2.Password, device2.ScheduleId));
            // The stored encrypted password decrypts back to the plain one.
            Assert.Equal("secret", StringObfuscationHelper.Decrypt(device2.EncryptedPassword));
            // The group lists device ids, and the id after import matches.
            Assert.Equal(new[] { device2.Id }, devices2.GetDeviceGroup("g").DeviceList);
            var wall2 = devices2.GetMultiDisplayGroup("w");
            // The wall keeps its resolution, direction and ScheduleId 2, with the device at
            // monitor 3.
            Assert.Equal((ResolutionKey._720p, LayoutDirection.Vertical, 2L, 3, device2.Id), (wall2.Resolution, wall2.Direction, wall2.ScheduleId, wall2.DeviceList.Single().MonitorIndex, wall2.DeviceList.Single().DeviceID));

            // The selector still maps key 4 to the program's id.
            Assert.Equal(program.Id, selectors2.GetSelectorSetting("sel").ProgramKeyPairs.Single(pair => pair.KeyCode == 4).ProgramId);

            // Deleting a device also removes it from its group and from its wall.
            Assert.True(devices2.DeleteDevice("00:11:22:AA:BB:CC"));
            Assert.Empty(devices2.GetDeviceGroup("g").DeviceList);
            Assert.Empty(devices2.GetMultiDisplayGroup("w").DeviceList);
        }

        [Fact]
        public void SendPackageIsOneTheServiceReadsWithEveryFileItNames()
        {
            // The shared project manager: everything added here stays in it for any later test
            // that uses it.
            var project = ProjectManager.Instance;
            var root = WebContent("site");
            Assert.Equal(AddSourceStatus.Added, project.SourceFileManager.AddSourceFile(Path.Combine(root, "index.html"), root, "site"));
            var web = project.SourceFileManager.GetSourceFile(Path.Combine(root, "index.html"));

            var program = new Program("send");
            program.InitializeSingleLayer();
            program.GetLayerManager().GetAllLayers().First().GetContentFileManager().AddNewContentFile(new ContentFile(web));
            Assert.True(project.ProgramManager.AddProgram(program));

            var schedule = new Schedule("send", ProgramType.SingleLayer, null);
            schedule.GetTimeLineManager().AddTimeLine(new TimeLine(Day.AddHours(9), 30, program.Id));
            Assert.True(project.ScheduleManager.AddSchedule(schedule));
            // The device has no ScheduleId; the upload info pairs it with the schedule instead.
            var device = new Device { MACAddress = "00:11:22:AA:BB:01", IPAddress = "127.0.0.2", Password = "pw" };
            project.DeviceManager.AddNewDevice(device);

            // The schedule checks out as valid before its files are built.
            Assert.Equal(ValidCheckResult.OK, schedule.IsValidSchedule(out _));
            // Builds the files for Day into an out folder and returns the send XML's path along
            // with, for each device id, the paths that device receives.
            Assert.True(AiringFileCreator.CreateScheduleFiles(new[] { new UploadDeviceInfo { Device = device, Schedule = schedule } }, Day, Path.Combine(_dir, "out"), out var sendFile, out var fileLists));

            var sending = XmlHelper.Deserialize<SendingXml>(sendFile);
            var info = sending.SendInfoList.Single();
            // The send entry carries the device's Ethernet address, its IP and the schedule's id.
            Assert.Equal((device.MACAddress, "127.0.0.2", schedule.Id), (info.EthernetAddress, info.IpAddress, info.ScheduleId));
            // The password in the send file is encrypted and decrypts to "pw".
            Assert.Equal("pw", StringObfuscationHelper.Decrypt(info.Password));

            // The out list stays null here, and the check below finds every listed source path on
            // disk.
            var files = FileListHelper.LoadFileList(info.FileListPath, out var missing);
            Assert.Null(missing);
            var dests = files.Select(f => f.DestPath).ToList();
            // Web content goes under media/ and the source's Guid, keeping its own subfolders.
            var page = $"media/{web.Guid}/index.html";
            Assert.Contains(page, dests);
            Assert.Contains($"media/{web.Guid}/img/a.png", dests);
            // Playlist names pad the program id to five digits, so id 7 gives playlist_00007.xml.
            Assert.Contains($"playlist_{program.Id:D05}.xml", dests);
            // schedule.xml is flagged ForceUpdate.
            Assert.True(files.Single(f => f.DestPath == "schedule.xml").ForceUpdate);
            Assert.All(files, f => Assert.True(File.Exists(f.SourcePath)));
            // The device's list names the media folder once instead of each file in it.
            Assert.Equal(new[] { $"media/{web.Guid}" }, fileLists[device.Id].Where(d => d.StartsWith("media/")));

            var scheduleXml = XmlHelper.Deserialize<ToolFiles.ScheduleXml>(files.Single(f => f.DestPath == "schedule.xml").SourcePath);
            // The schedule entry points at the playlist and runs from 9:00 to 9:30.
            Assert.Equal(($"playlist_{program.Id:D05}.xml", Day.AddHours(9), Day.AddHours(9).AddMinutes(30)), (scheduleXml.ScheduleInfo.ScheduleList.Single().Playlist, scheduleXml.ScheduleInfo.ScheduleList.Single().Start, scheduleXml.ScheduleInfo.ScheduleList.Single().End));
            var playlist = XmlHelper.Deserialize<ToolFiles.PlaylistXml>(files.Single(f => f.DestPath == $"playlist_{program.Id:D05}.xml").SourcePath);
            // The playlist's first item uses the same path the page gets in the package.
            Assert.Equal(page, playlist.Program.LayerList.LayerList.Single().Playlist.First().Path);
        }

        [Fact]
        public void ProjectExportIsTheFolderLayoutTheImportReadsBack()
        {
            // The same shared manager as in the send test, so this export also carries whatever
            // that test added.
            var sources = ProjectManager.Instance.SourceFileManager;
            var root = WebContent("exported-site");
            Assert.Equal(AddSourceStatus.Added, sources.AddSourceFile(Path.Combine(root, "index.html"), root, "exported-site"));
            var audioPath = Path.Combine(_dir, "export.aac");
            // The same 17 bytes that the content check test reports as complete audio.
            File.WriteAllBytes(audioPath, new byte[] { 0xFF, 0xF1, 0x50, 0x80, 0x02, 0x1F, 0xFC }.Concat(new byte[10]).ToArray());
            // Returns None rather than Added, yet the import below still finds the file by path.
            Assert.Equal(AddSourceStatus.None, sources.AddSourceFile(audioPath));
            Assert.Equal(AddSourceStatus.Added, sources.AddSourceFile_Html("http://127.0.0.1/exported", "exported"));
            // Tool-side settings with one specific address.
            var config = new AuthoringTool.Service.ServiceConfiguration { UseSpecificAddress = true, SpecificAddressList = { "127.0.0.2" } };

            var folder = Path.Combine(_dir, "export");
            // Exports into folder with the users bytes and these settings; .Result waits for the
            // export, which reports success.
            Assert.True(ProjectManager.ExportAsync(folder, new byte[] { 1, 2, 3 }, config, null, System.Threading.CancellationToken.None).Result);

            var project = Path.Combine(folder, ProjectExportDefine.ProjectDir);
            // The seven project files the export writes into its project folder.
            var names = new[] { ProjectExportDefine.SourceFileXmlName, ProjectExportDefine.ProgramXmlName, ProjectExportDefine.ScheduleXmlName, ProjectExportDefine.DeviceXmlName, ProjectExportDefine.SelectorSettingXmlName, ProjectExportDefine.UsersXmlName, ProjectExportDefine.SettingsXmlName };
            Assert.All(names, name => Assert.True(File.Exists(Path.Combine(project, name))));
            // The users file holds exactly the bytes that were passed in.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(project, ProjectExportDefine.UsersXmlName)));
            // The settings file is the configuration written as XML.
            Assert.Equal(new[] { "127.0.0.2" }, XmlHelper.Deserialize<AuthoringTool.Service.ServiceConfiguration>(Path.Combine(project, ProjectExportDefine.SettingsXmlName)).SpecificAddressList);

            // The import only reads, so a file another reader holds without sharing writes is
            // imported too.
            var sourceXml = Path.Combine(project, ProjectExportDefine.SourceFileXmlName);
            SourceFileManager imported;
            using (new FileStream(sourceXml, FileMode.Open, FileAccess.Read, FileShare.Read))
                imported = SourceFileManager.ImportAsync(sourceXml).Result;
            // File sources are copied under contents, each into a folder named by its Guid.
            var contents = Path.Combine(folder, ProjectExportDefine.ContentsDir);
            var web = imported.GetSourceFile(Path.Combine(root, "index.html"));
            Assert.True(File.Exists(Path.Combine(contents, web.Guid, "index.html")));
            Assert.True(File.Exists(Path.Combine(contents, web.Guid, "img", "a.png")));
            // A single file keeps its own name inside its Guid folder.
            Assert.True(File.Exists(Path.Combine(contents, imported.GetSourceFile(audioPath).Guid, "export.aac")));
            // A URL source gets no folder.
            Assert.False(Directory.Exists(Path.Combine(contents, imported.GetSourceFile("http://127.0.0.1/exported").Guid)));
        }

        [Fact]
        public void ContentCheckSortsFilesByKindAndCoding()
        {
            string Write(string name, byte[] data) { var path = Path.Combine(_dir, name); File.WriteAllBytes(path, data); return path; }
            // Seven fixed bytes followed by ten zeros, 17 in all, which the check accepts as
            // audio.
            var adts = new byte[] { 0xFF, 0xF1, 0x50, 0x80, 0x02, 0x1F, 0xFC }.Concat(new byte[10]).ToArray();

            Assert.Equal(ContentRegistStatus.Complete, ContentHelper.ContentCheck(Write("a.aac", adts), out var type));
            Assert.Equal(ContentType.Audio, type);
            // An upper-case extension still reaches the coding check, which twenty zero bytes
            // fail.
            Assert.Equal(ContentRegistStatus.UnSupportCoding, ContentHelper.ContentCheck(Write("b.AAC", new byte[20]), out type));
            Assert.Equal(ContentRegistStatus.UnSupportCoding, ContentHelper.ContentCheck(Write("c.mp4", new byte[20]), out type));
            // The type is still reported when the coding is not supported.
            Assert.Equal(ContentType.Video, type);
            // A .txt file is reported as no valid content type at all.
            Assert.Equal(ContentRegistStatus.InvalidContentType, ContentHelper.ContentCheck(Write("d.txt", new byte[20]), out type));
            // A URL is typed Url even though it ends in .html.
            Assert.Equal(ContentType.Url, ContentHelper.ContentTypeCheck("https://127.0.0.1/x.html"));
        }
    }
}

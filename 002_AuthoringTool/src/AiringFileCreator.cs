using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;

using AuthoringTool.Files;

using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// エアリングファイルクリエイター
    /// </summary>
    public class AiringFileCreator
    {
        /// <summary> プレイリストファイルの名前フォーマット </summary>
        private const string PlayListNameFormat = "playlist_{0:D05}.xml";

        private const string MultiPlayListNameFormat = "playlist_{0:D05}_{1}.xml";

        public const string PlayListPrefix = "playlist";

        /// <summary> コンテンツリストファイルの名前フォーマット </summary>
        private const string ContentListNameFormat = "contentlist_{0:D05}.xml";

        /// <summary> スケジュールファイルの名前フォーマット </summary>
        private const string ScheduleFileNameFormat = "schdule_{0:D05}.xml";

        private const string MultiScheduleFileNameFormat = "schdule_{0:D05}_{1}.xml";
        public const string InterruptScheduleFileNameFormat = "schedule_high_{0:D05}.xml";

        /// <summary> ファイルリストのファイルの名前フォーマット </summary>
        private const string FileListNameFormat = "filelist_{0:D05}.xml";
        private const string MultiFileListNameFormat = "filelist_{0:D05}_{1}.xml";
        private const string FileListNamePerDevice = "filelist_{0}.xml";

        /// <summary> 選択情報のファイル名 </summary>
        public const string SelectInfoFileName = "select_info.xml";

        public const string ScheduleFileName = "schedule.xml";

        public const string InterruptScheduleFileName = "schedule_high.xml";

        public const string InterruptLogFileName = "_high_log.xml";
        public const string InterruptLogFileNameFormat = "_high_log_{0:D05}.xml";

        /// <summary> ファイルリストのファイル名 </summary>
        private const string FileListName = "filelist.xml";

        /// <summary> 配信準備に関するコンテンツフォルダのパス </summary>
        public const string ContentDirectory = "media";
        private const string DeleteFileFormat = "_deleteList_{0}.xml";

        public const string MultiDisplayFileName = "multidisplay.xml";
        public const string MultiDisplayNameFormat = "multidisplay_{0:D05}.xml";

        #region content方法

        private class PlaylistContentPair
        {
            public string PlaylistPath { get; set; }

            public string Playlist { get; set; }

            public Dictionary<long, FileTag> ContentList { get; set; }
        }

        /// <summary>
        /// コンテンツファイル群を吐く
        /// </summary>
        /// <param name="playlists"></param>
        /// <param name="storeDirectory"></param>
        /// <returns></returns>
        private static bool ExportContentFiles(
            IEnumerable<PlaylistContentPair> playlists,
            string storeDirectory,
            MultiDisplayGroup group = null)
        {
            try
            {
                // Files are deduplicated by source file id across all playlists, so a source
                // shared by several programs is copied once. The first entry seen wins.
                var contents = playlists
                    .SelectMany(pair => pair.ContentList)
                    .Distinct(pair => pair.Key)
                    .Select(pair => pair.Value)
                    .ToList();
                if (group != null)
                {
                    // Device id maps to the MAC address with colons removed, and that string names
                    // the device's subfolder. A DeviceList entry whose id is not in this map
                    // throws, and the catch below turns that into false.
                    var deviceDic = MultiDisplayGroupHelper.GetDevices(group).ToDictionary(device => device.Id, device => device.MACAddress.Replace(":", ""));
                    foreach (var multiDevice in group.DeviceList)
                    {
                        var deviceDirectory = Path.Combine(storeDirectory, deviceDic[multiDevice.DeviceID]);
                        // MultiDisplayの場合、Directory名にDevice名が入る
                        Export(contents, deviceDirectory, multiDevice.MonitorIndex);
                    }
                    return true;
                }
                Export(contents, storeDirectory, -1);
                return true;
            }
            catch (Exception e)
            {
                SystemLog.Error("Export Content Files : " + e.Message);
                return false;
            }

            void Export(List<FileTag> contents, string directory, int position)
            {
                var mediaDirectory = Path.Combine(directory, ContentDirectory);
                if (!Directory.Exists(mediaDirectory))
                {
                    Directory.CreateDirectory(mediaDirectory);
                }
                foreach (var content in contents)
                {
                    var destPath = Path.Combine(directory, content.DestPath);
                    var destDirectory = Path.GetDirectoryName(destPath);
                    if (!Directory.Exists(destDirectory))
                    {
                        Directory.CreateDirectory(destDirectory);
                    }
                    if (content.IsDirectory)
                    {
                        Utilities.DirectoryCopy(content.SourcePath, destPath);
                    }
                    else if (content.IsCropped)
                    {
                        // Crop output sits beside the source file as
                        // "<MonitorIndex>_<CroppedName>", so monitor 2 reads "2_" plus
                        // CroppedName. Without a group the position passed in is -1.
                        File.Copy(Path.Combine(Path.GetDirectoryName(content.SourcePath), $"{position}_{content.CroppedName}"), destPath, true);
                    }
                    else
                    {
                        // This pairs with CreateImageTag, which renames .bmp to .png in the
                        // package. The bitmap is re-encoded instead of copied, so the bytes match
                        // the extension. Both comparisons ignore case.
                        if (string.Compare(Path.GetExtension(content.SourcePath), ".bmp", true) == 0 && string.Compare(Path.GetExtension(destPath), ".png", true) == 0)
                        {
                            using (var bitmap = new Bitmap(content.SourcePath))
                            {
                                bitmap.Save(destPath, System.Drawing.Imaging.ImageFormat.Png);
                            }
                        }
                        else
                        {
                            File.Copy(content.SourcePath, destPath, true);
                        }
                    }
                }
            }
        }

        private static MultiDisplayXml CreateMultiDisplayXml(MultiDisplayGroup group)
        {
            var groupSize = Define.GetBaseResolution(group.Resolution);
            // In vertical orientation the base width and height swap per cell. With a 1920x1080
            // base, Horizontal gives 1920x1080 cells and Vertical gives 1080x1920.
            var cellWidth = (int)(group.Direction == LayoutDirection.Horizontal ? groupSize.Width : groupSize.Height);
            var cellHeight = (int)(group.Direction == LayoutDirection.Horizontal ? groupSize.Height : groupSize.Width);
            var deviceManager = ProjectManager.GetDeviceManager();
            return new MultiDisplayXml()
            {
                MultiDisplay = new MultiDisplayTag()
                {
                    Height = cellHeight * group.Rows,
                    Width = cellWidth * group.Columns,
                    DisplayList = group.DeviceList.Select(multiDevice =>
                    {
                        var device = deviceManager.GetDevice(multiDevice.DeviceID);
                        return new DisplayTag()
                        {
                            Device = device.MACAddress,
                            Width = cellWidth,
                            Heihgt = cellHeight,
                            OffsetX = cellWidth * (multiDevice.MonitorIndex % group.Columns),
                            OffsetY = cellHeight * (multiDevice.MonitorIndex / group.Columns),
                            Source = device.MACAddress.Replace(":","")
                        };
                    }).ToList()
                }
            };
        }

        private static Dictionary<long, string> CreateMultidisplays(IEnumerable<MultiDisplayGroup> groups, string storeDirectory)
        {
            return groups.ToDictionary(
                group => group.Id,
                group => { 
                    var tag = CreateMultiDisplayXml(group);
                    var path = Path.Combine(storeDirectory, string.Format(MultiDisplayNameFormat, group.Id));
                    if (!XmlHelper.Serialize(tag, path))
                    {
                        throw new IOException(path);
                    }
                    return path;
                });
        }

        private static string CreateContentPath(string fileName)
        {
            // Paths written into the XML always use '/' separators, whatever Path.Combine
            // produced.
            return Path.Combine(ContentDirectory, fileName).Replace('\\', '/');
        }

        /// <summary>
        /// コンテンツのタグを作る
        /// </summary>
        /// <param name="content"> </param>
        /// <param name="source"> </param>
        /// <returns></returns>
        private static ContentTag CreateContentTag(ContentFile content, SourceFile source, Layer sourceLayer)
        {
            ContentTag CreateTelopTag(ContentFile telopFile)
            {
                var telop = Telop.LoadFromFile(source.FilePath);
                if (telop == null)
                {
                    return null;
                }

                // The marquee is rendered to a .bmp next to the telop file, only when none exists
                // yet. An existing bitmap is reused as is.
                var srcPath = Path.ChangeExtension(source.FilePath, ".bmp");
                if (!File.Exists(srcPath))
                {
                    telop.CreateImage(srcPath);
                }
                var fileName = Path.GetFileName(srcPath);

                var speedType = Define.TelopSpeedMovingDic[telop.Speed];

                // A telop keeps the .bmp extension in the package, so it is copied without PNG
                // conversion.
                var destPath = CreateContentPath(source.Guid + Path.GetExtension(fileName));

                return new ContentTag(
                    fullPath: srcPath,
                    path: destPath,
                    name: fileName,
                    playTime: telopFile.PlayTime,
                    width: (double)source.Width,
                    height: (double)source.Height,
                    background: telop.BackColor,
                    telopSpeed: speedType);
            }

            ContentTag CreateImageTag(ContentFile imageFile)
            {
                string path = CreateContentPath(source.GetGuidFileName());
                if (string.Compare(Path.GetExtension(path), ".bmp", true) == 0)
                {
                    path = path.Replace(Path.GetExtension(path), ".png");
                }
                return new ContentTag(
                    fullPath: source.FilePath,
                    path: path,
                    name: imageFile.Name,
                    playTime: imageFile.PlayTime,
                    width: (double)source.Width,
                    height: (double)source.Height);
            }

            ContentTag CreateMovieTag(ContentFile movieFile)
                => new ContentTag(
                    fullPath: source.FilePath,
                    path: CreateContentPath(source.GetGuidFileName()),
                    name: movieFile.Name,
                    playTime: movieFile.PlayTime,
                    width: (double)source.Width,
                    height: (double)source.Height,
                    contentTime: source.PlayTime);

            ContentTag CreateAudioTag(ContentFile audioFile)
                => new ContentTag(
                    fullPath: source.FilePath,
                    path: CreateContentPath(source.GetGuidFileName()),
                    name: audioFile.Name,
                    playTime: audioFile.PlayTime,
                    contentTime: source.PlayTime);

            ContentTag CreateUrlTag(ContentFile urlFile)
                => new ContentTag(
                    fullPath: source.FilePath,
                    path: source.FilePath,
                    name: urlFile.Name,
                    playTime: urlFile.PlayTime);

            ContentTag CreateHtmlTag(ContentFile htmlFile)
                => new ContentTag(
                    fullPath: source.FilePath,
                    path: CreateContentPath(source.GetGuidFileName()),
                    name: htmlFile.Name,
                    playTime: htmlFile.PlayTime);

            ContentTag CreateBlankTag(ContentFile blankFile)
                => new ContentTag("", "", "", blankFile.PlayTime);

            ContentTag CreateMultiVideoTag(ContentFile multiVideoFile) 
                => new ContentTag(source.FilePath, CreateContentPath(source.GetGuidFileName()), multiVideoFile.Name, multiVideoFile.PlayTime, (double)source.Width, (double)source.Height, source.PlayTime);

            ContentTag CreateMultiPictureTag(ContentFile multiPictureFile) 
                => new ContentTag(source.FilePath, CreateContentPath(source.GetGuidFileName()), multiPictureFile.Name, multiPictureFile.PlayTime, (double)source.Width, (double)source.Height);

            switch (content.ContentType)
            {
                case ContentType.Picture:
                    return CreateImageTag(content);
                case ContentType.Video:
                    return CreateMovieTag(content);
                case ContentType.Telop:
                    return CreateTelopTag(content);
                case ContentType.Html:
                    return CreateHtmlTag(content);
                case ContentType.Url:
                    return CreateUrlTag(content);
                case ContentType.Audio:
                    return CreateAudioTag(content);
                case ContentType.Blank:
                    return CreateBlankTag(content);
                case ContentType.MultiPicture:
                    return CreateMultiPictureTag(content);
                case ContentType.MultiVideo:
                    return CreateMultiVideoTag(content);
            }
            return null;
        }

        private static List<ContentTag> CreateContentList(
            Layer layer, int maxPlaytime,
            Dictionary<long, SourceFile> sourceList,
            Dictionary<long, FileTag> sendingContentList)
        {
            var contents = layer.GetContentFileManager().GetAllContentFiles().ToList();

            var playtime = layer.GetTotalPlayTime();
            // A layer shorter than the program is padded with a blank entry. For a 60 s program
            // and a 45 s layer, 15 s of blank is appended, so all layers end together.
            if (playtime < maxPlaytime)
            {
                contents.Add(new ContentFile(maxPlaytime - playtime));
            }

            return new List<ContentTag>(contents
                .Select(content =>
                {
                    var src = content.SourceFileID;
                    // An unknown content type yields null, and an empty ContentTag stands in so
                    // the playlist keeps one entry per content file.
                    var tag = CreateContentTag(content, sourceList.ContainsKey(src) ? sourceList[src] : null, layer) ?? new ContentTag();
                    // sendingContentList is keyed by source file id and shared by every layer and
                    // the audio layer of one program. A source used twice is listed once, with the
                    // first occurrence's tag. Blank padding and URLs never produce a file.
                    if (content.ContentType != ContentType.Blank && !sendingContentList.ContainsKey(content.SourceFileID))
                    {
                        if (content.ContentType == ContentType.Html)
                        {
                            // An HTML entry ships its whole RootDir as one directory. "remove" is
                            // the file's path relative to that root, with forward slashes, and it
                            // is cut out of the in-package path to give the directory's
                            // destination. This only lands correctly when the in-package path ends
                            // with that same relative part.
                            var root = sourceList[content.SourceFileID].RootDir;
                            var remove = (tag.FullPath.Replace(root, "").Replace("\\", "/"));
                            Console.WriteLine($"FILENAME : {tag.FullPath} => {remove} remove {root}");
                            sendingContentList.Add(content.SourceFileID, new FileTag() { SourcePath = root, DestPath = tag.Path.Replace(remove, ""), IsDirectory = true });
                            Console.WriteLine($"DEST : {tag.Path} => {tag.Path.Replace(remove, "")}");
                        }
                        else if (content.ContentType != ContentType.Url)
                        {
                            // The crop flag and the crop file name let export and send pick the
                            // per-monitor file instead of SourcePath itself.
                            var cropped = content.ContentType == ContentType.MultiVideo || content.ContentType == ContentType.MultiPicture;
                            sendingContentList.Add(content.SourceFileID, 
                                new FileTag() {
                                    SourcePath = tag.FullPath, 
                                    DestPath = tag.Path, 
                                    IsCropped = cropped ,
                                    CroppedName = content.ContentType == ContentType.MultiVideo? CropJobManager.ConvertVideoName :
                                                    content.ContentType == ContentType.MultiPicture? CropJobManager.ConvertPictureName : null
                                });
                        }
                    }

                    return tag;
                }));
        }

        private static List<ContentTag> CreateContentList(
            Layer layer, int multiDisplayPosition, int maxPlaytime,
            Dictionary<long, SourceFile> sourceList,
            Dictionary<long, FileTag> sendingContentList)
        {
            var contents = layer.GetContentFileManager().GetAllContentFiles().ToList();

            var playtime = layer.GetTotalPlayTime();
            if (playtime < maxPlaytime)
            {
                contents.Add(new ContentFile(maxPlaytime - playtime));
            }

            return new List<ContentTag>(contents
                .Select(content =>
                {
                    var src = content.SourceFileID;
                    var tag = CreateContentTag(content, sourceList.ContainsKey(src) ? sourceList[src] : null, layer) ?? new ContentTag();
                    if (content.ContentType != ContentType.Blank && !sendingContentList.ContainsKey(content.SourceFileID))
                    {
                        if (content.ContentType == ContentType.Html)
                        {
                            var root = sourceList[content.SourceFileID].RootDir;
                            var remove = (tag.FullPath.Replace(root, "").Replace("\\", "/"));
                            Console.WriteLine($"FILENAME : {tag.FullPath} => {remove} remove {root}");
                            sendingContentList.Add(content.SourceFileID, new FileTag() { SourcePath = root, DestPath = tag.Path.Replace(remove, ""), IsDirectory = true });
                            Console.WriteLine($"DEST : {tag.Path} => {tag.Path.Replace(remove, "")}");
                        }
                        else if (content.ContentType != ContentType.Url)
                        {
                            // Unlike the other overload, entries here never carry crop
                            // information.
                            sendingContentList.Add(content.SourceFileID, new FileTag() { SourcePath = tag.FullPath, DestPath = tag.Path });
                        }
                    }

                    return tag;
                }));
        }

        private static List<LayerTag> CreateLayerList(
            Program program,
            Dictionary<long, SourceFile> sourceList,
            Dictionary<long, FileTag> sendingContentList)
        {
            var layers = program.GetLayerManager().GetAllLayers();
            // Program length is in whole seconds; fractions are truncated.
            var maxPlaytime = (int)program.MaxPlayTime.TotalSeconds;

            return layers.Select(layer => 
                new LayerTag()
                {
                    Id = layer.Id,
                    Width = (double)layer.Width,
                    Height = (double)layer.Height,
                    PosX = (double)layer.PosX,
                    PosY = (double)layer.PosY,
                    Aspect = layer.Scalling == ContentScalling.FitLayer ? LayerTag.AspectType.Fit : LayerTag.AspectType.Keep,
                    Playlist = CreateContentList(layer, maxPlaytime, sourceList, sendingContentList),
                })
                .ToList();
        }


        private static List<LayerTag> CreateLayerList(
            Program program,
            int multiDisplayPosition,
            Dictionary<long, SourceFile> sourceList,
            Dictionary<long, FileTag> sendingContentList)
        {
            var layers = program.GetLayerManager().GetAllLayers();
            var maxPlaytime = (int)program.MaxPlayTime.TotalSeconds;

            return layers.Select(layer =>
                new LayerTag()
                {
                    Id = layer.Id,
                    Width = (double)layer.Width,
                    Height = (double)layer.Height,
                    PosX = (double)layer.PosX,
                    PosY = (double)layer.PosY,
                    Aspect = layer.Scalling == ContentScalling.FitLayer ? LayerTag.AspectType.Fit : LayerTag.AspectType.Keep,
                    Playlist = CreateContentList(layer, multiDisplayPosition, maxPlaytime, sourceList, sendingContentList),
                })
                .ToList();
        }

        private static AudioLayerTag CreateAudioLayerTag(
            Program program, Dictionary<long, SourceFile> sourceList,
            Dictionary<long, FileTag> sendingContentList)
        {
            var maxPlaytime = (int)program.MaxPlayTime.TotalSeconds;

            // A program with no audio content gets no audio layer element at all.
            if ((program.AudioLayer.GetContentFileManager().GetAllContentFiles()?.Count() ?? 0) == 0)
            {
                return null;
            }

            return new AudioLayerTag() { Playlist = CreateContentList(program.AudioLayer, maxPlaytime, sourceList, sendingContentList) };
        }
        #endregion

        #region playlist方法

        /// <summary>
        /// プログラムのタグを作る
        /// </summary>
        /// <param name="program"> プログラム </param>
        /// <param name="source"> コンテンツファイルの辞書 </param>
        /// <returns> プログラムタグ </returns>
        private static PlaylistXml CreatePlaylistXml(
            Program program,
            Dictionary<long, SourceFile> sourceList,
            Dictionary<long, FileTag> sendingContentList)
            => new PlaylistXml()
            {
                Program = new ProgramTag()
                {
                    Name = program.Name,
                    Type = ProgramTypeHelper.IsMultiDisplay(program.Type) ? ProgramTag.LayerType.MultiDisplay : ProgramTypeHelper.IsMultiLayer(program.Type) ? ProgramTag.LayerType.MultiLayer : ProgramTag.LayerType.SingleLayer,
                    Width = (int)ProgramHelper.GetWidth(program),
                    Height = (int)ProgramHelper.GetHeight(program),
                    LayerList = new LayerListTag()
                    {
                        LayerList = CreateLayerList(program, sourceList, sendingContentList),
                        AudioLayer = CreateAudioLayerTag(program, sourceList, sendingContentList)
                    }
                }
            };


        private static PlaylistXml CreatePlaylistXml(
            Program program,int multiDisplayPosition,
            Dictionary<long, SourceFile> sourceList,
            Dictionary<long, FileTag> sendingContentList)
            => new PlaylistXml()
            {
                Program = new ProgramTag()
                {
                    Name = program.Name,
                    Type = ProgramTypeHelper.IsMultiDisplay(program.Type) ? ProgramTag.LayerType.MultiDisplay : ProgramTypeHelper.IsMultiLayer(program.Type) ? ProgramTag.LayerType.MultiLayer : ProgramTag.LayerType.SingleLayer,
                    Width = (int)ProgramHelper.GetWidth(program),
                    Height = (int)ProgramHelper.GetHeight(program),
                    LayerList = new LayerListTag()
                    {
                        LayerList = CreateLayerList(program, multiDisplayPosition, sourceList, sendingContentList),
                        AudioLayer = CreateAudioLayerTag(program, sourceList, sendingContentList)
                    }
                }
            };


        /// <summary>
        /// プレイリストファイルを生成
        /// </summary>
        /// <param name="programs"> プログラム群 </param>
        /// <param name="storeDirectory"> 生成先のフォルダパス </param>
        /// <returns></returns>
        private static Dictionary<long, PlaylistContentPair> CreatePlaylists(IEnumerable<Program> programs, string storeDirectory)
        {
            try
            {
                var sourceList = ProjectManager.Instance.SourceFileManager.GetAllFiles().ToDictionary(souorce => souorce.Id);

                return programs
                    .ToDictionary(
                        program => program.Id,
                        program => 
                        {
                            // The pass-through program has no playlist file. Only its fixed name
                            // is used, PlaylistPath stays null, and file lists skip it by checking
                            // that path.
                            if (program.Id == PassThrough.PassThroughID)
                            {
                                return new PlaylistContentPair()
                                {
                                    Playlist = PassThrough.PlaylistName,
                                    ContentList = new Dictionary<long, FileTag>()
                                };
                            }
                            var contentList = new Dictionary<long, FileTag>();
                            var xml = CreatePlaylistXml(program, sourceList, contentList);

                            // The file name comes from the program id, padded to five digits: id
                            // 42 gives "playlist_00042.xml".
                            var playlistPath = Path.Combine(storeDirectory, string.Format(PlayListNameFormat, program.Id));
                            if (!XmlHelper.Serialize(xml, playlistPath))
                            {
                                throw new IOException(playlistPath);
                            }

                            return new PlaylistContentPair()
                            {
                                PlaylistPath = playlistPath,
                                Playlist = Path.GetFileName(playlistPath),
                                ContentList = contentList
                            };
                        });
            }
            catch (Exception e)
            {
                // Any failure returns null. Playlist files written before the failure stay on
                // disk.
                SystemLog.Error("Create Playlists " + e.Message);
                SystemLog.Error(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// プレイリストファイルを生成
        /// </summary>
        /// <param name="program"> プログラム </param>
        /// <param name="storeDirectory"> 生成先のフォルダパス </param>
        /// <returns></returns>
        private static PlaylistContentPair CreatePlaylist(Program program, string storeDirectory)
        {
            // The same pass-through rule as in CreatePlaylists applies here. Unlike that method, a
            // write failure here throws instead of returning null.
            if (program.Id == PassThrough.PassThroughID)
            {
                return new PlaylistContentPair()
                {
                    Playlist = PassThrough.PlaylistName,
                    ContentList = new Dictionary<long, FileTag>()
                };

            }

            var sourceList = ProjectManager.GetSourceFileManager().GetAllFiles().ToDictionary(souorce => souorce.Id);

            var contentList = new Dictionary<long, FileTag>();
            var xml = CreatePlaylistXml(program, sourceList, contentList);

            var playlistPath = Path.Combine(storeDirectory, string.Format(PlayListNameFormat, program.Id));
            if (!XmlHelper.Serialize(xml, playlistPath))
            {
                throw new IOException(playlistPath);
            }

            return new PlaylistContentPair()
            {
                PlaylistPath = playlistPath,
                Playlist = Path.GetFileName(playlistPath),
                ContentList = contentList
            };
        }

        #endregion

        #region schedule方法

        /// <summary>
        /// スケジュールタグを作る
        /// </summary>
        /// <param name="schedule">スケジュール</param>
        /// <param name="playlists">プレイリスのパスの辞書</param>
        /// <returns>スケジュールタグ</returns>
        private static ScheduleXml CreateScheduleXml(
            Schedule schedule,
            Dictionary<long, PlaylistContentPair> playlists,
            Dictionary<long, PlaylistContentPair> sendingPlaylists)
        {
            // スケジュールリストの作成
            var scheduleList = ScheduleHelper
                .GetMergedTimeLines(schedule, DateTime.Now.AddDays(-1))
                .Select((timeline) =>
                {
                    if(timeline.ProgramID == PassThrough.PassThroughID) {
                        return new ScheduleTag() {
                            Start = timeline.StartTime,
                            End = timeline.EndTime,
                            OriginalStart = timeline.OriginalStartTime,
                            Playlist = PassThrough.PlaylistName
                        };
                    }
                    // Every non-pass-through program in the timelines must already be in
                    // playlists, or the lookup throws. Callers build playlists from these same
                    // timelines.
                    var timelinePlaylist = playlists[timeline.ProgramID];
                    // sendingPlaylists is null for folder export. Otherwise it collects only the
                    // playlists this schedule references.
                    if (sendingPlaylists != null && !sendingPlaylists.ContainsKey(timeline.ProgramID))
                    {
                        sendingPlaylists.Add(timeline.ProgramID, timelinePlaylist);
                    }

                    return new ScheduleTag()
                    {
                        Start = timeline.StartTime,
                        End = timeline.EndTime,
                        OriginalStart = timeline.OriginalStartTime,
                        Playlist = timelinePlaylist.Playlist
                    };
                }).ToList();

            // The default program must also be in playlists. A pass-through default still gets its
            // fixed name but is never queued for sending.
            var playlist = schedule.DefaultProgramID != Program.InvalidID ? playlists[schedule.DefaultProgramID] : null;
            if(sendingPlaylists != null && playlist != null && schedule.DefaultProgramID != PassThrough.PassThroughID && !sendingPlaylists.ContainsKey(schedule.DefaultProgramID))
            {
                sendingPlaylists.Add(schedule.DefaultProgramID, playlist);
            }

            var defaultPlaylist = playlist == null ? null : new DefaultPlaylist(playlist.Playlist);
            return new ScheduleXml()
            {
                ScheduleInfo = new ScheduleInfoTag()
                {
                    Name = schedule.Name,
                    ScheduleList = scheduleList,
                    Default = defaultPlaylist
                }
            };
        }

        private class ScheduleFileListPair
        {
            public string SchedulePath { get; set; }

            public List<FileTag> PlaylistList { get; set; }

            public List<FileTag> ContentList { get; set; }
        }


        /// <summary>
        /// スケジュールファイルを生成
        /// </summary>
        /// <param name="schedules"></param>
        /// <param name="storeDirectory"></param>
        /// <returns></returns>
        private static Dictionary<long, ScheduleFileListPair> CreateSchedules(IEnumerable<Schedule> schedules, Dictionary<long, PlaylistContentPair> playlists, string storeDirectory)
        {
            try
            {
                return schedules.ToDictionary(
                    schedule => schedule.Id,
                    schedule =>
                    {
                        // Each schedule collects its own referenced playlists, so a device
                        // receives only the files for its own schedule.
                        var sendingPlaylists = new Dictionary<long, PlaylistContentPair>();
                        var xml = CreateScheduleXml(schedule, playlists, sendingPlaylists);

                        var schedulePath = Path.Combine(storeDirectory, string.Format(ScheduleFileNameFormat, schedule.Id));
                        if (!XmlHelper.Serialize(xml, schedulePath))
                        {
                            throw new IOException(schedulePath);
                        }

                        // Content is deduplicated by source id across this schedule's playlists.
                        // Pass-through never gets in here, so every PlaylistPath is set.
                        var contents = sendingPlaylists.Values.SelectMany(pair => pair.ContentList).Distinct(pair => pair.Key).Select(pair => pair.Value);
                        var playlistFiles = sendingPlaylists.Values.Select(pair => new FileTag() { SourcePath = pair.PlaylistPath, DestPath = pair.Playlist });

                        return new ScheduleFileListPair()
                        {
                            SchedulePath = schedulePath,
                            ContentList = contents.ToList(),
                            PlaylistList = playlistFiles.ToList()
                        };
                    });
            }
            catch (Exception e)
            {
                SystemLog.Error("Create Schedules " + e.Message);
                Console.WriteLine(e.StackTrace);
                return null;
            }
        }

        #endregion

        #region 再生情報ファイル作成

        /// <summary>
        /// 再生情報ファイルを生成
        /// </summary>
        /// <param name="selector">セレクタ―情報</param>
        /// <param name="playlists">プレイリスのパスの辞書</param>
        /// <param name="storeDirectory">エアリングファイルを出力するディレクトリ</param>
        /// <returns></returns>
        private static string CreateSelectInfoFile(SelectorSetting selector, Dictionary<long, PlaylistContentPair> playlists, string storeDirectory)
        {
            try
            {
                var tag = new SelectInfoXml();
                // Keys are written in ascending key order. A program id missing from playlists
                // throws, and that becomes null below.
                var selectInfoList = selector.ProgramKeyPairs
                        .Select(pair => new PlayTag()
                        {
                            Key = pair.KeyCode,
                            Playlist = pair.ProgramId == PassThrough.PassThroughID ? PassThrough.PlaylistName : Path.GetFileName(playlists[pair.ProgramId].PlaylistPath)
                        })
                        .OrderBy(playTag => playTag.Key);
                tag.Selector.AddRange(selectInfoList);

                var path = Path.Combine(storeDirectory, SelectInfoFileName);
                if (!XmlHelper.Serialize(tag, path))
                {
                    throw new IOException(path);
                }
                return path;
            }
            catch (Exception e)
            {
                SystemLog.Error("Create Select Information " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// ファイルリストを出力
        /// </summary>
        /// <param name="selectorFile">セレクター情報ファイルのパス</param>
        /// <param name="playlists">プレイリスのパスの辞書</param>
        /// <param name="storeDirectory">エアリングファイルを出力するディレクトリ</param>
        /// <returns></returns>
        private static string CreateFileList(string selectorFile, Dictionary<long, PlaylistContentPair> playlists, string storeDirectory, out List<string> targetFileList)
        {
            targetFileList = null;
            try
            {
                var sendingContentList = new List<FileTag>();

                var content = playlists
                    .Values
                    .SelectMany(pair => pair.ContentList)
                    .Distinct(pair => pair.Key)
                    .Select(pair => pair.Value);

                sendingContentList.AddRange(content);

                var playlistFiles = playlists
                    .Values
                    .Where(pair => !(string.IsNullOrEmpty(pair.PlaylistPath)))
                    .Select(pair => new FileTag() { SourcePath = pair.PlaylistPath, DestPath = pair.Playlist});

                sendingContentList.AddRange(playlistFiles);
                // The select info file is always re-sent, even if the device already has a file by
                // that name.
                sendingContentList.Add(new FileTag() { SourcePath = selectorFile, DestPath = SelectInfoFileName, ForceUpdate = true });

                var tag = new FileListXml()
                { FileList = sendingContentList };

                // A single shared list, "filelist_00000.xml", is written here; callers copy it
                // once per device.
                var path = Path.Combine(storeDirectory, string.Format(FileListNameFormat, 0));
                if (!XmlHelper.Serialize(tag, path))
                {
                    throw new IOException(path);
                }
                targetFileList = tag.FileList.Select(fileTag => fileTag.DestPath).ToList();

                return path;
            }
            catch (Exception e)
            {
                SystemLog.Error("Create FileList for Select Information : " + e.Message);
                return null;
            }
        }
        #endregion

        #region ファイルエクスポート
        /// <summary>
        /// スケジュールに関連するファイルをエクスポートする
        /// </summary>
        /// <param name="schedule">スケジュール</param>
        /// <param name="storeDirectory">エアリングファイルを出力するディレクトリ</param>
        /// <returns></returns>
        public static bool CreateScheduleExportFile(Schedule schedule, string storeDirectory, MultiDisplayGroup group)
        {

            var programManager = ProjectManager.GetProgramManager();
            var path = string.Empty;
            // The existing "data" folder is deleted first, then "data/contents" is created fresh.
            if (!CreateExportDirectory(storeDirectory, out path))
            {
                return false;
            }

            var programIds = ScheduleHelper
                .GetMergedTimeLines(schedule, DateTime.Now.AddDays(-1))
                .Select(timeline => timeline.ProgramID);
            if (schedule.DefaultProgramID != Program.InvalidID)
            {
                programIds = programIds.Concat(new long[] { schedule.DefaultProgramID });
            }

            // Distinct gives one playlist per program, even when several timelines or the default
            // use the same program.
            var playlists = CreatePlaylists(programIds.Distinct().Select(id => programManager.GetProgram(id)), path);
            if (playlists == null)
            {
                return false;
            }

            var xml = CreateScheduleXml(schedule, playlists, null);

            var schedulePath = Path.Combine(path, ScheduleFileName);
            if (!XmlHelper.Serialize(xml, schedulePath))
            {
                return false;
            }

            if (group != null)
            {

                var multiDisplayXml = CreateMultiDisplayXml(group);
                var multiDisplayPath = Path.Combine(path, MultiDisplayFileName);
                if (!XmlHelper.Serialize(multiDisplayXml, multiDisplayPath))
                {
                    return false;
                }
            }
            return ExportContentFiles(playlists.Values, path, group);
        }
        #endregion

        #region 配信

        /// <summary>
        /// スケジュールを更新するようのファイルを配信を配信する
        /// </summary>
        /// <param name="targetList">スケジュール</param>
        /// <param name="sendTime">送信予定時刻</param>
        /// <param name="storeDirectory">エアリングファイルを出力するディレクトリ</param>
        /// <returns></returns>
        public static bool CreateScheduleFiles(
            IEnumerable<UploadDeviceInfo> targetList,
            DateTime? sendTime,
            string storeDirectory, out string sendFilePath,
            out Dictionary<long, List<string>> fileList)
        {

            // There is one entry per schedule id; several devices can share a schedule.
            var scheduleList = targetList.GroupBy(target => target.Schedule.Id).Select(group => group.FirstOrDefault().Schedule); 

            sendFilePath = null;
            fileList = null;
            IEnumerable<long> programIds;
            IEnumerable<long> defaultIds;
            Dictionary<long, PlaylistContentPair> playlists;
            IEnumerable<MultiDisplayGroup> multiDisplayGroups;
            SendingXml sendingXml;

            try
            {
                if (!Directory.Exists(storeDirectory))
                {
                    Directory.CreateDirectory(storeDirectory);
                }
            }
            catch (Exception e)
            {
                SystemLog.Error("CreateScheduleFiles : " + e.Message);
                return false;
            }

            // Here the start is midnight of the previous day. Folder export instead uses the
            // current time minus one day.
            DateTime startDate = DateTime.Now.Date;
            startDate = startDate.AddDays(-1);
            var deviceManager = ProjectManager.GetDeviceManager();
            // プレイリストファイルの生成
            programIds = scheduleList
                .SelectMany(schedule => ScheduleHelper.GetMergedTimeLines(schedule, startDate).Select(timeline => timeline.ProgramID));

            defaultIds = scheduleList.Where(schedule => schedule.DefaultProgramID != Program.InvalidID).Select(schedule => schedule.DefaultProgramID);
            // 重複も許容する(同じ予定に別のプログラムIDが設定されているときのため)
            playlists = CreatePlaylists(programIds.Concat(defaultIds).Distinct().Select(id => ProjectManager.Instance.ProgramManager.GetProgram(id)), storeDirectory);
            if (playlists == null)
            {
                return false;
            }


            // スケジュールファイルの生成
            var scheduleMap = CreateSchedules(scheduleList, playlists, storeDirectory);
            if (scheduleMap == null)
            {
                return false;
            }

            // A negative group id means the device is not in a multi-display group. Ids are
            // deduplicated so each group's file is written once.
            multiDisplayGroups = targetList
                .Select(target => target.MultiDisplayGroupId)
                .Distinct(id => id)
                .Where(id => id >= 0)
                .Select(id => deviceManager.GetMultiDisplayGroup(id));

            // マルチディスプレイファイル
            var groupMap = CreateMultidisplays(multiDisplayGroups, storeDirectory);
            if(groupMap == null)
            {
                return false;
            }

            var fileListMap = new Dictionary<long, List<string>>();

            sendingXml = new SendingXml()
            {
                SendInfoList = targetList.Select(targetInfo =>
                {

                    var scheduleFile = scheduleMap[targetInfo.Schedule.Id];

                    var contentList = new List<FileTag>();
                    // Rewrites are per device. Cropped files switch to this device's monitor
                    // slice, and group members get paths under their colon-free MAC folder.
                    contentList.AddRange(scheduleFile.ContentList.Select( tag => {
                        var sourcePath = tag.SourcePath;
                        var destPath = tag.DestPath;
                        if (tag.IsCropped)
                        {
                            var position = deviceManager.GetMultiDisplayGroup(targetInfo.MultiDisplayGroupId)
                                .DeviceList.Find(md => md.DeviceID == targetInfo.Device.Id).MonitorIndex;
                            sourcePath = Path.Combine(Path.GetDirectoryName(sourcePath), $"{position}_{tag.CroppedName}");
                        }
                        if(targetInfo.MultiDisplayGroupId >= 0)
                        {
                            destPath = Path.Combine(targetInfo.Device.MACAddress.Replace(":", ""), destPath).Replace('\\','/');
                        }
                        return new FileTag {
                            SourcePath = sourcePath,
                            DestPath = destPath,
                            IsDirectory = tag.IsDirectory,
                            ForceUpdate = tag.ForceUpdate,
                        };
                    } ));
                    contentList.AddRange(scheduleFile.PlaylistList);

                    // The local "schdule_NNNNN.xml" is always delivered as schedule.xml and is
                    // forced to update.
                    contentList.Add(new FileTag() { SourcePath = scheduleFile.SchedulePath, DestPath = ScheduleFileName, ForceUpdate = true });
                    var multGroupfile = groupMap.ContainsKey(targetInfo.MultiDisplayGroupId) ? groupMap[targetInfo.MultiDisplayGroupId] : null;
                    if(multGroupfile != null)
                    {
                        contentList.Add(new FileTag() { SourcePath = multGroupfile, DestPath = MultiDisplayFileName, ForceUpdate = true });
                    }

                    // Each device's list is named by its colon-free MAC address. Each device may
                    // appear only once in targetList, or the fileListMap.Add below throws.
                    var fileListFile = Path.Combine(storeDirectory, string.Format(FileListNamePerDevice, targetInfo.Device.MACAddress.Replace(":","")));
                    if (!XmlHelper.Serialize(new FileListXml() { FileList = contentList }, fileListFile))
                    {
                        // A write failure leaves a null entry. The whole call then returns false
                        // after every device has been processed.
                        return null;
                    }

                    fileListMap.Add(targetInfo.Device.Id, new List<string>(contentList.Select(tag => tag.DestPath)));

                    return new SendInfoTag()
                    {
                        EthernetAddress = targetInfo.Device.MACAddress,
                        IpAddress = targetInfo.Device.IPAddress,
                        Password = targetInfo.Device.EncryptedPassword,
                        ScheduleId = targetInfo.Schedule.Id,
                        FileListPath = fileListFile
                    };
                }).ToList()
            };

            if (sendingXml.SendInfoList.Any(tag => tag == null))
            {
                return false;
            }

            fileList = fileListMap;
            // Without a send time the file is "sending.xml"; otherwise the stamp
            // "_yyyyMMdd_HHmmss" is inserted before the extension.
            sendFilePath = Path.Combine(storeDirectory, "sending" + sendTime?.ToString("_yyyyMMdd_HHmmss") + ".xml");
            return XmlHelper.Serialize(sendingXml, sendFilePath);
        }

        /// <summary>
        /// deleteList is keyed by the MAC address exactly as stored in EthernetAddress, with
        /// colons. The sending file is rewritten so it records each DeleteListPath. The method
        /// returns true once the sending file loads.
        /// </summary>
        public static bool AddDeleteFileList(string sendingFile, Dictionary<string, List<UnuseFileInfo>> deleteList)
        {
            var sendingXml = XmlHelper.Deserialize<SendingXml>(sendingFile);   
            if(sendingXml == null)
            {
                return false;
            }

            var sendingDirectory = Path.GetDirectoryName(sendingFile);

            foreach (var tag in sendingXml.SendInfoList)
            {
                if (deleteList.ContainsKey(tag.EthernetAddress))
                {
                    FileListXml fileListTag = null;
                    // The first call creates "_deleteList_<mac without colons>.xml" beside the
                    // sending file. Later calls append to that file's existing entries.
                    if (string.IsNullOrEmpty(tag.DeleteListPath))
                    {
                        tag.DeleteListPath = Path.Combine(sendingDirectory, string.Format(DeleteFileFormat, tag.EthernetAddress.Replace(":", "")));
                    } else
                    {
                        fileListTag = XmlHelper.Deserialize<FileListXml>(tag.DeleteListPath);
                    }

                    // A delete list that cannot be read is started over as empty.
                    if (fileListTag == null)
                    {
                        fileListTag = new FileListXml() { FileList = new List<FileTag>() };
                    }

                    var deleteFiles = deleteList[tag.EthernetAddress].Select(file => new FileTag() { DestPath = file.Path, IsDirectory = file.IsDirectory });
                    fileListTag.FileList.AddRange(deleteFiles);

                    XmlHelper.Serialize(fileListTag, tag.DeleteListPath);
                }
            }
            XmlHelper.Serialize(sendingXml, sendingFile);
            return true;
        }

        #endregion

        #region 再生情報ファイルエクスポート
        /// <summary>
        /// 再生情報ファイルをエクスポートする
        /// </summary>
        /// <param name="selector">セレクタ―情報</param>
        /// <param name="directory">エアリングファイルを出力するディレクトリ</param>
        /// <returns></returns>
        public static bool CreateSelectInformationExportFile(SelectorSetting selector, string directory)
        {

            var path = string.Empty;
            if (!CreateExportDirectory(directory, out path))
            {
                return false;
            }

            var playlists = CreatePlaylists(selector.ProgramKeyPairs.Select(pair => pair.ProgramId).Distinct().Select(id => ProjectManager.Instance.ProgramManager.GetProgram(id)), path);
            if (playlists == null)
            {
                return false;
            }

            if (CreateSelectInfoFile(selector, playlists, path) == null)
            {
                return false;
            }

            return ExportContentFiles(playlists.Values, path);
        }

        /// <summary>
        /// 再生情報ファイルを配信する
        /// </summary>
        /// <param name="devices">送信先</param>
        /// <param name="selector">セレクタ―情報</param>
        /// <param name="storeDirectory">配信用ファイルのエアリング先</param>
        /// <returns></returns>
        public static bool CreateSelectInformationUploadFile(IEnumerable<Device> devices, SelectorSetting selector, string storeDirectory, out string sendFilePath, out Dictionary<long, List<string>> fileListMap)
        {
            fileListMap = null;
            sendFilePath = null;

            try
            {
                if (!Directory.Exists(storeDirectory))
                {
                    Directory.CreateDirectory(storeDirectory);
                }
            }
            catch (Exception e)
            {
                SystemLog.Error("CreateSelectInformationUploadFile : " + e.Message);
                return false;
            }

            // プレイリストファイルの生成
            var programIds = selector
                .ProgramKeyPairs
                .Select(pair => pair.ProgramId);

            var playlists = CreatePlaylists(programIds.Distinct().Select(id => ProjectManager.Instance.ProgramManager.GetProgram(id)), storeDirectory);
            if (playlists == null)
            {
                return false;
            }

            var selectorInfoPath = CreateSelectInfoFile(selector, playlists, storeDirectory);
            if (selectorInfoPath == null)
            {
                return false;
            }

            // ファイルリスト情報の生成
            var fileListPath = CreateFileList(selectorInfoPath, playlists, storeDirectory, out List<string> fileList);
            if (fileListPath == null)
            {
                return false;
            }

            var sendingXml = new SendingXml
            {
                SendInfoList = devices.Select(
                    device =>
                    {
                        var deviceFileList = Path.Combine(storeDirectory, string.Format(FileListNamePerDevice, device.MACAddress.Replace(":", "")));
                        // File.Copy is called without overwrite, so a per-device list already in
                        // the folder makes this throw.
                        File.Copy(fileListPath, deviceFileList);    // ファイルリストはデバイスごとに違うファイル名なのでコピー
                        return new SendInfoTag() { EthernetAddress = device.MACAddress, IpAddress = device.IPAddress, Password = device.EncryptedPassword, ScheduleId = -1, FileListPath = deviceFileList };
                    }).ToList()
            };

            sendFilePath = Path.Combine(storeDirectory, "sending.xml");
            // Every device gets the same list instance, since all of them receive identical files.
            fileListMap = devices.ToDictionary(device => device.Id, device => fileList);

            return XmlHelper.Serialize(sendingXml, sendFilePath);

        }

        #endregion

        #region 割り込み配信

        public static bool CreateInterruptProgramExportFile(TimeLine timeLine, string storeDirectory, MultiDisplayGroup group)
        {

            var path = string.Empty;
            if (!CreateExportDirectory(storeDirectory, out path))
            {
                return false;
            }

            if (group != null)
            {
                var multiDisplayXml = CreateMultiDisplayXml(group);
                var multiDisplayPath = Path.Combine(path, MultiDisplayFileName);
                if (!XmlHelper.Serialize(multiDisplayXml, multiDisplayPath))
                {
                    return false;
                }
            }
            var program = ProjectManager.GetProgramManager().GetProgram(timeLine.ProgramID);
            var playlist = CreatePlaylist(program, path);
            if (playlist == null)
            {
                return false;
            }

            // スケジュールファイルの生成
            var xml = new ScheduleXml()
            {
                ScheduleInfo = new ScheduleInfoTag()
                {
                    Name = program.Name,
                    Columns = program.MultiDisplayInfo?.Columns ?? 1,
                    Rows = program.MultiDisplayInfo?.Rows ?? 1,
                    ScheduleList = new List<ScheduleTag>()
                }
            };
            xml.ScheduleInfo.ScheduleList.Add(new ScheduleTag()
            {
                Start = timeLine.StartTime,
                End = timeLine.EndTime,
                OriginalStart = timeLine.OriginalStartTime,
                Playlist = timeLine.ProgramID == PassThrough.PassThroughID ? PassThrough.PlaylistName : Path.GetFileName(playlist.PlaylistPath)
            });

            var schedulePath = Path.Combine(path, InterruptScheduleFileName);
            if (!XmlHelper.Serialize(xml, schedulePath))
            {
                return false;
            }

            return ExportContentFiles(new List<PlaylistContentPair>() { playlist }, path, group);

        }

        public static bool CreateInterruptProgramUploadFile(IEnumerable<MultiDisplayGroup> groups, IEnumerable<Device> devices, TimeLine timeLine, 
            Dictionary<long, ScheduleXml> existSchedule, Dictionary<long, InterruptLogXml> interruptLogs, string storeDirectory,
            out string sendFilePath, out Dictionary<long, List<string>> fileListMap)
        {
            fileListMap = null;
            sendFilePath = null;

            try
            {
                if (!Directory.Exists(storeDirectory))
                {
                    Directory.CreateDirectory(storeDirectory);
                }
            }
            catch (Exception e)
            {
                SystemLog.Error("CreateSelectInformationUploadFile : " + e.Message);
                return false;
            }

            // With no groups, no multidisplay files exist. A write failure inside
            // CreateMultidisplays throws rather than returning.
            var multiDisplayGroups = groups != null ? CreateMultidisplays(groups, storeDirectory) : new Dictionary<long, string>();

            // プレイリストファイルの生成
            var playlist = CreatePlaylist(ProjectManager.GetProgramManager().GetProgram(timeLine.ProgramID), storeDirectory);
            if (playlist == null)
            {
                return false;
            }

            // スケジュールファイルの生成
            var programTag = new ScheduleTag()
            {
                Start = timeLine.StartTime,
                End = timeLine.EndTime,
                OriginalStart = timeLine.OriginalStartTime,
                Playlist = timeLine.ProgramID == PassThrough.PassThroughID ? PassThrough.PlaylistName : Path.GetFileName(playlist.PlaylistPath)
            };

            // Settings are keyed by group id, with -1 standing for the ungrouped case; the
            // per-device lookup below relies on this.
            var settingList = new Dictionary<long, InterruptSettingTag>();
            if(groups != null) { 
                foreach(var group in groups)
                {
                    var destDevices = MultiDisplayGroupHelper.GetDevices(group);
                    settingList.Add(group.Id, new InterruptSettingTag()
                    {
                        Set = DateTime.Now,
                        Start = timeLine.StartTime,
                        End = timeLine.EndTime,
                        SetType = (int)InterruptActionType.Api,
                        ProgramName = ProjectManager.GetProgramManager().GetProgram(timeLine.ProgramID)?.Name,
                        UserName = UserManager.GetUserManager(nameof(CreateInterruptProgramUploadFile)).LoginedUser.UserName,
                        DeviceList = destDevices.Select(dev => new DeviceTag() { Name = dev.Name, MacAddress = dev.MACAddress, IpAddress = dev.IPAddress }).ToList(),
                        GroupName = group.Name
                    });
                }
            } else
            {
                settingList.Add(-1, new InterruptSettingTag()
                {
                    Set = DateTime.Now,
                    Start = timeLine.StartTime,
                    End = timeLine.EndTime,
                    SetType = (int)InterruptActionType.Api,
                    ProgramName = ProjectManager.GetProgramManager().GetProgram(timeLine.ProgramID)?.Name,
                    UserName = UserManager.GetUserManager(nameof(CreateInterruptProgramUploadFile)).LoginedUser.UserName,
                    DeviceList = devices.Select(dev => new DeviceTag() { Name = dev.Name, MacAddress = dev.MACAddress, IpAddress = dev.IPAddress }).ToList()
                });
            }

            var sendInfo = new List<SendInfoTag>();
            fileListMap = new Dictionary<long, List<string>>();

            foreach (var device in devices)
            {
                // A device is treated as part of the first group whose DeviceList contains it.
                var group = groups != null ? groups.FirstOrDefault(multiGroup => multiGroup.DeviceList.Any(md => md.DeviceID == device.Id)) : null;
                // スケジュールファイルの生成
                ScheduleXml xml;
                if (!existSchedule.ContainsKey(device.Id))
                {
                    xml = new ScheduleXml()
                    {
                        ScheduleInfo = new ScheduleInfoTag()
                        {
                            Name = Properties.Resources.Interrupt_Name,
                            Columns = group?.Columns ?? 1,
                            Rows = group?.Rows ?? 1,
                            ScheduleList = new List<ScheduleTag>()
                        }
                    };
                }
                else
                {
                    // The caller's ScheduleXml is updated in place.
                    xml = existSchedule[device.Id];
                }

                var scheduleProgramList = new List<ScheduleTag>(xml.ScheduleInfo.ScheduleList);
                scheduleProgramList.Add(programTag);
                // The new interrupt is merged in and sorted by start time, and entries that have
                // already ended are dropped. The same ScheduleTag instance is shared by every
                // device.
                xml.ScheduleInfo.ScheduleList = scheduleProgramList.OrderBy(schedule => schedule.Start).Where(schedule => schedule.End > DateTime.Now).ToList();

                var schedulePath = Path.Combine(storeDirectory, string.Format(InterruptScheduleFileNameFormat, device.Id));
                if (!XmlHelper.Serialize(xml, schedulePath))
                {
                    return false;
                }

                // interruptLogs must hold every device, or the lookup throws. The log object is
                // appended to in place, and one setting object is shared by all devices of a
                // group.
                var interruptlog = interruptLogs[device.Id];
                var setting = settingList[group?.Id ?? -1];
                interruptlog.InterruptList.Add(setting);
                var interruptLogPath = Path.Combine(storeDirectory, string.Format(InterruptLogFileNameFormat, device.Id));
                if (!XmlHelper.Serialize(interruptlog, interruptLogPath))
                {
                    return false;
                }

                // ファイルの設置
                var contentList = new List<FileTag>();
                // A pass-through interrupt has no playlist file, so only the schedule, log and
                // multidisplay files are sent.
                if (!string.IsNullOrEmpty(playlist.PlaylistPath))
                {
                    var contents =  playlist.ContentList.Values;
                    if(group != null)
                    {
                        var destDirectory = device.MACAddress.Replace(":", "");
                        contentList.AddRange(contents.Select(content => {
                            var sourcePath = content.SourcePath;
                            if (content.IsCropped)
                            {
                                var position = group.DeviceList.Find(md => md.DeviceID == device.Id).MonitorIndex;
                                sourcePath = Path.Combine(Path.GetDirectoryName(sourcePath), $"{position}_{content.CroppedName}");
                            }
                            return new FileTag() { SourcePath = sourcePath, DestPath = Path.Combine(destDirectory, content.DestPath).Replace('\\', '/') , IsDirectory = content.IsDirectory, ForceUpdate = content.ForceUpdate};
                        }));
                    } else
                    {
                        // Ungrouped devices get content paths unchanged, and cropped entries keep
                        // their original SourcePath.
                        contentList.AddRange(contents);
                    }
                    var playlistList = new FileTag() { SourcePath = playlist.PlaylistPath, DestPath = Path.GetFileName(playlist.PlaylistPath) };
                    contentList.Add(playlistList);
                }

                // The local "schedule_high_NNNNN.xml" is delivered as schedule_high.xml.
                contentList.Add(new FileTag() { SourcePath = schedulePath, DestPath = InterruptScheduleFileName, ForceUpdate = true });
                if (group != null)
                {
                    // A device in a group needs that group's file from multiDisplayGroups, which
                    // only exists when groups was passed.
                    contentList.Add(new FileTag() { SourcePath = multiDisplayGroups[group.Id], DestPath = MultiDisplayFileName, ForceUpdate = true });
                }
                contentList.Add(new FileTag() { SourcePath = interruptLogPath, DestPath = InterruptLogFileName, ForceUpdate = true });

                var fileListTag = new FileListXml();
                fileListTag.FileList = contentList;

                // The list name comes from the device id, padded to five digits: id 7 gives
                // "filelist_00007.xml".
                var fileListPath = Path.Combine(storeDirectory, string.Format(FileListNameFormat, device.Id));
                if (!XmlHelper.Serialize(fileListTag, fileListPath))
                {
                    return false;
                }
                fileListMap.Add(device.Id, contentList.Select(tag => tag.DestPath).ToList());

                sendInfo.Add(new SendInfoTag()
                {
                    EthernetAddress = device.MACAddress,
                    IpAddress = device.IPAddress,
                    Password = device.EncryptedPassword,
                    ScheduleId = -1,
                    FileListPath = fileListPath
                });

            }

            var sendingXml = new SendingXml();
            sendingXml.SendInfoList = sendInfo;

            sendFilePath = Path.Combine(storeDirectory, "sending.xml");
            return XmlHelper.Serialize(sendingXml, sendFilePath);
        }
        #endregion

        /// <summary>
        /// Only a bare file name parses: "playlist_00042.xml" gives 42. A name with a suffix, such
        /// as "playlist_00042_1.xml", or with a folder fails to parse and falls through to the
        /// pass-through check, then InvalidID.
        /// </summary>
        public static long ParsePlaylistId(string playlistFile)
        {
            if(playlistFile?.Contains("playlist_") == true && long.TryParse(playlistFile.Replace("playlist_", "").Replace(".xml", ""), out long id))
            {
                return id;
            } else if(playlistFile?.Contains(PassThrough.PlaylistName) == true)
            {
                return PassThrough.PassThroughID;
            }
            return Program.InvalidID;
        }

        public static bool CheckDataDirectory(Window owner, string directory)
        {
            // Returns true when no data folder exists or the user confirms the warning about
            // reusing it.
            return !Directory.Exists(GetExporDatatDirectoryPath(directory)) || MessageBoxHelper.ConfirmWarning(owner, Properties.Resources.Msg_DataDirectoryExist);
        }

        private static string GetExporDatatDirectoryPath(string directory)
        {
            return Path.Combine(directory, "data");
        }

        private static string GetExportDirectoryPath(string directory)
        {
            return Path.Combine(directory, "data", "contents");
        }

        private static bool CreateExportDirectory(string directory, out string newDirectory)
        {
            newDirectory = string.Empty;
            // If the old data folder cannot be deleted, export stops before anything is written.
            if (!Utilities.DeleteDirectoryWithCheck(GetExporDatatDirectoryPath(directory)))
            {
                return false;
            }

            newDirectory = GetExportDirectoryPath(directory);
            return Utilities.CreateDirectorySafely(newDirectory);
        }
    }
}

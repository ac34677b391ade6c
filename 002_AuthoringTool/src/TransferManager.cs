/*
 * Collects, uploads and downloads files on devices reached by IP address and password, through one
 * shared SxftcService client, and keeps Device objects in step with transfer and discovery events
 * from the shared ServiceMediator. GetTransferManager creates one instance. That instance relays
 * TransferInfoUpdated notices into Device fields and its own DeviceTransferUpdated event. Most
 * public methods run on a Task.Run worker and block on each service call with .Result, so requests
 * to one device go out strictly one after another. Each remote reply becomes a TransferStatus
 * through TransferStatusHelper.GetTransferStatus, and a status other than Complete usually ends
 * the operation early. UpdateDevicesInfoAsync uses the mediator's node search to refresh every
 * known device and then saves through the device manager.
 */
using AuthoringTool.Files;
using Garlatix;
using Garlatix.Renrenia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace AuthoringTool
{
    public class TransferManager
    {
        #region Member fields

        /// <summary>
        /// Expression-bodied property, so each use calls ProjectManager.GetDeviceManager() again
        /// instead of holding one manager in a field.
        /// </summary>
        private DeviceManager _manager => ProjectManager.GetDeviceManager();
        /// <summary>
        /// Client for every remote file operation in this class. It is created once in the
        /// constructor and shared by all methods.
        /// </summary>
        private SxftcService _service = null;
        /// <summary>
        /// Shared mediator. It supplies transfer progress notices, NodeFound discovery callbacks,
        /// device status requests and search requests.
        /// </summary>
        private ServiceMediator _mediator = null;
        private static TransferManager _instance = null;
        /// <summary>
        /// GetDevicVersionAsync first looks up this category in the status reply's nested
        /// dictionaries, then looks up VersionKey inside that category.
        /// </summary>
        private const string GeneralStatusCategory = "General Status";
        private const string VersionKey = "Firmware Version";

        /// <summary>
        /// Raised once for every transfer notice the mediator delivers, including notices whose
        /// device could not be found; in that case the args carry a null Device.
        /// </summary>
        public event EventHandler<DeviceTransferInfoArgs> DeviceTransferUpdated;

        #endregion Member fields

        #region Construct

        /// <summary>
        /// Subscribes to the mediator before creating the service client, so transfer notices are
        /// routed to OnTransferInfoReceived as soon as the instance exists.
        /// </summary>
        private TransferManager()
        {
            this._mediator = ServiceMediator.Mediator;

            this._mediator.TransferInfoUpdated += this.OnTransferInfoReceived;
            this._service = new SxftcService();
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call,
        /// so event subscriptions and the service client are shared by all callers.
        /// </summary>
        public static TransferManager GetTransferManager()
        {
            if (TransferManager._instance == null)
            {
                TransferManager._instance = new TransferManager();
            }

            return TransferManager._instance;
        }

        #endregion Construct

        #region FromHightService
        /// <summary>
        /// from service
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="transferInfo"></param>
        private void OnTransferInfoReceived(object sender, TransferInfo transferInfo)
        {
            Console.WriteLine("OnTransferInfoReceived");
            // A null or empty EthernetAddress skips the lookup and leaves device null; otherwise
            // the device manager resolves the address to a known Device.
            Device device = string.IsNullOrEmpty(transferInfo.EthernetAddress) ? null : this._manager.GetDevice(transferInfo.EthernetAddress);
            if (device != null)
            {
                // Copies status, progress and timestamp onto the matched Device, so anything bound
                // to that Device sees the transfer state.
                device.Status = transferInfo.Status;
                device.TransferProgress = transferInfo.Progress;
                device.TransferDate = transferInfo.DateTime;
            }
            else
            {
                Console.WriteLine("OnTransferInfoReceived cannot found device for " + transferInfo.EthernetAddress);
            }

            // Raised even when device is null, so handlers must check the Device in the args
            // before using it.
            this.DeviceTransferUpdated?.Invoke(this, new DeviceTransferInfoArgs(device, transferInfo));
        }
        #endregion

        /// <summary>
        /// Tests credentials by requesting the root file list and ignores the list itself. HTTP 401
        /// maps to AuthenticationFail, any other non-OK code maps to TransferFail, and OK maps to
        /// Complete. If the request task faults, reading task.Result in the continuation throws and
        /// the returned task faults as well.
        /// </summary>
        public Task<TransferStatus> TryToLoginAsync(Device device, string password, CancellationToken token = default(CancellationToken))
        {

            return this._service.GetFileListAsync(device.IPAddress, password, null, token)
                .ContinueWith<TransferStatus>((task) =>
                {
                    GetFileListResult result = task.Result;
                    if (result.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return TransferStatus.AuthenticationFail;
                    }
                    else if (result.StatusCode != HttpStatusCode.OK)
                    {
                        return TransferStatus.TransferFail;
                    }
                    return TransferStatus.Complete;
                });

        }
        /// <summary>
        /// Builds a list of device files that no current schedule, selector or playlist references,
        /// and sums their sizes, without deleting anything on the device. The steps are: list the
        /// root, media and per-device media folders; read playlist names from schedule.xml,
        /// schedule_high.xml and select_info.xml; read content paths from each referenced playlist;
        /// then mark unreferenced playlists, media entries and folders. Any listing or download
        /// failure other than FileNotFound ends the scan and returns only that status.
        /// </summary>
        public Task<CollectUunseFileResult> CollectUnusedFilesAsync(Device device, string directory, ServiceMediator.SendFileType type, List<string> sendFiles, CancellationToken token = default(CancellationToken))
        {
            return Task.Run<CollectUunseFileResult>(() =>
            {
                SystemLog.Debug($"Start to collect unused files from {device.Name}/{device.MACAddress}/{device.IPAddress}");

                // True only when the pending send includes a file named exactly multidisplay.xml.
                // Later rules use it to decide which media set the send replaces.
                var hasMultiDisplay = sendFiles.Any(file => file == @"multidisplay.xml");
                //step 1 collect play list
                //step 1-1 get file list from root
                Console.WriteLine("GetFileList from root");
                // Root listing of the device. Every later step reads names and sizes from it.
                var getFileListResult = _service.GetFileListAsync(device.IPAddress, device.Password, token:default(CancellationToken)).Result;

                //check result
                var result = TransferStatusHelper.GetTransferStatus(getFileListResult);
                if (result != TransferStatus.Complete)
                {
                    return new CollectUunseFileResult(result);
                }

                // A null list, or a root with zero or one entries, ends the scan as Complete with
                // nothing collected. A null FileList makes the lifted comparison false, so the
                // negation is true.
                if (!(getFileListResult.FileList?.Count > 1))
                {
                    return new CollectUunseFileResult(TransferStatus.Complete);
                }

                Console.WriteLine("GetFileList from media");
                string mediaDirectory = @"media";
                // The media folder is listed only when the root has an entry named "media";
                // otherwise getMediaFileResultList stays null and later media steps are skipped.
                var hasMedia = getFileListResult.FileList.Any(file => file.Name == "media");
                GetFileListResult getMediaFileResultList = hasMedia ? _service.GetFileListAsync(device.IPAddress, device.Password, param: new Garlatix.Renrenia.ParameterBuilder.GetFiLeList()
                {
                    DirectoryPath = mediaDirectory
                }, token: default(CancellationToken)).Result : null;

                //check result
                if (getMediaFileResultList != null)
                {
                    result = TransferStatusHelper.GetTransferStatus(getMediaFileResultList);
                    if (result != TransferStatus.Complete)
                    {
                        return new CollectUunseFileResult(result);
                    }
                }

                Console.WriteLine("GetFileList from devices media");
                // Per-device folder name is the MAC address without colons, for example
                // "00:1A:2B:3C:4D:5E" gives "001A2B3C4D5E", and its media subfolder is
                // "001A2B3C4D5E/media".
                var deviceFolder = $@"{device.MACAddress.Replace(":", "")}";
                var deviceMediaFolder = $@"{deviceFolder}/media";
                // Differs from hasMultiDisplay: this records whether the device already holds
                // multidisplay.xml, and only then is the per-device media folder listed.
                var hasMultiMedia = getFileListResult.FileList.Any(file => file.Name == "multidisplay.xml");
                GetFileListResult getMultiMediaFileResultList = hasMultiMedia ? _service.GetFileListAsync(device.IPAddress, device.Password, param: new Garlatix.Renrenia.ParameterBuilder.GetFiLeList()
                {
                    DirectoryPath = deviceMediaFolder
                }, token: default(CancellationToken)).Result : null;

                //check result
                if (getMultiMediaFileResultList != null)
                {
                    result = TransferStatusHelper.GetTransferStatus(getMultiMediaFileResultList);
                    if (result != TransferStatus.Complete)
                    {
                        return new CollectUunseFileResult(result);
                    }
                }


                Console.WriteLine($"SendFileList : {Environment.NewLine}{string.Join(Environment.NewLine, sendFiles)}");
                //step 1-2 check if there is any playlists and then delete it
                var playLists = getFileListResult.FileList.Where(file => file.Name.StartsWith("playlist"));
                var usedPlaylists = new List<string>();

                // With a Schedule send, the device's current schedule.xml is not read, so
                // playlists it alone references count as unused unless sendFiles names them.
                if (type != ServiceMediator.SendFileType.Schedule)
                {
                    Console.WriteLine("Get Playlist from Schedules");
                    List<String> usedPlaylistInSchedule;
                    result = this.GetUsedPlaylist<ScheduleXml>(device, directory, getFileListResult, "schedule.xml", xml =>
                    {
                        // Gathers each schedule entry's playlist, plus the default playlist when
                        // one is set, into a single list.
                        var schedulePlaylists = xml.ScheduleInfo.ScheduleList.Select(s => s.Playlist).ToList();
                        if (!string.IsNullOrEmpty(xml.ScheduleInfo.Default?.Playlist))
                        {
                            schedulePlaylists.Add(xml.ScheduleInfo.Default?.Playlist);
                        }
                        return schedulePlaylists;
                    }, out usedPlaylistInSchedule);
                    // FileNotFound is accepted because a device without this file simply adds no
                    // playlists; any other non-Complete status ends the scan.
                    switch (result)
                    {
                        case TransferStatus.Complete:
                        case TransferStatus.FileNotFound:
                            break;
                        default:
                            return new CollectUunseFileResult(result);
                    }

                    //other type
                    if (usedPlaylistInSchedule != null)
                    {
                        usedPlaylists.AddRange(usedPlaylistInSchedule);
                    }
                }

                Console.WriteLine("Get Playlist from schedule_high");
                List<String> usedPlaylistInHighSchedule;
                // schedule_high.xml is read for every send type. Only entries whose End is later
                // than one day before now count: at 10:00 today, an entry ending at 09:00
                // yesterday is dropped and one ending at 11:00 yesterday is kept.
                result = this.GetUsedPlaylist<ScheduleXml>(device, directory, getFileListResult, "schedule_high.xml", xml =>
                {
                    return xml.ScheduleInfo.ScheduleList.Where(s => s.End > DateTime.Now.AddDays(-1)).Select(s => s.Playlist);
                }, out usedPlaylistInHighSchedule);

                switch (result)
                {
                    case TransferStatus.Complete:
                    case TransferStatus.FileNotFound:
                        if (usedPlaylistInHighSchedule != null)
                        {
                            usedPlaylists.AddRange(usedPlaylistInHighSchedule);
                            Console.WriteLine($"Playlists : {Environment.NewLine}{string.Join(Environment.NewLine, usedPlaylistInHighSchedule)}");
                        }
                        break;
                    default:
                        return new CollectUunseFileResult(result);
                }

                //select info
                if (type != ServiceMediator.SendFileType.SelectInformation)
                {
                    Console.WriteLine("Get Playlist from select_info");
                    List<String> usedPlaylistInSelector;
                    result = this.GetUsedPlaylist<SelectInfoXml>(device, directory, getFileListResult, "select_info.xml", xml => xml.Selector.Select(s => s.Playlist), out usedPlaylistInSelector);
                    switch (result)
                    {
                        case TransferStatus.Complete:
                        case TransferStatus.FileNotFound:
                            break;
                        default:
                            return new CollectUunseFileResult(result);
                    }

                    //other type
                    if (usedPlaylistInSelector != null)
                    {
                        usedPlaylists.AddRange(usedPlaylistInSelector);
                        Console.WriteLine($"Playlists : {Environment.NewLine}{string.Join(Environment.NewLine, usedPlaylistInSelector)}");
                    }
                }

                //step 2 delete unused play list in device
                var unuseFiles = new List<UnuseFileInfo>();
                var totalDeleteSize = 0L;
                // Removes duplicates and keeps only referenced names that exist in the root
                // listing, using a case-sensitive comparison. Only these playlists are downloaded
                // later to read their contents.
                var usedList = usedPlaylists.Distinct().Where(@file => getFileListResult.FileList.Any(item => string.Compare(@file, item.Name) == 0)).ToList();
                Console.WriteLine($"UsedList : {Environment.NewLine}{string.Join(Environment.NewLine, usedList)}");
                foreach (var playlist in playLists)
                {
                    //check play list is in use
                    if (!usedList.Contains(playlist.Name) && !sendFiles.Contains(playlist.Name))
                    {
                        Console.WriteLine($"Delete unused playlist : { playlist.Name }");
                        unuseFiles.Add(new UnuseFileInfo(playlist.Name));
                        totalDeleteSize += playlist.Size;
                    }
                }

                //Step 3 delete unused contents
                //Step 3-1 Collect all used contents
                List<String> usedContentsInMultiDisplay = new List<string>();
                List<String> usedContentsInNormalDisplay = new List<string>();
                foreach (var usedplaylist in usedList)
                {
                    List<String> usedContents;
                    bool isMultiPlaylist = false;
                    // Downloads and parses each used playlist. FileNotFound, including a name that
                    // resolves outside the working directory, adds nothing and the scan continues.
                    result = this.GetUsedContents(device, directory, getFileListResult, usedplaylist, out usedContents, out isMultiPlaylist);
                    Console.WriteLine($"LoadPlaylist from {usedplaylist} status {result}");
                    switch (result)
                    {
                        case TransferStatus.Complete:
                        case TransferStatus.FileNotFound:
                            if (usedContents != null)
                            {
                                if (isMultiPlaylist)
                                {
                                    usedContentsInMultiDisplay.AddRange(usedContents);
                                }
                                else
                                {
                                    usedContentsInNormalDisplay.AddRange(usedContents);
                                }
                                Console.WriteLine($"Used Content : {Environment.NewLine}{string.Join(Environment.NewLine, usedContents)}");
                            }
                            break;
                        default:
                            return new CollectUunseFileResult(result);
                    }
                }

                // A media entry stays when any used normal content path contains its name; for
                // example, content "media/clip.mp4" keeps entry "clip.mp4".
                if (getMediaFileResultList?.FileList?.Count > 0)
                {
                    var usedContentList = usedContentsInNormalDisplay.Distinct().ToList();
                    foreach (var contentInfo in getMediaFileResultList.FileList)
                    {
                        if (!usedContentList.Any(content => content.Contains(contentInfo.Name)))
                        {
                            // An unreferenced entry is still kept when a sendFiles path contains
                            // its name, unless the send includes multidisplay.xml, in which case
                            // it is marked anyway.
                            if (hasMultiDisplay || !sendFiles.Any(@file => @file.Contains(contentInfo.Name)))
                            {
                                Console.WriteLine($@"Delete {contentInfo.Name}");
                                unuseFiles.Add(new UnuseFileInfo($@"{mediaDirectory}/{contentInfo.Name}", contentInfo.IsDirectory));
                                totalDeleteSize += contentInfo.Size;

                                // A folder's total is its own listed size plus the summed sizes of
                                // everything beneath it, fetched with a recursive listing.
                                if (contentInfo.IsDirectory)
                                {
                                    totalDeleteSize += this.SizeOfFolder(device, $@"{mediaDirectory}/{contentInfo.Name}");
                                }
                            }
                        }
                    }
                }

                // When the send includes multidisplay.xml and no normal playlist references any
                // content, the whole media folder is marked as well. This can add to entries
                // already marked inside it.
                if (hasMedia && hasMultiDisplay && usedContentsInNormalDisplay.Count==0)
                {
                    var media = getFileListResult.FileList.FirstOrDefault(file => file.Name == mediaDirectory);
                    //control By multi display and delete it
                    if (media != null)
                    {
                        unuseFiles.Add(new UnuseFileInfo(media.Name ?? "", media.IsDirectory));
                        totalDeleteSize += media.Size;
                    }
                }

                // Mirrors the media folder check for the per-device media folder, using only
                // content from multi-display playlists.
                if (getMultiMediaFileResultList?.FileList?.Count > 0)
                {
                    var usedContentList = usedContentsInMultiDisplay.Distinct().ToList();
                    foreach (var multiContentInfo in getMultiMediaFileResultList.FileList)
                    {
                        if (!usedContentList.Any(content => content.Contains(multiContentInfo.Name)))
                        {
                            // Here a name found in sendFiles protects the entry only when the send
                            // includes multidisplay.xml; otherwise an unreferenced entry is always
                            // marked.
                            if (!hasMultiDisplay || !sendFiles.Any(@file => @file.Contains(multiContentInfo.Name)))
                            {
                                Console.WriteLine($@"Delete multi/{multiContentInfo.Name}");
                                unuseFiles.Add(new UnuseFileInfo($@"{deviceMediaFolder}/{multiContentInfo.Name}", multiContentInfo.IsDirectory));
                                totalDeleteSize += multiContentInfo.Size;

                                if (multiContentInfo.IsDirectory)
                                {
                                    totalDeleteSize += this.SizeOfFolder(device, $@"{deviceMediaFolder}/{multiContentInfo.Name}");
                                }
                            }
                        }
                    }
                }

                // When the device holds multidisplay.xml, the send does not replace it, and no
                // multi-display playlist references content, both that file and the per-device
                // folder are marked.
                if (hasMultiMedia && !hasMultiDisplay && usedContentsInMultiDisplay.Count == 0)
                {
                    var multiDisplay = getFileListResult.FileList.Find(file => file.Name == @"multidisplay.xml");
                    //control By multi display and delete it
                    if (multiDisplay != null)
                    {
                        unuseFiles.Add(new UnuseFileInfo(multiDisplay.Name ?? ""));
                        totalDeleteSize += multiDisplay.Size;
                    }
                    var devicemeida = getFileListResult.FileList.FirstOrDefault(file => file.Name == deviceFolder);
                    //control By multi display and delete it
                    if (devicemeida != null)
                    {
                        unuseFiles.Add(new UnuseFileInfo(devicemeida.Name ?? "", devicemeida.IsDirectory));
                        totalDeleteSize += devicemeida.Size;
                    }
                }

                //delete temp mediacheck
                foreach (var fileInfo in getFileListResult.FileList)
                {
                    if (fileInfo.IsDirectory)
                    {//check if there any Directory can delete
                        // Every root folder is inspected, except the per-device folder when either
                        // multi-display flag is set. Without either flag, the per-device folder is
                        // inspected too.
                        if (!(hasMultiDisplay || hasMultiMedia) || fileInfo.Name != deviceFolder)
                        {
                            var getSubContentFileResultList = _service.GetFileListAsync(device.IPAddress, device.Password, param: new Garlatix.Renrenia.ParameterBuilder.GetFiLeList()
                            {
                                DirectoryPath = fileInfo.Name
                            }, token: default(CancellationToken)).Result;
                            // A failed listing of any root folder ends the whole scan, discarding
                            // files already marked.
                            result = TransferStatusHelper.GetTransferStatus(getSubContentFileResultList);
                            if (result != TransferStatus.Complete)
                            {
                                return new CollectUunseFileResult(result);
                            }
                            //control By multi display and delete it
                            if (getSubContentFileResultList.FileList?.Any(subFile => subFile.Name == "media") == true)
                            {
                                //deleted
                                Console.WriteLine($"Delete {fileInfo.Name}");
                                unuseFiles.Add(new UnuseFileInfo(fileInfo.Name ?? "", fileInfo.IsDirectory));
                                totalDeleteSize += fileInfo.Size;

                               totalDeleteSize+= this.SizeOfFolder(device, fileInfo.Name);
                            }
                        }
                    }
                }
                // Complete is returned together with every marked path and the summed bytes; an
                // empty list is possible.
                return new CollectUunseFileResult(TransferStatus.Complete, unuseFiles,totalDeleteSize);
            });
        }

        /// <summary>
        /// Requests a recursive listing (SubDirectory = true) of the folder and sums every item's
        /// size. A failed request or null list yields 0, so the caller's total then leaves out that
        /// folder's contents.
        /// </summary>
        private long SizeOfFolder(Device device, string directoryName)
        {
            var getFolderFileListResult = this._service.GetFileListAsync(device.IPAddress, device.Password, param: new Garlatix.Renrenia.ParameterBuilder.GetFiLeList()
            {
                DirectoryPath = directoryName,
                SubDirectory = true
            }, token: default(CancellationToken)).Result;
            if (TransferStatusHelper.GetTransferStatus(getFolderFileListResult) == TransferStatus.Complete && getFolderFileListResult.FileList != null)
            {
                return getFolderFileListResult.FileList.Sum(item => item.Size);
            }
            return 0L;
        }

        /// <summary>
        /// Downloads fileName from the device root into directory, deserializes it as T, and lets
        /// selector extract playlist names. The out list stays null when the download fails or
        /// deserialization returns null; a parsed file that references nothing gives an empty list.
        /// The returned status is the download status only.
        /// </summary>
        private TransferStatus GetUsedPlaylist<T>(Device device, string directory, GetFileListResult getFileListResult, string fileName, Func<T, IEnumerable<String>> selector, out List<String> usedPlaylists) where T : class
        {
            usedPlaylists = null;
            string fileSavePath = Path.Combine(directory, fileName);
            var result = TransferStatusHelper.GetTransferStatus(this._service.GetFileAsync(device.IPAddress, device.Password, fileName, fileSavePath, token: default(CancellationToken)).Result);
            if (result == TransferStatus.Complete)
            {
                T xml = XmlHelper.Deserialize<T>(fileSavePath);
                if (xml != null)
                {
                    usedPlaylists = new List<string>();
                    // The selector runs on the parsed object once, so a deferred query, such as
                    // the schedule_high date filter, is evaluated against the current time at this
                    // point.
                    usedPlaylists.AddRange(selector.Invoke(xml));
                }
                // The local copy is removed once it has been parsed. Because every call reuses the
                // same name in the same directory, keeping it could leave stale data for the next
                // read.
                File.Delete(fileSavePath);
            }
            else
            {
                // The warning cites the status and result codes of the root listing passed in,
                // together with the file name and device name.
                SystemLog.Warning(String.Format("[{0}/{1}] Cannot download {2} from {3}", getFileListResult.StatusCode, getFileListResult.ResultCode, fileName, device.Name));
            }
            return result;
        }

        /// <summary>
        /// Same pattern as GetUsedPlaylist, but for a single playlist. It reports the playlist's
        /// content paths and whether its program type is MultiDisplay. The name originates in
        /// device-supplied XML, so it is checked to resolve inside directory before it is used as a
        /// local path.
        /// </summary>
        private TransferStatus GetUsedContents(Device device, string directory, GetFileListResult getFileListResult, string playlistName, out List<string> contentList,out bool isMultiPlaylist)
        {
            isMultiPlaylist = false;
            contentList = null;
            string fileSavePath = Path.Combine(directory, playlistName);
            // A name such as "../x.xml" would write outside directory. It is rejected as
            // FileNotFound, which the caller accepts, so such a playlist contributes no contents.
            if (!IsInsideDirectory(directory, fileSavePath))
            {
                SystemLog.Warning(String.Format("Playlist name {0} from {1} does not resolve inside {2}", playlistName, device.Name, directory));
                return TransferStatus.FileNotFound;
            }
            var result = TransferStatusHelper.GetTransferStatus(this._service.GetFileAsync(device.IPAddress, device.Password, playlistName, fileSavePath, token: default(CancellationToken)).Result);
            if (result == TransferStatus.Complete)
            {
                PlaylistXml xml = Garlatix.XmlHelper.Deserialize<PlaylistXml>(fileSavePath);
                if (xml != null)
                {
                    // isMultiPlaylist decides which media listing the caller compares these
                    // contents against.
                    isMultiPlaylist = xml.Program.Type == ProgramTag.LayerType.MultiDisplay;
                    contentList = new List<string>();
                    var contents = xml.Program.LayerList.LayerList.SelectMany(layer => layer.Playlist);
                    //non http content
                    contentList.AddRange(contents.Where(c => c.Path.StartsWith("http") == false).Select(c => c.Path));
                    //audio content
                    var audios = xml.Program.LayerList.AudioLayer?.Playlist;
                    if (audios!=null)
                    {
                        // Audio layer paths are added without the http filter; a missing audio
                        // layer adds nothing.
                        contentList.AddRange(audios.Select(c => c.Path));
                    }
                }
                // The downloaded playlist is removed after parsing; the next playlist in the
                // caller's loop reuses the same directory.
                File.Delete(fileSavePath);
            }
            else
            {
                SystemLog.Warning(String.Format("[{0}/{1}] Cannot download {2} from {3}", getFileListResult.StatusCode, getFileListResult.ResultCode, playlistName, device.Name));
            }
            return result;
        }

        /// <summary>
        /// Checks containment on normalized absolute paths. The base gets exactly one trailing
        /// separator, so "C:\work" does not accept "C:\work2\a.xml". An empty directory means the
        /// current directory. Example: directory "C:\tmp" and path "C:\tmp\..\a.xml" give
        /// "C:\a.xml", which does not start with "C:\tmp\", so the result is false.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            // The comparison ignores case, so "C:\TMP\a.xml" counts as inside "C:\tmp".
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Refreshes every known device through discovery. All devices start as NetworkError, each
        /// one found by MAC is reset and updated, and devices that stay silent keep NetworkError.
        /// It waits about one to five seconds and then saves the device data.
        /// </summary>
        public Task UpdateDevicesInfoAsync(CancellationToken token = default(CancellationToken))
        {
            return Task.Run(() =>
            {
                //check device list
                var deviceList = this._manager.GetAllDevices().ToList();
                if (deviceList.Count == 0)
                {
                    return;
                }

                //update 
                deviceList.ForEach((device) =>
                {
                    // Marks every device unreachable with the current time first, so any device
                    // not rediscovered keeps this status when the data is saved.
                    device.Status = TransferInfo.TransferStatus.NetworkError;
                    device.TransferDate = DateTime.Now;
                });

                //complete flag
                bool isCompleted = false;
                // Guards deviceList, which the NodeFound handler reads and shrinks while the loop
                // below reads its Count.
                object lockObject = new object();
                EventHandler<DeviceNode> nodeFoundHandler = (s, node) =>
                {
                    Device device = null;
                    lock (lockObject)
                    {
                        // MAC addresses are compared ignoring case, so "aa:bb:cc:dd:ee:ff" matches
                        // "AA:BB:CC:DD:EE:FF".
                        device = deviceList.FirstOrDefault((dev) => string.Compare(dev.MACAddress, node.EthernetAddress, true) == 0);
                    }
                    
                    // Nodes with an unknown MAC are ignored. A device is removed from deviceList
                    // once handled, so a repeated announcement from the same node is ignored too.
                    if (device == null)
                    {
                        return;
                    }

                    Console.WriteLine("Node Found " + node.EthernetAddress + ":" + node.HostName + " from " + node.IPAddress);

                    lock (lockObject)
                    {
                        deviceList.Remove(device);
                    }

                    device.Status = TransferInfo.TransferStatus.Nothing;
                    device.IPAddress = node.IPAddress;
                    device.Name = node.HostName;
                    device.CanInitStorage = node.CanInitStorage;
                    device.FirmVersion = node.FirmVersion;

                    // Status is requested per found device. Only a Reserved result replaces the
                    // Nothing status and the date; any other result leaves them as set above.
                    this._mediator.RequestDeviceStatusAsync(device.MACAddress, (status) =>
                    {
                        if (status.Result == TransferResult.Reserved)
                        {
                            device.Status = TransferInfo.ConvertStatus(status.Result);
                            device.TransferDate = status.LastUpdated;
                        }
                    }, default(CancellationToken));
                    // Reaching an empty list means every device has answered, which lets the wait
                    // loop below stop early.
                    if (deviceList.Count == 0)
                    {
                        isCompleted = true;
                    }
                };
                this._mediator.NodeFound += nodeFoundHandler;

                // Built before any search starts, so it covers every pending device. Values equal
                // to uint.MaxValue are left out of the targeted search.
                var ipList = deviceList.Select(device => IPAddressHelper.ToIpAddressValue(device.IPAddress)).Where(ip => ip != uint.MaxValue).ToList();
 
                //request
                this._mediator.RequestSearchAsync(null, default(CancellationToken)).ContinueWith((task) =>
                {
                    this._mediator.RequestSearchAsync(ipList.ToArray(), default(CancellationToken)).Wait();
                });

                Console.WriteLine("RequestSearchAsync called (Not Completed)");

                // Waits in one-second steps and checks for completion after each step, for at most
                // five steps. If the last device answers at 2.4 seconds, the check after the third
                // delay ends the loop at about 3 seconds.
                int maxLoopCount = 5;
                do
                {
                    Task.Delay(1000).Wait();
                    maxLoopCount--;
                    Console.WriteLine($"remain {maxLoopCount}");
                } while (!isCompleted && maxLoopCount > 0);

                // Detaching the handler stops late replies from changing devices after the wait,
                // so results found during the wait are the ones saved.
                this._mediator.NodeFound -= nodeFoundHandler;

                //update database file
                this._manager.SaveAsync().Wait();
            });
        }

        /// <summary>
        /// Replaces the device's interrupt schedule inside a start/end transfer session: start the
        /// transfer, list the root, delete any old schedule_high.xml, send the new one, and
        /// optionally replace _high_log.xml. The second continuation always ends the transfer, but
        /// reports the end-transfer status only when the first part returned Complete; otherwise
        /// the earlier failure is returned.
        /// </summary>
        public Task<TransferStatus> UpdateInterruptScheduleAsync(Device device, string schedulePath,string logPath, CancellationToken token = default(CancellationToken))
        {
            //start transter
            return this._service.StartTransferAsync(device.IPAddress, device.Password, token).ContinueWith((startTask) =>
             {
                 //check start Transfer
                 var result = TransferStatusHelper.GetTransferStatus(startTask.Result);
                 if (result != TransferStatus.Complete)
                 {
                     SystemLog.Error(String.Format("[{0}/{1}] Cannot start transfer to {2}", startTask.Result.ResultCode, startTask.Result.StatusCode, device.Name));
                     // A failed start returns at once; EndTransfer is still called by the
                     // continuation below.
                     return result;
                 }

                 //check file
                 var getFileListResult = this._service.GetFileListAsync(device.IPAddress, device.Password, token: default(CancellationToken)).Result;

                 //check result
                 result = TransferStatusHelper.GetTransferStatus(getFileListResult);
                 if (result != TransferStatus.Complete)
                 {
                     SystemLog.Error(String.Format("[{0}/{1}] Cannot get file list from {2}", getFileListResult.ResultCode, getFileListResult.StatusCode, device.Name));
                     return result;
                 }

                 if (getFileListResult != null)
                 {
                     // Deletion is attempted only when some listed name contains
                     // "schedule_high.xml". FileNotFound from the delete is accepted, since the
                     // file may already be gone.
                     if (getFileListResult.FileList.Any(item => item.Name.Contains(@"schedule_high.xml")))
                     {
                         //delete schedule high
                         var deleteFileResult = this._service.DeleteFileAsync(device.IPAddress, device.Password, "schedule_high.xml").Result;
                         result = TransferStatusHelper.GetTransferStatus(deleteFileResult);
                         if (result != TransferStatus.Complete && result != TransferStatus.FileNotFound)
                         {
                             SystemLog.Error(String.Format("[{0}/{1}] Cannot delete {2}", deleteFileResult.ResultCode, deleteFileResult.StatusCode, "schedule_high.xml"));
                             return result;
                         }
                     }
                 }

                 //send
                 var sendFileResult = this._service.SendFileAsync(device.IPAddress, device.Password, schedulePath, "schedule_high.xml", token).Result;
                 // This send status becomes the method's result, unless the log step below returns
                 // a delete failure. A failed send is logged but does not stop the log step.
                 result = TransferStatusHelper.GetTransferStatus(sendFileResult);
                 if (result != TransferStatus.Complete)
                 {
                     SystemLog.Error(String.Format("[{0}/{1}] Cannot send {2}", sendFileResult.ResultCode, sendFileResult.StatusCode, "schedule_high.xml"));
                 }

                 // The log file is handled only when logPath is given; an empty or null path
                 // leaves the device's log untouched.
                 if (!string.IsNullOrEmpty(logPath))
                 {
                     if (getFileListResult != null)
                     {
                         if (getFileListResult.FileList.Any(item => item.Name.Contains(@"_high_log.xml")))
                         {
                             var deleteLogResult = this._service.DeleteFileAsync(device.IPAddress, device.Password, "_high_log.xml").Result;
                             var deleteLogStatus = TransferStatusHelper.GetTransferStatus(deleteLogResult);
                             // A failed log delete, including FileNotFound, returns that status
                             // and skips the log send.
                             if (deleteLogStatus != TransferStatus.Complete)
                             {
                                 SystemLog.Error(String.Format("[{0}/{1}] Cannot delete {2}", deleteLogResult.ResultCode, deleteLogResult.StatusCode, "_high_log.xml"));
                                 return deleteLogStatus;
                             }
                         }
                     }

                     var sendlogResult = this._service.SendFileAsync(device.IPAddress, device.Password, logPath, "_high_log.xml", token).Result;
                     // A failed log send is only logged; the result still reflects the schedule
                     // send.
                     if (TransferStatusHelper.GetTransferStatus(sendlogResult) != TransferStatus.Complete)
                     {
                         SystemLog.Error(String.Format("[{0}/{1}] Cannot send {2}", sendlogResult.ResultCode, sendlogResult.StatusCode, "_high_log.xml"));
                     }
                 }


                 return result;
             }).ContinueWith((sendTask) =>
             {
                 //end transfer
                 var endResult = this._service.EndTransferAsync(device.IPAddress, device.Password, token).Result;

                 if (sendTask.Result == TransferStatus.Complete)
                 {
                     var transferResult = TransferStatusHelper.GetTransferStatus(endResult);
                     if (transferResult != TransferStatus.Complete)
                     {
                         SystemLog.Error(String.Format("[{0}/{1}] Cannot End Transfer", endResult.ResultCode, endResult.StatusCode));
                     }
                     return transferResult;
                 }
                 else
                 {
                     return sendTask.Result;
                 }
             });
        }

        /// <summary>
        /// Downloads schedule_high.xml and _high_log.xml, whichever exist on the device, into a
        /// per-device subfolder of path. FileNotFound is returned only when neither file exists.
        /// Otherwise the response carries the last download status and a path for each file found,
        /// with null for a missing one.
        /// </summary>
        public Task<DownloadInterruptScheduleResponse> DownLoadInterruptFilesAsync(Device device, string path, CancellationToken token = default(CancellationToken))
        {
            return Task.Run<DownloadInterruptScheduleResponse>(() =>
            {
                //check file
                var getFileListResult = this._service.GetFileListAsync(device.IPAddress, device.Password, token: default(CancellationToken)).Result;

                //check result
                var result = TransferStatusHelper.GetTransferStatus(getFileListResult);
                if (result != TransferStatus.Complete)
                {
                    SystemLog.Error(String.Format("[{0}/{1}] Cannot get file list from {2}", getFileListResult.StatusCode, getFileListResult.ResultCode, device.Name));
                    return new DownloadInterruptScheduleResponse(result);
                }

                //null file list
                if (getFileListResult.FileList == null)
                {
                    SystemLog.Warning($"There are no files in device : {device.Name}");
                    return new DownloadInterruptScheduleResponse(TransferStatus.FileNotFound);
                }


                //check if folder is exist
                var folder = Path.Combine(path, device.MACAddress.Replace(":", ""));
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string interruptScheduleFilePath = null;

                // Matching is by substring, so a listed name that contains "schedule_high.xml"
                // triggers the download of that exact name.
                if (getFileListResult.FileList?.Any(item => item.Name.Contains(@"schedule_high.xml")) == true)
                {
                    interruptScheduleFilePath = Path.Combine(folder, @"schedule_high.xml");
                    var downloadResult = this._service.GetFileAsync(device.IPAddress, device.Password, "schedule_high.xml", interruptScheduleFilePath).Result;
                    result = TransferStatusHelper.GetTransferStatus(downloadResult);
                    if (result != TransferStatus.Complete)
                    {
                        SystemLog.Error(String.Format("[{0}/{1}] Cannot get file {2}  from {3}", downloadResult.StatusCode, downloadResult.ResultCode, "schedule_high.xml", device.Name));
                        return new DownloadInterruptScheduleResponse(result);
                    }
                }

                string interruptScheduleLogFilePath = null;
                if (getFileListResult.FileList?.Any(item => item.Name.Contains(@"_high_log.xml")) == true)
                {
                    interruptScheduleLogFilePath = Path.Combine(folder, @"_high_log.xml");
                    var downloadResult = this._service.GetFileAsync(device.IPAddress, device.Password, "_high_log.xml", interruptScheduleLogFilePath).Result;
                    result = TransferStatusHelper.GetTransferStatus(downloadResult);
                    if (result != TransferStatus.Complete)
                    {
                        SystemLog.Error(String.Format("[{0}/{1}] Cannot get file {2}  from {3}", downloadResult.StatusCode, downloadResult.ResultCode, "_high_log.xml", device.Name));
                        // A failed log download returns its status, even when the schedule file
                        // was already saved locally.
                        return new DownloadInterruptScheduleResponse(result);
                    }
                }
                // Both paths null means the device had neither file.
                if (interruptScheduleFilePath == null && interruptScheduleLogFilePath == null)
                {
                    SystemLog.Error("Interrupt Schedule is " + interruptScheduleFilePath + " / Log File Path is " + interruptScheduleLogFilePath);
                    return new DownloadInterruptScheduleResponse(TransferStatus.FileNotFound);
                }

                return new DownloadInterruptScheduleResponse(result, interruptScheduleFilePath, interruptScheduleLogFilePath);
            });
        }

        /// <summary>
        /// Same flow as DownLoadInterruptFilesAsync but limited to schedule_high.xml. The response
        /// always has a null log path, and a device without the file yields FileNotFound.
        /// </summary>
        public Task<DownloadInterruptScheduleResponse> DownLoadInterruptScheduleAsync(Device device, string path, CancellationToken token = default(CancellationToken))
        {
            return Task.Run<DownloadInterruptScheduleResponse>(() =>
            {

                //check file
                var getFileListResult = this._service.GetFileListAsync(device.IPAddress, device.Password, token: default(CancellationToken)).Result;

                //check result
                var result = TransferStatusHelper.GetTransferStatus(getFileListResult);
                if (result != TransferStatus.Complete)
                {
                    SystemLog.Error(String.Format("[{0}/{1}] Cannot get file list from {2}", getFileListResult.StatusCode, getFileListResult.ResultCode, device.Name));
                    return new DownloadInterruptScheduleResponse(result);
                }

                //null file list
                if (getFileListResult.FileList == null)
                {
                    SystemLog.Warning($"There are no files in device : {device.Name}");
                    return new DownloadInterruptScheduleResponse(TransferStatus.FileNotFound);
                }


                //check if folder is exist
                var folder = Path.Combine(path, device.MACAddress.Replace(":", ""));
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string interruptScheduleFilePath = null;

                if (getFileListResult.FileList?.Any(item => item.Name.Contains(@"schedule_high.xml")) == true)
                {
                    interruptScheduleFilePath = Path.Combine(folder, @"schedule_high.xml");
                    var downloadResult = this._service.GetFileAsync(device.IPAddress, device.Password, "schedule_high.xml", interruptScheduleFilePath).Result;
                    result = TransferStatusHelper.GetTransferStatus(downloadResult);
                    if (result != TransferStatus.Complete)
                    {
                        SystemLog.Error(String.Format("[{0}/{1}] Cannot get file {2}  from {3}", downloadResult.StatusCode, downloadResult.ResultCode, "schedule_high.xml", device.Name));
                        return new DownloadInterruptScheduleResponse(result);
                    }
                }


                if (interruptScheduleFilePath == null)
                {
                    SystemLog.Error("Cannot find schedule_high.xml");
                    return new DownloadInterruptScheduleResponse(TransferStatus.FileNotFound);
                }

                return new DownloadInterruptScheduleResponse(result, interruptScheduleFilePath, null);
            });
        }

        /// <summary>
        /// Same flow again, but fetches only _high_log.xml and returns it in the log slot with a
        /// null schedule path; a device without the file yields FileNotFound.
        /// </summary>
        public Task<DownloadInterruptScheduleResponse> DownloadPrimaryScheduleLogAsync(Device device, string path, CancellationToken token = default(CancellationToken))
        {
            return Task.Run<DownloadInterruptScheduleResponse>(() =>
            {
                //check file
                var getFileListResult = this._service.GetFileListAsync(device.IPAddress, device.Password, token: default(CancellationToken)).Result;

                //check result
                var result = TransferStatusHelper.GetTransferStatus(getFileListResult);
                if (result != TransferStatus.Complete)
                {
                    SystemLog.Error(String.Format("[{0}/{1}] Cannot get file list from {2}", getFileListResult.StatusCode, getFileListResult.ResultCode, device.Name));
                    return new DownloadInterruptScheduleResponse(result);
                }

                //null file list
                if (getFileListResult.FileList == null)
                {
                    SystemLog.Warning($"There are no files in device : {device.Name}");
                    return new DownloadInterruptScheduleResponse(TransferStatus.FileNotFound);
                }


                //check if folder is exist
                var folder = Path.Combine(path, device.MACAddress.Replace(":", ""));
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string scheduleLogFilePath = null;

                if (getFileListResult.FileList?.Any(item => item.Name.Contains(@"_high_log.xml")) == true)
                {
                    scheduleLogFilePath = Path.Combine(folder, @"_high_log.xml");
                    var downloadResult = this._service.GetFileAsync(device.IPAddress, device.Password, "_high_log.xml", scheduleLogFilePath).Result;
                    result = TransferStatusHelper.GetTransferStatus(downloadResult);
                    if (result != TransferStatus.Complete)
                    {
                        SystemLog.Error(String.Format("[{0}/{1}] Cannot get file {2}  from {3}", downloadResult.StatusCode, downloadResult.ResultCode, "_high_log.xml", device.Name));
                        return new DownloadInterruptScheduleResponse(result);
                    }
                }


                if (scheduleLogFilePath == null)
                {
                    SystemLog.Error("Cannot find _high_log.xml");
                    return new DownloadInterruptScheduleResponse(TransferStatus.FileNotFound);
                }

                return new DownloadInterruptScheduleResponse(result, null, scheduleLogFilePath);
            });
        }

        /// <summary>
        /// Initializes the device's storage inside a transfer session, after a root listing has
        /// confirmed the credentials and connection. A null file list returns Complete without
        /// initializing. The end-transfer call is made whatever the init result, and the init
        /// status is what is returned.
        /// </summary>
        public Task<TransferStatus> DeleteStorageAsync(Device device, CancellationToken token = default(CancellationToken))
        {
            return Task.Run<TransferStatus>(() =>
                {
                    var getFileListResult = _service.GetFileListAsync(device.IPAddress, device.Password, token: default(CancellationToken)).Result;

                    //check result
                    var result = TransferStatusHelper.GetTransferStatus(getFileListResult);
                    if (result != TransferStatus.Complete)
                    {
                        SystemLog.Error(String.Format("[{0}/{1}] Cannot get file list from {2}", getFileListResult.StatusCode, getFileListResult.ResultCode, device.Name));
                        return result;
                    }

                    if (getFileListResult.FileList == null)
                    {
                        return result;
                    }

                    //start transter
                    this._service.StartTransferAsync(device.IPAddress, device.Password).Wait();

                    var initResult = this._service.InitStorageAsync(device.IPAddress, device.Password, token: default(CancellationToken)).Result;

                    //check result
                    result = TransferStatusHelper.GetTransferStatus(initResult);
                    if (result != TransferStatus.Complete)
                    {
                        SystemLog.Error(String.Format("[{0}/{1}] Cannot delete files from {2}", initResult.StatusCode, initResult.ResultCode, device.Name));
                    }
                    // Ends the session whatever the init outcome, and its own result is not
                    // checked.
                    this._service.EndTransferAsync(device.IPAddress, device.Password).Wait();
                    return result;
                });
        }

        /// <summary>
        /// Requests device status without a password and reads the version under the General Status
        /// category and Firmware Version key. It returns an empty string when the reply is not OK,
        /// when either key is missing, or when the value is null.
        /// </summary>
        public Task<string> GetDevicVersionAsync(string ipAddress)
        {
            return Task.Run<string>(() =>
                {
                    string version = String.Empty;
                    var result = this._service.GetStatusAsync(ipAddress).Result;
                    if (result.ResultCode == SxftcResultCode.OK)
                    {
                        Dictionary<string, string> generalStatus = null;
                        if (result.StatusInfo.TryGetValue(GeneralStatusCategory, out generalStatus))
                        {
                            string value = null;
                            if (generalStatus.TryGetValue(VersionKey, out value) && value != null)
                            {
                                version = value;
                            }
                        }
                    }

                    return version;
                });
        }
    }
}

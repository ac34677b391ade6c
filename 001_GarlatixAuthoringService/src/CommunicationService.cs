/*
 * Hosts the service's request hub: two named pipe servers receive typed requests, and
 * OnReceiveRequest hands each one to the scheduler, project, user, control-log or system-log
 * manager and replies on the same pipe. Scheduler progress and volume results and NodeFinder
 * discoveries are forwarded as notifications through one EventNotificationClient. A single static
 * instance is created by Start, which also launches a background time push to the search
 * addresses; Dispose clears that instance so a later Start can build a new one. Search settings
 * live in a ServiceConfiguration that is read at construction and written back when a client
 * replaces it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using Garlatix.Renrenia;
using Garlatix.AuthoringService.Data;
using Garlatix.AuthoringService.Event;
using Garlatix.AuthoringService.Log;
using Garlatix.AuthoringService.Pipe;
using Garlatix.AuthoringService.Schedule;

namespace Garlatix.AuthoringService
{
    /// <summary>
    /// Owns the pipe servers, event client and node finder it creates, and subscribes to the shared
    /// manager singletons; only the objects it owns or subscribes to are released in Dispose.
    /// </summary>
    public class CommunicationService : IDisposable
    {
        /// <summary>
        /// File name under ServiceCore.ProgramDataPath that holds the stored ServiceConfiguration
        /// bytes.
        /// </summary>
        private const string ConfigFileName = "E64BCA80-0823-4F70-BD9B-6AEA3DFE9CB3.dat";
        
        /// <summary>
        /// The single live service; non-null from a successful Start until Dispose.
        /// </summary>
        private static CommunicationService _instance = null;
        private List<PipeServer> _servers = null;
        private EventNotificationClient _client = null;
        private NodeFinder _finder = null;
        private ScheduleManager _scheduler = null;
        private Data.UserManager _userManager = null;
        private ProjectManager _projectManager = null;
        private ServiceConfiguration _config = null;
        private ControlLogManager _controlManager = null;

        /// <summary>
        /// Private so that instances come only from Start.
        /// </summary>
        private CommunicationService()
        {
            // pipe servers
            _servers = new List<PipeServer>()
            {
                new PipeServer("Common"),
                new PipeServer("Log")
            };
            // _config is loaded before any request handler is attached, and LoadConfiguration
            // leaves it non-null, so handlers that read it (GetConfiguration, FindNodes,
            // GetSearchAddresses) do not meet a missing configuration.
            LoadConfiguration();
            _servers.ForEach((server) =>
            {
                server.RequestReceived += OnReceiveRequest;
            });

            // event client
            _client = new EventNotificationClient();

            // node finder
            _finder = new NodeFinder();
            _finder.NodeFound += OnNodeFound;

            // schedule manager
            _scheduler = ScheduleManager.GetScheduleManager();
            _scheduler.DeviceProgressChanged += OnScheduleUpdated;
            _scheduler.DeviceVolumeChecked += OnVolumeChecked;

            // These managers come from their own static getters and are used as shared objects
            // rather than created here.
            _userManager = Data.UserManager.GetUserManager();
            _projectManager = ProjectManager.GetProjectManager();
            _controlManager = ControlLogManager.GetControlLogManager();


        }

        /// <summary>
        /// Detaches every handler before disposing its source, so no scheduler, pipe or finder
        /// event reaches a half-torn-down service.
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine($"{DateTime.Now} CommunicationService Dispose Start");
            // Cleared first, so a Start call made after this point creates a fresh service instead
            // of returning this disposed one.
            _instance = null;
            if(_scheduler != null)
            {
                _scheduler.DeviceProgressChanged -= OnScheduleUpdated;
                _scheduler.DeviceVolumeChecked -= OnVolumeChecked;
                _scheduler.Dispose();
                _scheduler = null;
                Console.WriteLine($"{DateTime.Now} Scheduler Disposed");
            }

            // Each server is unsubscribed and disposed in turn; the list is then emptied, so a
            // repeated Dispose finds no servers.
            _servers.ForEach((server) =>
            {
                server.RequestReceived -= OnReceiveRequest;
                server.Dispose();
                Console.WriteLine($"{DateTime.Now} Pipe Server[{server.Name}] Disposed");
            });
            _servers.Clear();
            Console.WriteLine($"{DateTime.Now} Pipe Servers Disposed");

            _client?.Dispose();
            _client = null;
            Console.WriteLine($"{DateTime.Now} Event Client Disposed");

            if (_finder != null)
            {
                _finder.NodeFound -= OnNodeFound;
                _finder.Dispose();
                _finder = null;
            }

            Console.WriteLine($"{DateTime.Now} CommunicationService Dispose Finish");
        }

        /// <summary>
        /// Returns the existing instance on a repeated call, a new one on the first call, or null
        /// if construction threw, in which case _instance stays null and a later call retries.
        /// </summary>
        public static CommunicationService Start()
        {
            if(_instance == null)
            {
                try
                {
                    // _instance is assigned only if the constructor completes, because an
                    // exception skips the assignment.
                    _instance = new CommunicationService();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                    return null;
                }
                SystemLogManager.WriteDebug("Start Time Providing");

                var service = new TimeService();
                // Not awaited: Start returns at once while the time push runs in the background,
                // and the continuation runs whether the task finished normally or faulted.
                service.ProvideTimeAsync(_instance.GetSearchAddresses()).ContinueWith((task) =>
                {
                    SystemLogManager.WriteDebug("End Time Providing");
                });
            }
            else
            {
                SystemLogManager.WriteWarning("Call Start Duplicated!");
            }
            return _instance;
        }

        /// <summary>
        /// Reads the whole configuration file, decrypts it and deserializes it from XML; a missing
        /// file or a null result falls back to a default configuration.
        /// </summary>
        private void LoadConfiguration()
        {
            string configPath = Path.Combine(ServiceCore.ProgramDataPath, ConfigFileName);
            if(File.Exists(configPath))
            {
                using (var sr = new FileStream(configPath, FileMode.Open))
                {
                    var data = new byte[sr.Length];
                    int readSize = 0;
                    // Stream.Read may return fewer bytes than requested, so the read repeats until
                    // the buffer is full.
                    while(readSize < data.Length)
                    {
                        int n = sr.Read(data, readSize, data.Length - readSize);
                        // Zero means end of stream; breaking stops an endless loop if the file
                        // turns out shorter than its reported length.
                        if(n == 0)
                        {
                            break;
                        }
                        readSize += n;
                    }
                    _config = XmlHelper.Deserialize<ServiceConfiguration>(ByteArrayObfuscationHelper.Decrypt(data));
                }
            }
            // Default when nothing usable was loaded: broadcast search on, specific addresses off
            // with an empty list.
            if(_config == null)
            {
                _config = new ServiceConfiguration()
                {
                    UseBroadCastAddress = true,
                };
            }
            
        }

        /// <summary>
        /// Writes nothing when serialization reports failure; FileMode.Create replaces any earlier
        /// file, so the file holds only the latest configuration.
        /// </summary>
        private void SaveConfiguration()
        {
            if(XmlHelper.Serialize(_config, out byte[] data))
            {
                string configPath = Path.Combine(ServiceCore.ProgramDataPath, ConfigFileName);
                var encryptedData = ByteArrayObfuscationHelper.Encrypt(data);
                using (var sr = new FileStream(configPath, FileMode.Create))
                {
                    sr.Write(encryptedData, 0, encryptedData.Length);
                    sr.Flush();
                }
            }
        }

        /// <summary>
        /// Runs on every finder result, including searches started by FindNodesRequest, and
        /// forwards the node to event clients.
        /// </summary>
        private void OnNodeFound(NodeInfo node)
        {
            SystemLogManager.WriteDebug("Finder Found Node {0} from {1}", node.EthernetAddress, node.IpAddress);
            _client.SendEvent(new NodeFoundNotification(node));
        }

        /// <summary>
        /// Relays each scheduler progress change as a transfer notification with the same fields.
        /// </summary>
        private void OnScheduleUpdated(object sender, DeviceProgressChangedEventArg arg)
        {

            _client.SendEvent(new TransferEventNotification(arg.EthernetAddress, arg.Progress, arg.Status, arg.DateTime, arg.SendType));
        }

        private void OnVolumeChecked(object sender, DeviceVolumeCheckedEventArg arg)
        {
            _client.SendEvent(new CheckVolumeResultNotification(arg.EthernetAddress, arg.SendSize, arg.DeleteSize, arg.UseableSize, arg.TotalSize, arg.Status));
        }

        /// <summary>
        /// Maps the pipe-level file type onto the project manager's type; any value not listed
        /// becomes Unknown rather than throwing.
        /// </summary>
        private Data.ProjectType ConvertType(ProjectFileType fileType)
        {
            switch (fileType)
            {
                case ProjectFileType.Sources:
                    return Data.ProjectType.Sources;
                case ProjectFileType.Programs:
                    return Data.ProjectType.Programs;
                case ProjectFileType.Schedules:
                    return Data.ProjectType.Schedules;
                case ProjectFileType.Devices:
                    return Data.ProjectType.Devices;
                case ProjectFileType.Selectors:
                    return Data.ProjectType.Selectors;
                default:
                    return Data.ProjectType.Unknown;
            }
        }

        /// <summary>
        /// Each handled request is answered on the server that raised it; requests are matched by
        /// their runtime type.
        /// </summary>
        private void OnReceiveRequest(object sender, PipeRequest request)
        {
            // Without a PipeServer sender there is nowhere to send a response, so the request is
            // dropped.
            if (!(sender is PipeServer server))
            {
                return;
            }

            SystemLogManager.WriteDebug($"OnReceiveRequest {request.GetType()}");

            try
            {
                var v = request;
                if (v == null)
                {
                    return;
                }

                // Request types not listed get no response at all; an exception is logged and
                // answered Failed.
                switch (v)
                {
                    case WriteLogRequest rq:
                    {
                        // If no system log manager exists the null-conditional chain yields null,
                        // which ?? turns into a false response.
                        bool r = SystemLogManager.GetSystemLogManager()?.WriteLogMessage(rq.Log) ?? false;
                        server.Response(rq.CreateResponse(r));
                        break;
                    }
                    case FindNodesRequest rq:
                        {
                            // An empty or null address list means search the configured addresses.
                            bool r = FindNodes(rq.AddressList);
                            server.Response(rq.CreateResponse(r));
                            break;
                        }
                    case SendFilesRequest rq:
                    {
                        // The response carries whatever AddJob returns for the given file and send
                        // type.
                        server.Response(rq.CreateResponse(_scheduler.AddJob(rq.FilePath, rq.SendType)));
                        break;
                    }
                    case LoadProjectRequest rq:
                    {
                        // The loaded result is passed back as-is; an unknown file type still
                        // reaches the project manager as Unknown.
                        var res = _projectManager.LoadFile(ConvertType(rq.FileType));
                        server.Response(rq.CreateResponse(res));
                        break;
                    }
                    case SaveProjectRequest rq:
                    {
                        bool r = _projectManager.SaveFile(ConvertType(rq.FileType), rq.ProjectData);
                        server.Response(rq.CreateResponse(r));
                        break;
                    }
                    case BackupProjectRequest rq:
                    {
                        bool r = _projectManager.BackupProject();
                        server.Response(rq.CreateResponse(r));
                        break;
                    }
                    case RestoreProjectRequest rq:
                    {
                        bool r = _projectManager.RestoreProject();
                        server.Response(rq.CreateResponse(r));
                        break;
                    }
                    case GetConfigurationRequest rq:
                    {
                        // The serializer's success flag is ignored, so whatever ends up in res is
                        // sent back.
                        XmlHelper.Serialize(_config, out byte[] res);
                        server.Response(rq.CreateResponse(res));
                        break;
                    }
                    case SetConfigurationRequest rq:
                    {
                        // Invalid data leaves the current configuration unchanged and is answered
                        // false; valid data replaces it in memory.
                        var config = XmlHelper.Deserialize<ServiceConfiguration>(rq.ConfigurationData);
                        if(config != null)
                        {
                            _config = config;
                        }
                        server.Response(rq.CreateResponse(config != null));
                        if(config == null)
                        {
                            break;
                        }
                        // The client is answered before the new configuration is written to disk,
                        // and only a configuration that was accepted is saved.
                        SaveConfiguration();
                        break;
                    }
                    case GetDeviceStatusRequest rq:
                    {
                        // An unknown device yields a null status, which is answered with null data
                        // rather than an empty XML document.
                        var status = _scheduler.GetDeviceStatus(rq.EthernetAddress);
                        byte[] data = null;
                        if (status != null)
                        {
                            XmlHelper.Serialize(status, out data);
                        }
                        server.Response(rq.CreateResponse(data));
                        break;
                    }
                    case GetUserListRequest rq:
                    {
                        var res = _userManager.LoadFile();
                        server.Response(rq.CreateResponse(res));
                        break;
                    }
                    case SaveUserListRequest rq:
                    {
                        bool r = _userManager.SaveFile(rq.UserListData);
                        server.Response(rq.CreateResponse(r));
                        break;
                    }
                    case WriteControlLogRequest rq:
                    {
                        bool r = _controlManager.WriteLog(rq.UpdateTime, rq.LogData);
                        server.Response(rq.CreateResponse(r));
                        break;
                    }
                    case BeginReadControlLogRequest rq:
                    {
                        // Starts a read session: the out key is returned to the client, and
                        // EndReadControlLogRequest later closes the memory-mapped file, so clients
                        // are expected to send Begin and then End.
                        _controlManager.ReadLog(out string key);
                        server.Response(rq.CreateResponse(key));
                        break;
                    }
                    case EndReadControlLogRequest rq:
                    {
                        // Always answered true, whether or not a read session was open.
                        _controlManager.CloseMemoryMappedFile();
                        server.Response(rq.CreateResponse(true));
                        break;
                    }
                    case LoadProgramContentRequest rq:
                    {
                        // This request type is recognised but always answered false.
                        server.Response(rq.CreateResponse(false));
                        break;
                    }
                    case GetReservedListRequest rq:
                    {
                        var res = _scheduler.LoadReservedList();
                        server.Response(rq.CreateResponse(res));
                        break;
                    }
                    case CancelReserveRequest rq:
                    {
                        server.Response(rq.CreateResponse(_scheduler.CancelJob(rq.ReservedPath)));
                        break;
                    }
                    case CheckVolumeBeforeSendRequest rq:
                    {
                        bool r = _scheduler.AddCheckVolumeJob(rq.FilePath);
                        server.Response(rq.CreateResponse(r));
                        break;
                    }
                    case TryGetLockRequest rq:
                    {
                        // The client asks for a lock of the given lifetime on one device; the
                        // scheduler's answer decides whether it was granted.
                        bool r = _scheduler.TryGetLock(rq.LifeTime, rq.EthernetAddress);
                        server.Response(rq.CreateResponse(r));
                        break;
                    }
                    case ReleaseLockRequest rq:
                    {
                        // Releasing always reports success to the client.
                        _scheduler.ReleaseLock(rq.EthernetAddress);
                        server.Response(rq.CreateResponse(true));
                        break;
                    }
                    case PollingRequest rq:
                    {
                        // Clients poll this to learn whether the scheduler is currently running a
                        // job.
                        server.Response(rq.CreateResponse(_scheduler.IsJobRunning));
                        break;
                    }
                    case UpdateDeviceStatusRequest rq:
                    {
                        server.Response(rq.CreateResponse(_scheduler.UpdateDeviceStatus(rq.DeviceStatusData)));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and answered with a generic false response built from the
                // original request.
                SystemLogManager.WriteError(ex.Message);
                SystemLogManager.WriteDebug(ex.StackTrace);
                server.Response(request.CreateResponse(false));
            }

            SystemLogManager.WriteDebug($"OnReceiveRequest {request.GetType()} End");
        }

        /// <summary>
        /// Builds the list of addresses to probe: broadcast addresses first when enabled, then the
        /// configured specific addresses. Returns null when broadcast is enabled but none are
        /// found, which callers treat as no network; with both flags off it returns an empty list.
        /// </summary>
        private List<string> GetSearchAddresses()
        {
            var ret = new List<string>();
            if (_config.UseBroadCastAddress)
            {
                var addresses = IPAddressHelper.GetBroadcastAddressList();
                // Returning null here also drops any specific addresses, so "no network" overrides
                // the configured list.
                if (addresses == null || addresses.Count == 0)
                {
                    return null;
                }
                ret.AddRange(addresses);
            }
            if(_config.UseSpecificAddress)
            {
                ret.AddRange(_config.SpecificAddressList);
            }
            return ret;
        }

        /// <summary>
        /// Probes each address in turn and returns false as soon as one FindNode call fails; probes
        /// already sent are not undone. Found nodes arrive later through OnNodeFound.
        /// </summary>
        private bool FindNodes(IEnumerable<uint> addressList)
        {
            List<string> addresses = null;
            if(addressList == null || addressList.Count() == 0)
            {
                addresses = GetSearchAddresses();
                if (addresses == null)
                {
                    SystemLogManager.WriteDebug($"FindNodes fail (No Network)");
                    return false;
                }
            }
            else
            {
                addresses = addressList.Select((address) => { return new IPAddress(address).ToString(); }).ToList();
            }
            
            foreach(var ip in addresses)
            {
                SystemLogManager.WriteDebug($"FindNodes to {ip}");
                if (!_finder.FindNode(ip))
                {
                    return false;
                }
            }
            return true;
        }
    }

}

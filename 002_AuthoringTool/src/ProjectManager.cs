using AuthoringTool.Service;
using Garlatix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AuthoringTool
{
    /// <summary>
    /// The open project: its five managers, loaded from and saved to the service (one project file
    /// each, see ProjectFileType). Until a project is loaded the managers are empty.
    /// </summary>
    public class ProjectManager
    {
        public enum LoadResult
        {
            /// <summary>The service held no project: a new, empty one was created and saved.</summary>
            NeedToInitialize,
            Loaded,
            /// <summary>Some project files are missing or do not read: nothing was changed.</summary>
            LoadFail,
            CommunicationError,
        }

        public static ProjectManager Instance { get; private set; } = new ProjectManager();

        public DeviceManager DeviceManager { get; private set; } = DeviceManager.Create();
        public ProgramManager ProgramManager { get; private set; } = ProgramManager.Create();
        public ScheduleManager ScheduleManager { get; private set; } = ScheduleManager.Create();
        public SelectorSettingManager SelectorSettingManager { get; private set; } = SelectorSettingManager.Create();
        public SourceFileManager SourceFileManager { get; private set; } = SourceFileManager.Create();

        public static DeviceManager GetDeviceManager() => Instance.DeviceManager;
        public static ProgramManager GetProgramManager() => Instance.ProgramManager;
        public static ScheduleManager GetScheduleManager() => Instance.ScheduleManager;
        public static SelectorSettingManager GetSelectorSettingManager() => Instance.SelectorSettingManager;
        public static SourceFileManager GetSourceFileManager() => Instance.SourceFileManager;

        private static readonly ProjectFileType[] FileTypes =
        {
            ProjectFileType.Source, ProjectFileType.ProgramsXml, ProjectFileType.Schedules, ProjectFileType.Devices, ProjectFileType.SelectorSettings,
        };

        /// <summary>
        /// Loads the project from the service (load), or starts a new, empty one and saves it
        /// (!load). A loaded project is then backed up by the service, so RestoreAsync returns to
        /// the last project that loaded.
        /// </summary>
        public static Task<LoadResult> InitializeAsync(bool load)
        {
            return Task.Run(() =>
            {
                if (!load)
                {
                    return InitializeNew();
                }

                var mediator = ServiceMediator.Mediator;
                var data = new Dictionary<ProjectFileType, byte[]>();
                foreach (var type in FileTypes)
                {
                    using (var got = new ManualResetEventSlim())
                    {
                        var result = mediator.LoadProjectAsync(type, (fileType, bytes) => { lock (data) { data[fileType] = bytes; } got.Set(); }).Result;
                        if (result == ServiceMediator.PipeResultCode.CommunicationError || result == ServiceMediator.PipeResultCode.ReadError)
                        {
                            return LoadResult.CommunicationError;
                        }
                        // The reply's data reaches the callback on another task.
                        if (result == ServiceMediator.PipeResultCode.Success && !got.Wait(TimeSpan.FromSeconds(10)))
                        {
                            return LoadResult.LoadFail;
                        }
                    }
                }

                if (data.Count == 0)
                {
                    return InitializeNew();
                }
                if (data.Count < FileTypes.Length)
                {
                    SystemLog.Error($"Project files missing : {string.Join(", ", FileTypes.Except(data.Keys))}");
                    return LoadResult.LoadFail;
                }

                var project = new ProjectManager
                {
                    SourceFileManager = SourceFileManager.Create(data[ProjectFileType.Source]),
                    ProgramManager = ProgramManager.Create(data[ProjectFileType.ProgramsXml]),
                    ScheduleManager = ScheduleManager.Create(data[ProjectFileType.Schedules]),
                    DeviceManager = DeviceManager.Create(data[ProjectFileType.Devices]),
                    SelectorSettingManager = SelectorSettingManager.Create(data[ProjectFileType.SelectorSettings]),
                };
                if (!project.IsComplete())
                {
                    return LoadResult.LoadFail;
                }
                Instance = project;

                if (mediator.BackupProjectAsync().Result != ServiceMediator.PipeResultCode.Success)
                {
                    SystemLog.Warning("Project backup failed");
                }
                return LoadResult.Loaded;
            });
        }

        /// <summary>
        /// Has the service put back its backup of the project; InitializeAsync loads it then.
        /// </summary>
        public static Task<bool> RestoreAsync()
        {
            return ServiceMediator.Mediator.RestoreProjectAsync().ContinueWith(task => task.Result == ServiceMediator.PipeResultCode.Success);
        }

        /// <summary>
        /// Imports an exported project (ProjectExportDefine) into the service: the project files,
        /// the users and the service configuration. The contents were copied to dst beforehand,
        /// one folder per source file, so the source files are pointed there.
        /// </summary>
        public static Task<bool> ImportAsync(string projectSrc, string dst)
        {
            return Task.Run(() =>
            {
                try
                {
                    var project = new ProjectManager
                    {
                        SourceFileManager = SourceFileManager.ImportAsync(Path.Combine(projectSrc, ProjectExportDefine.SourceFileXmlName)).Result,
                        ProgramManager = ProgramManager.ImportAsync(Path.Combine(projectSrc, ProjectExportDefine.ProgramXmlName)).Result,
                        ScheduleManager = ScheduleManager.ImportAsync(Path.Combine(projectSrc, ProjectExportDefine.ScheduleXmlName)).Result,
                        DeviceManager = DeviceManager.ImportAsync(Path.Combine(projectSrc, ProjectExportDefine.DeviceXmlName)).Result,
                        SelectorSettingManager = SelectorSettingManager.ImportAsync(Path.Combine(projectSrc, ProjectExportDefine.SelectorSettingXmlName)).Result,
                    };
                    var config = XmlHelper.Deserialize<ServiceConfiguration>(Path.Combine(projectSrc, ProjectExportDefine.SettingsXmlName));
                    if (!project.IsComplete() || config == null)
                    {
                        return false;
                    }

                    foreach (var source in project.SourceFileManager.GetAllFiles())
                    {
                        MoveToContents(source, dst);
                    }

                    return project.SaveAll()
                        && UserManager.ImportAsync(Path.Combine(projectSrc, ProjectExportDefine.UsersXmlName)).Result
                        && UserManager.GetUserManager().Save()
                        && ServiceMediator.Mediator.SetConfigurationAsync(config).Result == ServiceMediator.PipeResultCode.Success;
                }
                catch (Exception e)
                {
                    SystemLog.Error($"Import project : {e.Message}");
                    return false;
                }
            });
        }

        /// <summary>
        /// Exports the open project into folder as ProjectExportDefine lays it out, for ImportAsync:
        /// the project files, the users (usersData, as the service keeps them) and the service
        /// configuration, then each source file into contents\Guid (a web content: its root folder;
        /// a split content: its split files beside it; a file missing on this PC is left out).
        /// progress gets the name of each step; a cancel stops between the contents.
        /// </summary>
        public static Task<bool> ExportAsync(string folder, byte[] usersData, ServiceConfiguration config, Action<string> progress, CancellationToken token)
        {
            return Task.Run(() =>
            {
                try
                {
                    var project = Instance;
                    var projectDir = Path.Combine(folder, ProjectExportDefine.ProjectDir);
                    var contentsDir = Path.Combine(folder, ProjectExportDefine.ContentsDir);
                    Directory.CreateDirectory(projectDir);
                    Directory.CreateDirectory(contentsDir);

                    progress?.Invoke(Properties.Resources.ImportProjectText);
                    File.WriteAllBytes(Path.Combine(projectDir, ProjectExportDefine.SourceFileXmlName), project.SourceFileManager.GetSourceFilesEncData());
                    File.WriteAllBytes(Path.Combine(projectDir, ProjectExportDefine.ProgramXmlName), project.ProgramManager.GetProgramEncData());
                    File.WriteAllBytes(Path.Combine(projectDir, ProjectExportDefine.ScheduleXmlName), project.ScheduleManager.GetSchedulesEncData());
                    File.WriteAllBytes(Path.Combine(projectDir, ProjectExportDefine.DeviceXmlName), project.DeviceManager.GetDevicesEncData());
                    File.WriteAllBytes(Path.Combine(projectDir, ProjectExportDefine.SelectorSettingXmlName), project.SelectorSettingManager.GetSelectorSettingsEncData());
                    File.WriteAllBytes(Path.Combine(projectDir, ProjectExportDefine.UsersXmlName), usersData);
                    if (!XmlHelper.Serialize(config, Path.Combine(projectDir, ProjectExportDefine.SettingsXmlName)))
                    {
                        return false;
                    }

                    foreach (var source in project.SourceFileManager.GetAllFiles().Where(source => source.ContentType != ContentType.Url))
                    {
                        if (token.IsCancellationRequested)
                        {
                            return false;
                        }
                        progress?.Invoke(source.Name);
                        var dst = Path.Combine(contentsDir, source.Guid);
                        if (!string.IsNullOrEmpty(source.RootDir))
                        {
                            if (Directory.Exists(source.RootDir))
                            {
                                Utilities.DirectoryCopy(source.RootDir, dst);
                            }
                            continue;
                        }
                        Directory.CreateDirectory(dst);
                        var files = new[] { source.FilePath }.Concat(source.CroppedInfo?.FileList.Select(file => file.FilePath) ?? Enumerable.Empty<string>());
                        foreach (var file in files.Where(File.Exists))
                        {
                            File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    SystemLog.Error($"Export project : {e.Message}");
                    return false;
                }
            });
        }

        /// <summary>
        /// Points a source file into its folder dst\Guid: a file by its name, a web content by
        /// its path under its root folder, a split content's files beside it.
        /// </summary>
        internal static void MoveToContents(SourceFile source, string dst)
        {
            if (source.ContentType == ContentType.Url)
            {
                return;
            }
            var folder = Path.Combine(dst, source.Guid);
            if (!string.IsNullOrEmpty(source.RootDir))
            {
                var relative = source.FilePath.Substring(source.RootDir.Length).TrimStart('\\', '/');
                source.RootDir = folder;
                source.FilePath = Path.Combine(folder, relative);
                return;
            }
            source.FilePath = Path.Combine(folder, Path.GetFileName(source.FilePath));
            source.CroppedInfo?.FileList.ForEach(file => file.FilePath = Path.Combine(folder, Path.GetFileName(file.FilePath)));
        }

        private static LoadResult InitializeNew()
        {
            var project = new ProjectManager();
            if (!project.SaveAll())
            {
                return LoadResult.CommunicationError;
            }
            Instance = project;
            return LoadResult.NeedToInitialize;
        }

        private bool IsComplete()
        {
            return SourceFileManager != null && ProgramManager != null && ScheduleManager != null && DeviceManager != null && SelectorSettingManager != null;
        }

        private bool SaveAll()
        {
            return SourceFileManager.SaveAsync().Result == true
                && ProgramManager.SaveAsync().Result == true
                && ScheduleManager.SaveAsync().Result == true
                && DeviceManager.SaveAsync().Result == true
                && SelectorSettingManager.SaveAsync().Result == true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AuthoringTool.ExternalProgram;

namespace AuthoringTool
{
    /// <summary>
    /// Runs the split jobs one after another through the external cropper program (installed
    /// beside the tool, started by path). The cropper writes "{monitor index}_{ConvertVideoName}"
    /// (or ConvertPictureName) beside the source copy in the job's output folder and reports its
    /// progress through the cropper events; a job whose files are all there when the cropper exits
    /// is registered as a split content with the source file manager.
    /// </summary>
    public class CropJobManager
    {
        /// <summary>The name stem of the split files of a video ("0_" + this for monitor 0).</summary>
        public const string ConvertVideoName = "crop.mp4";

        /// <summary>The name stem of the split files of a picture.</summary>
        public const string ConvertPictureName = "crop.png";

        /// <summary>The cropper program's file name, in the tool's folder.</summary>
        public const string CropperFileName = "Cropper.exe";

        public static CropJobManager Instance { get; } = new CropJobManager();

        public event EventHandler<ConvertProcessProgressEvent> ProgressEvent;

        public event EventHandler<ConvertProcessCompleteEvent> CompleteEvent;

        private readonly List<CropJob> _queue = new List<CropJob>();
        private readonly CropperEventReceiver _receiver = new CropperEventReceiver();
        private bool _isReceiving;
        private long _nextId = 1;
        private CropJob _current;
        private Process _process;

        public bool IsProcessing
        {
            get { lock (_queue) { return _current != null || _queue.Any(job => job.Status == CropJobStatus.Waiting); } }
        }

        private CropJobManager()
        {
            _receiver.EventReceived += OnCropperEvent;
        }

        public IEnumerable<CropJob> GetQueue()
        {
            lock (_queue) { return _queue.ToList(); }
        }

        /// <summary>
        /// Queues a job and starts it when the cropper is free. False when the cropper program or
        /// its event channel cannot be had.
        /// </summary>
        public bool AddQueue(CropJob job)
        {
            if (!File.Exists(GetCropperPath()))
            {
                SystemLog.Error($"Cropper not found : {GetCropperPath()}");
                return false;
            }
            lock (_queue)
            {
                if (!_isReceiving)
                {
                    try
                    {
                        _isReceiving = _receiver.Start();
                    }
                    catch (Exception e)
                    {
                        SystemLog.Error($"Cropper event receiver : {e.Message}");
                        return false;
                    }
                }
                job.Id = _nextId++;
                job.Status = CropJobStatus.Waiting;
                job.Progress = 0;
                var outputDirectory = Path.Combine(SettingsManager.Instance.OptionSettings.SplitOutputPath, $"{DateTime.Now:yyyyMMddHHmmss}_{job.Id}");
                job.SourcePath = Path.Combine(outputDirectory, job.SourceFileName);
                _queue.Add(job);
            }
            StartNext();
            return true;
        }

        /// <summary>
        /// Takes a job off the list; a running job's cropper is stopped first.
        /// </summary>
        public bool RemoveQueue(CropJob job)
        {
            lock (_queue)
            {
                if (!_queue.Remove(job))
                {
                    return false;
                }
                if (_current == job)
                {
                    KillCurrent();
                }
            }
            StartNext();
            return true;
        }

        /// <summary>
        /// Stops the running cropper and drops every job that has not finished.
        /// </summary>
        public void StopAll()
        {
            lock (_queue)
            {
                KillCurrent();
                _queue.RemoveAll(job => job.Status == CropJobStatus.Waiting || job.Status == CropJobStatus.Processing);
            }
            _receiver.Stop();
            _isReceiving = false;
        }

        private static string GetCropperPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CropperFileName);
        }

        private void KillCurrent()
        {
            var process = _process;
            _process = null;
            _current = null;
            if (process == null)
            {
                return;
            }
            process.Exited -= OnProcessExited;
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Exception e)
            {
                SystemLog.Warning($"Cropper stop : {e.Message}");
            }
            process.Dispose();
        }

        private void StartNext()
        {
            CropJob job;
            lock (_queue)
            {
                if (_current != null)
                {
                    return;
                }
                job = _queue.FirstOrDefault(item => item.Status == CropJobStatus.Waiting);
                if (job == null)
                {
                    return;
                }
                _current = job;
                job.Status = CropJobStatus.Processing;
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(job.SourcePath));
                File.Copy(job.FilePath, job.SourcePath, true);

                var monitor = Define.GetResolution(job.ResolutionKey);
                var width = job.Direction == LayoutDirection.Horizontal ? monitor.Width : monitor.Height;
                var height = job.Direction == LayoutDirection.Horizontal ? monitor.Height : monitor.Width;
                var outputName = job.ContentType == ContentType.Video ? ConvertVideoName : ConvertPictureName;
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo(GetCropperPath(),
                        $"\"{job.SourcePath}\" \"{Path.GetDirectoryName(job.SourcePath)}\" {job.Row} {job.Column} {width} {height} \"{outputName}\"")
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    },
                    EnableRaisingEvents = true,
                };
                process.Exited += OnProcessExited;
                lock (_queue) { _process = process; }
                process.Start();
            }
            catch (Exception e)
            {
                SystemLog.Error($"Cropper start : {e.Message}");
                Finish(job, false);
            }
        }

        private void OnProcessExited(object sender, EventArgs e)
        {
            var process = (Process)sender;
            CropJob job;
            lock (_queue)
            {
                if (_process != process)
                {
                    return;
                }
                job = _current;
            }
            var succeeded = process.ExitCode == 0;
            process.Dispose();
            Finish(job, succeeded);
        }

        /// <summary>
        /// Registers a finished job's split files as a source (saved to the project) and starts
        /// the next job.
        /// </summary>
        private void Finish(CropJob job, bool succeeded)
        {
            if (succeeded)
            {
                var sourceManager = ProjectManager.GetSourceFileManager();
                succeeded = sourceManager.AddSourceFile(job) == AddSourceStatus.None
                    && sourceManager.SaveAsync().Result == true;
            }
            lock (_queue)
            {
                job.Status = succeeded ? CropJobStatus.Complete : CropJobStatus.Failed;
                if (succeeded)
                {
                    job.Progress = 100;
                }
                _process = null;
                _current = null;
            }
            CompleteEvent?.Invoke(this, new ConvertProcessCompleteEvent(job.Id, job.Status));
            StartNext();
        }

        private void OnCropperEvent(object sender, CropperEventData data)
        {
            if (!(data is ProgressData progress))
            {
                return;
            }
            CropJob job;
            lock (_queue)
            {
                job = _current;
                if (job == null || string.Compare(Path.GetFileName(job.SourcePath), Path.GetFileName(progress.FileName), true) != 0)
                {
                    return;
                }
                job.Progress = progress.Progress;
            }
            ProgressEvent?.Invoke(this, new ConvertProcessProgressEvent(job.Id, progress.Progress));
        }
    }
}

/*
 * Queues schedule jobs and runs them one at a time on a background task, and keeps reservations,
 * finished-job results and per-device status in an XML state file. The singleton constructor loads
 * the saved state, re-reserves the saved timed jobs and then starts JobTask, which blocks on an
 * AutoResetEvent that AddInJobQueue, AddCheckVolumeJob and Dispose signal. Timed jobs wait in a
 * lock-guarded reserved list. A 10-second timer moves due jobs into the queue and stops once the
 * list is empty. Reservations, cancellations, timer fires and job progress events update a device
 * status map keyed by Ethernet address, which SaveJobList writes out. Dispose cancels the task,
 * waits for it to end and then saves the state.
 */
namespace Garlatix.AuthoringService.Schedule
{
    using Log;
    using Garlatix.Renrenia;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// スケジュールジョブを管理するクラスです。
    /// 
    /// スケジュールをキューイングし、順番に実行します。
    /// 終了時は予約されているスケジュールを保存します。
    /// </summary>
    public class ScheduleManager : IDisposable
    {
        /// <summary>スケジュール情報の保存ファイル名</summary>
        private const string ScheduleStateFile = "state.xml";

        /// <summary>予約リスト更新時の間隔(ms)</summary>
        private const double ObservalInterval = 10000;

        #region private フィールド

        /// <summary>シングルトン化したインスタンスです。</summary>
        private static ScheduleManager _instance;

        /// <summary>予約時刻の監視タイマー</summary>
        private System.Timers.Timer _observerTimer;

        /// <summary>予約リスト</summary>
        private List<ScheduleJob> _reservedJobs;

        /// <summary>予約リストのロックオブジェクト</summary>
        private object _reservedListLock;

        /// <summary>ジョブタスクのキャンセルトークン</summary>
        private CancellationTokenSource _tokenSource;

        /// <summary>ジョブタスクが実行中か</summary>
        private bool _taskRunning;

        /// <summary> Device IPの更新のためのSxftcService </summary>
        private SxftcService _service;

        /// <summary> ジョブ実行中か</summary>
        private bool _isJobRunning;

        /// <summary> ジョブリストの情報 </summary>
        private JobListXml _jobListInfo;

        /// <summary> 実行待ちジョブのキュー </summary>
        private SynchronizedCollection<IScheduleJob> _jobQueue;

        /// <summary> ジョブ開始通知イベント </summary>
        private AutoResetEvent _notifyEvent;
        #endregion

        #region public イベント

        /// <summary>
        /// スケジュールジョブの進捗更新を通知するイベントです。
        /// </summary>
        public event EventHandler<DeviceProgressChangedEventArg> DeviceProgressChanged;

        /// <summary>
        /// 容量チェックの結果を通知するイベントです。
        /// </summary>
        public event EventHandler<DeviceVolumeCheckedEventArg> DeviceVolumeChecked;

        #endregion

        /// <summary>
        /// True only while JobTask is executing a dequeued job and saving its result. The flag is a
        /// plain field, read without any lock.
        /// </summary>
        public bool IsJobRunning
        {
            get { return _isJobRunning; }
        }

        /// <summary>
        /// 外部から呼ばないコンストラクタ。
        /// </summary>
        private ScheduleManager()
        {
            System.Console.WriteLine(DateTime.Now.ToString() + " ScheduleManager()");
            
            // A SynchronizedCollection, because the job task, the timer callback and public
            // callers all add or remove items. Normal jobs are appended at the end, and volume
            // checks are inserted at index 0.
            _jobQueue = new SynchronizedCollection<IScheduleJob>();
            _reservedJobs = new List<ScheduleJob>();
            _reservedListLock = new object();
            // Created unsignalled, so JobTask blocks until the first job arrives. It and the queue
            // must exist before LoadJobList runs, because a reservation starts the timer, and a
            // timer tick can call AddInJobQueue, which uses both.
            _notifyEvent = new AutoResetEvent(false);

            _tokenSource = new CancellationTokenSource();

            _service = new SxftcService();

            //以前の予約状況をロードして予約
            LoadJobList();

            //タスクを開始
            Task.Run(() => JobTask(_tokenSource.Token));
        }

        /// <summary>
        /// シングルトンインスタンスを取得。
        /// </summary>
        /// <returns></returns>
        public static ScheduleManager GetScheduleManager()
        {
            // Created lazily on first call. After Dispose clears the field, the next call builds a
            // new manager, which reloads the state file and starts a new job task.
            if (_instance == null)
            {
                _instance = new ScheduleManager();
            }

            return _instance;
        }

        #region IDisposable メソッド
        /// <summary>
        /// アンマネージオブジェクト解法処理。プログラム終了時に処理されるので必須ではない。
        /// </summary>
        public void Dispose()
        {
            // Cleared first, so any GetScheduleManager call from here on creates a fresh manager
            // instead of returning this one.
            _instance = null;

            // ジョブタスクをキャンセル。
            _tokenSource?.Cancel();

            // Waitしているジョブタスクを解除。
            _notifyEvent?.Set();

            // ジョブタスクをキャンセルするため同期
            while (_taskRunning)
            {
                // Polls once a second until JobTask clears _taskRunning. The token is only checked
                // between jobs, so a job already inside Execute runs to completion first. Jobs
                // still queued are recorded as Aborted before the flag drops.
                Thread.Sleep(1000);
            }

            // Closed only after the task has ended, since JobTask waits on this event.
            _notifyEvent?.Close();
            _notifyEvent = null;

            // 進捗情報、予約リストの保存。
            SaveJobList();

            _observerTimer?.Stop();
            _observerTimer?.Dispose();
            _observerTimer = null;
        }
        #endregion

        #region リストの保存・復帰

        /// <summary>
        /// 予約、および進捗の読み込み。
        /// </summary>
        private void LoadJobList()
        {
            Console.WriteLine(DateTime.Now.ToString() + " LoadJobList()");
            // The state file sits in ServiceCore.ProgramDataPath. LoadJobList and SaveJobList
            // always use the same combined path.
            var path = Path.Combine(ServiceCore.ProgramDataPath, ScheduleStateFile);

            if (!File.Exists(path))
            {
                _jobListInfo = new JobListXml();
                return;
            }

            // An unreadable file that deserializes to null falls back to an empty state.
            _jobListInfo = XmlHelper.Deserialize<JobListXml>(path) ?? new JobListXml();

            if (_jobListInfo.DoneList.Count > 0)
            {
                // Done results are kept only if they are newer than 30 days before load time. For
                // example, a result 31 days old is dropped, and one 29 days old is kept.
                var filteredJob = _jobListInfo.DoneList.Where(job => job.DateTimeValue.Value > DateTime.Now.AddDays(-30)).ToList();
                _jobListInfo.DoneList.Clear();
                _jobListInfo.DoneList.AddRange(filteredJob);
            }

            if (_jobListInfo.DeviceStatusList.Count > 0)
            {
                var filteredStatus = _jobListInfo.DeviceStatusList.Where(status => status.LastUpdated > DateTime.Now.AddDays(-30)).ToList();
                // The map is rebuilt from statuses updated within the last 30 days. Addresses must
                // be unique here, because ToDictionary rejects duplicate keys.
                _jobListInfo.DeviceStatusMap = filteredStatus.ToDictionary(status => status.EthernetAddress);
            }

            if (_jobListInfo.JobList.Count > 0)
            {
                // Saved entries become ScheduleJobs again and go through ReserveJobSchedule. A job
                // whose time passed while the service was stopped is recorded as DateTimeOver
                // rather than reserved.
                var reserveTargetList = _jobListInfo.JobList.Select(job => new ScheduleJob(job.Path, job.ReservedDateTime, job.Type));

                // ToList snapshots the saved entries before the loop. ReserveJobSchedule can call
                // SaveJobResult, which calls SaveJobList, and SaveJobList clears and refills
                // JobList, the very list the lazy Select reads from.
                foreach (var job in reserveTargetList.ToList())
                {
                    ReserveJobSchedule(job);
                }
            }
        }

        /// <summary>
        /// 予約、および進捗を保存。
        /// </summary>
        private void SaveJobList()
        {
            // JobList is rebuilt from scratch on every save, so the file lists only pending
            // reservations. Queued and running jobs are not in it.
            _jobListInfo.JobList.Clear();

            lock (_reservedListLock)
            {
                _jobListInfo.JobList.AddRange(_reservedJobs.Select(job => new JobTag() { Path = job.FilePath, ReservedDateTime = job.ReservedTime, Type = job.Type }));
            }
            // The dictionary is persisted through this list copy. LoadJobList turns the list back
            // into a map.
            _jobListInfo.DeviceStatusList = _jobListInfo.DeviceStatusMap.Values.ToList();

            XmlHelper.Serialize(_jobListInfo, Path.Combine(ServiceCore.ProgramDataPath, ScheduleStateFile));
        }

        /// <summary>
        /// ジョブ実行結果の保存。
        /// </summary>
        /// <param name="jobItem"></param>
        /// <param name="result"></param>
        private void SaveJobResult(IScheduleJob jobItem, JobResult result)
        {
            // Only ScheduleJob results are recorded. A VolumeCheckJob result is neither added to
            // DoneList nor followed by a file delete.
            if (!(jobItem is ScheduleJob)) return;

            var job = jobItem as ScheduleJob;

            _jobListInfo.DoneList.Add(new JobResultTag()
            {
                Path = job.FilePath,
                Result = result,
                DateTimeValue = DateTime.Now
            });

            // Each result is written to disk at once, along with the current reservations and
            // device statuses.
            SaveJobList();

            try
            {
                // Files are kept only when NOT_DELETE_FILE parses as true. A missing or
                // non-boolean value means the whole folder holding the schedule file is deleted
                // recursively.
                if (bool.TryParse(ConfigurationManager.AppSettings.Get("NOT_DELETE_FILE"), out bool notDelete) && notDelete)
                {
                    return;
                }
                Directory.Delete(Path.GetDirectoryName(job.FilePath), true);
            }
            catch (Exception exp)
            {
                // A failed delete is only written to the console. The result has already been
                // recorded and saved.
                Console.WriteLine(exp.Message);
                Console.WriteLine(exp.StackTrace);
            }
        }

        /// <summary>
        /// 機器の状態を更新。
        /// </summary>
        /// <param name="ethernet"></param>
        /// <param name="update"></param>
        /// <param name="result"></param>
        /// <param name="tag"></param>
        private void UpdateDeviceStatusMap(string ethernet, DateTime update, JobResult result, string tag)
        {
            // A first sighting of an address creates its status with the given values. Its
            // ReservedList, keyed by reservation time with the schedule id as value, starts with
            // an entry only for a Reserved result.
            if (!_jobListInfo.DeviceStatusMap.ContainsKey(ethernet))
            {
                SystemLogManager.WriteDebug("UpdateDeviceStatusMap : new status [{0}]/[{1}] Date {2}", ethernet, result, update);
                var status = new DeviceStatusTag()
                {
                    EthernetAddress = ethernet,
                    LastUpdated = update,
                    Result = result,
                    Tag = tag
                };
                if(result == JobResult.Reserved)
                {
                    status.ReservedList.Add(update, tag);
                }
                _jobListInfo.DeviceStatusMap.Add(ethernet, status);
            }
            else
            {
                var status = _jobListInfo.DeviceStatusMap[ethernet];

                switch (result)
                {
                    case JobResult.Reserved:
                        // A second reservation of the same time for the same device is ignored
                        // completely, leaving result and tag unchanged.
                        if (!status.ReservedList.ContainsKey(update))
                        {
                            status.ReservedList.Add(update, tag);
                            status.Result = result;
                            // LastUpdated tracks the earliest reservation, and Tag follows only if
                            // the new time is that earliest one. Example: with 10:00 (tag A)
                            // reserved, adding 09:00 (tag B) gives LastUpdated 09:00 and tag B.
                            // Then adding 11:00 leaves LastUpdated at 09:00 and the tag B.
                            status.LastUpdated = status.ReservedList.Min(kv => kv.Key);

                            if (status.LastUpdated == update)
                            {
                                status.Tag = tag;
                            }
                        }
                        break;
                    case JobResult.InProgress:
                        status.Result = result;
                        status.LastUpdated = DateTime.Now;
                        status.Tag = tag;
                        break;
                    // This default branch catches every result that has no case of its own.
                    default:
                        // Sets only result and time. Tag and ReservedList are left as they were,
                        // so pending reservations stay in the list.
                        status.Result = result;
                        status.LastUpdated = DateTime.Now;
                        break;
                    // A fired, skipped or cancelled time leaves the list; if other reservations
                    // remain, the device goes back to Reserved at the earliest of them, otherwise to
                    // None.
                    case JobResult.TimerFired:
                    case JobResult.Skip:
                    case JobResult.Cancel:
                        // Removing a time that is not listed does nothing. Example: with {09:00,
                        // 10:00} listed, TimerFired for 09:00 leaves {10:00}, so the status
                        // becomes Reserved at 10:00 with that entry's tag.
                        status.ReservedList.Remove(update);

                        if (status.ReservedList.Count > 0)
                        {
                            status.LastUpdated = status.LastUpdated = status.ReservedList.Min(kv => kv.Key);
                            status.Tag = status.ReservedList[status.LastUpdated];
                            status.Result = JobResult.Reserved;
                        }
                        else
                        {
                            status.LastUpdated = DateTime.Now;
                            status.Result = JobResult.None;
                        }
                        break;
                }
                SystemLogManager.WriteDebug("UpdateDeviceStatusMap : [{0}]/[{1}]", ethernet, status.Result);
            }
        }

        /// <summary>
        /// デバイスの状態を返す。
        /// </summary>
        /// <param name="ethernetAddress"></param>
        /// <returns></returns>
        public DeviceStatusTag GetDeviceStatus(string ethernetAddress)
        {
            // Returns the stored object itself, so changes made by the caller change the kept
            // state. An unknown address gets a new None status that is not added to the map.
            if(_jobListInfo.DeviceStatusMap.ContainsKey(ethernetAddress))
            {
                SystemLogManager.WriteInfo("GetDeviceStatus : {0} is {1} (Date {2})", ethernetAddress, _jobListInfo.DeviceStatusMap[ethernetAddress].Result, _jobListInfo.DeviceStatusMap[ethernetAddress].LastUpdated.ToString());
                return _jobListInfo.DeviceStatusMap[ethernetAddress];
            }
            else
            {
                SystemLogManager.WriteInfo("GetDeviceStatus : {0} is not observed", ethernetAddress);
                return new DeviceStatusTag() { EthernetAddress = ethernetAddress, LastUpdated = DateTime.Now, Result = JobResult.None, };
            }
        }

        /// <summary>
        /// スケジュール送信で更新された情報を更新する。
        /// </summary>
        /// <param name="updateData">更新データ。Xmlシリアライズされている。</param>
        /// <returns></returns>
        public bool UpdateDeviceStatus(byte[] updateData)
        {
            // The deserialized status replaces the stored one whole, ReservedList included. It
            // reaches the file only on the next SaveJobList; a null result returns false and
            // changes nothing.
            var status = XmlHelper.Deserialize<DeviceStatusTag>(updateData);
            if (status == null) return false;

            if (_jobListInfo.DeviceStatusMap.ContainsKey(status.EthernetAddress))
            {
                _jobListInfo.DeviceStatusMap[status.EthernetAddress] = status;
            }
            else
            {
                _jobListInfo.DeviceStatusMap.Add(status.EthernetAddress, status);
            }
            return true;
        }

        /// <summary>
        /// 予約リストの取得。
        /// </summary>
        /// <returns></returns>
        public byte[] LoadReservedList()
        {
            ReservedListXml reservedList = new ReservedListXml() { JobList = new List<ReservedJobTag>() };
            byte[] ret;
            SystemLogManager.WriteInfo("LoadReservedList : Reserved Job {0}", _reservedJobs.Count);

            lock (_reservedListLock)
            {
                foreach(var job in _reservedJobs)
                {
                    // GetSendList can return null, and the entry's DeviceList is then null.
                    // Otherwise each key becomes an Address and each value a ScheduleId.
                    var sendList = job.GetSendList();
                    reservedList.JobList.Add(new ReservedJobTag() {
                        Path = job.FilePath,
                        ReservedDateTime = job.ReservedTime,
                        DeviceList = sendList?.Select(kv => new DeviceSchedulePair() { Address = kv.Key, ScheduleId = kv.Value }).ToList()
                    });
                }
            }

            // The list is serialized into a byte array through the out parameter and returned as
            // is.
            XmlHelper.Serialize(reservedList, out ret);
            return ret;
        }

        /// <summary>
        /// ジョブをキャンセルする。
        /// </summary>
        /// <param name="path">キャンセル対象のパス</param>
        /// <returns></returns>
        public bool CancelJob(string path)
        {
            ScheduleJob job = null;

            // 予約済みの場合は外す。
            lock (_reservedListLock)
            {
                // Paths are compared as exact strings, and only the first match is removed.
                var jobs = _reservedJobs.Where(j => j.FilePath == path);
                if (jobs.Count() > 0)
                {
                    job = jobs.First();
                    _reservedJobs.Remove(job);
                }
            }

            // False when the path is not reserved. Jobs already queued or running cannot be
            // cancelled here.
            if (job == null) return false;

            SystemLogManager.WriteInfo("Cancel Job : {0}", path);
            // 予約リストを無駄に見ないように。
            StopObservingReserveJobs();

            // For each device, Cancel first drops this reservation time from its status. The
            // progress event then reports Nothing, which updates the status again through
            // OnDeviceProgressChange.
            job.GetDevices()?.ForEach(device =>
            {
                // Reserved jobs carry a time, since ReserveJobSchedule already reads
                // ReservedTime.Value before listing them.
                UpdateDeviceStatusMap(device, job.ReservedTime.Value, JobResult.Cancel, null);
                OnDeviceProgressChange(device, job.Type, -1, JobStatus.Nothing);
            });

            // Records Cancel, saves state that no longer lists the job, and deletes the job's
            // folder unless NOT_DELETE_FILE is set.
            SaveJobResult(job, JobResult.Cancel);

            return true;
        }

        /// <summary>
        /// 使われていない機器かど利用可否を取得できる。ロックを確保できたら、使用可能。
        /// </summary>
        public bool TryGetLock(int lifeTime, string ethernetAddress)
        {
            // Delegates to DeviceLockManager. The lock expires according to lifeTime, which is
            // passed through unchanged.
            return DeviceLockManager.GetManager().TryGetLock(ethernetAddress, lifeTime);
        }

        /// <summary>
        /// 利用機器のリリース。
        /// </summary>
        /// <param name="ethernetAddress"></param>
        public void ReleaseLock(string ethernetAddress)
        {
            DeviceLockManager.GetManager().ReleaseLock(ethernetAddress);
        }

        #endregion

        #region 予約ジョブ管理

        /// <summary>
        /// ジョブキューにジョブを追加する
        /// </summary>
        /// <param name="job"></param>
        private void AddInJobQueue(ScheduleJob job)
        {
            var deviceList = job.GetDevices();
            // A job whose device list is null is dropped silently. It is not queued, no event is
            // raised and no result is recorded.
            if (deviceList == null) return;

            deviceList.ForEach(device =>
                OnDeviceProgressChange(device, job.Type, -1, JobStatus.Preparing));
            SystemLogManager.WriteDebug("Add in JobQueue : {0}", job.FilePath);
            // The job is enqueued before the signal, so the task finds it when it wakes.
            ListExtension.Enqueue<IScheduleJob>(_jobQueue, job);
            _notifyEvent.Set();
        }

        /// <summary>
        /// タイマーへの登録
        /// </summary>
        /// <param name="job"></param>
        private void ReserveJobSchedule(ScheduleJob job)
        {
            var now = DateTime.Now;

            // A negative span means the time has passed. A span of exactly zero counts as future,
            // and the next timer tick fires it.
            var span = (job.ReservedTime.Value - now).TotalMilliseconds;
            Console.WriteLine("{0} ReserveJobSchedule at {1} ({2} later)", now.ToString(), job.ReservedTime.Value, span);
            if (span < 0)
            {
                var sendingList = job.GetSendList();
                if (sendingList != null)
                {
                    foreach (var sending in sendingList)
                    {
                        // Each device is marked DateTimeOver at the job's time, with its schedule
                        // id as the tag.
                        UpdateDeviceStatusMap(sending.Key, job.ReservedTime.Value, JobResult.DateTimeOver, sending.Value.ToString());
                    }
                }
                SystemLogManager.WriteInfo(job.FilePath + " is DateTimeOver");
                // The job is never added to the reserved list. Its result is saved and its folder
                // deleted like any finished job.
                SaveJobResult(job, JobResult.DateTimeOver);
                return;
            }
            // The job stays reserved even when its device list cannot be read below. The timer is
            // started under the same lock that StopObservingReserveJobs checks the list under.
            lock (_reservedListLock)
            {
                _reservedJobs.Add(job);
                // Starts a timer only if none exists, so many reservations share one timer.
                StartObservingReservedJobs();
            }

            SystemLogManager.WriteDebug("Job Reserved At {0} Of {1}", job.ReservedTime.Value.ToString(), job.FilePath);

            var sendList = job.GetSendList();
            if (sendList == null)
            {
                SystemLogManager.WriteError("Job Cannot get devices from {0}", job.FilePath);
                return;
            }
            foreach (var sending in sendList)
            {
                UpdateDeviceStatusMap(sending.Key, job.ReservedTime.Value, JobResult.Reserved, sending.Value.ToString());
                // The status is read back so the event carries the device's earliest reservation,
                // which may belong to another job.
                var status = _jobListInfo.DeviceStatusMap[sending.Key];
                OnDeviceProgressChange(sending.Key, job.Type, -1, JobStatus.Reserved, status.LastUpdated);
            }
        }

        const string FileName = "sending";
        const string FileExtention = ".xml";
        /// <summary>
        /// With the prefix and extension removed, the file name must match this format exactly, as
        /// in sending_yyyyMMdd_HHmmss.xml. A plain sending.xml leaves an empty string and runs at
        /// once.
        /// </summary>
        const string FileDateFormat = @"_yyyyMMdd_HHmmss";
        public const string HashMapFile = "_hashMap.xml";
        public const string FileIndexName = "_files.xml";

        /// <summary>
        /// スケジュールファイルからジョブを作成、実行する。
        /// 既存の設定に指定されているEthernetAddressマシンに送信する。
        /// </summary>
        /// <param name="filePath">スケジュールファイルのパス。</param>
        /// <returns>スケジュールを追加できたか。</returns>
        public bool AddJob(string filePath, byte type)
        {
            if (!File.Exists(filePath)) return false;

            // Replace strips every occurrence of the prefix and extension anywhere in the name,
            // not only at its ends.
            var strTime = Path.GetFileName(filePath).Replace(FileName, "").Replace(FileExtention, "");
            DateTime? reservedDateTime = null;
            if (!string.IsNullOrEmpty(strTime))
                reservedDateTime = DateTime.ParseExact(strTime, FileDateFormat, null);
            ScheduleJob job = new ScheduleJob(filePath, reservedDateTime, type);

            // A timed job is reserved and saved at once. An untimed job is queued directly and
            // never appears in the state file.
            if (job.ReservedTime.HasValue)
            {
                ReserveJobSchedule(job);
                SaveJobList();
            }
            else
            {
                AddInJobQueue(job);
            }
            return true;
        }

        /// <summary>
        /// 容量チェック。ジョブを実行キューの先頭に加える。
        /// </summary>
        /// <param name="filePath">スケジュールファイルのパス。</param>
        /// <returns></returns>
        public bool AddCheckVolumeJob(string filePath)
        {
            if (!File.Exists(filePath)) return false;

            VolumeCheckJob job = new VolumeCheckJob(filePath);
            // Index 0 puts the check ahead of jobs already waiting, but a job already running
            // finishes first.
            _jobQueue.Insert(0, job);
            _notifyEvent.Set();

            return true;
        }
        #endregion
        #region スケジュールジョブ進捗イベント関連

        /// <summary>
        /// 通信ジョブの進捗イベント発行。
        /// </summary>
        private void OnDeviceProgressChange(string ethernetAddress, byte type, double progress, JobStatus status, DateTime? dateTime = null)
        {
            // Every progress report also updates the device status map, timestamped now unless a
            // date is given.
            UpdateDeviceStatusMap(ethernetAddress, dateTime ?? DateTime.Now, JobHelper.StatusToResult(status), progress.ToString());
            // Raised on the calling thread: the job task for progress, the timer thread for fired
            // jobs, and public callers for reservations and cancels.
            DeviceProgressChanged?.Invoke(this, new DeviceProgressChangedEventArg(ethernetAddress, type, progress, (int)status, dateTime));
        }

        /// <summary>
        /// 容量チェックジョブの結果報告。
        /// </summary>
        private void OnDeviceVolumeChecked(CheckVolumeEventArg args)
        {
            DeviceVolumeChecked?.Invoke(this, new DeviceVolumeCheckedEventArg(args.EthernetAddress,
                args.SendSize, args.DeleteSize, args.UseableSize, args.ToltalSize, (int)args.Status));
        }

        /// <summary>
        /// 進捗とスケジュールの干渉。
        /// </summary>
        private void OnJobStatusChanged(object sender, IJobEventArgs arg)
        {
            var args = arg;
            if (args != null)
            {
                // Arguments of any other type, and null, are ignored.
                if (args is ScheduleJobProgressEventArg)
                {
                    var progressArg = args as ScheduleJobProgressEventArg;
                    OnDeviceProgressChange(progressArg.EthernetAddress, progressArg.SendType, progressArg.Progress, progressArg.Status);
                }
                else if (args is CheckVolumeEventArg)
                {
                    var volumeArg = args as CheckVolumeEventArg;
                    OnDeviceVolumeChecked(volumeArg);
                }
            }
        }
        #endregion

        #region 予約時刻監視

        /// <summary>
        /// 予約時刻の監視を開始する。
        /// </summary>
        private void StartObservingReservedJobs()
        {
            // Only one timer exists at a time. A second call while it runs does nothing.
            if (_observerTimer != null) return;

            // ObservalInterval is 10000 ms, so a job can start up to about ten seconds after its
            // reserved time.
            _observerTimer = new System.Timers.Timer(ObservalInterval);
            _observerTimer.Elapsed += ObserveReservedJob;
            _observerTimer.Start();
        }

        /// <summary>
        /// 予約時刻の監視を停止する。
        /// </summary>
        private void StopObservingReserveJobs()
        {
            bool isStop = false;;
            lock (_reservedListLock)
            {
                // The timer stops only when no reservation remains. The check happens under the
                // same lock as ReserveJobSchedule adds and starts, so a job reserved concurrently
                // cannot be left without a timer.
                isStop = _observerTimer != null && _reservedJobs.Count == 0;
                if(isStop)
                {
                    _observerTimer.Stop();
                    _observerTimer = null;
                }
            }
        }

        /// <summary>
        /// 予約時刻を監視する。
        /// </summary>
        private void ObserveReservedJob(object sender, System.Timers.ElapsedEventArgs e)
        {
            var fireJobs = new List<ScheduleJob>();

            lock (_reservedListLock)
            {
                var now = DateTime.Now;
                // The i-- after RemoveAt keeps the index on the element that moved into slot i.
                for (int i = 0; i < _reservedJobs.Count; i++)
                {
                    var job = _reservedJobs[i];
                    if (job.ReservedTime.Value <= now)
                    {
                        fireJobs.Add(job);
                        _reservedJobs.RemoveAt(i);
                        i--;
                    }
                }
            }

            if (fireJobs.Count == 0) { return; }

            foreach (var job in fireJobs)
            {
                // A job whose device list cannot be read has no device to update; AddInJobQueue skips it.
                foreach (var device in job.GetDevices() ?? new List<string>())
                {
                    // TimerFired removes this reservation time from each device before
                    // AddInJobQueue reports Preparing.
                    UpdateDeviceStatusMap(device, job.ReservedTime.Value, JobResult.TimerFired, null);
                }
                AddInJobQueue(job);
            }

            // Saved so the state file no longer lists the fired jobs as reservations.
            SaveJobList();
            StopObservingReserveJobs();
        }

        #endregion

        #region ジョブキュー実行関連

        /// <summary>
        /// ジョブを実行するタスクです。Disposeされるまで実行されます。
        /// </summary>
        /// <param name="token">キャンセルリクエスト</param>
        private void JobTask(CancellationToken token)
        {
            // Dispose polls this flag and waits until it is cleared at the end of the method.
            _taskRunning = true;
            while (!token.IsCancellationRequested)
            {
                // ジョブ投入まで待つ、タイマー発火、キャンセルで戻る。
                _notifyEvent.WaitOne();
                // Several Set calls made while a batch runs collapse into one wake-up. The inner
                // loop then drains the whole queue, so no job is left waiting.
                _notifyEvent.Reset();

                if (token.IsCancellationRequested) break;

                while (!token.IsCancellationRequested)
                {
                    IScheduleJob jobItem;
                    // An empty queue ends the batch and returns to waiting on the event.
                    if (!ListExtension.TryDequeue<IScheduleJob>(_jobQueue, out jobItem)) break;

                    _isJobRunning = true;
                    // The handler is attached only while Execute runs, so progress and volume
                    // events reach the map and the public events.
                    jobItem.StatusChanged += OnJobStatusChanged;
                    // Execute runs synchronously on this task, and the cancellation token is not
                    // passed to it.
                    var result = jobItem.Execute(_service);
                    jobItem.StatusChanged -= OnJobStatusChanged;
                    SaveJobResult(jobItem, result);
                    _isJobRunning = false;
                }
            }

            //中断したため
            if (_jobQueue.Count > 0)
            {
                // Jobs still queued at cancellation are recorded as Aborted, and their folders
                // deleted, but are left in the queue. Volume checks among them are skipped by
                // SaveJobResult.
                foreach (var j in _jobQueue)
                {
                    SaveJobResult(j, JobResult.Aborted);
                }
            }

            _taskRunning = false;
        }

        #endregion
    }
}

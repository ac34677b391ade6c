/*
 * Writes the service's system log as text lines to one file per day, each in a folder named
 * yyyyMMdd under ServiceCore.ProgramDataPath. Static Write helpers format a message, wrap it in a
 * SystemLog stamped with the current time and pass it to the single SystemLogManager. The manager
 * picks or opens the writer for that day under a lock. After every write it closes writers for
 * earlier days and, if any were closed, deletes log folders older than LogStoringDays. Debug
 * entries are written only when the DEBUG_LOG app setting parses as true.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Diagnostics;
using Garlatix.Renrenia;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;

namespace Garlatix.AuthoringService.Log
{
    /// <summary>
    /// ログレベル
    /// </summary>
    public enum LogLevel : byte
    {
        /// <summary>
        /// ログ出力しない
        /// </summary>
        None = 0,
        /// <summary>
        /// エラー
        /// </summary>
        Error = 1,
        /// <summary>
        /// 警告
        /// </summary>
        Warning = 2,
        /// <summary>
        /// 情報
        /// </summary>
        Info = 3,
        /// <summary>
        /// デバッグ
        /// </summary>
        Debug = 255,
    }

    public class SystemLog
    {
        /// <summary>
        /// In .NET custom formats '/' and ':' become the current culture's separators, so the
        /// output can differ with the machine's locale.
        /// </summary>
        private const string LogTimeFormat = "yyyy/MM/dd HH:mm:ss";

        /// <summary>
        /// None has no mark, so ToString expects one of the four levels listed.
        /// </summary>
        private static readonly Dictionary<LogLevel, string> LevelMark =new Dictionary<LogLevel, string>
        {
            {LogLevel.Error, "E" },
            {LogLevel.Warning, "W" },
            {LogLevel.Info, "I" },
            {LogLevel.Debug, "D" },
        };

        /// <summary>
        /// ログ日時
        /// </summary>
        public DateTime Date { get; private set; }
        /// <summary>
        /// ログ発行元
        /// </summary>
        public byte SourceId { get; private set; }
        /// <summary>
        /// ログレベル
        /// </summary>
        public LogLevel Level { get; private set; }
        /// <summary>
        /// ログメッセージ
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Decodes messageData as UTF-8 and keeps the source id as given.
        /// </summary>
        public SystemLog(DateTime dateTime, byte source, LogLevel level, byte[] messageData)
        {
            this.Date = dateTime;
            this.SourceId = source;
            this.Level = level;
            this.Message = Encoding.UTF8.GetString(messageData);
        }

        public SystemLog(LogLevel level, string message)
        {
            this.Date = DateTime.Now;
            this.SourceId = 0;
            this.Level = level;
            this.Message = message;
        }
        
        /// <summary>
        /// 出力用の整形した文字列を返す
        /// </summary>
        /// <returns>文字列</returns>
        public override string ToString()
        {
            // The source id is right-aligned to width 3. Example: source 7, Warning, message "disk
            // full" gives the time followed by "  7 W : disk full".
            return string.Format("{0} {1,3:D} {2} : {3}", this.Date.ToString(LogTimeFormat), this.SourceId, LevelMark[this.Level], this.Message);
        }
    }

    public class SystemLogManager : IDisposable
    {
        private const int LogStoringDays = 30;
        private const string DateFormat = "yyyyMMdd";
        private const string LogFile = "syslog.txt";

        /// <summary>
        /// Open writers keyed by yyyyMMdd; today's writer stays open between writes and is closed
        /// only by Dispose.
        /// </summary>
        private Dictionary<string, StreamWriter> _streams;

        private static SystemLogManager _instance;

        private bool _debugMode;

        private object _lock;

        private SystemLogManager()
        {
            _lock = new object();

            _streams = new Dictionary<string, StreamWriter>();

            // A missing or unparsable setting leaves debug logging off; the value is read once per
            // instance.
            if (bool.TryParse(ConfigurationManager.AppSettings.Get("DEBUG_LOG"), out bool debugMode) && debugMode)
            {
                _debugMode = true;
            }
        }

        /// <summary>
        /// Returns the open writer for the day of dateTime, creating its folder and opening
        /// syslog.txt in append mode when needed; returns null when that fails.
        /// </summary>
        private StreamWriter GetWriter(DateTime dateTime)
        {
            var key = dateTime.ToString(DateFormat);

            if (!_streams.ContainsKey(key))
            {
                var file = Path.Combine(ServiceCore.ProgramDataPath, dateTime.ToString(DateFormat), LogFile);

                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));

                    _streams.Add(key, new StreamWriter(file, true));
                }
                catch
                {
                    return null;
                }
            }


            return _streams[key];
        }

        private void ValidateOvertimeWriter()
        {
            var today = DateTime.Now.ToString(DateFormat);

            // Sorted so the loop can stop at the first key for today or later; yyyyMMdd keys sort
            // in date order.
            var keys = _streams.Keys.OrderBy(key => key).ToArray();

            var isRemovedWriter = false;

            // 当日以降の書き込み中のログは次回以降へ
            foreach (var key in keys)
            {
                if (key.CompareTo(today) >= 0)
                {
                    break;
                }

                try
                {
                    Console.WriteLine("Close at " + key);
                    // Close errors are ignored so that the entry is still removed.
                    _streams[key].Close();
                }
                catch { }
                _streams.Remove(key);

                isRemovedWriter = true;
            }

            // ライターを削除した場合には、ログフォルダのクリーンチェックを行う
            if (isRemovedWriter)
            {
                ValidateOvertimeLog();
            }
        }

        /// <summary>
        /// Deletes every subdirectory of ProgramDataPath whose full path compares lower than the
        /// path of the border day, not only date folders. Example: with 30 days, the folder for 31
        /// days ago is removed, and the one for exactly 30 days ago equals the border and stays.
        /// </summary>
        private void ValidateOvertimeLog()
        {
            var folders = Directory.GetDirectories(ServiceCore.ProgramDataPath);

            if (folders == null)
            {
                return;
            }

            string removeBorder = Path.Combine(ServiceCore.ProgramDataPath, DateTime.Now.AddDays(-LogStoringDays).ToString(DateFormat));

            foreach (var folder in folders)
            {
                if (string.Compare(folder, removeBorder) >= 0)
                {
                    continue;
                }

                try
                {
                    Directory.Delete(folder, true);
                    // These calls re-enter WriteLogMessage on the same thread; lock is reentrant,
                    // and no older writer remains open, so the recursion ends after one pass.
                    WriteInfo("Remove Log " + folder);
                }
                catch (Exception ex)
                {
                    WriteError("Delete " + folder + " Error : " + ex.Message);
                }
            }
        }
        
        /// <summary>
        /// Returns true for a dropped debug entry and false when no writer can be opened or writing
        /// throws.
        /// </summary>
        public bool WriteLogMessage(SystemLog logMessage)
        {
            // debugモードではない状態でデバッグログが来たら捨てる
            if (logMessage.Level == LogLevel.Debug && _debugMode == false)
            {
                return true;
            }

            lock (_lock)
            {
                // The writer is chosen by the entry's own date, so an entry dated on an earlier
                // day opens that day's file, and the cleanup below closes it again right after the
                // write.
                var writer = GetWriter(logMessage.Date);

                if (writer == null)
                {
                    return false;
                }

                try
                {
                    writer.WriteLine(logMessage.ToString());
                    writer.Flush();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);

                    Console.WriteLine($"{DateTime.Now} {ex.Message}");

                    Console.WriteLine(ex.StackTrace);
                    return false;
                }
                finally
                {
                    // Runs after both success and failure, so writers for earlier days are closed
                    // even when the write throws.
                    ValidateOvertimeWriter();
                }
            }

            return true;
        }
        

        /// <summary>
        /// Clearing _instance makes the next GetSystemLogManager build a new manager, which reads
        /// DEBUG_LOG again.
        /// </summary>
        public void Dispose()
        {
            foreach (var writer in _streams.Values)
            {
                try
                {
                    writer.Close();
                }
                catch
                {
                    ;
                }
            }
            
            _streams.Clear();

            _instance = null;
        }
        
        public static SystemLogManager GetSystemLogManager()
        {
            if(_instance == null)
            {
                _instance = new SystemLogManager();
            }

            return _instance;
        }

        /// <summary>
        /// message is treated as a composite format string even when args is empty, so literal
        /// braces in it must be doubled or string.Format throws.
        /// </summary>
        private static bool WriteLog(LogLevel level, string message, params object[] args)
        {
            var log = GetSystemLogManager()?.WriteLogMessage(new SystemLog(level, string.Format(message, args)));

            return log ?? false;
        }

        public static bool WriteDebug(string message, params object[] args)
        {
            return WriteLog(LogLevel.Debug, message, args);
        }

        public static bool WriteError(string message, params object[] args)
        {
            return WriteLog(LogLevel.Error, message, args);
        }

        public static bool WriteWarning(string message, params object[] args)
        {
            return WriteLog(LogLevel.Warning, message, args);
        }

        public static bool WriteInfo(string message, params object[] args)
        {
            return WriteLog(LogLevel.Info, message, args);
        }

        public static void Close()
        {
            _instance?.Dispose();
        }
    }
}

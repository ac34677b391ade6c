using System;

namespace AuthoringTool
{
    /// <summary>
    /// The tool's log. Lines go to the service's system log through its "Log" pipe (one
    /// connection, opened on the first line); while the service cannot be reached they go to
    /// the debug output only.
    /// </summary>
    public static class SystemLog
    {
        // The service's log levels (its LogLevel enum).
        private const byte LevelError = 1;
        private const byte LevelWarning = 2;
        private const byte LevelInformation = 3;
        private const byte LevelDebug = 255;

        private static readonly object _lock = new object();
        private static ServiceMediator.ILogHandle _handle;

        public static void Error(string message)
        {
            Write(LevelError, message);
        }

        public static void Warning(string message)
        {
            Write(LevelWarning, message);
        }

        public static void Information(string message)
        {
            Write(LevelInformation, message);
        }

        public static void Debug(string message)
        {
            Write(LevelDebug, message);
        }

        /// <summary>
        /// Closes the connection to the service (before the mediator is disposed at exit).
        /// </summary>
        public static void Dispose()
        {
            lock (_lock)
            {
                _handle?.Close();
                _handle = null;
            }
        }

        private static void Write(byte level, string message)
        {
            var now = DateTime.Now;
            System.Diagnostics.Debug.WriteLine($"{now:yyyy/MM/dd HH:mm:ss} [{level}] {message}");

            lock (_lock)
            {
                if (_handle == null)
                {
                    var handle = ServiceMediator.Mediator.GetLogHandle();
                    if (!handle.Open())
                    {
                        return;
                    }
                    _handle = handle;
                }

                if (!_handle.WriteLog(now, level, message ?? string.Empty))
                {
                    // The pipe broke (service restarted): open a new connection for the next line.
                    _handle.Close();
                    _handle = null;
                }
            }
        }
    }
}

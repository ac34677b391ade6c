/*
 * Public entry point for logging setup. Initialize translates the public mode and level enums into
 * DebugLog's flags and levels, then starts DebugLog with a fixed file name in the given folder.
 */
using System;

namespace Garlatix.Renrenia
{
    public class SxftcLog
    {
        [Flags]
        public enum LogMode { None = 0, File = 1, Console = 1<<1 }
        public enum Level { Error, Warning, Info, Debug }

        public static void Initialize(LogMode mode, string path, Level level)
        {
            var lm = DebugLog.DebugMode.None;
            if((mode & LogMode.File) > 0)
            {
                // File logging requires a folder that already exists and throws ArgumentException
                // otherwise, even though DebugLog.Start would create a missing one.
                if(string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path))
                {
                    throw new ArgumentException();
                }

                lm |= DebugLog.DebugMode.File;
            }

            if ((mode & LogMode.Console) > 0)
            {
                // Console maps to DebugLog's Debugger flag, which writes to Trace and to
                // SxftcConfiguration.Logger.
                lm |= DebugLog.DebugMode.Debugger;
            }

            var ll = LogLevel.Error;
            switch (level)
            {
                case Level.Error:
                    ll = LogLevel.Error;
                    break;
                case Level.Warning:
                    ll = LogLevel.Warning;
                    break;
                case Level.Info:
                    ll = LogLevel.Information;
                    break;
                case Level.Debug:
                    ll = LogLevel.Debug;
                    break;
            }

            DebugLog.Start(lm, path, DEBUG_FILE, ll);
        }

        private const string DEBUG_FILE = "sxftc.txt";
    }
}

/*
 * A process-wide logger. Start records the mode, folder and level and opens the output targets,
 * and every later Output call writes through them. Depending on the flags given to Start, messages
 * go to an appending file writer, or to Trace and the configured SxftcConfiguration.Logger, or to
 * both. All state is static, so one Start governs every caller until the next Start.
 */
using Garlatix.Renrenia;
using System;
using System.Diagnostics;
using System.IO;

namespace Garlatix
{
    internal class DebugLog
    {
        /// <summary>
        /// The flags combine, so File | Debugger writes to both outputs.
        /// </summary>
        [Flags]
        public enum DebugMode
        { 
            None = 0,
            File = 1,
            Debugger = 1 << 4,
        }

        public static DebugMode CurrentMode { get; set; }
        public static string DebugPath { get; private set; }
        public static LogLevel CurrentLevel { get; set; }

        static DebugLog()
        {
            _writer = null;
            _doTrace = false;

            CurrentMode = DebugMode.None;
        }

        private DebugLog()
        {
            _writer = null;
            _doTrace = false;
        }

        public static bool Start(DebugMode mode, string outputPath, string fileName, LogLevel logLevel)
        {
            CurrentMode = mode;
            DebugPath = outputPath;
            CurrentLevel = logLevel;

            if (mode == DebugMode.None)
            {
                return false;
            }

            if ((mode & DebugMode.File) == DebugMode.File)
            {
                string path = null;

                try
                {
                    // A repeated Start closes the earlier file before opening the new one.
                    if (_writer != null)
                    {
                        _writer.Dispose();
                        _writer = null;
                    }

                    if (!Directory.Exists(outputPath))
                    {
                        Directory.CreateDirectory(outputPath);
                    }

                    // The folder and file name are joined with a backslash, so "logs" and
                    // "sxftc.txt" give "logs\sxftc.txt". The writer appends to an existing file.
                    path = string.Format("{0}\\{1}", outputPath, fileName);

                    _writer = new StreamWriter(path, true);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Debug Start Error : {0}", e.ToString()));
                }

                // If opening failed, the writer stays null and file output is skipped, but Start
                // still returns true.
                if (_writer == null)
                {
                    Trace.WriteLine(string.Format("Start Debug Log Error at {0}", path));
                }
            }

            if ((mode & DebugMode.Debugger) == DebugMode.Debugger)
            {
                // Start never sets this back to false, so tracing stays on after a later Start
                // without the Debugger flag.
                _doTrace = true;
            }

            return true;
        }

        public static void Output(string format, params object[] args)
        {
            Output(LogLevel.Debug, format, args);
        }

        public static void Output(LogLevel logLevel, string format, params object[] args)
        {
            // HasFlag passes only when every bit of logLevel is also set in CurrentLevel.
            if(!CurrentLevel.HasFlag(logLevel))
            {
                return;
            }

            if (_writer == null && !_doTrace)
            {
                return;
            }

            // The timestamp is prepended to the format string itself, so the text goes through
            // composite formatting with args, and any literal braces in it must be doubled.
            var message = DateTime.Now.ToString() + ":" + format;

            if (_writer != null)
            {
                _writer.WriteLine(message, args);
                _writer.Flush();
            }

            if (_doTrace)
            {
                Trace.WriteLine(string.Format(message, args));
                // The external logger receives the format and args without the timestamp.
                SxftcConfiguration.Logger?.Invoke(format, args);
            }
        }

        private static StreamWriter _writer;
        private static bool _doTrace;
    }
}

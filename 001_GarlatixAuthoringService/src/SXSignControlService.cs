/*
 * Configures the service's identity for its ServiceCore base: pipe path, event port, log source,
 * product name, and the data and backup folders. At construction it can also turn on file debug
 * logging. The backup folder sits inside the ProgramData folder, so both follow
 * GetProgramDataPath.
 */
using Garlatix.Renrenia;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace Garlatix.AuthoringService
{
    public class SXSignControlService : ServiceCore
    {
        public SXSignControlService()
        {
            // Logging starts only when DEBUG_LOG parses as a boolean true, for example "true" or
            // "True". A missing key gives null, and TryParse then fails, so logging stays off.
            if (Boolean.TryParse(ConfigurationManager.AppSettings.Get("DEBUG_LOG"), out bool logEnabled) && logEnabled)
            {
                try
                {
                    var logPath = Path.Combine(ProgramDataPath, "debug.log");
                    CreateDirectory(logPath);
                    // Console output is appended to debug.log. AutoFlush writes each line at once.
                    // Any failure while setting up logging is swallowed, so the service is still
                    // constructed.
                    Console.SetOut(new StreamWriter(logPath, true) { AutoFlush = true });
                    SxftcLog.Initialize(SxftcLog.LogMode.File, ProgramDataPath, SxftcLog.Level.Debug);
                }
                catch
                { }
            }

        }


        /// <summary>
        /// Walks up the parent chain to the first folder that exists, then creates each missing
        /// level from the top down. The last part of the path is treated as a file name and is not
        /// created.
        /// </summary>
        private static void CreateDirectory(string path)
        {
            var dir = Path.GetDirectoryName(path);
            if (Directory.Exists(dir))
                return;

            CreateDirectory(dir);
            Directory.CreateDirectory(dir);
        }

        #region ServiceCore Override

        protected override string GetServicePipePath()
        {
            return @"garlatix\AuthoringService\";
        }

        protected override int GetEventPortNumber()
        {
            return 57700;
        }

        protected override string GetSourceName()
        {
            return "SXSignControlService";
        }

        protected override String GetProductName()
        {
            return "SX Sign Control Service";
        }

        protected override String GetProgramDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"garlatix\SX Sign Control Software");
        }

        protected override String GetBackupDataPath()
        {
            return Path.Combine(ProgramDataPath, "Backup");
        }

        #endregion

    }
}

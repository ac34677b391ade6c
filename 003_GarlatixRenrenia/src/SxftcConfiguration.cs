/*
 * Global settings read by the library. Logger receives the format and arguments of every traced
 * DebugLog message and defaults to Console.WriteLine.
 */
using System;

namespace Garlatix.Renrenia
{
    public static class SxftcConfiguration
    {
        public delegate void WriteLogAction(string message, params object[] args);

        public static string SnmpCommunityName { get; set; } = "public";
        public static WriteLogAction Logger { get; set; } = new WriteLogAction(Console.WriteLine);
        public static int SxftcTimeout { get; set; } = 60000;
        public static bool UseSecureHttp { get; set; } = true;
    }
}

/*
 * Wraps XmlSerializer for objects of a type T, to and from a byte array or a file. Both Serialize
 * overloads go through Write, which uses the shared WriterSettings, and both Deserialize overloads
 * go through Read. Each public method catches every exception itself and passes a message to Log,
 * which calls the optional Logger.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Garlatix
{
    /// <summary>
    /// XmlSerializer wrapper shared by the service and the tool. Failures are logged through
    /// <see cref="Logger"/> and reported as false or null; nothing is thrown.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>Receives the failure messages (format, arguments).</summary>
        public static Action<string, object[]> Logger { get; set; }

        /// <summary>
        /// UTF8Encoding(false) leaves out the byte-order mark, so the bytes begin with the XML
        /// declaration itself; Indent puts each element on its own line.
        /// </summary>
        private static readonly XmlWriterSettings WriterSettings = new XmlWriterSettings
        {
            Encoding = new UTF8Encoding(false),
            Indent = true,
        };

        public static bool Serialize<T>(T obj, out byte[] data)
        {
            // Set first because an out parameter must be assigned, and so a failed call hands back
            // null rather than partial bytes.
            data = null;
            try
            {
                using (var stream = new MemoryStream())
                {
                    Write(obj, stream);
                    // Read only after Write has returned: disposing the XmlWriter there flushes
                    // its buffer into the stream, and an earlier ToArray could miss the tail.
                    data = stream.ToArray();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log("XmlHelper.Serialize {0} : {1}", typeof(T).Name, ex.Message);
                return false;
            }
        }

        public static bool Serialize<T>(T obj, string path)
        {
            try
            {
                // FileMode.Create replaces any existing file, truncating it to zero before
                // writing.
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    Write(obj, stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log("XmlHelper.Serialize {0} to {1} : {2}", typeof(T).Name, path, ex.Message);
                return false;
            }
        }

        public static T Deserialize<T>(byte[] data) where T : class
        {
            // Empty input gives null without calling Log, so it is not reported as a failure.
            if (data == null || data.Length == 0)
                return null;
            try
            {
                using (var stream = new MemoryStream(data))
                {
                    return Read<T>(stream);
                }
            }
            catch (Exception ex)
            {
                Log("XmlHelper.Deserialize {0} : {1}", typeof(T).Name, ex.Message);
                return null;
            }
        }

        public static T Deserialize<T>(string path) where T : class
        {
            // A missing file also gives null without a log entry; only open or parse errors are
            // logged.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            try
            {
                // FileShare.Read lets other readers open the file at the same time but keeps
                // writers out while it is being read.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return Read<T>(stream);
                }
            }
            catch (Exception ex)
            {
                Log("XmlHelper.Deserialize {0} from {1} : {2}", typeof(T).Name, path, ex.Message);
                return null;
            }
        }

        private static void Write<T>(T obj, Stream stream)
        {
            using (var writer = XmlWriter.Create(stream, WriterSettings))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
            }
        }

        private static T Read<T>(Stream stream) where T : class
        {
            using (var reader = XmlReader.Create(stream))
            {
                return new XmlSerializer(typeof(T)).Deserialize(reader) as T;
            }
        }

        private static void Log(string format, params object[] args)
        {
            try
            {
                // Logger may be unset, and any exception it throws is swallowed, so logging cannot
                // turn a false or null result into a throw.
                Logger?.Invoke(format, args);
            }
            catch
            {
            }
        }
    }
}

// Stand-in for a signage player: one device's settings, its storage folder and the SXFTC commands
// worked on that folder. Every reply starts with the code line ("20 OK", "60 FileNotFound", ...).
using System.Globalization;
using System.Text;
using Microsoft.Extensions.Primitives;

namespace SignageDevice
{
    public class Device
    {
        /// <summary>The most bytes one GetFile reply carries; the client asks for the rest by R.</summary>
        private const long GetFileBlockLimit = 1 << 20;

        public string Ip { get; }
        public string Password { get; }
        public string Storage { get; }
        public long Capacity { get; }
        public byte[] Mac { get; }
        public string Model { get; }
        public string Host { get; }
        public string Ftc { get; }
        public string Firmware { get; }

        private TimeSpan _clockOffset;
        private bool _transferring;

        public Device(Dictionary<string, string> settings)
        {
            string Get(string key, string value) => settings.TryGetValue(key, out var given) ? given : value;
            Ip = Get("ip", "127.0.0.2");
            Password = Get("password", "password");
            Storage = Path.GetFullPath(Get("storage", Path.Combine(Path.GetTempPath(), "signage-" + Ip)));
            Capacity = long.Parse(Get("capacity", "1073741824"));
            Mac = Convert.FromHexString(Get("mac", "00:00:" + string.Concat(Ip.Split('.').Select(part => byte.Parse(part).ToString("X2")))).Replace(":", ""));
            Model = Get("model", "SignageDevice");
            Host = Get("host", "signage-" + Ip.Split('.').Last());
            Ftc = Get("ftc", "1.1");
            Firmware = Get("firmware", "1.0.0");
            Directory.CreateDirectory(Storage);
        }

        public byte[] Execute(string command, Func<string, StringValues> query, byte[] body)
        {
            try
            {
                return Run(command, key => query(key).FirstOrDefault(), body);
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return Encoding.ASCII.GetBytes("60 FileNotFound\r\n");
            }
            catch (ReplyException ex)
            {
                return Encoding.ASCII.GetBytes(ex.Message + "\r\n");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return Encoding.ASCII.GetBytes("81 InternalError\r\n");
            }
        }

        private byte[] Run(string command, Func<string, string> query, byte[] body)
        {
            string PathOf(string key) => Path.Combine(Storage, (query(key) ?? throw new ReplyException("42 ParameterMissing")).TrimStart('/'));
            switch (command)
            {
                case "GetStatus":
                    var used = new DirectoryInfo(Storage).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
                    return Ok("[General Status]\r\nFirmware Version=" + Firmware
                        + "\r\nSystem Time=" + DateTime.UtcNow.Add(_clockOffset).ToString("yyyy-MM-ddTHH:mm:ssZ")
                        + "\r\nTransfer=" + (_transferring ? "Started" : "Ended")
                        + "\r\n[Storage Status]\r\nSize(byte)=" + Capacity + "\r\nSpace(byte)=" + (Capacity - used) + "\r\n");
                case "GetFileList":
                    var folder = query("D") == null ? Storage : PathOf("D");
                    var entries = new DirectoryInfo(folder).EnumerateFileSystemInfos("*", query("S") == "True" ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                        .Where(entry => query("H") == "True" || !entry.Name.StartsWith("."))
                        .Select(entry => string.Join("\t", entry is DirectoryInfo ? "D" : "F", Path.GetRelativePath(folder, entry.FullName).Replace('\\', '/'),
                            (entry as FileInfo)?.Length ?? 0, entry.LastWriteTime.ToString("yyyy-MM-ddTHH:mm:ss"), 0) + "\r\n");
                    return Ok(string.Concat(entries));
                case "GetFile":
                    using (var stream = File.OpenRead(PathOf("F")))
                    {
                        var (start, end) = Range(query("R"), stream.Length);
                        var data = new byte[Math.Min(Math.Min(end, stream.Length) - start, GetFileBlockLimit)];
                        stream.Position = start;
                        stream.ReadExactly(data);
                        return [.. Ok(start + "\t" + data.Length + "\t" + stream.Length + "\r\n"), .. data];
                    }
                case "SendFile":
                    var target = PathOf("F");
                    var (from, to) = Range(query("R"), body.Length);
                    if (to - from != body.Length)
                        throw new ReplyException("44 DataBodyError");
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (var stream = new FileStream(target, from == 0 ? FileMode.Create : FileMode.Open, FileAccess.Write))
                    {
                        stream.Position = from;
                        stream.Write(body);
                        if (query("T") == "True")
                            stream.SetLength(to);
                    }
                    return Ok();
                case "DeleteFile":
                    var victim = PathOf("F");
                    if (Directory.Exists(victim))
                        Directory.Delete(victim, query("R") == "True");
                    else if (File.Exists(victim))
                        File.Delete(victim);
                    else
                        throw new FileNotFoundException(victim);
                    return Ok();
                case "StartTransfer":
                case "EndTransfer":
                    _transferring = command == "StartTransfer";
                    return Ok();
                case "SetSysTime":
                    var time = DateTime.Parse(query("T") ?? throw new ReplyException("42 ParameterMissing"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                    _clockOffset = time - DateTime.UtcNow;
                    return Ok();
                case "InitStorage":
                    foreach (var entry in new DirectoryInfo(Storage).EnumerateFileSystemInfos())
                    {
                        if (entry is DirectoryInfo directory)
                            directory.Delete(true);
                        else
                            entry.Delete();
                    }
                    return Ok();
                default:
                    throw new ReplyException("40 CommandNotFound");
            }
        }

        /// <summary>"start-end" (end exclusive); without R, the whole of length.</summary>
        private static (long Start, long End) Range(string range, long length)
        {
            if (range == null)
                return (0, length);
            var parts = range.Split('-');
            return (long.Parse(parts[0]), long.Parse(parts[1]));
        }

        private static byte[] Ok(string payload = "") => Encoding.UTF8.GetBytes("20 OK\r\n" + payload);

        private class ReplyException(string codeLine) : Exception(codeLine)
        {
        }
    }
}

/*
 * Classifies content files and reads facts from their contents. ContentTypeCheck chooses a kind
 * from the path alone. ContentCheck then checks the file against that kind, with
 * ValidateCodingType looking at the real codec. GetContentSize and UpdateContentSize read frame or
 * image sizes and hold them to the device limit. The remaining helpers check web folders, paths
 * and writability, and build open-dialog filters from the same Regex*File settings used for
 * classifying.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using AuthoringTool.Properties;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// The result of ContentHelper.ContentCheck: Complete when the file can be registered.
    /// </summary>
    public enum ContentRegistStatus
    {
        /// <summary>
        /// Only Complete allows registration; each other value names the check that failed.
        /// </summary>
        Complete,
        InvalidContentType,
        InvalidSplitInfo,
        UnSupportCoding,
        InvalidTelop,
    }

    /// <summary>
    /// Content files: their kind by name (the Regex*File settings), their size, play time and
    /// coding read from the file itself.
    /// </summary>
    public static class ContentHelper
    {
        public static ContentType ContentTypeCheck(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return ContentType.Unknown;
            }
            // Only absolute http or https addresses count as URLs; they are tested before the file
            // patterns, so a web address never matches as a file.
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return ContentType.Url;
            }
            var settings = Settings.Default;
            // The first pattern that matches wins, so a path matching both the video and picture
            // patterns is a Video.
            if (Regex.IsMatch(path, settings.RegexVideoFile, RegexOptions.IgnoreCase)) return ContentType.Video;
            if (Regex.IsMatch(path, settings.RegexPictureFile, RegexOptions.IgnoreCase)) return ContentType.Picture;
            if (Regex.IsMatch(path, settings.RegexAudioFile, RegexOptions.IgnoreCase)) return ContentType.Audio;
            if (Regex.IsMatch(path, settings.RegexTelopFile, RegexOptions.IgnoreCase)) return ContentType.Telop;
            if (Regex.IsMatch(path, settings.RegexWebFile, RegexOptions.IgnoreCase)) return ContentType.Html;
            return ContentType.Unknown;
        }

        /// <summary>
        /// Whether a file can be registered as a content, and as which kind.
        /// </summary>
        public static ContentRegistStatus ContentCheck(string path, out ContentType type)
        {
            // A path-based kind that passes its check is returned as type, even when the status is
            // not Complete.
            type = ContentTypeCheck(path);
            switch (type)
            {
                case ContentType.Unknown:
                case ContentType.Url:
                    return ContentRegistStatus.InvalidContentType;
                case ContentType.Telop:
                    // Telops are checked for format, not coding, and fail with their own status.
                    return FileChecker.TelopFormatCheck(path) ? ContentRegistStatus.Complete : ContentRegistStatus.InvalidTelop;
                case ContentType.Picture:
                    // A bad picture is reported as a wrong kind, while a bad video or audio file
                    // is reported as an unsupported coding.
                    return ValidateCodingType(path, type) ? ContentRegistStatus.Complete : ContentRegistStatus.InvalidContentType;
                case ContentType.Video:
                case ContentType.Audio:
                    return ValidateCodingType(path, type) ? ContentRegistStatus.Complete : ContentRegistStatus.UnSupportCoding;
            }
            // Reached only for Html, the one remaining kind ContentTypeCheck returns; web contents
            // are not checked here.
            return ContentRegistStatus.Complete;
        }

        /// <summary>
        /// Whether the file's coding is one the device plays: H.264/H.265 MP4, Theora Ogg, VP8/VP9
        /// WebM, ADTS AAC, BMP/JPEG/PNG. Other kinds have no coding to check.
        /// </summary>
        public static bool ValidateCodingType(string path, ContentType type)
        {
            // Cropped and multi kinds are checked as their plain video or picture kind.
            switch (GetBaseType(type))
            {
                case ContentType.Video:
                    // The extension is compared in lower case, so ".MP4" is analysed like ".mp4";
                    // any other video extension fails.
                    switch (Path.GetExtension(path)?.ToLower())
                    {
                        case ".mp4":
                            var mpeg = MpegHelper.AnalyzeFile(path);
                            return mpeg == MpegHelper.MpegFileType.Video_H264 || mpeg == MpegHelper.MpegFileType.Video_H265;
                        case ".ogv":
                            return OggHelper.AnalyzeFile(path) == OggHelper.VideoCodecType.Theora;
                        case ".webm":
                            var webm = WebmHelper.AnalyzeFile(path);
                            return webm == WebmHelper.CodecType.V8 || webm == WebmHelper.CodecType.V9;
                    }
                    return false;
                case ContentType.Audio:
                    return AacFileHelper.IsAacFormatFile(path);
                case ContentType.Picture:
                    // Only the picture check catches exceptions, logging them and rejecting the
                    // file.
                    try
                    {
                        return FileChecker.PictureFormatCheck(path);
                    }
                    catch (Exception e)
                    {
                        SystemLog.Warning($"{path} : {e.Message}");
                        return false;
                    }
            }
            // Telop, Html, Url and other kinds have no coding, so they pass.
            return true;
        }

        /// <summary>
        /// Width and height of a video, picture or telop; Size.Empty when they cannot be read or
        /// the kind has none.
        /// </summary>
        public static Size GetContentSize(string path, ContentType type)
        {
            try
            {
                switch (GetBaseType(type))
                {
                    case ContentType.Video:
                        switch (Path.GetExtension(path)?.ToLower())
                        {
                            case ".mp4": return MpegHelper.AnalyzeFrameSize(path);
                            case ".ogv": return OggHelper.AnalyzeFrameSize(path);
                            case ".webm": return WebmHelper.AnalyzeFrameSize(path);
                        }
                        break;
                    case ContentType.Picture:
                        // The image is opened without embedded colour management or full data
                        // validation, which is enough to read its width and height.
                        using (var stream = File.OpenRead(path))
                        using (var image = System.Drawing.Image.FromStream(stream, false, false))
                        {
                            return new Size(image.Width, image.Height);
                        }
                    case ContentType.Telop:
                        var telop = Telop.LoadFromFile(path);
                        if (telop != null)
                        {
                            var size = Telop.GetTelopTextSize(telop);
                            // Text measurement can be fractional, so it is rounded up; for
                            // example, 120.3 by 40.1 becomes 121 by 41, leaving no part of the
                            // text clipped.
                            return new Size(Math.Ceiling(size.Width), Math.Ceiling(size.Height));
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Any read failure is logged and falls through to Size.Empty, like the kinds that
                // have no size.
                SystemLog.Warning($"{path} : {e.Message}");
            }
            return Size.Empty;
        }

        /// <summary>
        /// Reads the size of a video or picture source again; false when it cannot be read or is
        /// beyond the device's limit.
        /// </summary>
        public static bool UpdateContentSize(SourceFile source)
        {
            var size = GetContentSize(source.FilePath, source.ContentType);
            if (size.IsEmpty || !CheckContentSizeValidate(size.Width, size.Height))
            {
                // The source keeps its old Width and Height when the new size cannot be read or
                // exceeds the limit.
                return false;
            }
            source.Width = (decimal)size.Width;
            source.Height = (decimal)size.Height;
            return true;
        }

        /// <summary>
        /// Within Define.Resolution_Limit, in either direction.
        /// </summary>
        public static bool CheckContentSizeValidate(double width, double height)
        {
            var limit = Define.Resolution_Limit;
            // The second test allows the content turned a quarter turn. If the limit were 1920
            // wide by 1080 high, a 1080 by 1920 portrait would fail the first test but pass the
            // second.
            return (width <= limit.Width && height <= limit.Height) || (width <= limit.Height && height <= limit.Width);
        }

        /// <summary>
        /// The play time of a video or audio file as "hh:mm:ss"; empty when it has none or it
        /// cannot be read.
        /// </summary>
        public static string GetPlayTimeString(string path)
        {
            // The kind is taken from the path, so a cropped or multi kind stored elsewhere plays
            // no part here.
            var type = ContentTypeCheck(path);
            if (type != ContentType.Video && type != ContentType.Audio)
            {
                return string.Empty;
            }
            try
            {
                using (var file = TagLib.File.Create(path))
                {
                    var duration = file.Properties.Duration;
                    // The duration is rounded up to whole seconds; for example, 65.2 s becomes
                    // "00:01:06". A zero or unknown duration gives an empty string.
                    return duration > TimeSpan.Zero ? TimeSpan.FromSeconds(Math.Ceiling(duration.TotalSeconds)).ToString(@"hh\:mm\:ss") : string.Empty;
                }
            }
            catch (Exception e)
            {
                SystemLog.Warning($"{path} : {e.Message}");
                return string.Empty;
            }
        }

        public static TimeSpan ConvertStringToPlaytime(string playTime)
        {
            // Reads strings such as "00:01:06" as 66 seconds; an empty or unreadable string gives
            // zero.
            return TimeSpan.TryParse(playTime, out var time) ? time : TimeSpan.Zero;
        }

        /// <summary>
        /// Every file under a web content's root folder must be readable and fit the path
        /// limits; message names the first that does not. A source without a root folder passes.
        /// </summary>
        public static bool CheckWebContentSubItems(string rootDir, out string message)
        {
            message = null;
            if (string.IsNullOrEmpty(rootDir))
            {
                return true;
            }
            // A missing root folder is reported by its own path.
            if (!Directory.Exists(rootDir))
            {
                message = rootDir;
                return false;
            }
            foreach (var file in Directory.EnumerateFiles(rootDir, "*", SearchOption.AllDirectories))
            {
                // Messages name files relative to the root; for example, root "C:\web" and file
                // "C:\web\img\a.png" give "img\a.png".
                var relative = file.Substring(rootDir.Length).TrimStart('\\', '/');
                try
                {
                    // The file name and the full path are measured against separate limits from
                    // the settings.
                    if (Path.GetFileName(file).Length > Settings.Default.MAX_FILENAME_LEN || file.Length > Settings.Default.MAX_PATH_LEN)
                    {
                        message = relative;
                        return false;
                    }
                    // Opening and closing the file at once proves it can be read; a locked or
                    // denied file throws and is reported.
                    File.OpenRead(file).Dispose();
                }
                catch (Exception)
                {
                    message = relative;
                    return false;
                }
            }
            return true;
        }

        public static long GetSize(DirectoryInfo directory)
        {
            try
            {
                // Sums the files in every subfolder; any failure gives 0, never a partial total.
                return directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
            }
            catch (Exception e)
            {
                SystemLog.Warning($"{directory.FullName} : {e.Message}");
                return 0;
            }
        }

        /// <summary>
        /// A UNC path or a path on a network drive.
        /// </summary>
        public static bool IsNetworkPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            // A leading double backslash or a UNC URI is enough; otherwise the drive type of the
            // path's root decides.
            if (path.StartsWith(@"\\") || (Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.IsUnc))
            {
                return true;
            }
            try
            {
                // Relative paths are never network paths, and a root that DriveInfo rejects throws
                // and gives false.
                return Path.IsPathRooted(path) && new DriveInfo(Path.GetPathRoot(path)).DriveType == DriveType.Network;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static UriKind GetUriKind(string path)
        {
            // "C:\a.mp4" parses as an absolute file URI, while "a.mp4" does not and is reported as
            // relative.
            return Uri.TryCreate(path, UriKind.Absolute, out _) ? UriKind.Absolute : UriKind.Relative;
        }

        public static bool IsWritableDirectory(string path)
        {
            try
            {
                // A random file name avoids touching any existing file; failing to write or to
                // delete it both count as not writable.
                var file = Path.Combine(path, Path.GetRandomFileName());
                File.WriteAllBytes(file, new byte[0]);
                File.Delete(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetContentOpenDialogFilter()
        {
            var settings = Settings.Default;
            // Web files are not in this filter; they have their own, from GetWebOpenDialogFilter.
            return CreateFilter(Resources.FileFilter_Content, settings.RegexVideoFile, settings.RegexPictureFile, settings.RegexAudioFile, settings.RegexTelopFile);
        }

        /// <summary>
        /// A multi-display program takes audio files only (ProgramWindowPresenter.AddSourceFile).
        /// </summary>
        public static string GetContentOpenDialogFilter_MultiProgram()
        {
            return CreateFilter(Resources.FileFilter_Content, Settings.Default.RegexAudioFile);
        }

        /// <summary>
        /// The cropper splits MP4 videos and pictures.
        /// </summary>
        public static string GetContentSplitOpenDialogFilter()
        {
            return CreateFilter(Resources.FileFilter_Content, @"\.(mp4)$", Settings.Default.RegexPictureFile);
        }

        public static string GetPictureOpenDialogFilter()
        {
            return CreateFilter(Resources.FileFilter_Content, Settings.Default.RegexPictureFile);
        }

        public static string GetWebOpenDialogFilter()
        {
            return CreateFilter(Resources.FileFilter_WebFile, Settings.Default.RegexWebFile);
        }

        /// <summary>
        /// "label (*.a;*.b)|*.a;*.b" from the extension groups of the Regex*File settings.
        /// </summary>
        private static string CreateFilter(string label, params string[] regexes)
        {
            // Takes the first parenthesised group of each pattern and splits it on '|'; for
            // example, \.(mp4|mov)$ gives "*.mp4;*.mov", so the label reads "label (*.mp4;*.mov)".
            var patterns = string.Join(";", regexes
                .Select(regex => Regex.Match(regex, @"\(([^)]*)\)").Groups[1].Value)
                .SelectMany(group => group.Split('|'))
                .Select(extension => "*." + extension));
            return $"{label} ({patterns})|{patterns}";
        }

        /// <summary>
        /// Maps cropped and multi kinds to their plain kind so that size and coding checks treat
        /// them alike; other kinds are unchanged.
        /// </summary>
        private static ContentType GetBaseType(ContentType type)
        {
            switch (type)
            {
                case ContentType.CroppedVideo:
                case ContentType.MultiVideo:
                    return ContentType.Video;
                case ContentType.CroppedPicture:
                case ContentType.MultiPicture:
                    return ContentType.Picture;
            }
            return type;
        }
    }
}

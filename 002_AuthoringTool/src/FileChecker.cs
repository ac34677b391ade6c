/*
 * Validates source material files before use. SourceFileCheck requires the file to exist and then
 * dispatches on the declared content type to a per-type check, while SourceFileExistsCheck only
 * tests presence. Each per-type check first asks ContentHelper.ContentTypeCheck to classify the
 * path and rejects any mismatch, then applies its own test. checkCharacterCodet matches a
 * four-character codec code against fixed read-only tables and logs the outcome to the console.
 * All members are static and share no state beyond those tables.
 */
using Garlatix.Renrenia;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace AuthoringTool
{
    /// <summary>
    /// 素材ファイルのフォーマットチェック用クラス
    /// </summary>
    public class FileChecker
    {
        /// <summary>
        /// h264のFCC一覧
        /// </summary>
        private static readonly string[] h264Table = new string[] {
            "H264", "h264", "X264", "x264", "avc1", "AVC1", "davc", "DAVC",
            "vvvc", "ai1p", "ai1q", "ai12", "ai13", "ai15", "ai16", "ai5p",
            "ai5q", "ai52", "ai53", "ai55", "ai56", "aivx", "x3eV", "Q264",
            "V264", "GAVC", "UMSV", "rv64" }; //General, mutant等の一部含む

        /// <summary>
        /// h265のFCC一覧
        /// </summary>
        private static readonly string[] h265Table = new string[] {
           "HEVC","hvc1","hev1"};

        /// <summary>
        /// vp8のFCC一覧
        /// </summary>
        private static readonly string[] vp8Table = new string[] {
            "VP80",};
        /// <summary>
        /// vp9のFCC一覧
        /// </summary>
        private static readonly string[] vp9Table = new string[]{
            "VP90",
        };

        /// <summary>
        /// ソースファイルのフォーマットをチェックする
        /// </summary>
        /// <param name="sf"></param>
        /// <returns></returns>
        public static bool SourceFileCheck(SourceFile sf)
        {
            // A missing file fails before the content type is consulted, so no type-specific check
            // ever runs on an absent path.
            if (!File.Exists(sf.FilePath))
            {
                return false;
            }

            // Video and Audio pass on existence alone; Picture, Telop and Html get a format check
            // of their own.
            switch (sf.ContentType)
            {
                case ContentType.Video:
                    return true;
                case ContentType.Picture:
                    return PictureFormatCheck(sf.FilePath);
                case ContentType.Telop:
                    return TelopFormatCheck(sf.FilePath);
                case ContentType.Html:
                    return WebFormatCheck(sf.FilePath);
                case ContentType.Audio:
                    return true;
                // Any content type without a case, Url included, returns false here, although
                // SourceFileExistsCheck accepts Url.
                default:
                    return false;
            }
        }

        /// <summary>
        /// ソースファイルが存在するか確認する
        /// </summary>
        /// <param name="sf"></param>
        /// <returns></returns>
        public static bool SourceFileExistsCheck(SourceFile sf)
        {
            // Url sources are accepted without touching the file system.
            if (sf.ContentType == ContentType.Url)
            {
                return true;
            }
            if (sf.ContentType == ContentType.Html)
            {
                // Html sources need their RootDir directory to exist as well as the FilePath file
                // checked below.
                if (!Directory.Exists(sf.RootDir))
                {
                    return false;
                }
            }
            return File.Exists(sf.FilePath);
        }
        /// <summary>
        /// パスで指定されたファイルが動画ファイルかどうかをチェックする
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool VideoFileCheck(string filePath)
        {
            if (ContentHelper.ContentTypeCheck(filePath) != ContentType.Video) { return false; }

            return checkCharacterCodet(string.Empty);
        }
        /// <summary>
        /// 引数の四文字が対応コーデックの一覧にあったらtrue
        /// </summary>
        /// <param name="fcc">4文字コード</param>
        /// <returns></returns>
        public static bool checkCharacterCodet(string fcc)
        {
            // Matching is exact and case-sensitive through Array.IndexOf, so case variants need
            // their own table entries, as with avc1 and AVC1; tables are tried H.265 first, then
            // H.264, VP8 and VP9, and the first hit returns true.
            Console.WriteLine("Four character code = " + fcc);
            if (Array.IndexOf(h265Table, fcc) >= 0) { Console.WriteLine("File format is H265"); return true; }
            if (Array.IndexOf(h264Table, fcc) >= 0) { Console.WriteLine("File format is H264"); return true; }
            if (Array.IndexOf(vp8Table, fcc) >= 0) { Console.WriteLine("File format is VP8"); return true; }
            if (Array.IndexOf(vp9Table, fcc) >= 0) { Console.WriteLine("File format is VP9"); return true; }

            //Intial codeオプションがProResとかになっているかどうか確認する方法なかったので全部リストにしました。

            Console.WriteLine("Invalid file format");
            // A null or unlisted code ends here with false.
            return false;

        }
        /// <summary>
        /// パスで指定されたファイルが画像ファイルかどうかをチェックする
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool PictureFormatCheck(string filePath)
        {
            // A path not classified as a picture is rejected before any attempt to open it.
            if (ContentHelper.ContentTypeCheck(filePath) != ContentType.Picture){ return false; }

            // Image.FromFile throws on a file it cannot decode instead of returning false, and the
            // using block disposes the image so the file is released. Only BMP, JPEG and PNG pass,
            // compared by RawFormat; GIF, TIFF and other formats that load successfully still
            // return false.
            using (Image img = Image.FromFile(filePath))
            {
                //Bmp, Jpeg, Png のほかにGif, EMF, TIFF, Icon :omae..
                //gifがアニメーションしない現象に要注意
                return (
                    img.RawFormat.Equals(
                    System.Drawing.Imaging.ImageFormat.Bmp) ||
                    img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg) ||
                    img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png));
            }
        }

        /// <summary>
        /// パスで指定されたファイルがテロップファイルかどうかをチェックする
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool TelopFormatCheck(string filePath)
        {
            if (ContentHelper.ContentTypeCheck(filePath) != ContentType.Telop) { return false; }
            // Validity rests solely on LoadFromFile returning a non-null telop object.
            return Telop.LoadFromFile(filePath) != null;

        }
        /// <summary>
        /// パスで指定されたファイルがHTMLファイルかどうかをチェックする
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool WebFormatCheck(string filePath)
        {
            // Only the path classification is checked; the HTML content itself is never read.
            if (ContentHelper.ContentTypeCheck(filePath) != ContentType.Html) { return false; }
            return true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace AuthoringTool
{
    /// <summary>
    /// The browser preview of a program: the page and script HtmlManager writes, in a folder of
    /// the user's temporary folder that DeletePreviewFiles removes.
    /// </summary>
    public static class Preview
    {
        private static readonly string PreviewDirectory = Path.Combine(Path.GetTempPath(), "SignControlPreview");

        /// <summary>
        /// Writes the preview of the program; mainUrl is the page to open.
        /// </summary>
        public static bool CreatePreviewFiles(Program program, out string mainUrl)
        {
            mainUrl = null;
            try
            {
                DeletePreviewFiles();
                Directory.CreateDirectory(PreviewDirectory);
                if (new HtmlManager().Create(PreviewDirectory, new List<Program> { program }) != HtmlManager.HtmlFileError.Complete)
                {
                    return false;
                }
                mainUrl = Path.Combine(PreviewDirectory, program.Id.ToString("0000") + ".html");
                return true;
            }
            catch (Exception e)
            {
                SystemLog.Error($"Create preview : {e.Message}");
                return false;
            }
        }

        public static void DeletePreviewFiles()
        {
            try
            {
                if (Directory.Exists(PreviewDirectory))
                {
                    Directory.Delete(PreviewDirectory, true);
                }
            }
            catch (Exception e)
            {
                SystemLog.Warning($"Delete preview : {e.Message}");
            }
        }
    }
}

/*
 * Stores a video file name paired with a multi-display layout as XML and reads it back. SaveToFile
 * serializes the current instance to a path, creating the parent folder first; LoadFromFile
 * rebuilds an instance from such a file and gives null instead of throwing when the file is
 * missing or cannot be deserialized.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AuthoringTool.Data
{
    [Serializable, XmlRoot]
    public class MultiVideo
    {
        public string FileName { get; set; }
        public MultiDisplayLayout Layout { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// loading.
        /// </summary>
        public MultiVideo()
        {
        }

        public MultiVideo(string fileName, MultiDisplayLayout layout)
        {
            this.FileName = fileName;
            this.Layout = layout;
        }

        /// <summary>
        /// An IO or serialization failure is written to the console and then passed on to the caller.
        /// </summary>
        public void SaveToFile(string filePath)
        {
            try
            {
                string dirPath = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                // If the folder still does not exist after the create attempt, the save ends
                // without writing and without an exception.
                if (!Directory.Exists(dirPath))
                {
                    Console.WriteLine("MultiVideo file save failed. Create directory is failed");
                    return;
                }

                var serializer = new XmlSerializer(typeof(MultiVideo));
                // A file already at this path is overwritten, not appended to.
                using (StreamWriter writer = new StreamWriter(filePath))
                {
                    serializer.Serialize(writer, this);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        public static MultiVideo LoadFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                var deserializer = new XmlSerializer(typeof(MultiVideo));
                using (StreamReader streamReader = new StreamReader(filePath))
                {
                    return (MultiVideo)deserializer.Deserialize(streamReader);
                }
            }
            catch (System.Exception)
            {
                // Any read or parse failure gives the same null as a missing file, so callers
                // cannot tell the two apart.
                return null;
            }
            
        }
    }
}

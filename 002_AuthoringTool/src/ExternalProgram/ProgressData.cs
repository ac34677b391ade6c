using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Xml.Serialization;

namespace AuthoringTool.ExternalProgram
{
    /// <summary>
    /// クロッパー側の進捗を受け取るためのデータ
    /// </summary>
    public class ProgressData : CropperEventData
    {
        /// <summary>一応ここでも定義する</summary>
        public override CropperEventConstants.EventId EventId
        {
            get { return CropperEventConstants.EventId.Progress; }
        }

        public string FileName { get; }

        public byte Progress { get; }

        /// <summary>
        /// The first byte is the progress and the rest is the UTF-8 file name, so a 9-byte packet
        /// gives an 8-byte name. A dataSize of zero makes the count negative and throws.
        /// </summary>
        public ProgressData(byte[] data, int dataSize)
        {
            this.Progress = data[0];
            this.FileName = Encoding.UTF8.GetString(data, 1, dataSize - 1);
        }

        [XmlRoot]
        public class EventProgressInfo
        {
            [XmlElement]
            public string FileName { get; set; }

            [XmlElement]
            public byte Progress { get; set; } = 0;
        }
    }
}

/*
 * Describes one piece of playable content: its id, display name, source file id, play time in
 * seconds and content type. PlayTimeString formats the play time for display, so 3725 seconds
 * shows as 01:02:05.
 */
using System;
using System.Xml.Serialization;

namespace AuthoringTool
{
    /// <summary>
    /// <para>ファイル管理クラス</para>
    /// </summary>
    [Serializable()]
    [XmlRoot]
    public class ContentFile : IIdentifiable
    {
        //*************************************************/
        // プロパティ
        //*************************************************/

        /// <summary>
        /// 識別子
        /// </summary>
        [XmlAttribute("Id")]
        public long Id { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("SourceFileID")]
        public long SourceFileID { get; set; }

        /// <summary>
        /// 再生時間
        /// </summary>
        [XmlElement("PlayTime")]
        public Int32 PlayTime { get; set; }

        /// <summary>
        /// 素材種別
        /// </summary>
        [XmlElement("ContentType")]
        public ContentType ContentType { get; set; }

        /// <summary>
        /// 表示用文字列型再生時間
        /// </summary>
        [XmlIgnore]
        public string PlayTimeString => TimeSpan.FromSeconds(PlayTime).ToString();

        //*************************************************/
        // メソッド
        //*************************************************/

        /// <summary>
        /// 再生コンテンツ：コンストラクタ
        /// </summary>
        public ContentFile(SourceFile sourceFile)
        {
            // An Id of -1 marks the entry as not yet numbered, so inserting it into an
            // AutoIncrementCollection assigns the next free id.
            Id = -1;
            // Takes the source file's values once, at construction; later edits to the source file
            // do not reach this entry.
            SourceFileID = sourceFile.Id;
            Name = sourceFile.Name;
            PlayTime = sourceFile.PlayTime;
            ContentType = sourceFile.ContentType;
        }

        /// <summary>
        /// 待機コンテンツ：コンストラクタ
        /// </summary>
        public ContentFile(int playTime)
        {
            // Blank content carries only a duration; Id stays 0 and Name stays null, and Insert
            // numbers it just like the -1 case.
            PlayTime = playTime;
            ContentType = ContentType.Blank;
        }

        /// <summary>
        /// 本クラス：デフォルトコンストラクタ
        /// </summary>
        public ContentFile()
        {
            Name = string.Empty;
            PlayTime = 0;
        }
    }
}

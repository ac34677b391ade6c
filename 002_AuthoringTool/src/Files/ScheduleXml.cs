using System;
using System.Collections.Generic;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming
#pragma warning disable CS0659 // GetHashCode をオーバーライドせずに Object.Equals(object o) をオーバーライドします。

namespace AuthoringTool.Files
{
    /// <summary>
    /// スケジュール情報(ファイル) の XML クラス
    /// </summary>
    [XmlRoot("FileInfo")]
    public class ScheduleXml
    {
        /// <summary>
        /// スケジュールファイルフォーマットバージョン
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// スケジュール情報
        /// </summary>
        [XmlElement]
        public ScheduleInfoTag ScheduleInfo { get; set; }

        /// <summary>
        /// 標準コンストラクタ
        /// </summary>
        public ScheduleXml()
        {
            // Default version for new schedule files; a loaded file's Version attribute replaces
            // it.
            Version = "1.0";
        }
    }

    /// <summary>
    /// 初期値プログラム設定情報の XML クラス
    /// </summary>
    [XmlRoot("Default")]
    public class DefaultPlaylist
    {
        /// <summary>
        /// 初期値プログラム
        /// </summary>
        [XmlAttribute]
        public string Playlist { get; set; }

        /// <summary>
        /// 初期値プログラム付きコンストラクタ
        /// </summary>
        public DefaultPlaylist( string playlist )
        {
            Playlist = playlist;
        }

        /// <summary>
        /// 標準コンストラクタ
        /// </summary>
        public DefaultPlaylist()
        {
            // With a null Playlist the Default element is written without its Playlist attribute.
            Playlist = null;
        }
    }

    /// <summary>
    /// スケジュール情報の XML クラス
    /// </summary>
    [XmlRoot("ScheduleInfo")]
    public class ScheduleInfoTag
    {
        /// <summary>
        /// スケジュールの名前
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// マルチディスプレイの行数
        /// </summary>
        [XmlAttribute]
        public int Rows { get; set; }

        /// <summary>
        /// 初期値プログラム設定情報
        /// </summary>
        [XmlElement]
        public DefaultPlaylist Default { get; set; }

        /// <summary>
        /// 行列指定するかどうか
        /// </summary>
        [XmlIgnore]
        public bool RowsSpecified { get => Rows * Columns > 1; }

        /// <summary>
        /// マルチディスプレイの列数
        /// </summary>
        [XmlAttribute]
        public int Columns { get; set; }

        /// <summary>
        /// 行列指定するかどうか
        /// </summary>
        [XmlIgnore]
        public bool ColumnsSpecified { get => Rows * Columns > 1; }
        /// <summary>
        /// プログラムの再生スケジュールリスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Schedule")]
        public List<ScheduleTag> ScheduleList { get; set; }

        /// <summary>
        /// 標準コンストラクタ
        /// </summary>
        public ScheduleInfoTag()
        {
            // Rows and Columns are written only when Rows * Columns > 1, e.g. 2 by 1 writes both
            // and 1 by 1 writes neither.
            Rows = 1;
            Columns = 1;
        }
    }

    /// <summary>
    /// スケジュールの XML クラス
    /// </summary>
    [XmlRoot("Schedule")]
    public class ScheduleTag
    {
        /// <summary>
        /// 実際にはフォーマット文字列として扱う
        /// </summary>
        [XmlIgnore]
        public DateTime Start { get; set; }

        /// <summary>
        /// プログラムの再生開始日時
        /// </summary>
        [XmlAttribute]
        public string StartTime { get => Start.ToString( "s" ); set => Start = DateTime.Parse( value ); }
        /// <summary>
        /// 実際にはフォーマット文字列として扱う
        /// </summary>
        [XmlIgnore]
        public DateTime End { get; set; }

        /// <summary>
        /// プログラムの再生終了日時
        /// </summary>
        [XmlAttribute]
        public string EndTime { get => End.ToString( "s" ); set => End = DateTime.Parse( value ); }

        /// <summary>
        /// 再生するプログラム名
        /// </summary>
        [XmlAttribute]
        public string Playlist { get; set; }

        /// <summary>
        /// スケジュールの元の開始時刻
        /// </summary>
        /// <remarks> screen_save.exe の最適化機能にて、 スケジュールの開始タイミングを変更した場合に
        ///           保存時に時刻が変化することへの対応として、スケジュールの開始時刻が保存時に変化しても
        ///           この値を強制保存すれば変化前の値を保存可能 </remarks>
        [XmlIgnore]
        public DateTime? OriginalStart { get; set; }

        /// <summary>
        /// スケジュールの元の開始時刻
        /// </summary>
        [XmlAttribute]
        public string OriginalStartTime
        {
            // Null gives an empty string, but OriginalStartTimeSpecified already keeps the
            // attribute out in that case.
            get { return OriginalStart?.ToString( "s" ) ?? ""; }
            // An empty or missing value maps back to null, so a schedule without an original start
            // reads back as null.
            set { OriginalStart = (!string.IsNullOrEmpty( value )) ? (DateTime?)DateTime.Parse( value ) : null; }
        }

        /// <summary>
        /// OriginalStartTime を保存するかどうか
        /// </summary>
        [XmlIgnore]
        public bool OriginalStartTimeSpecified => OriginalStart != null;
    }
}

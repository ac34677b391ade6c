using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming
#pragma warning disable CS0659 // GetHashCode をオーバーライドせずに Object.Equals(object o) をオーバーライドします。

namespace AuthoringTool.Files
{
    /// <summary>
    /// プログラム情報 XML クラス
    /// </summary>
    [XmlRoot("FileInfo")]
    public class PlaylistXml
    {
        /// <summary>
        /// プログラム情報ファイルフォーマットバージョン
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// プログラムのタイプ
        /// </summary>
        [XmlElement]
        public ProgramTag Program { get; set; }

        /// <summary>
        /// 標準コンストラクタ
        /// </summary>
        public PlaylistXml()
        {
            // Set here so every new program file is written with version "1.0" unless the caller
            // changes it.
            Version = "1.0";
        }
    }

    /// <summary>
    /// プログラム情報クラス
    /// </summary>
    [XmlRoot("Program")]
    public class ProgramTag
    {
        /// <summary>
        /// プログラムの種類
        /// </summary>
        public enum LayerType
        {
            /// <summary>シングルレイヤー</summary>
            SingleLayer,
            /// <summary>マルチレイヤー</summary>
            MultiLayer,
            /// <summary>マルチディスプレイ</summary>
            MultiDisplay
        }
        /// <summary>
        /// プログラムの名前
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// マルチディスプレイの行数
        /// </summary>
        [XmlAttribute]
        public int Rows { get; set; }

        /// <summary>
        /// プログラムの種類
        /// </summary>
        [XmlAttribute]
        public LayerType Type { get; set; }

        /// <summary>
        /// プログラムの領域の幅
        /// </summary>
        [XmlAttribute]
        public int Width { get; set; }

        /// <summary>
        /// プログラムの領域の高さ
        /// </summary>
        [XmlAttribute]
        public int Height { get; set; }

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
        /// レイヤーリスト
        /// </summary>
        [XmlElement]
        public LayerListTag LayerList { get; set; }

        /// <summary>
        /// 標準コンストラクタ
        /// </summary>
        public ProgramTag()
        {
            // Starting at 1 by 1 makes Rows * Columns equal 1, so both attributes are left out
            // until a grid larger than one cell is set.
            Rows = 1;
            Columns = 1;
        }
    }
    /// <summary>
    /// レイヤー情報の XML クラス
    /// </summary>
    public class LayerListTag
    {
        /// <summary>
        /// レイヤーリスト
        /// </summary>
        [XmlElement("Layer")]
        public List<LayerTag> LayerList { get; set; }

        /// <summary>
        /// オーディオレイヤー
        /// </summary>
        [XmlElement]
        public AudioLayerTag AudioLayer { get; set; }

        /// <summary>
        /// オーディオレイヤーを保存するかどうか
        /// </summary>
        [XmlIgnore]
        public bool AudioLayerSpecified => AudioLayer != null;
    }
    /// <summary>
    /// レイヤー情報の XML クラス
    /// </summary>
    [XmlRoot("Layer")]
    public class LayerTag
    {
        /// <summary>
        /// レイヤーの領域のアスペクト比の扱いを示す
        /// </summary>
        public enum AspectType
        {
            /// <summary>アスペクト比は無視して分割された領域に収まるように拡大縮小</summary>
            Fit,
            /// <summary>アスペクト比を保って分割された領域の中に収まるように拡大縮小</summary>
            Keep
        }
        /// <summary>
        /// レイヤー ID
        /// </summary>
        [XmlAttribute("ID")]
        public long Id { get; set; }
        /// <summary>
        /// レイヤーの領域の幅
        /// </summary>
        [XmlAttribute]
        public double Width { get; set; }

        /// <summary>
        /// レイヤーの領域の高さ
        /// </summary>
        [XmlAttribute]
        public double Height { get; set; }

        /// <summary>
        /// レイヤーの領域の位置の X 座標
        /// </summary>
        [XmlAttribute]
        public double PosX { get; set; }

        /// <summary>
        /// レイヤーの領域の位置の Y 座標
        /// </summary>
        [XmlAttribute]
        public double PosY { get; set; }

        /// <summary>
        /// レイヤーの領域のアスペクト比の扱い
        /// </summary>
        [XmlAttribute]
        public AspectType Aspect { get; set; }

        /// <summary>
        /// コンテンツリスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Content")]
        public List<ContentTag> Playlist { get; set; }
    }

    /// <summary>
    /// stereo レイヤー情報の XML クラス
    /// </summary>
    [XmlRoot("AudioLayer")]
    public class AudioLayerTag
    {
        /// <summary>
        /// stereo レイヤー情報リスト
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Content")]
        public List<ContentTag> Playlist { get; set; }
    }

    /// <summary>
    /// コンテンツ情報 XML クラス
    /// </summary>
    [XmlRoot("Content")]
    public class ContentTag
    {

        /// <summary>
        /// 元ファイルのフルパス
        /// </summary>
        [XmlIgnore]
        public string FullPath { get; set; }

        /// <summary>
        /// 出力ファイルパス
        /// </summary>
        [XmlAttribute]
        public string Path { get; set; }

        /// <summary>
        /// 出力ファイル名
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }


        /// <summary>
        /// 再生時間
        /// </summary>
        [XmlAttribute]
        public int PlayTime { get; set; }

        /// <summary>
        /// オリジナルの横幅
        /// タグの属性としては Media.Width から取得したデータを想定しているため、default は nan にすることで
        /// 画像処理の互換性を取っている
        /// </summary>
        [XmlAttribute]
        public double Width { get; set; }
        /// <summary>
        /// 出力時に Width が必要かどうかのフィルター
        /// </summary>
        [XmlIgnore]
        public bool WidthSpecified => !double.IsNaN( Width );
        
        /// <summary>
        /// オリジナルの高さ
        /// タグの属性としては Media.Height から取得したデータを想定しているため、default は nan にすることで
        /// 画像処理の互換性を取っている
        /// </summary>
        [XmlAttribute]
        public double Height { get; set; }

        /// <summary>
        /// 出力時に Height が必要かどうかのフィルター
        /// </summary>
        [XmlIgnore]
        public bool HeightSpecified => !double.IsNaN( Height );
        
        /// <summary>
        /// 動画コンテンツの場合のコンテンツ再生時間
        /// </summary>
        [XmlAttribute]
        public int ContentTime { get; set; }

        /// <summary>
        /// ContentTime が必要かどうかのフィルター
        /// </summary>
        [XmlIgnore]
        public bool ContentTimeSpecified => ContentTime != 0;

        /// <summary>
        /// 背景色
        /// </summary>
        /// <remarks>背景色が設定されていない場合はプロパティがnull</remarks>
        [XmlAttribute]
        public string Background { get; set; }

        /// <summary>
        /// Background が必要かどうかのフィルター
        /// </summary>
        [XmlIgnore]
        public bool BackgroundSpecified => Background != null;

        /// <summary>
        /// TelopSpeed
        /// </summary>
        [XmlAttribute]
        public int TelopSpeed { get; set; }

        /// <summary>
        /// TelopSpeed が必要かどうかのフィルター
        /// </summary>
        [XmlIgnore]
        public bool TelopSpeedSpecified => TelopSpeed != 0;
        
        /// <summary>
        /// 標準コンストラクタ
        /// </summary>
        public ContentTag()
        {
            // NaN means unknown size; WidthSpecified and HeightSpecified then drop the attributes,
            // and a size read from a file replaces NaN.
            Width = double.NaN;
            Height = double.NaN;
            // Zero ContentTime and TelopSpeed and a null Background all keep their attributes out
            // of the output.
            ContentTime = 0;
            Background = null;
            TelopSpeed = 0;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fullPath">元ファイルのフルパス</param>
        /// <param name="path">出力ファイルのパス</param>
        /// <param name="name">出力ファイル名</param>
        /// <param name="playTime">再生時間</param>
        public ContentTag(string fullPath, string path, string name, int playTime) : this()
        {
            // The full path is held in memory only and is never written to XML.
            FullPath = fullPath;
            Path = path;
            Name = name;
            PlayTime = playTime;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fullPath">元ファイルのフルパス</param>
        /// <param name="path">出力ファイルのパス</param>
        /// <param name="name">出力ファイル名</param>
        /// <param name="playTime">再生時間</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        public ContentTag(string fullPath, string path, string name, int playTime, double width, double height) : this(fullPath, path, name, playTime)
        {
            // Chained through the four-argument constructor, so Background and TelopSpeed keep
            // their defaults and are not written.
            Width = width;
            Height = height;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fullPath">元ファイルのフルパス</param>
        /// <param name="path">出力ファイルのパス</param>
        /// <param name="name">出力ファイル名</param>
        /// <param name="playTime">再生時間</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="contentTime">動画コンテンツ再生時間</param>
        public ContentTag(string fullPath, string path, string name, int playTime, double width, double height, int contentTime) : this(fullPath, path, name, playTime)
        {
            Width = width;
            Height = height;
            ContentTime = contentTime;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fullPath">元ファイルのフルパス</param>
        /// <param name="path">出力ファイルのパス</param>
        /// <param name="name">出力ファイル名</param>
        /// <param name="playTime">再生時間</param>
        /// <param name="contentTime">動画コンテンツ再生時間</param>
        public ContentTag(string fullPath, string path, string name, int playTime, int contentTime) : this(fullPath, path, name, playTime)
        {
            ContentTime = contentTime;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fullPath">元ファイルのフルパス</param>
        /// <param name="path">出力ファイルのパス</param>
        /// <param name="name">出力ファイル名</param>
        /// <param name="playTime">再生時間</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="background">背景色</param>
        /// <param name="telopSpeed">テロップ速度</param>
        public ContentTag(string fullPath, string path, string name, int playTime, double width, double height, string background, int telopSpeed) : this(fullPath, path, name, playTime)
        {
            // A background of null keeps the attribute out, while an empty string still writes
            // Background="".
            Width = width;
            Height = height;
            Background = background;
            TelopSpeed = telopSpeed;
        }
    }
}

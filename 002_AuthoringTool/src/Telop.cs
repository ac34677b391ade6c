/*
 * Holds the settings of a caption and persists them as XML through XmlSerializer, which Clone,
 * SaveToFile and LoadFromFile all use. Colors are kept as HTML color strings. The setters convert
 * WPF colors into that form, and CreateImage parses them back for GDI+ drawing. CreateImage sizes
 * a bitmap from GetTelopTextSize and renders the text into it. SaveToFile writes the XML and a
 * matching .bmp side by side. The static helpers turn a TelopSpeed into pixels per second through
 * Define.TelopSpeedMovingDic and derive scroll distances and play times from it.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AuthoringTool
{
    /// <summary>
    /// テロップのプロパティ類を格納するクラス
    /// </summary>
    [Serializable]
    [XmlRoot]
    public class Telop
    {
        #region プロパティ

        /// <summary>
        /// テロップの名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 影テロップの場合はtrue
        /// </summary>
        public bool Shadow { get; set; }

        /// <summary>
        /// 時刻テロップ
        /// </summary>
        public bool Clock { get; set; }

        /// <summary>
        /// 不透明度
        /// </summary>
        public double Opacity { get; set; }

        /// <summary>
        /// テロップ速度
        /// </summary>
        public TelopSpeed Speed { get; set; }

        /// <summary>
        /// フォントサイズ
        /// </summary>
        public int FontSize { get; set; }

        /// <summary>
        /// フォントスタイル
        /// </summary>
        public string FontFamilySource { get; set; }

        /// <summary>
        /// 前景色(HTMLサポートに合わせて文字列で保持する)
        /// </summary>
        public string ForeColor { get; set; }

        /// <summary>
        /// 背景色
        /// </summary>
        public string BackColor { get; set; }

        /// <summary>
        /// 影テロップの影部分の色
        /// </summary>
        public string ShadowColor { get; set; }

        /// <summary>
        /// テロップ位置
        /// </summary>
        public TelopPosition Position { get; set; }

        /// <summary>
        /// テロップ文言
        /// </summary>
        public string Text { get; set; }

        #endregion


        #region コンストラクタ

        /// <summary>コンストラクタ</summary>
        public Telop()
        {
            // These defaults also matter for XML loading. XmlSerializer calls this constructor and
            // then overwrites only the elements present, so a file missing an element keeps the
            // value set here.
            Name = string.Empty;
            Shadow = false;
            Clock = false;
            Opacity = 1;
            // Colors go through the setters so they are stored as HTML strings, like any color set
            // later.
            SetForeColor(System.Windows.Media.Colors.White);
            SetBackColor(System.Windows.Media.Colors.Black);
            SetShadowColor(System.Windows.Media.Colors.Black);
            FontFamilySource = Properties.Resources.DefaultFontName;
            FontSize = 24;
            Speed = TelopSpeed.Middle;
            Position = TelopPosition.Top;
            Text = "";
        }

        #endregion


        #region ディープコピー

        public Telop Clone()
        {
            // Makes a deep copy by an XML round trip, so only public read-write properties
            // survive. The stream must be rewound with Seek before deserializing, or the reader
            // would start at its end.
            using (var ms = new MemoryStream())
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Telop));
                serializer.Serialize(ms, this);                      // 現在のインスタンスをシリアライズ
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                return (Telop)serializer.Deserialize(ms);  // デシリアライズして返す
            }
        }

        #endregion




        /// <summary>
        /// 前景色を設定する
        /// </summary>
        /// <param name="color"></param>
        public void SetForeColor(System.Windows.Media.Color color)
        {
            this.ForeColor = CommonConverter.ConvertColorToHtmlString(color);
        }

        /// <summary>
        /// 背景色を設定する
        /// </summary>
        /// <param name="color"></param>
        public void SetBackColor(System.Windows.Media.Color color)
        {
            this.BackColor = CommonConverter.ConvertColorToHtmlString(color);
        }

        /// <summary>
        /// 影色を設定する
        /// </summary>
        /// <param name="color"></param>
        public void SetShadowColor(System.Windows.Media.Color color)
        {
            this.ShadowColor = CommonConverter.ConvertColorToHtmlString(color);
        }

        /// <summary>
        /// 指定のパス・ファイル名でビットマップ画像を出力する
        /// </summary>
        /// <param name="imageFileName">出力するビットマップ画像のパス付きファイル名</param>
        public void CreateImage(string imageFileName)
        {
            // The bitmap is the measured text size rounded up to whole pixels, for example 120.3 ×
            // 27.6 becomes 121 × 28.
            System.Drawing.SizeF textSize = GetTelopTextSize(this);
            int width = (int)Math.Ceiling(textSize.Width);
            int height = (int)Math.Ceiling(textSize.Height);

            // 矩形格納用のビットマップのインスタンスを生成
            var image = new System.Drawing.Bitmap(width, height);

            // 描画先とするImageオブジェクトからGraphicsオブジェクトを作成する
            var g = System.Drawing.Graphics.FromImage(image);

            // フォントオブジェクトを生成する
            var font1 = new System.Drawing.Font(this.FontFamilySource, this.FontSize, System.Drawing.GraphicsUnit.Pixel);

            try
            {
                // FromHtml parses the stored strings. A string it cannot parse throws here, and
                // the finally block still disposes the bitmap, graphics and font.
                System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(ForeColor);
                System.Drawing.Color backColor = System.Drawing.ColorTranslator.FromHtml(BackColor);
                System.Drawing.Color shadowColor = System.Drawing.ColorTranslator.FromHtml(ShadowColor);

                // テロップ背景ブラシで全体を塗る
                g.FillRectangle(new System.Drawing.SolidBrush(backColor), 0, 0, width, height);

                if (Shadow) // 影テロップの場合は影部分のテロップを描画
                {
                    // The shadow is drawn first, 5 pixels right and down, so the main text drawn
                    // afterwards at the origin lies on top of it.
                    float shadowIndex = 5;
                    g.DrawString(this.Text, font1, new System.Drawing.SolidBrush(shadowColor), shadowIndex, shadowIndex);
                }

                // テロップ文字を描画する
                g.DrawString(this.Text, font1, new System.Drawing.SolidBrush(color), 0, 0);

                // Saved as BMP whatever extension imageFileName has.
                image.Save(imageFileName, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally 
            {
                image.Dispose();
                g.Dispose();
                font1.Dispose();
            }
        }

        /// <summary>
        /// 現在の内容をファイルへ保存する
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveToFile(string filePath)
        {
            try
            {
                // The XML is written first and the image second, at the same path with a .bmp
                // extension. If drawing fails, the XML file has already been written, and the
                // exception is passed on after logging.
                var xmlrr = new System.Xml.Serialization.XmlSerializer(typeof(Telop));
                using (StreamWriter xmlsw = new StreamWriter(filePath))
                {
                    xmlrr.Serialize(xmlsw, this);
                }

                this.CreateImage(System.IO.Path.ChangeExtension(filePath, ".bmp"));
            }
            catch (Exception e)
            {
                // Errors are written to the console and then passed on to the caller.
                System.Console.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// ファイルからTelopを作成する
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static Telop LoadFromFile(string filePath)
        {
            // A missing file or any deserialization error gives null rather than an exception.
            if (!File.Exists(filePath)) { return null; }

            try
            {
                var xmlrr = new System.Xml.Serialization.XmlSerializer(typeof(Telop));
                using (StreamReader xmlsw = new StreamReader(filePath))
                {
                    return (Telop)xmlrr.Deserialize(xmlsw);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 文言の長さからテロップサイズを取得する
        /// </summary>
        /// <param name="telop"></param>
        /// <returns></returns>
        public static System.Drawing.SizeF GetTelopTextSize(Telop telop)
        {
            // The 300 × 300 bitmap only supplies a Graphics to measure with; MeasureString is not
            // limited to its size.
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(300, 300);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image);

            string family = telop.FontFamilySource;
            int size = telop.FontSize;

            // Measured with the same font family, size and pixel unit that CreateImage draws with,
            // so the bitmap it sizes matches the drawn text.
            System.Drawing.SizeF textSize = g.MeasureString(telop.Text, new System.Drawing.Font(family, size, System.Drawing.GraphicsUnit.Pixel));

            image.Dispose();
            g.Dispose();

            return textSize;
        }

        /// <summary>
        /// テロップの幅を取得する
        /// </summary>
        /// <param name="telop"></param>
        /// <returns></returns>
        public static double GetTelopTextWidth(Telop telop)
        {
            return GetTelopTextSize(telop).Width;
        }

        /// <summary>
        /// 経過秒数によるテロップの移動量を返す
        /// </summary>
        /// <param name="ellapsedSeconds"></param>
        /// <param name="speed"></param>
        /// <returns></returns>
        public static double GetTelopPosition(int ellapsedSeconds, TelopSpeed speed)
        {
            // Falls back to the Middle entry when the speed has no entry of its own. Middle must
            // therefore be in the dictionary, or the indexer throws KeyNotFoundException.
            int tmp = Define.TelopSpeedMovingDic[TelopSpeed.Middle];

            if (Define.TelopSpeedMovingDic.ContainsKey(speed))
            {
                tmp = Define.TelopSpeedMovingDic[speed];
            }

            // Distance is seconds times pixels per second. For example, 3 seconds at a table value
            // of 40 gives 120 pixels.
            return ellapsedSeconds * tmp;
        }

        /// <summary>
        /// 最大スクロール量を超えないテロップの終了位置を返す
        /// </summary>
        /// <param name="currentPos"></param>
        /// <param name="defaultWidth"></param>
        /// <param name="duration"></param>
        /// <param name="speed"></param>
        /// <returns></returns>
        public static double GetTelopPosition(double currentPos, double defaultWidth, int duration, TelopSpeed speed)
        {
            int tmp = Define.TelopSpeedMovingDic[TelopSpeed.Middle];

            if (Define.TelopSpeedMovingDic.ContainsKey(speed))
            {
                tmp = Define.TelopSpeedMovingDic[speed];
            }

            return (defaultWidth - currentPos) / tmp * tmp;
        }

        /// <summary>
        /// 1秒間に移動するピクセル数を取得する
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public static int GetMovePixel(TelopSpeed speed)
        {
            // Uses the same Middle fallback as GetTelopPosition.
            int tmp = Define.TelopSpeedMovingDic[TelopSpeed.Middle];

            if (Define.TelopSpeedMovingDic.ContainsKey(speed))
            {
                tmp = Define.TelopSpeedMovingDic[speed];
            }

            return tmp;
        }

        /// <summary>
        /// 拡張子から流用テロップ(.telop)と一時テロップファイル(.bmp)を判別し
        /// 相手の拡張子を取得する
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string ChangeExtension(string name)
        {
            // The check is case-sensitive: "a.telop" gives "a.bmp" and "a.bmp" gives "a.telop",
            // while "A.TELOP" or any other name is returned unchanged.
            if(name.EndsWith(".telop"))
            {
                return Path.ChangeExtension(name, ".bmp");
            }
            if(name.EndsWith(".bmp"))
            {
                return Path.ChangeExtension(name, ".telop");
            }
            return name;
        }

        /// <summary>
        /// 1周する時間の取得
        /// </summary>
        /// <returns></returns>
        public static int GetTelopPlayTime_1Lap(Telop telop, double layerWidth)
        {
            int move = GetMovePixel(telop.Speed);
            double width = GetTelopTextWidth(telop);
            // One lap is the time for the text to cross the layer and leave it completely, rounded
            // up. For example, a 1920 pixel layer, 410 pixel text and 40 pixels per second give
            // 2330 / 40 = 58.25, so 59 seconds.
            return (int)Math.Ceiling((layerWidth + width) / move);
        }

        /// <summary>
        /// デフォルトの表示時間を取得する
        /// </summary>
        /// <returns></returns>
        public static int GetTelopDefaultPlayTime(Telop telop, double layerWidth)
        {
            int minValue = GetTelopPlayTime_1Lap(telop, layerWidth);
            int defaultValue = SourceFile.GetMinLength(ContentType.Telop);
            // The result is the lap time, but never less than SourceFile.GetMinLength for Telop.
            minValue = (minValue < defaultValue) ? defaultValue : minValue;
            return minValue;
        }
    }
}

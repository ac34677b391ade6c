/*
 * Generates two files for each program: an HTML page with one absolutely positioned video element
 * per layer, and a JavaScript file. The script holds each layer's playlist and the handlers that
 * the page's video events call. Create runs the loop and names both files after the program ID
 * padded to four digits. CreateHtmlFile and then CreateJavaFile write through the two writer
 * fields, which Close shuts after each program. Page and script are linked only by string
 * conventions. The element IDs are "Layer", "FileNumber" and "PlayTime" followed by the layer ID,
 * and the script variables are "Program" followed by the same ID. Both sides must be changed
 * together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AuthoringTool
{
    public class HtmlManager
    {
        /// <summary>
        /// HTML/Javascript作成時エラー定義
        /// </summary>
        public enum HtmlFileError
        {
            None,

            /// <summary>
            /// Returned only after every program in the list has had both its files written.
            /// </summary>
            Complete,

            /// <summary>
            /// Returned when either write throws; programs after the failing one are not processed,
            /// and files already written for earlier programs stay on disk.
            /// </summary>
            Fail,

            /// <summary>
            /// Returned when CreateHtmlFile or CreateJavaFile reports false; the loop stops at that
            /// program.
            /// </summary>
            CreateFileError
        }

        /// <summary>
        /// レイヤ名
        /// </summary>
        private const string LayerName = "Layer";

        /// <summary>
        /// プログラム名
        /// </summary>
        private const string ProgramName = "Program";

        /// <summary>
        /// 要素ファイル番号名
        /// </summary>
        private const string FileNumName = "FileNumber";

        /// <summary>
        /// 要素再生時間名
        /// </summary>
        private const string PlayTimeName = "PlayTime";

        /// <summary>
        /// 時間更新時名
        /// </summary>
        private const string OnTimeUpdateName = "onTimeUpdate";

        /// <summary>
        /// OnPaused名
        /// </summary>
        private const string OnPausedName = "onPaused";

        /// <summary>
        /// OnEnded名
        /// </summary>
        private const string OnEndedName = "onEnded";

        /// <summary>
        /// 次の再生要素名
        /// </summary>
        private const string PlayNextName = "playNext";

        /// <summary>
        /// HTMLファイル書き込み用
        /// </summary>
        private StreamWriter _htmlWriter;

        /// <summary>
        /// Javaスクリプト用
        /// </summary>
        private StreamWriter _javaWriter;

        /// <summary>
        /// CSS情報作成
        /// </summary>
        /// <param name="telop">テロップ情報</param>
        /// <param name="height">高さ</param>
        private static string CreateTelopStyle(Telop telop, int height)
        {
            // Builds one style element: a .marquee container and an inner element animated by the
            // "marquee" keyframes, which carry the text from the container's right edge to just
            // past its left edge.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("<style type=\"text/css\">");

            // フォントサイズの定義
            string fontSize = string.Format("{0}pt", telop.FontSize);

            // 領域の高さ
            string area_height = string.Format("{0}px", height);

            // 1サイクルの時間
            int playTime_1Lap = 1;

            // Yields a single vertical-placement declaration for the inner element, appended among
            // its other rules.
            string position = GetPosition(telop.Position, area_height);

            builder.AppendLine(".marquee {");
            builder.AppendLine("overflow : hidden;");
            builder.AppendLine("position : relative;");
            builder.AppendLine("padding : 0;");
            builder.AppendLine("margin : 0;");
            // Font size is emitted in points and the area height in pixels.
            builder.AppendLine("height : " + area_height + ";");
            builder.AppendLine("background-color : " + telop.BackColor + ";");
            builder.AppendLine("}");
            builder.AppendLine(".marquee::after {");
            builder.AppendLine("content : \"\";");
            builder.AppendLine("white-space: nowrap;");
            builder.AppendLine("display: inline-block;");
            builder.AppendLine("}");
            builder.AppendLine(".marquee > .marquee-inner {");
            builder.AppendLine("font-size : " + fontSize + ";");
            builder.AppendLine("font-family : " + telop.FontFamilySource + ";");
            builder.AppendLine("color : " + telop.ForeColor + ";");
            builder.AppendLine("position : absolute;");
            builder.AppendLine(position);
            // 影エフェクトを有効にするか
            if (telop.Shadow)
            {
                // The shadow is offset 2px right and 2px down with no blur.
                builder.AppendLine("text-shadow : 2px 2px " + telop.ShadowColor + ";");
            }
            builder.AppendLine("white-space : nowrap;");
            builder.AppendLine("-webkit-animation-name:marquee;");
            builder.AppendLine("-webkit-animation-timing-function:linear;");
            builder.AppendLine(string.Format("-webkit-animation-duration:{0};", playTime_1Lap));
            // An iteration count of 1 makes the scroll run once and stop.
            builder.AppendLine("-webkit-animation-iteration-count:1;");
            builder.AppendLine("}");
            builder.AppendLine("@keyframes marquee {");
            // At 0% the text's left edge sits at the container's right edge; at 100%
            // translate(-100%) shifts it left by its own width, so it has just left the container.
            builder.AppendLine("0% { left: 100%; transform: translate(0); }");
            builder.AppendLine("100% { left: 0; transform: translate(-100%); }");
            builder.AppendLine("}");
            builder.AppendLine("</style>");

            return builder.ToString();
        }

        /// <summary>
        /// 垂直方向の配置を取得する
        /// </summary>
        /// <param name="pos">テロップ位置</param>
        /// <param name="height">高さ</param>
        /// <returns>位置情報文字列</returns>
        private static string GetPosition(TelopPosition pos, string height)
        {
            // Example: with height "40px", Middle gives "line-height : 40px;", which centres a
            // single line in the area; Top and Bottom pin the absolutely positioned inner element
            // to the container's top or bottom edge.
            switch (pos)
            {
                case TelopPosition.Top:
                    {
                        return "Top : 0;";
                    }

                case TelopPosition.Middle:
                    {
                        return "line-height : " + height + ";";
                    }

                case TelopPosition.Bottom:
                    {
                        return "Bottom : 0;";
                    }
            }

            // Any other position gives an empty string, so the style gets a blank line and no
            // vertical rule.
            return string.Empty;
        }

        /// <summary>
        /// プログラムごとにHTMLファイルとJavaスクリプトファイルを作成する
        /// </summary>
        /// <param name="directoryPath">出力先ディレクトリ</param>
        /// <param name="programList">プログラム一覧</param>
        /// <returns>作成結果</returns>
        public HtmlFileError Create(string directoryPath, List<Program> programList)
        {
            // Programs are written in list order; an empty list writes nothing and returns
            // Complete.
            foreach (Program program in programList)
            {
                // ProgramのIDを四桁にする
                string htmlFileName = program.Id.ToString("0000") + ".html";

                // 上で決めた四桁のProgramのID+".html"を親ディレクトリのパスと結合する
                string htmlFilePath = Path.Combine(directoryPath, htmlFileName);

                // ProgramのIDを四桁にする
                string jsFileName = program.Id.ToString("0000") + ".js";

                // 上で決めた四桁のProgramのID+".js"を親ディレクトリのパスと結合する
                string jsFilePath = Path.Combine(directoryPath, jsFileName);

                // The try covers both writes, so an exception from either returns Fail. The
                // finally still runs Close on the early returns, so this program's writers are
                // shut before the method leaves.
                try
                {
                    // HTMLファイル作成
                    if (!CreateHtmlFile(htmlFilePath, jsFileName, program))
                    {
                        return HtmlFileError.CreateFileError;
                    }

                    // Javaスクリプト作成
                    if (!CreateJavaFile(jsFilePath, program))
                    {
                        // Reached only after the HTML file is written, so a failure here leaves
                        // that page on disk without its script.
                        return HtmlFileError.CreateFileError;
                    }
                }
                catch (Exception)
                {
                    return HtmlFileError.Fail;
                }
                finally
                {
                    Close();
                }
            }

            return HtmlFileError.Complete;
        }

        /// <summary>
        /// Htmlのビュー/JavaScriptファイルストリームクローズ
        /// </summary>
        private void Close()
        {
            // Both writers are fields reused for every program. Each is checked for null because
            // the first program can throw before _javaWriter has ever been assigned.
            if (_htmlWriter != null)
            {
                _htmlWriter.Close();
            }

            if (_javaWriter != null)
            {
                _javaWriter.Close();
            }
        }

        /// <summary>
        /// Htmlファイル作成
        /// </summary>
        /// <param name="htmlFilePath">Htmlファイルパス</param>
        /// <param name="jsFileName">Javaスクリプトファイル名</param>
        /// <param name="program">プログラム</param>
        /// <returns>真偽値</returns>
        private bool CreateHtmlFile(string htmlFilePath, string jsFileName, Program program)
        {
            // Opened with append false, so an existing file of the same name is overwritten; it is
            // written as UTF-8 to match the charset meta tag in the header.
            _htmlWriter = new StreamWriter(htmlFilePath, false, Encoding.GetEncoding("utf-8"));

            if (_htmlWriter == null)
            {
                return false;
            }

            // The order matters: the header opens html and head, the body adds body, and the
            // footer closes html.
            WriteHaeder(jsFileName);
            WriteBody(program);
            WriteFooter();

            return true;
        }

        /// <summary>
        /// ヘッダ書き込み
        /// </summary>
        private void WriteHaeder(string jsFileName)
        {
            _htmlWriter.WriteLine("<!DOCTYPE html>");
            _htmlWriter.WriteLine("<html>");
            _htmlWriter.WriteLine("<head>");
            _htmlWriter.WriteLine("<meta charset = \"UTF-8\"/>");
            // The per-program script is referenced first, then js/jquery.js and js/script.js; all
            // three paths resolve relative to the page's folder.
            _htmlWriter.WriteLine("<script type=\"text/javascript\" src=\"" + jsFileName + "\"></script> ");
            _htmlWriter.WriteLine("<script type = \"text/javascript\" src = \"js/jquery.js\"></script >");
            _htmlWriter.WriteLine("<script type = \"text/javascript\" src = \"js/script.js\"></script >");
            _htmlWriter.WriteLine("</head>");
        }

        /// <summary>
        /// ボディ書き込み
        /// </summary>
        /// <param name="program">プログラム</param>
        private void WriteBody(Program program)
        {
            // The body is given fixed 1920 by 1080 attributes; each layer div is placed inside it
            // by margins.
            _htmlWriter.WriteLine("<body width=\"1920\" height=\"1080\">");

            WriteLayerBlock(program);

            _htmlWriter.WriteLine("</body>");
        }

        /// <summary>
        /// フッタ作成
        /// </summary>
        private void WriteFooter()
        {
            _htmlWriter.WriteLine("</html>");
        }

        /// <summary>
        /// レイヤ情報作成
        /// </summary>
        /// <param name="program">プログラム</param>
        private void WriteLayerBlock(Program program)
        {
            // 属性領域作成
            string onTimeUpdateAtt = "ontimeupdate=" + "\"" + OnTimeUpdateName + "(this)" + "\"";
            // Every video gets the same three handler attributes, and each passes the element
            // itself, so the handlers read the layer ID back from its id.
            string onPausedAtt = "onpause=" + "\"" + OnPausedName + "(this)" + "\"";
            string onEndedAtt = "onended=" + "\"" + OnEndedName + "(this)" + "\"";
            // The hidden attribute keeps the two bookkeeping divs out of view while the script
            // reads and rewrites their text.
            string hiddenAtt = "hidden=\"true\"";

            // 出力領域作成
            foreach (Layer layer in program.GetLayerManager().GetAllLayers())
            {
                decimal posX = layer.PosX;
                decimal posY = layer.PosY;
                decimal width = layer.Width;
                decimal height = layer.Height;

                // Negative positions are clamped to 0, e.g. PosX -15 becomes margin-left:0px;
                // width and height are written unchanged.
                posX = posX <= 0 ? 0 : posX;
                posY = posY <= 0 ? 0 : posY;

                // レイヤID
                long layerId = layer.Id;

                // ファイル番号
                int fileNumber = 0;

                // ファイルパス
                string filePath = "";

                // マージン上
                string marginTop = string.Format("margin-top:{0}px;", posY);

                // マージン左
                string marginLeft = string.Format("margin-left:{0}px;", posX);

                // 部品の横幅
                string contWidth = string.Format("width:{0}px;", width);

                // 部品の縦幅
                string contHight = string.Format("height:{0}px;", height);

                // The layer ID doubles as the stacking order, so a layer with a higher ID draws
                // above one with a lower ID.
                string zIndex = string.Format("z-index: {0};", layerId);

                string background = "background: black;";

                // スタイル属性領域
                string styleAtt = "style=\"position:absolute; " + marginTop + " " + marginLeft + " " + contWidth + " " + contHight + " " + zIndex + " " + background + "\"";

                // 再生ファイルID属性領域
                string fileNumberAtt = string.Format("id=\"{0}{1}\"", FileNumName, layerId);

                // 再生時間表示領域
                string playTimeAtt = string.Format("id=\"{0}{1}\"", PlayTimeName, layerId);

                // 表示部品属性領域
                string layerAtt = string.Format("id=\"{0}{1}\"", LayerName, layerId);

                // ソース属性
                string srcAtt = "src=\"" + filePath + "\"";


                // Each layer gets a wrapper div holding three elements: a hidden FileNumber div
                // with the playlist index (starting at 0), a hidden PlayTime div with the second
                // at which to stop, and the video.
                _htmlWriter.WriteLine("<div " + styleAtt + ">");
                _htmlWriter.WriteLine("<div " + fileNumberAtt + " " + hiddenAtt + ">" + "0" + "</div>");
                _htmlWriter.WriteLine(string.Format("<div {0} {1}>{2}</div>", playTimeAtt, hiddenAtt, fileNumber));
                // The src attribute is empty (filePath stays ""), so nothing plays until playNext
                // assigns a source.
                _htmlWriter.WriteLine("<video " + layerAtt + " " + srcAtt + " " + onTimeUpdateAtt + " " + onPausedAtt + " " + onEndedAtt + ">"
                    + "</video>");
                _htmlWriter.WriteLine("</div>");
            }
        }

        /// <summary>
        /// Javaスクリプト作成
        /// </summary>
        /// <param name="jsFilePath">Javaスクリプトファイルパス</param>
        /// <param name="program">プログラム</param>
        /// <returns>真偽値</returns>
        private bool CreateJavaFile(string jsFilePath, Program program)
        {
            // Same overwrite and UTF-8 rules as the HTML file.
            _javaWriter = new StreamWriter(jsFilePath, false, Encoding.GetEncoding("utf-8"));

            if (_javaWriter == null)
            {
                return false;
            }

            // The playlist variables come first, followed by the four functions separated by blank
            // lines; JavaScript function declarations are hoisted, so their relative order does
            // not affect calls.
            WriteProgram(program);
            _javaWriter.WriteLine();
            WriteTimeUpdate();
            _javaWriter.WriteLine();
            WriteOnPaused();
            _javaWriter.WriteLine();
            WriteOnEnded();
            _javaWriter.WriteLine();
            WritePlayNext();
            _javaWriter.WriteLine();

            return true;
        }

        /// <summary>
        /// プログラム作成
        /// </summary>
        /// <param name="program">プログラム</param>
        private void WriteProgram(Program program)
        {
            // The layers are materialised into a list so they can be read by index.
            List<Layer> layerList = program.GetLayerManager().GetAllLayers().ToList();

            // ファイル項目作成
            int layloop = layerList.Count;
            for (int lay = 0; lay < layloop; lay++)
            {
                Layer layer = layerList[lay];

                StringBuilder builder = new StringBuilder();

                // Script variables are named by the layer ID, as the page elements are, and
                // playNext derives the variable from the ID.
                builder.Append(string.Format("{0}{1} = {{", ProgramName, layer.Id));

                // Example: a layer with ID 3 holding a.mp4 (10) and b.mp4 (5) gives Program3 =
                // {"a.mp4":10,"b.mp4":5,};. A layer with no files gives Program3 = {};.
                foreach (ContentFile content in layer.GetContentFileManager().GetAllContentFiles())
                {
                    // Each file becomes a name-to-seconds entry; names are written quoted, with quotes
                    // and backslashes escaped, and duplicate names keep only the last one.
                    builder.Append(string.Format("\"{0}\":{1},", content.Name.Replace("\\", "\\\\").Replace("\"", "\\\""), content.PlayTime));
                }
                builder.Append("};");
                _javaWriter.WriteLine(builder.ToString());
            }
        }

        /// <summary>
        /// 時間更新
        /// </summary>
        private void WriteTimeUpdate()
        {
            // onTimeUpdate pauses the video once its whole-second position equals the stop time in
            // the layer's PlayTime div. The pause fires onpause, which advances the playlist.
            // Example: PlayTime 10 and currentTime 10.3 floor to 10, so the video pauses.
            _javaWriter.WriteLine("function onTimeUpdate(object)");
            _javaWriter.WriteLine("{");
            _javaWriter.WriteLine("var current = Math.floor(object.currentTime);");
            // Strips "Layer" from the element id to recover the layer ID, e.g. "Layer3" becomes
            // "3".
            _javaWriter.WriteLine("var id = object.id.replace(\"Layer\", \"\");");
            _javaWriter.WriteLine("var playTimeId = \"PlayTime\" + id;");
            _javaWriter.WriteLine("var playTimeObj = document.getElementById(playTimeId);");
            _javaWriter.WriteLine("var playTime = parseFloat(playTimeObj.innerHTML);");
            _javaWriter.WriteLine("if (current == playTime)");
            _javaWriter.WriteLine("{");
            _javaWriter.WriteLine("object.pause();");
            _javaWriter.WriteLine("}");
            _javaWriter.WriteLine("}");
        }

        /// <summary>
        /// 終了時処理
        /// </summary>
        private void WriteOnEnded()
        {
            // onEnded and onPaused both hand off to playNext, so a file that ends, reaches its
            // stop time or is paused moves on to the next entry.
            _javaWriter.WriteLine("function onEnded(object)");
            _javaWriter.WriteLine("{");
            _javaWriter.WriteLine("playNext(object);");
            _javaWriter.WriteLine("}");
        }

        /// <summary>
        /// 停止
        /// </summary>
        private void WriteOnPaused()
        {
            _javaWriter.WriteLine("function onPaused(object)");
            _javaWriter.WriteLine("{");
            _javaWriter.WriteLine("playNext(object);");
            _javaWriter.WriteLine("}");
        }

        /// <summary>
        /// 次の再生要素の設定
        /// </summary>
        private void WritePlayNext()
        {
            // Looks up the layer's playlist by evaluating "Program" plus the ID. It then walks the
            // keys in insertion order to find the entry one past the index in FileNumber, wrapping
            // to the first key and index 0 when none exists. It plays that key as the new source
            // and stores the new index and seconds for onTimeUpdate.
            _javaWriter.WriteLine("function playNext(videoObject)");
            _javaWriter.WriteLine("{");
            _javaWriter.WriteLine("var videoId = videoObject.id;");
            _javaWriter.WriteLine("var id = videoId.replace(\"Layer\", \"\");");
            _javaWriter.WriteLine("var programName = \"Program\" + id;");
            _javaWriter.WriteLine("var program = eval(programName);");
            _javaWriter.WriteLine("var playNumId = \"FileNumber\" + id;");
            _javaWriter.WriteLine("var playNumObj = document.getElementById(playNumId);");
            // Example: FileNumber "0" gives 1, so the second key plays. With two entries and
            // FileNumber "1", 2 matches no key, so the first entry plays again with index 0.
            _javaWriter.WriteLine("var nextPlayNum = parseFloat(playNumObj.innerHTML) + 1;");
            _javaWriter.WriteLine("var index = 0;");
            _javaWriter.WriteLine("var firstKey = null;");
            _javaWriter.WriteLine("var nextPlayFile = null;");
            _javaWriter.WriteLine("var nextPlayTime = 0;");
            _javaWriter.WriteLine("for (var key in program)");
            _javaWriter.WriteLine("{");
            _javaWriter.WriteLine("if (index == 0)");
            _javaWriter.WriteLine("{");
            _javaWriter.WriteLine("firstKey = key;");
            _javaWriter.WriteLine("}");
            _javaWriter.WriteLine("if (nextPlayNum == index)");
            _javaWriter.WriteLine("{");
            _javaWriter.WriteLine("nextPlayFile = key;");
            _javaWriter.WriteLine("nextPlayTime = program[key];");
            _javaWriter.WriteLine("break;");
            _javaWriter.WriteLine("}");
            _javaWriter.WriteLine("index++;");
            _javaWriter.WriteLine("}");
            _javaWriter.WriteLine("if (nextPlayFile == null)");
            _javaWriter.WriteLine("{");
            _javaWriter.WriteLine("nextPlayFile = firstKey;");
            _javaWriter.WriteLine("nextPlayNum = 0;");
            _javaWriter.WriteLine("nextPlayTime = program[firstKey];");
            _javaWriter.WriteLine("}");
            // The key is used directly as the video source, so content names written by
            // WriteProgram must be paths the page can load.
            _javaWriter.WriteLine("videoObject.src = nextPlayFile;");
            _javaWriter.WriteLine("videoObject.play();");
            _javaWriter.WriteLine("var playTimeId = \"PlayTime\" + id;");
            _javaWriter.WriteLine("var playTimeObj = document.getElementById(playTimeId);");
            _javaWriter.WriteLine("playNumObj.innerHTML = nextPlayNum;");
            _javaWriter.WriteLine("playTimeObj.innerHTML = nextPlayTime;");
            _javaWriter.WriteLine("}");
        }
    }
}

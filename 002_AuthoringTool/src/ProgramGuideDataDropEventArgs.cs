/*
 * Carry data for two WPF routed events of the program guide: a dropped program together with its
 * minute value, and the id of the timeline whose selection changed.
 */
using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// イベント引数
    /// </summary>
    public class ProgramGuideDataDropEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// 所属分単位をあらわします。
        /// </summary>
        public int Minutes { get; private set; }

        /// <summary>
        /// EPG番組情報を取得または設定します
        /// </summary>
        public Program Program { get; private set; }

        /// <summary>
        /// Both values are fixed at construction; the parameterless base leaves RoutedEvent unset,
        /// so the raiser must assign it before raising.
        /// </summary>
        public ProgramGuideDataDropEventArgs(Program program, int minutes)
            : base()
        {
            this.Program = program;
            this.Minutes = minutes;
        }
    }

    /// <summary>
    /// アノテーション用イベント引数
    /// </summary>
    public class ProgramGuideTimelineSelectionChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// タイムラインID
        /// </summary>
        public long TimelineID { get; private set; }
        /// <summary>
        /// The id is set once here and read-only afterwards.
        /// </summary>
        public ProgramGuideTimelineSelectionChangedEventArgs(long id) : base()
        {
            this.TimelineID = id;
        }
    }
}

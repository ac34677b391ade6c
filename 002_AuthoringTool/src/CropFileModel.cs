/*
 * Wraps one CropJob as a bindable list row and copies its status, progress and file path when it
 * is built. Status and Progress raise change notifications through SetValue, so the list refreshes
 * when the presenter writes manager events into them.
 */
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// クロップコンテンツファイルモデル
    /// </summary>
    public class CropFileModel : ViewModel
    {
        #region メンバ変数

        private CropJobStatus _status;

        private int _progress;

        #endregion

        #region プロパティ

        /// <summary>
        /// ジョブ
        /// </summary>
        public CropJob Source
        {
            get; private set;
        }

        /// <summary>
        /// クロップステータス
        /// </summary>
        public CropJobStatus Status
        {
            get { return _status; }
            set { SetValue(ref _status, value, nameof(Status)); }
        }

        /// <summary>
        /// クロップ進捗度
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set { SetValue(ref _progress, value, nameof(Progress)); }
        }

        /// <summary>
        /// ファイル保存パス
        /// </summary>
        public string FilePath { get; set; }

        #endregion

        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="source">クロップジョブ</param>
        public CropFileModel(CropJob source)
        {
            Source = source;
            // A snapshot only: later changes on the job are not read back, and the presenter keeps
            // Status and Progress current from manager events instead.
            Status = source.Status;
            Progress = source.Progress;
            FilePath = source.FilePath;
        }

        #endregion
    }
}

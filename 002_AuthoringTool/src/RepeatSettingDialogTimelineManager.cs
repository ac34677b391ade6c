/*
 * Reuses TimeLineManager's timeline operations for the repeat dialog by overriding TimeLines to
 * return the presenter's collection, read through the presenter on each access.
 */
namespace AuthoringTool
{
    /// <summary>
    /// リピート登録ダイアログ用の操作クラス
    /// </summary>
    public class RepeatSettingDialogTimelineManager : TimeLineManager
    {
        private RepeatSettingCreateDialogPresenter _presenter;

        protected override TimeLineCollection TimeLines { get { return _presenter.TimeLines; } }

        public RepeatSettingDialogTimelineManager(RepeatSettingCreateDialogPresenter presenter) : base(null)
        {
            _presenter = presenter;
        }
    }
}

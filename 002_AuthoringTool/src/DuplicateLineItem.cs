namespace AuthoringTool
{
    /// <summary>
    /// リピート重複タイムライン確認ダイアログのリスト表示内容
    /// </summary>
    public class DuplicateLineItem
    {
        /// <summary>
        /// リスト項目における表示情報
        /// </summary>
        public string SettingName { get; private set; }
        /// <summary>
        /// Only TimeText can be changed after construction. SettingName is fixed once the item is
        /// created.
        /// </summary>
        public string TimeText { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">リピート設定の名称</param>
        /// <param name="time">リピート再生時刻の文字列</param>
        public DuplicateLineItem(string name, string time)
        {
            SettingName = name;
            TimeText = time;
        }
    }
}

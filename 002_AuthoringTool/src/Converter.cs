using AuthoringTool.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace AuthoringTool
{
    /// <summary>
    /// コンテンツ分割メッセージ変換クラス
    /// </summary>
    public class ContentSplitMsgConverter : IValueConverter
    {
        /// <summary>
        /// 値の変換を行います
        /// </summary>
        /// <param name="value">データ バインディング エンジンによってバインド ソースから受け渡しされる値</param>
        /// <param name="targetType">対象(メッセージ)</param>
        /// <param name="parameter">使用しません</param>
        /// <param name="culture">使用しません</param>
        /// <returns>変換した値</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 文字列定義
            string strMessage = Resources.Label_Crop_Invalid;
            // Any value that is not a bool, including null before the binding resolves, keeps the
            // invalid-crop label.
            bool isValid;

            // 値を判定
            if (value is bool)
            {
                isValid = (bool)value;
                if(isValid)
                {
                    // Only a true bool switches to the valid-crop label; false keeps the default
                    // set above.
                    strMessage = Resources.Label_Crop_Valid;
                }
            }

            return strMessage;
        }

        /// <summary>
        /// この変換はサポートされていません。
        /// </summary>
        /// <param name="value">使用しません</param>
        /// <param name="targetType">使用しません</param>
        /// <param name="parameter">使用しません</param>
        /// <param name="culture">使用しません</param>
        /// <returns>使用しません</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: the label text cannot be turned back into a flag.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// クロップコンテンツツールチップ変換クラス
    /// </summary>
    public class CropContentToolTipConverter : IValueConverter
    {
        /// <summary>
        /// 値の変換を行います
        /// </summary>
        /// <param name="value">クロップステータス</param>
        /// <param name="targetType">対象(ツールチップ)</param>
        /// <param name="parameter">使用しません</param>
        /// <param name="culture">使用しません</param>
        /// <returns>変換した値</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 文字列定義
            string strToolTip = Resources.ToolTip_RemoveCrop;

            // ステータスを判定
            if (value is CropJobStatus)
            {
                // A status not listed in the switch, or a value that is not a CropJobStatus, keeps
                // the remove tooltip set above.
                switch ((CropJobStatus)value)
                {
                    // Jobs that have not finished can still be cancelled, so they get the cancel
                    // tooltip.
                    case CropJobStatus.None:
                    case CropJobStatus.Waiting:
                    case CropJobStatus.Processing:
                        strToolTip = Resources.ToolTip_CancelCrop;
                        break;
                    // Finished jobs, whether they succeeded or failed, can only be removed from
                    // the list.
                    case CropJobStatus.Complete:
                    case CropJobStatus.Failed:
                        strToolTip = Resources.ToolTip_RemoveCrop;
                        break;
                }
            }

            return strToolTip;
        }

        /// <summary>
        /// この変換はサポートされていません。
        /// </summary>
        /// <param name="value">使用しません</param>
        /// <param name="targetType">使用しません</param>
        /// <param name="parameter">使用しません</param>
        /// <param name="culture">使用しません</param>
        /// <returns>使用しません</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: the tooltip text cannot be turned back into a status.
            throw new NotSupportedException();
        }
    }
}

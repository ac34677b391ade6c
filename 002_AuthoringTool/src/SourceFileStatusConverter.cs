/*
 * One-way WPF value converter that turns a SourceFileStatus into a warning message for display.
 * Convert maps NotFound, InvalidFile and InvalidHtmlSubItem to their resource strings, and every
 * other status gives an empty string. ConvertBack always throws, so the converter is only suitable
 * for one-way bindings.
 */
using System;
using System.Windows.Data;


namespace AuthoringTool
{
    /// <summary>ファイルに状態に応じて警告メッセージの表示をするコンバータ</summary>
    public class SourceFileStatusConverter : IValueConverter
    {

        #region IValueConverter メンバ

        /// <summary>指定した値をターゲットデータ型に変換します。</summary>
        /// <param name="value">バインディング ソース作成したソースの値</param>
        /// <param name="targetType">バインディング ターゲットのプロパティの型</param>
        /// <param name="parameter">使用するコンバータ パラメータ</param>
        /// <param name="culture">コンバータで使用するカルチャ</param>
        /// <returns>ファイルの状態に応じた警告メッセージ</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source value is treated as SourceFileStatus.None, which gives an empty
            // string. A value of any other type fails the cast and throws InvalidCastException.
            var status = value == null ? SourceFileStatus.None : (SourceFileStatus)value;
            switch (status)
            {
                case SourceFileStatus.NotFound:
                    return AuthoringTool.Properties.Resources.SourceFileStatus_NotFound;
                case SourceFileStatus.InvalidFile:
                    return AuthoringTool.Properties.Resources.SourceFileStatus_InvalidFile;
                case SourceFileStatus.InvalidHtmlSubItem:
                    return AuthoringTool.Properties.Resources.SourceFileStatus_InvalidHtmlSubItem;
                // None, null and any status without a case all produce an empty string, so no
                // warning text is shown.
                default:
                    return string.Empty;
            }
        }

        /// <summary>バインディング ターゲット値をバインディング ソース値に変換します。</summary>
        /// <param name="value">バインディング ターゲットが作成する値</param>
        /// <param name="targetType">バインディング ソース値の型</param>
        /// <param name="parameter">使用するコンバータ パラメータ</param>
        /// <param name="culture">コンバータで使用するカルチャ</param>
        /// <returns>値を変換すると、ソース オブジェクトのプロパティにデータがバインドされます</returns>
        /// <exception cref="NotSupportedException">常にスローされます</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

/*
 * Formats a Version as "Version major.minor.build" with an optional letter suffix built from the
 * revision fields, for one-way display bindings.
 */
using System;
using System.Windows.Data;

namespace AuthoringTool
{
    /// <summary>
    /// 数値のバージョン情報を表示用に変換するコンバータ。
    /// </summary>
    public class VersionConverter : IValueConverter
    {
        /// <summary>
        /// convert.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Version version = value as Version;
            if (version == null)
            {
                return null;
            }
            if (version.Revision == 0)
            {
                return string.Format("Version {0}", version.ToString(3));
            }
            else if (version.MinorRevision <= 128)
            {
                return string.Format("Version {0} a{1}", version.ToString(3), version.MinorRevision);
            }
            else if (version.MinorRevision > 128)
            {
                return string.Format("Version {0} b{1}", version.ToString(3), version.MinorRevision - 128);
            }
            return null;
        }

        /// <summary>
        /// convert back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported, so the binding must be one-way.
            throw new NotImplementedException();
        }
    }
}

/*
 * Turns a ControlLogType operation kind into a display string taken from the application's
 * resource table, for use in WPF one-way bindings. Input that is not the enum leaves the bound
 * target untouched, and an enum value with no matching case gives null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AuthoringTool
{
    /// <summary>
    /// 操作種別を表示用の文字列に変換するコンバータ。
    /// </summary>
    public class ControlLogTypeConverter : IValueConverter
    {
        /// <summary>
        /// convert.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed enum unboxes into the nullable here, while null or a value of any other type
            // leaves it without a value.
            ControlLogType? flg = value as ControlLogType?;
            if (!flg.HasValue)
            {
                // Binding.DoNothing tells the binding engine to keep the target's current value
                // instead of clearing it.
                return Binding.DoNothing;
            }

            switch (flg.Value)
            {
                case ControlLogType.AddUserInfo:
                    return Properties.Resources.Control_AddUser;
                case ControlLogType.ModifyUserInfo:
                    return Properties.Resources.Control_ModifyUser;
                case ControlLogType.DeleteUserInfo:
                    return Properties.Resources.Control_DeleteUser;
                case ControlLogType.SendSchedule:
                    return Properties.Resources.Control_SendSchedule;
                case ControlLogType.ExportSchedule:
                    return Properties.Resources.Control_ExportSchedule;
                case ControlLogType.CancelSchedule:
                    return Properties.Resources.Control_CancelSchedule;
                case ControlLogType.SendInterrupt:
                    return Properties.Resources.Control_SendInterrupt;
                case ControlLogType.ExportInterrupt:
                    return Properties.Resources.Control_ExportInterrupt;
                case ControlLogType.CancelInterrupt:
                    return Properties.Resources.Control_CancelInterrupt;
                case ControlLogType.SendSelectorSetting:
                    return Properties.Resources.Control_SendSelector;
                case ControlLogType.ExportSelectorSetting:
                    return Properties.Resources.Control_ExportSelector;
                case ControlLogType.UserLogin:
                    return Properties.Resources.Control_UserLogin;
                case ControlLogType.UserLogout:
                    return Properties.Resources.Control_UserLogout;
                case ControlLogType.ExportProject:
                    return Properties.Resources.Control_ExportProject;
                case ControlLogType.DeleteDeviceData:
                    return Properties.Resources.Control_DeleteDeviceData;
                // Enum values not listed above, such as an integer cast to ControlLogType, give
                // null, so the target shows nothing.
                default:
                    return null;
            }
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

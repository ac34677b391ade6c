using System;
using System.Windows.Data;

namespace AuthoringTool.SearchDevice
{

	/// <summary>
	/// ナビゲーションボタンに対応する状態を ToogleButton の IsChecked に
	/// 連結させるコンバーター。バインディングしたコマンドからパラメーターを取得して、
	/// ToogleButton にバインディングした Enum の値に一致している場合に true
	/// を返し、一致していない場合に false を返す。
	/// ConvertBackの場合は、 IsChecked が true の場合に、コマンドに渡すパラメーター
	/// で Enum の値を返します。
	/// </summary>
	public class NavigationRadioConverter : IValueConverter
	{
		/// <summary>
		/// Compares string forms, so an enum value matches a parameter holding its name. A null
		/// value or parameter gives false.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || parameter == null)
			{
				return false;
			}
			return value.ToString() == parameter.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is bool && (bool)value && parameter != null)
			{
				return Enum.Parse(targetType, parameter.ToString());
			}
			// Unchecking writes nothing back, so the source keeps the value another button set.
			return Binding.DoNothing;
		}
	}

}

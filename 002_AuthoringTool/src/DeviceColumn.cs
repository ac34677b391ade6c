using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// The columns a DeviceList can show; DeviceList.Columns holds the set to show.
    /// </summary>
    [Flags]
    public enum DeviceListColumnType
    {
        Check = 1,
        Name = 2,
        MACAddress = 4,
        IPAddress = 8,
        Schedule = 16,
        Status = 32,
        All = Check | Name | MACAddress | IPAddress | Schedule | Status,
    }

    /// <summary>
    /// How a DeviceList lays out its rows.
    /// </summary>
    public enum DeviceListDisplayMode
    {
        Horizontal,
        Vertical,
    }

    /// <summary>
    /// Gives each column of a DeviceList the column type it shows, so the list can hide the columns
    /// its Columns setting leaves out.
    /// </summary>
    public static class DeviceColumn
    {
        public static readonly DependencyProperty ColumnTypeProperty = DependencyProperty.RegisterAttached(
            "ColumnType", typeof(DeviceListColumnType), typeof(DeviceColumn), new PropertyMetadata(DeviceListColumnType.All));

        public static DeviceListColumnType GetColumnType(DataGridColumn column)
        {
            return (DeviceListColumnType)column.GetValue(ColumnTypeProperty);
        }

        public static void SetColumnType(DataGridColumn column, DeviceListColumnType value)
        {
            column.SetValue(ColumnTypeProperty, value);
        }
    }

    public class ColumnWidthDefinicationConverter : TryParseTypeConverter<ColumnWidthDefinication>
    {
    }

    /// <summary>
    /// The widths of the shown columns of a DeviceList, in order, written as "30,120,-1". A
    /// negative width is a star width. Columns past the last width take the last one.
    /// </summary>
    [TypeConverter(typeof(ColumnWidthDefinicationConverter))]
    public class ColumnWidthDefinication
    {
        private readonly double[] _widths;

        public ColumnWidthDefinication(double[] widths)
        {
            _widths = widths;
        }

        public double this[int index] => _widths[Math.Min(index, _widths.Length - 1)];

        public static bool TryParse(string value, out ColumnWidthDefinication definication)
        {
            definication = null;
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            var texts = value.Split(',');
            var widths = new double[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                if (!double.TryParse(texts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out widths[i]))
                {
                    return false;
                }
            }
            definication = new ColumnWidthDefinication(widths);
            return true;
        }
    }
}

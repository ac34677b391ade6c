/*
 * Sorts DataGrid columns that hold IP address strings by numeric value instead of by text. Setting
 * the attached property on a grid attaches or detaches a Sorting handler, depending on whether its
 * column member path list has entries. When a listed column is sorted, the handler flips that
 * column's direction and sets a new comparer as the CustomSort of the grid's default
 * ListCollectionView. The comparer reads the column's property from each item by reflection,
 * parses it as an IP address and compares the packed 32-bit values.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Garlatix
{
    /// <summary>
    /// Provides the ability to sort IP address columns of a DataGrid by their numeric value.
    /// This prevents, for example: 244.168.168.5 from appearing before 52.145.10.168
    /// </summary>
    public static class IPAddressSortBehavior
    {
        public static DependencyProperty IpAddressPathProperty =
            DependencyProperty.RegisterAttached("IpAddressPath",
                                                typeof (MemberPathListType),
                                                typeof (IPAddressSortBehavior),
												new PropertyMetadata(new MemberPathListType(null), OnIPAddressPathChanged));

        public static MemberPathListType GetIpAddressPath(DataGrid dataGrid)
        {
			return (MemberPathListType) dataGrid.GetValue(IpAddressPathProperty);
        }

        public static void SetIpAddressPath(DataGrid dataGrid, MemberPathListType value)
        {
            dataGrid.SetValue(IpAddressPathProperty, value);
        }

        private static void OnIPAddressPathChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dataGrid;
            if ((dataGrid = sender as DataGrid) != null)
            {
				if (e.NewValue is MemberPathListType ipAddressSortedList)
				{
					// A non-empty path list attaches the sorting handler; a null or empty list
					// detaches it.
					if (ipAddressSortedList.ColumnMemberPaths?.Length > 0)
					{
						dataGrid.Sorting += OnDataGridSorting;
					}
					else
					{
						dataGrid.Sorting -= OnDataGridSorting;
					}
				}
            }
        }

        private static void OnDataGridSorting(object sender, DataGridSortingEventArgs e)
        {
			if (!(sender is DataGrid dataGrid))
				return;

			MemberPathListType memberPathList = GetIpAddressPath(dataGrid);
			if (!(memberPathList.ColumnMemberPaths?.Length > 0))
				return;

			DataGridColumn column = e.Column;
			// Columns whose SortMemberPath is not in the list return here and keep the DataGrid's
			// normal sorting.
			if (!memberPathList.ColumnMemberPaths.Contains(column.SortMemberPath))
				return;

			// Only a ListCollectionView offers CustomSort, so any other view falls back to the
			// default sort.
			ListCollectionView collectionView = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource) as ListCollectionView;
			if (collectionView == null)
				return;

			// Marking the event handled stops the DataGrid from also applying its own text-based
			// sort.
			e.Handled = true;

			// The direction toggles from the column's current state: ascending becomes descending,
			// while descending or unsorted (null) becomes ascending.
			ListSortDirection direction = column.SortDirection == ListSortDirection.Ascending
				? ListSortDirection.Descending
				: ListSortDirection.Ascending;

			IPAddressComparer comparer = new IPAddressComparer(direction, column.SortMemberPath);
			column.SortDirection = direction;
			collectionView.CustomSort = comparer;
        }

        private class IPAddressComparer : IComparer
        {
            private readonly ListSortDirection _direction;
            private readonly string _memberPath;

            public IPAddressComparer(ListSortDirection direction, string memberPath)
            {
                _direction = direction;
                _memberPath = memberPath;
            }

            private uint? Convert(object source)
            {
                // The property is looked up by name on each item's runtime type; a missing
                // property, a non-string value or an unparseable string all yield null.
                PropertyInfo property = source.GetType().GetProperty(_memberPath);
                if (property == null)
                {
                    return null;
                }

                string value = property.GetValue(source) as string;

                if (value != null && IPAddress.TryParse(value, out IPAddress ip))
                {
                    byte[] bytes = ip.GetAddressBytes();
                    return (uint)(bytes[3] + (bytes[2] << 8) + (bytes[1] << 16) + (bytes[0] << 24) & 0xffffffff);
                }

				return null;
            }

            public int Compare(object x, object y)
            {
                // Compares as null if the string fails to convert
                uint? firstIp = Convert(x);
                uint? secondIp = Convert(y);

                if (!firstIp.HasValue && !secondIp.HasValue)
                {
                    return 0;
                }

                // Null values are handled before direction is considered, so unparseable items
                // sort first in both ascending and descending order.
                if (!firstIp.HasValue)
                {
                    return -1;
                }

                if (!secondIp.HasValue)
                {
                    return 1;
                }

                if (_direction == ListSortDirection.Ascending)
                {
                    return firstIp.Value.CompareTo(secondIp.Value);
                }
                else
                {
                    // Descending order swaps the operands rather than negating the result.
                    return secondIp.Value.CompareTo(firstIp.Value);
                }
            }
        }
    }
}

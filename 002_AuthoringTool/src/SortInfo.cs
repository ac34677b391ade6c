using System.ComponentModel;

namespace AuthoringTool
{
    /// <summary>The column and direction a DataGrid was last sorted by, to sort it again after a reload.</summary>
    public class SortInfo
    {
        public int ColumnIndex { get; private set; }

        public ListSortDirection SortDirection { get; private set; }

        public SortInfo(int columnIndex, ListSortDirection sortDirection)
        {
            ColumnIndex = columnIndex;
            SortDirection = sortDirection;
        }
    }
}

using System.ComponentModel;

namespace AuthoringTool
{
    /// <summary>
    /// The column and direction of a grid's last header sort, kept so the sort can be applied again
    /// after the grid's list is replaced.
    /// </summary>
    public class SortInfo
    {
        public int ColumnIndex { get; }

        public ListSortDirection SortDirection { get; }

        public SortInfo(int columnIndex, ListSortDirection direction)
        {
            ColumnIndex = columnIndex;
            SortDirection = direction;
        }
    }
}

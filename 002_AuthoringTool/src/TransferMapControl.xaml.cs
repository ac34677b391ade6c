using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace AuthoringTool
{
    public partial class TransferMapControl : UserControl
    {
        //===================================== VARIABLES ================================================
        #region VARIABLES

        private SortInfo _sortInfo;

        /// <summary>
        /// Passes straight through to the device map's scale, with no range check here.
        /// </summary>
        public int MapScale
        {
            get
            {
                return DeviceMap.ScaleValue;
            }

            set
            {
                DeviceMap.ScaleValue = value;
            }
        }
        #endregion

        //===================================== EVENTS ================================================
        #region EVENTS

        public event EventHandler<MapDevice> DeviceDropped;
        public event EventHandler<EventArgs> SelectionChanged;

        #endregion

        //===================================== PUBLIC ================================================
        #region PUBLIC

        public TransferMapControl()
        {
            InitializeComponent();
        }

        #endregion

        //===================================== PRIVATE ================================================
        #region PRIVATE

        private void DeviceMapControl_MapDeviceDropped(object sender, MapDevice mapDevice)
        {
            // Re-raised with this control as sender, so subscribers never see the inner map
            // control.
            DeviceDropped?.Invoke(this, mapDevice);
        }

        private void DeviceMapControl_MapDeviceSelectionChanged(object sender, EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        private void MapListView_Sorting(object sender, DataGridSortingEventArgs e)
        {
            var columnIndex = MapListView.Columns.IndexOf(e.Column);
            // Sorting fires before the grid flips the direction, so this records the direction
            // about to apply: ascending becomes descending, and unsorted or descending becomes
            // ascending.
            var sortDirection = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

            _sortInfo = new SortInfo(columnIndex, sortDirection);
        }

        public void MapListUpdated(string nextMapName)
        {
            // With no sort recorded yet, the list keeps the order of its source.
            if (_sortInfo != null)
            {
                // Sets the header arrow to match, because clearing and re-adding descriptions does
                // not update it.
                MapListView.Columns[_sortInfo.ColumnIndex].SortDirection = _sortInfo.SortDirection;
                var sortPath = MapListView.Columns[_sortInfo.ColumnIndex].SortMemberPath;
                MapListView.Items.SortDescriptions.Clear();
                MapListView.Items.SortDescriptions.Add(new SortDescription(sortPath, _sortInfo.SortDirection));
            }

            // Runs after sorting so the index matches the new row order.
            ChangeMapSelection(nextMapName);
        }

        private void ChangeMapSelection(string nextMapName)
        {
            var i = -1;
            // Uses the default view, which carries the sort, because SelectedIndex counts rows in
            // view order.
            List<MapItemModel> lhPlateMagnetModelList = CollectionViewSource.GetDefaultView(MapListView.ItemsSource).Cast<MapItemModel>().ToList();
            // This is an exact, culture-sensitive match, and with duplicate names the first row in
            // view order wins.
            var lhPlateMagnetGroups = lhPlateMagnetModelList.FirstOrDefault(group => string.Compare(group.Name, nextMapName) == 0);

            if (lhPlateMagnetGroups != null)
            {
                i = lhPlateMagnetModelList.IndexOf(lhPlateMagnetGroups);
            }
            // Stays -1 when no row matches, which clears the selection.
            MapListView.SelectedIndex = i;
        }
        #endregion
    }
}

/*
 * Holds the device list shown in the transfer view in three layers. DeviceListBase is the full
 * set, _groupedList narrows it to the selected group, and DeviceList is that subset after the text
 * search. Changing the group rebuilds the group layer, and changing the search text rebuilds the
 * search layer. AddDevices and RemoveDevices edit the full set, then rebuild both layers in that
 * order.
 */
using Garlatix;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace AuthoringTool
{
   public class TransferListControlModel : ViewModel
   {
      #region Field

      private int _selectedGroupIndex = -1;
      private List<DeviceListItem> _deviceList;
      private List<DeviceListItem> _groupedList;

      private int _selectedColumnIndex = -1;
      private string _searchText;
      private DeviceColumnType _selectedColumnType;

      #endregion

      #region Public Property

      public List<DeviceListItem> DeviceListBase { get; set; }
      public List<DeviceGroup> DeviceGroupList { get; set; }
      public List<MultiGroupListItem> MultiGroupItemList { get; set; }

      public ICommand DeviceButton { get; set; }

      public DeviceColumnType SelectedColumnType
      {
         get { return _selectedColumnType; }
         set { SetValue(ref _selectedColumnType, value); }
      }

      public string SearchText
      {
         get { return _searchText; }
         set
         {
            if (SetValue(ref _searchText, value)) {
               UpdateFilter();
            }
         }
      }

      public int SelectedColumnIndex
      {
         get { return _selectedColumnIndex; }
         set
         {
            // Clearing the search through the property runs UpdateFilter whenever the text really
            // changes; starting from the initial null, even an empty string counts as a change.
            if (SetValue(ref _selectedColumnIndex, value)) {
               SearchText = string.Empty;
            }
         }
      }

      public int SelectedGroupIndex
      {
         get { return _selectedGroupIndex; }
         set
         {
            if (SetValue(ref _selectedGroupIndex, value)) {
               // The search text is cleared through the field, so UpdateFilter does not run; the
               // new group is shown whole and unfiltered.
               _searchText = string.Empty;
               OnPropertyChanged("SearchText");

               UpdateGroupedList();
            }
         }
      }

      public List<DeviceListItem> DeviceList
      {
         get { return _deviceList; }
         set { SetValue(ref _deviceList, value); }
      }
      #endregion

      public void AddDevices (IEnumerable<DeviceListItem> devices)
      {
         DeviceListBase.AddRange(devices);
         // Reset to null first, so that the reassignment in UpdateGroupedList is a new value even
         // when it is the same DeviceListBase instance.
         DeviceList = null;

         UpdateGroupedList();
         UpdateFilter();
      }

      public void RemoveDevices (IEnumerable<DeviceListItem> devices)
      {
         var removeList = devices.ToList();

         DeviceListBase.RemoveAll(item => removeList.Contains(item));
         DeviceList = null;

         UpdateGroupedList();
         UpdateFilter();
      }

      private void UpdateGroupedList ()
      {
         var group = _selectedGroupIndex >= 0 ? DeviceGroupList?[_selectedGroupIndex] : null;
         // A group whose only member id is -1 is the show-all entry. Either no group or that entry
         // makes _groupedList the DeviceListBase instance itself, not a copy.
         if (group == null || (group.DeviceList.Count == 1 && group.DeviceList[0] == -1)) {
            _groupedList = DeviceListBase;
         } else {
            _groupedList = DeviceListBase
               .Where(deviceItem => group.DeviceList.Contains(deviceItem.Id))
               .ToList();
         }

         DeviceList = _groupedList;
      }

      private void UpdateFilter ()
      {
         // Falls back to DeviceListBase before any group has been applied. With no search text, a
         // new copy is published, so the view receives a distinct list.
         var baseList = _groupedList ?? DeviceListBase;
         if (!string.IsNullOrEmpty(_searchText)) {
            DeviceList = baseList.Where(item => {
               return item.Contains(_searchText, _selectedColumnType);
            }).ToList();
         } else {
            DeviceList = new List<DeviceListItem>(baseList);
         }
      }
   }
}

/*
 * Backs a searchable list of multi-display groups. BaseGroupList holds every group and GroupList
 * holds the ones shown; assigning a new base list shows all of it and clears the search, and each
 * search change refilters the base list by group name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    public class TransferMultiGroupModel : ViewModel
    {
        public ICommand DetailCommand { get; set; }

        public ICommand DeviceButton { get; set; }

        public List<DeviceListItem> BaseDeviceList { get; set; }

        private List<MultiGroupListItem> _baseGroupList;
        /// <summary>
        /// マルチ表示装置のベースとなるグループリスト
        /// </summary>
        public List<MultiGroupListItem> BaseGroupList
        {
            get { return _baseGroupList; }
            set
            {
                var isChanged = SetValue(ref _baseGroupList, value);
                if (isChanged)
                {
                    // GroupList is assigned before the search is cleared; if the search was not
                    // empty, clearing it refilters with "", which matches every name and yields a
                    // copy of the full list.
                    GroupList = _baseGroupList;
                    SearchText = string.Empty;
                }
            }
        }

        private List<MultiGroupListItem> _groupList;
        /// <summary>
        /// マルチ表示装置のグループリスト
        /// </summary>
        public List<MultiGroupListItem> GroupList
        {
            get { return _groupList; }
            set { SetValue(ref _groupList, value); }
        }

        private string _searchText;
        /// <summary>
        /// 検索テキスト
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                var isChanged = SetValue(ref _searchText, value);
                if (isChanged)
                {
                    // The match is a case-sensitive substring test on Name, and the result is a
                    // new list rather than a view on the base list.
                    GroupList = _baseGroupList?.Where(group => group.Name.Contains(value)).ToList();
                }
            }
        }
    }
}

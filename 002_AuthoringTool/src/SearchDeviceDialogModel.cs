/*
 * View models for an add-device dialog. AddDeviceDialogModel holds the current page view model and
 * the OK button text, and the page models cover choosing a navigation mode, importing devices from
 * a file and searching for devices. SearchDeviceModel is a row for a found device. The import and
 * search pages derive their selected count and selected items from the IsSelected flags in
 * ItemsSource on each read. A search row turns into a new Device on demand.
 */
using AuthoringTool.SearchDevice;
using Garlatix;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace AuthoringTool
{
    public class AddDeviceDialogModel : ViewModel
    {
        /// <summary>
        /// A plain auto-property, so assigning it after the view has bound raises no change
        /// notification.
        /// </summary>
        public ICommand DialogButton { get; set; }

        #region OKButtonText

        private string _buttonText;
        public string OKButtonText
        {
            get { return _buttonText; }
            set { SetValue(ref _buttonText, value); }
        }

        #endregion

        #region PageViewModel

        private ViewModel _pageViewModel;
        /// <summary>
        /// Replacing this view model is how the dialog switches pages.
        /// </summary>
        public ViewModel PageViewModel
        {
            get { return _pageViewModel; }
            set { SetValue(ref _pageViewModel, value); }
        }
        #endregion
    }

    public class SelectionPageModel : ViewModel, ISelectionPageModel
    {
        public DeviceNavigationMode NavigationMode
        {
            get { return _navigationMode; }
            set { SetValue(ref _navigationMode, value); }
        }

        private DeviceNavigationMode _navigationMode;
    }

    public class ImportPageModel : ViewModel, IImportPageModel
    {
        public string FilePath
        {
            get { return _filePath; }
            set { SetValue(ref _filePath, value); }
        }
        private string _filePath;

        public IEnumerable<IImportDeviceModel> ItemsSource
        {
            get { return _itemsSource; }
            set { SetValue(ref _itemsSource, value); }
        }
        private IEnumerable<IImportDeviceModel> _itemsSource;

        public int SelectedCount
        {
            // Counts by enumerating ItemsSource on every read and returns 0 when it is null; with
            // three items of which two are selected it returns 2. No notification is raised when
            // an item's IsSelected changes.
            get { return _itemsSource?.Count(item => item.IsSelected) ?? 0 ; }
        }

        public IEnumerable<IImportDeviceModel> SelectedItems
        {
            // Lazy LINQ query, re-evaluated each time it is enumerated. It is null rather than
            // empty when ItemsSource is null.
            get { return _itemsSource?.Where(item => item.IsSelected); }
        }
    }

    public class SearchPageModel : ViewModel, ISearchPageModel
    {
        public IEnumerable<ISearchDeviceModel> ItemsSource
        {
            get { return _itemsSource; }
            set { SetValue(ref _itemsSource, value); }
        }
        private IEnumerable<ISearchDeviceModel> _itemsSource;

        /// <summary>
        /// Assigned from outside; it is a plain property with no change notification.
        /// </summary>
        public ICommand SearchCommand { get; set; }

        public int SelectedCount
        {
            // Same rule as the import page: recounted on each read, 0 when there are no items.
            get { return _itemsSource?.Count(item => item.IsSelected) ?? 0; }
        }

        public IEnumerable<ISearchDeviceModel> SelectedItems
        {
            get { return _itemsSource?.Where(item => item.IsSelected); }
        }
    }

    #region Widgets

    public class SearchDeviceModel : ViewModel, ISearchDeviceModel
    {
        #region IsSelected

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetValue(ref _isSelected, value); }
        }
        #endregion

        #region Host name

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value); }
        }

        #endregion

        #region Model

        private string _model;
        public string Model
        {
            get { return _model; }
            set { SetValue(ref _model, value); }
        }
        #endregion

        #region EthernetAddress

        private string _ethernetAddress;
        public string EthernetAddress
        {
            get { return _ethernetAddress; }
            set { SetValue(ref _ethernetAddress, value); }
        }

        #endregion

        #region IPAddress

        private string _iPAddress;
        public string IPAddress
        {
            get { return _iPAddress; }
            set { SetValue(ref _iPAddress, value); }
        }
        #endregion

        #region CanInitStorage

        /// <summary>
        /// Auto-property with no notification, unlike the other fields of the row.
        /// </summary>
        public bool CanInitStorage { get; set; }
        #endregion

        public Device SourceDevice
        {
            get
            {
                // Each read builds a new Device from the current fields, so two reads give
                // different objects, and edits to the result do not flow back into this row.
                return new Device()
                {
                    Name = _name,
                    IPAddress = _iPAddress,
                    MACAddress = _ethernetAddress,
                    CanInitStorage = this.CanInitStorage
                };
            }
        }
    }
    
    #endregion
}

using System.Collections.Generic;
using System.Windows.Input;

namespace AuthoringTool.SearchDevice
{
    /// <summary>
    /// Where the add-device dialog goes from its selection page.
    /// </summary>
    public enum DeviceNavigationMode
    {
        Network,
        CsvImport,
    }

    /// <summary>
    /// A device found by the network search.
    /// </summary>
    public interface ISearchDeviceModel
    {
        bool IsSelected { get; set; }

        string EthernetAddress { get; }
    }

    /// <summary>
    /// A device read from a CSV file.
    /// </summary>
    public interface IImportDeviceModel
    {
        bool IsSelected { get; set; }
    }

    /// <summary>
    /// The page that chooses between the network search and the CSV import.
    /// </summary>
    public interface ISelectionPageModel
    {
        DeviceNavigationMode NavigationMode { get; set; }
    }

    /// <summary>
    /// The network search page.
    /// </summary>
    public interface ISearchPageModel
    {
        IEnumerable<ISearchDeviceModel> ItemsSource { get; set; }

        ICommand SearchCommand { get; set; }

        int SelectedCount { get; }

        IEnumerable<ISearchDeviceModel> SelectedItems { get; }
    }

    /// <summary>
    /// The CSV import page.
    /// </summary>
    public interface IImportPageModel
    {
        string FilePath { get; set; }

        IEnumerable<IImportDeviceModel> ItemsSource { get; set; }

        int SelectedCount { get; }

        IEnumerable<IImportDeviceModel> SelectedItems { get; }
    }
}

/*
 * Holds the interrupt calendar dialog's state: base date, device list, built rows and selected
 * cell, raising change notifications when these are replaced. Each setter notifies only on a real
 * change, by value for the date and by reference for the rest. Assigning the same list again, or
 * changing a list in place, raises nothing, which is why the presenter assigns a new row list on
 * every build.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    public class InterruptCalendarDialogModel : ViewModel
    {
        /// <summary>
        /// Plain auto-properties with no change notification, so later assignments do not reach
        /// bindings.
        /// </summary>
        public decimal RootWidth { get; set; }

        public decimal ScrollHeight { get; set; }

        /// <summary>
        /// The cancel command, assigned by the presenter.
        /// </summary>
        public ICommand HPCancelButton { get; set; }

        private DateTime _baseDate;

        public DateTime BaseDate
        {
            get { return _baseDate; }
            set
            {
                if (_baseDate != value)
                {
                    _baseDate = value;
                    OnPropertyChanged("BaseDate");

                }
            }
        }

        private List<HPCalendarRowData> _items;

        public List<HPCalendarRowData> Items
        {
            get { return this._items; }
            set
            {
                // Reference comparison: a new list with identical contents still notifies, while
                // the same instance does not.
                if (this._items != value)
                {
                    this._items = value;
                    OnPropertyChanged("Items");
                }
            }
        }

        private Device[] _deviceList;

        public Device[] DeviceList { get { return _deviceList; } set { if (_deviceList != value) { _deviceList = value; OnPropertyChanged("DeviceList"); } } }

        private HPCalendarSelectedCellData _selectedCell;

        public HPCalendarSelectedCellData SelectedCell
        {
            get { return this._selectedCell; }
            set
            {
                if (this._selectedCell != value)
                {
                    this._selectedCell = value;
                    OnPropertyChanged("SelectedCell");
                }
            }
        }
    }
}

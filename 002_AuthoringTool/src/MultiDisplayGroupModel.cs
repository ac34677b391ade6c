/*
 * Wraps a MultiDisplayGroup for data binding. Reads and writes go straight to the wrapped object,
 * so edits land in the source group. Setters for layout and name set IsUpdated and raise change
 * notifications. Device additions and removals go through MultiDisplayGroupHelper and raise a
 * DeviceList notification. InTransfer is view state kept only here, and IsAvailable checks the
 * cell count against bounds in Define. DisplayNumChanged trims devices that fall outside a smaller
 * grid; the Rows and Columns setters do not call it, so a caller must call it after changing
 * either one.
 */
using System;

namespace AuthoringTool
{
    public class MultiDisplayGroupModel : Garlatix.ViewModel
    {
        /// <summary>
        /// Every property reads through this reference, so it has to be non-null before any getter
        /// runs.
        /// </summary>
        public MultiDisplayGroup SourceGroup;

        private bool _inTransfer = false;

        public MultiDisplayGroupModel(MultiDisplayGroup sourceGroup)
        {
            SourceGroup = sourceGroup;
        }

        public long Id
        {
            get => SourceGroup.Id;
        }

        public DateTime LastUpdated
        {
            get => SourceGroup.LastUpdated;
        }

        #region MultiDisplay
        public ResolutionKey Resolution
        {
            get => SourceGroup.Resolution;
            // These setters notify and set IsUpdated on every assignment, so assigning the current
            // value still marks the group as edited.
            set
            {
                SourceGroup.Resolution = value;
                IsUpdated = true;
                OnPropertyChanged("Resolution");
            }
        }

        public LayoutDirection Direction
        {
            get => SourceGroup.Direction;
            set
            {
                SourceGroup.Direction = value;
                IsUpdated = true;
                OnPropertyChanged("Direction");
            }
        }

        public int Rows
        {
            get => SourceGroup.Rows;
            set
            {
                SourceGroup.Rows = value;
                IsUpdated = true;
                OnPropertyChanged("Rows");
            }
        }

        public int Columns
        {
            get => SourceGroup.Columns;
            set
            {
                SourceGroup.Columns = value;
                IsUpdated = true;
                OnPropertyChanged("Columns");
            }
        }

        public string Name
        {
            get => SourceGroup.Name;
            set
            {
                SourceGroup.Name = value;
                IsUpdated = true;
                OnPropertyChanged("Name");
            }
        }

        public bool InTransfer
        {
            get => _inTransfer;
            // SetValue is used here and IsUpdated is left alone, so transfer-state changes never
            // count as edits.
            set => SetValue(ref _inTransfer, value);
        }

        /// <summary>
        /// This is a plain auto-property that raises no notification, so bindings do not see it
        /// change.
        /// </summary>
        public bool IsUpdated { get; set; } = false;

        public bool IsAvailable
        {
            get
            {
                // Uses the product of rows and columns. For example, a 2 by 3 grid counts as six
                // monitors, and six must lie within the inclusive minimum and maximum from Define.
                if (Rows * Columns < Define.MultiDisplay_MinMonitorNum ||
                    Rows * Columns > Define.MultiDisplay_MaxMonitorNum)
                {
                    return false;
                }
                return true;
            }
        }

        public void AddDevice(Device device, int index)
        {
            MultiDisplayGroupHelper.AddDevice(SourceGroup, device, index);
            // IsUpdated is set after the helper returns, whether or not the helper changed the
            // list.
            IsUpdated = true;
            OnPropertyChanged("DeviceList");
        }

        public void RemoveDevice(long deviceId)
        {
            MultiDisplayGroupHelper.RemoveDevice(SourceGroup, deviceId);
            IsUpdated = true;
            OnPropertyChanged("DeviceList");
        }

        public void DisplayNumChanged()
        {
            int displayNum = Rows * Columns;
            // Walks backwards so that RemoveAt does not shift entries not yet visited. Example:
            // shrinking from 2x2 to 1x2 gives displayNum 2, so devices at MonitorIndex 2 and 3 are
            // removed. No notification is raised here and IsUpdated is not set.
            for (int i = SourceGroup.DeviceList.Count - 1; i >= 0; i--)
            {
                if (SourceGroup.DeviceList[i].MonitorIndex >= displayNum)
                {
                    SourceGroup.DeviceList.RemoveAt(i);
                }
            }
        }

        #endregion
    }
}

using System.Windows;
using System.Windows.Controls;

using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// RepeatSettingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class RepeatSettingDialog : Dialog
    {
        #region [Fields]

        private ScheduleModel _scheduleModel;

        #endregion

        #region [Properties]

        public ScheduleModel ScheduleModel
            {
            get
            {
                return this._scheduleModel;
            }
            set
            {
                this._scheduleModel = value;
                // Both child controls share this one model instance. The named controls exist only
                // after InitializeComponent, so this setter cannot run before the constructor
                // finishes.
                this.CalendarControl.ScheduleModel = this._scheduleModel;
                this.CreateControl.ScheduleModel = this._scheduleModel;
            }
        }
        #endregion

        #region [Constructor]

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RepeatSettingDialog()
        {
            this.InitializeComponent();
        }

        #endregion

        #region [Method]

        /// <summary>
        /// Sets the model and owner before showing, so both child controls have the schedule when
        /// they first render. Returns once Close is called.
        /// </summary>
        public bool? ShowDialog(Window owner, ScheduleModel schedule)
        {
            this.ScheduleModel = schedule;
            this.Owner = owner;

            this.CreateControl.Owner = this;

            return base.ShowDialog();
        }

        #endregion

        #region [Events]

        private void CalendarControl_CalendarDateSelectionChanged(object sender, RoutedEventArgs e)
        {
            // The cast assumes the routed args are CalendarDateSelectionChanged. Any other args
            // type throws InvalidCastException.
            this.CreateControl.Date = ((CalendarDateSelectionChanged)e).Date;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}

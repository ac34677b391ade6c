using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    /// <summary>
    /// InterruptLogDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class InterruptLogDialog : Garlatix.Dialog
    {
        private InterruptLogDialogModel ViewModel => _presenter.ViewModel;
        /// <summary>
        /// Comes from the presenter and is only valid after ShowDialog assigns it.
        /// </summary>
        private Device Device => _presenter.Device;
        private InterruptLogDialogPresenter _presenter;

        #region LifeCycle

        public InterruptLogDialog()
        {
            InitializeComponent();
            _presenter = new InterruptLogDialogPresenter( this );
            DataContext = ViewModel;
        }

        #endregion

        #region public method

        public bool? ShowDialog( Window owner, Device device )
        {
            if ( device == null )
            {
                // A null device returns false without showing the dialog.
                return false;
            }

            _presenter.Device = device;

            Title = string.Format( Properties.Resources.Title_InterruptLog, Device.Name );
            Owner = owner;
            return base.ShowDialog();
        }

        #endregion

        #region EventHandler

        private void CancelButton_Click( object sender, RoutedEventArgs e )
        {
            if ( !( sender is Button button ) )
            {
                return;
            }

            // Each cancel button carries its InterruptInfo in Tag. Other senders or tags are
            // ignored.
            var model = button.Tag as InterruptInfo;
            if ( model == null )
            {
                return;
            }

            _presenter.CancelOperation( model );
        }

        private void CloseButton_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        #endregion
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// InterruptCalendarDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class InterruptCalendarDialog : Garlatix.Dialog
    {
        private InterruptCalendarDialogPresenter _presenter;

        private InterruptCalendarDialogModel ViewModel => _presenter.ViewModel;

        #region LifeCycle

        public InterruptCalendarDialog()
        {
            // The presenter and DataContext are set before InitializeComponent, so bindings find
            // the ViewModel when the XAML loads.
            _presenter = new InterruptCalendarDialogPresenter();
            _presenter.Dialog = this;
            DataContext = ViewModel;
            InitializeComponent();
        }

        #endregion

        #region Public Method

        public bool? ShowDialog( Window owner, Device[] devices )
        {
            // Devices are set before showing. The calendar itself is built in Dialog_Loaded.
            ViewModel.DeviceList = devices;
            Owner = owner;
            return base.ShowDialog();
        }

        #endregion

        #region Private Method

        /// <summary>
        /// ルートグリッドの各行のセルサイズ更新
        /// </summary>
        private void RootGridCellSizeUpdate()
        {
            // スクロールバーを使用するので、横幅からスクロールバーを引く
            var w = SystemParameters.VerticalScrollBarWidth + 2;
            // Width left after the first column and the scroll bar (plus 2) is shared evenly by
            // the date columns. For example, width 800, first column 100 and scroll bar 17 give
            // (800 - 119) / InterruptCalendarDateNum.
            var cw = ( RootGrid.ActualWidth - ( RootGrid.Columns[ 0 ].ActualWidth + w ) ) / Define.InterruptCalendarDateNum;

            foreach ( var column in RootGrid.Columns )
            {
                // 先頭以外の列の幅を指定する
                if ( column.DisplayIndex != 0 )
                {
                    column.Width = cw;
                }
            }
        }

        protected override void OnClosed( EventArgs e )
        {
            // The presenter is released here and not used after close.
            _presenter.Dispose();
            _presenter = null;

            base.OnClosed( e );
        }

        #endregion

        #region Event Handler

        #region Dialog

        private void Dialog_Loaded( object sender, RoutedEventArgs e )
        {
            // The calendar must exist before the columns are sized.
            _presenter.CreateCalendar();
            RootGridCellSizeUpdate();
        }

        #endregion

        #region RootGrid

        private void ReloadButton_Click( object sender, RoutedEventArgs e )
        {
            _presenter.CreateCalendar();
        }

        private void RootGrid_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            RootGridCellSizeUpdate();
        }

        private void RootGrid_SelectedCellsChanged( object sender, SelectedCellsChangedEventArgs e )
        {
            HPCalendarSelectedCellData model = null;

            if ( RootGrid.SelectedCells.Count > 0 )
            {
                var cellInfo = RootGrid.SelectedCells[ 0 ];

                var data = cellInfo.Item as HPCalendarRowData;
                if ( data != null )
                {
                    // Column 0 is the device column, so display index 1 maps to TimeLines[0].
                    // Settings may be null, and then null is passed for them.
                    var columnIndex = cellInfo.Column.DisplayIndex - 1;

                    if ( columnIndex >= 0 )
                    {
                        if ( data.TimeLines?.Length > columnIndex )
                        {
                            model = new HPCalendarSelectedCellData( data.Device, data.TimeLines[ columnIndex ], data.Settings?[ columnIndex ] );
                        }
                    }
                }
            }

            // Null when nothing is selected or when the device column is selected.
            ViewModel.SelectedCell = model;
        }

        private void RootGrid_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            var pos = e.GetPosition( RootGrid );
            var horizon = RootGrid.Columns[ 0 ].ActualWidth;
            var vertical = RootGrid.ColumnHeaderHeight;

            // Clicks on the first column or the header row are swallowed, so selection never lands
            // there.
            if ( pos.X <= horizon || pos.Y <= vertical )
            {
                // 先頭列・ヘッダ行のセル・ヘッダをクリックさせない
                e.Handled = true;
            }
        }

        private void RowHeader_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            // A change in the first column's width changes the space left for the date columns.
            RootGridCellSizeUpdate();
        }

        #endregion

        #endregion
    }
}

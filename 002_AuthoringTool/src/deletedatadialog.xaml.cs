using Garlatix;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AuthoringTool
{
    /// <summary>
    /// DeleteDataDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class DeleteDataDialog : Dialog
    {
        private DeleteDataDialogPresenter _presenter;

        public DeleteDataDialog(List<DeviceListItem> list)
        {
            InitializeComponent();

            // The presenter and its ViewModel are built before DataContext is set, so the bindings
            // see them from the start.
            _presenter = new DeleteDataDialogPresenter(list);
            _presenter.Owner = this;

            DataContext = _presenter.ViewModel;
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }
    }
}

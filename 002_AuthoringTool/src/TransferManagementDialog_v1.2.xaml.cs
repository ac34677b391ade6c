using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// Interaction logic for TransferManagementDialog.xaml
    /// </summary>
    public partial class TransferManagementDialog : Dialog
    {
        private TransferManagementDialogPresenter _presenter;

        private TransferManagementDialogModel ViewModel
        {
            get { return _presenter.ViewModel; }
        }

        public TransferManagementDialog(List<MultiGroupListItem> multiGroupList)
        {
            InitializeComponent();
            _presenter = new TransferManagementDialogPresenter(
                this,
                multiGroupList
            );
            // ViewModel reads through _presenter, so the presenter must exist before DataContext
            // is assigned.
            DataContext = ViewModel;
        }

        public bool? ShowDialog(Window owner)
        {
            // Owner must be set before base.ShowDialog, which blocks until the dialog closes.
            Owner = owner;
            return base.ShowDialog();
        }
    }
}

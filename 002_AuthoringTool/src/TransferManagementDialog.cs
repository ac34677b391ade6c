/*
 * Runs the dialog that lists reserved transfers and lets the user cancel one. The presenter builds
 * the view model with two commands, then loads the list once the owner window has rendered. Each
 * service call runs on a worker thread while a modal marquee dialog blocks the user. A
 * continuation then closes the marquee on the UI thread and reports the outcome. The list arrives
 * through a callback that replaces InfoList. A successful cancel also logs the cancellation for
 * each device that can still be found, then loads the list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Garlatix;
using System.Threading.Tasks;
using AuthoringTool.Properties;
using static AuthoringTool.ServiceMediator;

namespace AuthoringTool
{
    public class TransferManagementDialogModel : ViewModel
    {
        private List<ReservedTransferInfo> _infoList;
        public List<ReservedTransferInfo> InfoList
        {
            get
            {
                return _infoList;
            }
            set
            {
                // This is a reference comparison, so adding to the same list instance raises no
                // change notification; only a new list refreshes bindings.
                if (_infoList != value)
                {
                    _infoList = value;
                    OnPropertyChanged("InfoList");
                }
            }
        }

        public ICommand LinkCommand { get; set; }
        public ICommand DoCancelCommand { get; set; }
        public TransferManagementDialogModel()
        {
            // Starts empty so bindings have a non-null source before the first load completes.
            InfoList = new List<ReservedTransferInfo>();
        }
    }

    public class TransferManagementDialogPresenter
    {
        public TransferManagementDialogModel ViewModel { get; set; }
        public Window Owner { get; set; }

        private List<MultiGroupListItem> _multiGroupList;
        public TransferManagementDialogPresenter(Window owner, List<MultiGroupListItem> multiGroupList)
        {
            _multiGroupList = multiGroupList;
            Owner = owner;
            // The cancel command can execute only when a non-null item is passed.
            this.ViewModel = new TransferManagementDialogModel()
            {
                LinkCommand = new RelayCommand<ReservedTransferInfo>(ShowDetailDialog),
                DoCancelCommand = new RelayCommand<ReservedTransferInfo>(
                    CancelReserve, info => info != null)
            };
            // Loading waits until the window's content has rendered, so the marquee has a visible
            // owner.
            owner.ContentRendered += OnWindowRendered; //Reserved List Load
        }

        public void OnWindowRendered(object sender, EventArgs e)
        {
            this.LoadReservedList();
        }

        private void LoadReservedList()
        {
            var dialog = new MarqueeDialog()
            {
                Title = Resources.ReservedList_Prepare_Title,
                MessageText = Resources.ReservedList_Prepare_Message
            };

            // The worker blocks on the async call. The list reaches InfoList through the callback,
            // while the task's own result is only the status code.
            Task.Run(() => { var result = Mediator.GetReservedListAsync(list => ViewModel.InfoList = list).Result; return result; })
            .ContinueWith((task) =>
            {
                Owner.Dispatcher.Invoke(() =>
                {
                    dialog.Close();
                    // Status is checked first because reading Result on a faulted task would
                    // throw. Codes other than CommunicationError are not reported here.
                    if (task.Status != TaskStatus.RanToCompletion || task.Result == PipeResultCode.CommunicationError)
                    {
                        MessageBoxHelper.ShowError(Owner, Resources.Msg_ServiceCommunicationError);
                    }
                });
            });
            // This blocks in a modal loop until the continuation closes the dialog.
            dialog.ShowDialog(Owner);
        }

        public void CancelReserve(ReservedTransferInfo info)
        {
            if (!MessageBoxHelper.ConfirmQuestion(Owner, string.Format(Resources.Msg_ConfirmCancelReserve,
                info.ReservedDate.ToString(Resources.DateTimeToString)))) return;

            MarqueeDialog dialog = new MarqueeDialog()
            {
                Title = Resources.ReservedList_Cancel_Title,
                MessageText = Resources.ReservedList_Cancel_Message
            };

            Task.Run<PipeResultCode>(() => {
                var result = Mediator.CancelReserveAsync(info.FilePath).Result;
                return result;
                })
                .ContinueWith((task) =>
                {
                    try
                    {
                    if (task.Result == PipeResultCode.Success)
                    {
                        var deviceManager = ProjectManager.GetDeviceManager();
                        // Keeps only keys that resolve to a device and re-keys them by that
                        // device's Id. For example, if key 5 resolves to a device with Id 12, the
                        // entry {5: v} becomes {12: v}.
                        Dictionary<long, long> idDictionary = info.ScheduledDevices.Where(kv => deviceManager.GetDevice(kv.Key) != null)
                            .ToDictionary(kv => deviceManager.GetDevice(kv.Key).Id, kv => kv.Value);
                        // Waits for the log write, so it completes before the outcome is shown.
                        ControlLogManager.GetControlLogManager().RecordCancelScheduleAsync(idDictionary, info.ReservedDate).Wait();
                    }
                    }
                    finally
                    {
                    // Inside finally, so the marquee closes even if the lookup or the logging
                    // throws.
                    Owner.Dispatcher.Invoke(() =>
                    {
                        dialog.Close();
                        // A faulted request is reported like lost contact.
                        switch (task.Status == TaskStatus.RanToCompletion ? task.Result : PipeResultCode.CommunicationError)
                        {
                            case PipeResultCode.Success:
                                MessageBoxHelper.ShowInformation(Owner, Resources.ReservedList_Cancel_Success); break;
                            case PipeResultCode.Failed:
                                MessageBoxHelper.ShowError(Owner, Resources.ReservedList_Cancel_Fail); break;
                            case PipeResultCode.CommunicationError:
                                MessageBoxHelper.ShowError(Owner, Resources.Msg_ServiceCommunicationError); return;
                        }
                        // Reached after Success, Failed or any unlisted code; a communication
                        // error returns above without reloading.
                        this.LoadReservedList();
                    });
                    }
                });
            dialog.ShowDialog();
        }

        public void CancelReserve(List<ReservedTransferInfo> list)
        {
            foreach (var info in list)
            {
            }
        }

        public void ShowDetailDialog(ReservedTransferInfo info)
        {
            // The detail dialog gets the group list the presenter was constructed with.
            ReservedDetailDialog dialog = new ReservedDetailDialog(info, _multiGroupList);
            dialog.ShowDialog(Owner);
        }
    }
}

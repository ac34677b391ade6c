/*
 * Opens and closes the transfer window. On showing, it builds the TransferControlPresenter, puts
 * that presenter's control into the window's view model and restores a saved window size. On
 * closing, it lets that presenter finish, stores the size and saves device data behind a progress
 * dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace AuthoringTool
{
    public class TransferWindowPresenter : WindowPresenter<TransferWindow, TransferWindowModel>
    {
        /// <summary>
        /// Created in OnShowing and used in OnWindowClosing, so closing relies on OnShowing having
        /// run.
        /// </summary>
        TransferControlPresenter _transferControl;
        protected override bool OnWindowClosing(bool isTerminate = false)
        {
            if (!_transferControl.Closing())
            {
                return false;
            }

            var settings = SettingsManager.Instance.ApplicationSettings;
            settings.TransferWidth = Window.Width;
            settings.TransferHeight = Window.Height;

            // Stays null if the save callback never assigns it, which counts as a failed save
            // below; the callback blocks on SaveAsync's result.
            bool? saveResult = null;
            MarqueeDialog.Show(
                Window, 
                global::AuthoringTool.Properties.Resources.Msg_OnSaving,
                global::AuthoringTool.Properties.Resources.Title_SavingProject,
                dialog => { saveResult = ProjectManager.GetDeviceManager().SaveAsync().Result; }
            );

            if (saveResult != true)
            {
                // When terminating, the user may accept closing despite the failed save; a normal
                // close shows the error and returns false.
                if (isTerminate)
                {
                    return MessageBoxHelper.ConfirmWarning(Window, global::AuthoringTool.Properties.Resources.Msg_ServiceCommunicationWarning);
                }
                else
                {
                    MessageBoxHelper.ShowError(Window, global::AuthoringTool.Properties.Resources.Msg_ServiceCommunicationError);
                    return false;
                }
            }

            return true;
        }
        protected override void OnShowing()
        {
            _transferControl = new TransferControlPresenter(Window);
            ViewModel.TransferControl = _transferControl.Control;

            var settings = SettingsManager.Instance.ApplicationSettings;
            // The size is restored only when both dimensions were stored.
            if (settings.TransferWidth.HasValue && settings.TransferHeight.HasValue)
            {
                Window.Width = settings.TransferWidth.Value;
                Window.Height = settings.TransferHeight.Value;
            }
        }
    }
}

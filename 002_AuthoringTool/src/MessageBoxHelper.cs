using System.Windows;

namespace AuthoringTool
{
    /// <summary>
    /// The tool's message boxes, titled with the application name. The owner may be null.
    /// </summary>
    public static class MessageBoxHelper
    {
        public static void ShowError(Window owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowWarning(Window owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowInformation(Window owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <returns>true when the user chose OK</returns>
        public static bool ConfirmWarning(Window owner, string message)
        {
            return Show(owner, message, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
        }

        /// <returns>true when the user chose Yes</returns>
        public static bool ConfirmQuestion(Window owner, string message)
        {
            return Show(owner, message, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <returns>true when the user chose OK</returns>
        public static bool ConfirmError(Window owner, string message)
        {
            return Show(owner, message, MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.OK;
        }

        /// <returns>true when the user chose Yes</returns>
        public static bool AskWarning(Window owner, string message)
        {
            return Show(owner, message, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        /// <returns>true for Yes, false for No, null for Cancel</returns>
        public static bool? BranchQuestion(Window owner, string message)
        {
            switch (Show(owner, message, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                    return false;
                default:
                    return null;
            }
        }

        private static MessageBoxResult Show(Window owner, string message, MessageBoxButton button, MessageBoxImage image)
        {
            var title = Properties.Resources.AppName;
            return owner == null
                ? MessageBox.Show(message, title, button, image)
                : MessageBox.Show(owner, message, title, button, image);
        }
    }
}

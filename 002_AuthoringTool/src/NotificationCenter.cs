using System;

namespace AuthoringTool
{
    /// <summary>
    /// Application-wide notifications between windows that do not know each other.
    /// </summary>
    public static class NotificationCenter
    {
        /// <summary>A source file was deleted; the data is its Id (long).</summary>
        public static event EventHandler<object> NotifySourceFileDeleted;

        /// <summary>A source file could not be renamed; the data is the name that was refused.</summary>
        public static event EventHandler<object> SourceFileNameChangeError;

        /// <summary>The option settings were changed.</summary>
        public static event EventHandler NotifyOptionSettngUpdated;

        /// <summary>The grid settings (colour, opacity, thickness, shown) were changed.</summary>
        public static event EventHandler NotifyGridSettingUpdated;

        public static void ThrowNotifySourceFileDeleted(object sender, long sourceFileId)
        {
            NotifySourceFileDeleted?.Invoke(sender, sourceFileId);
        }

        public static void ThrowNotifyOptionSettingUpdated(object sender, EventArgs e)
        {
            NotifyOptionSettngUpdated?.Invoke(sender, e);
        }

        public static void ThrowNotifyGridSettingUpdated(object sender, EventArgs e)
        {
            NotifyGridSettingUpdated?.Invoke(sender, e);
        }
    }
}

using System;
using System.IO;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// The tool's local settings (window placement, options, the remembered user), read from the
    /// user's application data folder when first used and written back by SaveSettings.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// The folder of the settings files (the user's ApplicationData\garlatix\SX Sign Control Software).
        /// </summary>
        public static string SettingsDirectory { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "garlatix", "SX Sign Control Software");

        public static SettingsManager Instance { get; } = new SettingsManager();

        public ApplicationSettings ApplicationSettings { get; }

        public OptionSettings OptionSettings { get; }

        public UserSettings UserSettings { get; }

        private SettingsManager()
        {
            ApplicationSettings = XmlHelper.Deserialize<ApplicationSettings>(Path.Combine(SettingsDirectory, ApplicationSettings.FileName)) ?? new ApplicationSettings();
            OptionSettings = XmlHelper.Deserialize<OptionSettings>(Path.Combine(SettingsDirectory, OptionSettings.FileName)) ?? new OptionSettings();
            UserSettings = XmlHelper.Deserialize<UserSettings>(Path.Combine(SettingsDirectory, UserSettings.FileName)) ?? new UserSettings();
        }

        /// <summary>
        /// Writes the three settings files; a file that cannot be written is logged and skipped.
        /// </summary>
        public void SaveSettings()
        {
            if (!Utilities.CreateDirectorySafely(SettingsDirectory))
            {
                SystemLog.Error($"Cannot create {SettingsDirectory}");
                return;
            }
            Save(ApplicationSettings, ApplicationSettings.FileName);
            Save(OptionSettings, OptionSettings.FileName);
            Save(UserSettings, UserSettings.FileName);
        }

        private static void Save<T>(T settings, string fileName)
        {
            if (!XmlHelper.Serialize(settings, Path.Combine(SettingsDirectory, fileName)))
            {
                SystemLog.Error($"Cannot save {fileName}");
            }
        }
    }
}

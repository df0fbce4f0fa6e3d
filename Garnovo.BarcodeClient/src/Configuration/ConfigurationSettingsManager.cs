using System;
using System.IO;
using Newtonsoft.Json;

namespace Garnovo.BarcodeClient.Configuration
{
    /// <summary>
    /// Keeps the settings as a JSON file in the app's local data folder.
    /// </summary>
    public class ConfigurationSettingsManager
    {
        private static readonly object LockObject = new object();

        private static string SettingsFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ConfigurationSettings.json");

        /// <summary>
        /// Never null; the Device Id is made on first use and kept from then on.
        /// </summary>
        public ConfigurationSettings GetSettings()
        {
            lock (LockObject)
            {
                ConfigurationSettings settings = null;
                string settingsFilePath = SettingsFilePath;
                if (File.Exists(settingsFilePath))
                {
                    settings = JsonConvert.DeserializeObject<ConfigurationSettings>(File.ReadAllText(settingsFilePath));
                }

                settings = settings ?? new ConfigurationSettings();
                if (string.IsNullOrEmpty(settings.DeviceId))
                {
                    settings.DeviceId = Guid.NewGuid().ToString();
                    SaveSettings(settings);
                }

                return settings;
            }
        }

        public void SaveSettings(ConfigurationSettings settings)
        {
            lock (LockObject)
            {
                File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
        }
    }
}

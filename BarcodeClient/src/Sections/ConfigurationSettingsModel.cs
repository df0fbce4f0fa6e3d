using Garnovo.BarcodeClient;
using Garnovo.BarcodeClient.Configuration;

namespace BarcodeClient.Sections
{
    /// <summary>
    /// Represents the model for configuration settings, providing properties with change notification and conversion
    /// between model and application configuration types.
    /// </summary>
    /// <remarks>Use this class to manage configuration settings in a view model context, taking advantage
    /// of property change notification. Implicit conversion operators are provided to simplify mapping between this
    /// model and application configuration objects. Changes to the base URL raise the PropertyChanged event to support
    /// data-binding scenarios.</remarks>
    public class ConfigurationSettingsModel : NotifyPropertyChangedBase
    {
        private string baseUrlField;

        /// <summary>
        /// Gets or sets the base URL used for API requests.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                return this.baseUrlField;
            }
            set
            {
                // SetProperty writes the field and raises PropertyChanged for "BaseUrl", so the
                // settings screen sees edits.
                base.SetProperty(ref this.baseUrlField, value);
            }
        }

        /// <summary>
        /// Gets or sets the identifier for the device associated with the current operation.
        /// </summary>
        public string DeviceId { get; set; }

        #region Conversions
        /// <summary>
        /// Converts a ConfigurationSettings instance to a ConfigurationSettingsModel instance.
        /// </summary>
        /// <remarks>This conversion operator enables seamless assignment from ConfigurationSettings to
        /// ConfigurationSettingsModel in code, including assignment, return statements, and method arguments where a
        /// model is expected.</remarks>
        /// <param name="instance">The source ConfigurationSettings object to convert. Can be null.</param>
        public static implicit operator ConfigurationSettingsModel(ConfigurationSettings instance)
        {
            // A null source maps to a null model rather than an empty one, so callers must check
            // the result before binding to it.
            if (instance == null)
            {
                return null;
            }
            // Both values are copied as they stand: an empty or null address or device identifier
            // stays empty or null, with no defaulting or validation.
            return new ConfigurationSettingsModel()
            {
                BaseUrl = instance.BaseUrl,
                DeviceId = instance.DeviceId,
            };
        }

        /// <summary>
        /// Converts a ConfigurationSettingsModel instance to a ConfigurationSettings instance.
        /// </summary>
        /// <remarks>This conversion operator enables seamless assignment from ConfigurationSettingsModel
        /// to ConfigurationSettings in code, such as:
        /// <code>ConfigurationSettings settings = settingsModel;</code>
        /// This can simplify code where a model needs to be used as a configuration object.</remarks>
        /// <param name="instance">The ConfigurationSettingsModel to convert. Can be null.</param>
        public static implicit operator ConfigurationSettings(ConfigurationSettingsModel instance)
        {
            // The implicit operator delegates here so that code that cannot use a cast can call
            // the same conversion by name.
            return ToConfigurationSettings(instance);
        }

        /// <summary>
        /// Converts a ConfigurationSettingsModel instance to a ConfigurationSettings object.
        /// </summary>
        /// <param name="instance">The ConfigurationSettingsModel instance to convert. Can be null.</param>
        /// <returns>A new ConfigurationSettings object with properties copied from the specified instance, or null if the input
        /// is null.</returns>
        public static ConfigurationSettings ToConfigurationSettings(ConfigurationSettingsModel instance)
        {
            // A null model yields null settings, matching the opposite conversion so that null
            // survives a round trip.
            if (instance == null)
            {
                return null;
            }
            // A new settings object is built each time, so later edits to the model do not reach
            // settings already handed out.
            return new ConfigurationSettings()
            {
                BaseUrl = instance.BaseUrl,
                DeviceId = instance.DeviceId,
            };
        }
        #endregion Conversions
    }
}

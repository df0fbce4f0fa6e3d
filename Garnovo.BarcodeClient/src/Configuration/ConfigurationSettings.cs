namespace Garnovo.BarcodeClient.Configuration
{
    public class ConfigurationSettings
    {
        public string BaseUrl { get; set; }

        public string DeviceId { get; set; }

        /// <summary>
        /// The settings are set once a Base URL is entered.
        /// </summary>
        public bool IsSet()
        {
            return !string.IsNullOrWhiteSpace(BaseUrl);
        }
    }
}

/*
 * Keeps one ServiceClient for the whole app, built lazily from the current settings and version.
 * Setting either property drops the client under the same lock, so the next CreateClient call
 * builds a new one with the new values. Callers that already hold the old client keep using it.
 */
using Garnovo.BarcodeClient.Configuration;

namespace Garnovo.BarcodeClient.Services
{
    /// <summary>
    /// Hands out the shared client; new settings or a new version make the next call build a new one.
    /// </summary>
    public static class ServiceFactory
    {
        private static readonly object LockObject = new object();
        private static ConfigurationSettings configurationSettings;
        private static string clientVersion;
        private static ServiceClient client;

        public static ConfigurationSettings ConfigurationSettings
        {
            get => configurationSettings;
            set
            {
                lock (LockObject)
                {
                    configurationSettings = value;
                    client = null;
                }
            }
        }

        public static string ClientVersion
        {
            get => clientVersion;
            set
            {
                lock (LockObject)
                {
                    clientVersion = value;
                    client = null;
                }
            }
        }

        public static ServiceClient CreateClient()
        {
            lock (LockObject)
            {
                // The ServiceClient constructor reads BaseUrl and DeviceId. A null
                // configurationSettings or BaseUrl therefore throws here and leaves client null,
                // so the next call tries again.
                return client ?? (client = new ServiceClient(configurationSettings, clientVersion));
            }
        }
    }
}

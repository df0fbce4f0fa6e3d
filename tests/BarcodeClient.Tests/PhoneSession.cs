using System;
using System.IO;
using System.Threading.Tasks;
using PhoneHost;
using Xamarin.Forms;

namespace BarcodeClient.Tests
{
    /// <summary>
    /// The app started in the phone stand-in, with its own local data folder, against a test server.
    /// </summary>
    public sealed class PhoneSession : IAsyncDisposable
    {
        /// <summary>
        /// The Guid in "N" form gives every session a folder name of its own.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "BarcodeClient.Tests." + Guid.NewGuid().ToString("N"));

        private PhoneSession(TestServer server)
        {
            Server = server;
            // This variable is process-wide, so it is set before the Phone is built, and the most
            // recently created session decides it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            // Output is already non-null here, because property initializers run before the
            // constructor body.
            Phone = new Phone(Output, Path.Combine(AppContext.BaseDirectory, "plugins"));
            Screen = Phone.Start();
        }

        public TestServer Server { get; set; }

        public Phone Phone { get; }

        public StringWriter Output { get; } = new StringWriter();

        public string Screen { get; private set; }

        /// <summary>
        /// Throws InvalidCastException if the app's main page is not a NavigationPage.
        /// </summary>
        public Page CurrentPage => ((NavigationPage) Phone.App.MainPage).CurrentPage;

        public static async Task<PhoneSession> StartAsync(string serverUrl = "http://127.0.0.1:0")
        {
            return new PhoneSession(await TestServer.StartAsync(serverUrl));
        }

        public string Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                // Each command replaces Screen, so only the screen after the last command is
                // returned.
                Screen = Phone.Execute(command);
            }
            return Screen;
        }

        /// <summary>
        /// A null baseUrl means the URL the test server actually bound to.
        /// </summary>
        public string LogIn(string baseUrl = null, string password = "barcode")
        {
            return Run("tap Settings", "type Barcode Server URL " + (baseUrl ?? Server.Url), "tap Save",
                "type Username operator", "type Password " + password, "tap Login");
        }

        public async ValueTask DisposeAsync()
        {
            // The phone is disposed before the server it talks to.
            Phone.Dispose();
            await Server.DisposeAsync();
            Directory.Delete(dataFolder, true);
        }
    }
}

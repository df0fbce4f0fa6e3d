// Part of the phone stand-in: the platform services that Xamarin.Forms gets from the phone's
// platform code, with no native renderer behind them.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public class PlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        private readonly MainThread mainThread;
        private readonly Action quit;

        public PlatformServices(MainThread mainThread, Action quit)
        {
            this.mainThread = mainThread;
            this.quit = quit;
        }

        public bool IsInvokeRequired => !mainThread.IsCurrent;

        /// <summary>
        /// Always Light here, where Android reports the system's dark or light theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);

        public Ticker CreateTicker() => new TimerTicker(mainThread);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The phone stand-in keeps no isolated storage.");

        public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication() => quit();

        /// <summary>
        /// Every view measures as zero by zero here, where Android measures its native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        /// <summary>
        /// Empty here, where Android also fills in the Device.Styles entries such as TitleStyle and
        /// ListItemTextStyle.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        private class TimerTicker : Ticker
        {
            private readonly MainThread mainThread;
            private Timer timer;

            public TimerTicker(MainThread mainThread) => this.mainThread = mainThread;

            protected override void EnableTimer() => timer = new Timer(_ => mainThread.Post(state => SendSignals(), null), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }
    }
}

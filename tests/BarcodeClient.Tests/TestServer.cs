/*
 * Starts the real BarcodeServer app in-process. With port 0 the OS chooses a free port, and the
 * bound URL is read back after startup. The class is its own logger provider and logger, and it
 * queues formatted messages from the "BarcodeServer" category so tests can search them with
 * Logged. The assembly attribute turns off xUnit parallelism, because tests share process state
 * such as environment variables and static settings.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BarcodeClient.Tests
{
    /// <summary>
    /// The barcode server stand-in, started on 127.0.0.1 with a free port; keeps what it logs.
    /// </summary>
    public sealed class TestServer : IAsyncDisposable, ILoggerProvider, ILogger
    {
        private WebApplication app;

        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();

        public string Url { get; private set; }

        public static async Task<TestServer> StartAsync(string url = "http://127.0.0.1:0", string certificateName = "localhost")
        {
            var server = new TestServer();
            server.app = BarcodeServer.Program.CreateApp(new[] { "--urls", url, "--CertificateName", certificateName });
            // The provider is added before StartAsync, so messages logged during startup are
            // captured too.
            server.app.Services.GetRequiredService<ILoggerFactory>().AddProvider(server);
            await server.app.StartAsync();
            // After startup Urls holds the real port. Single throws if the app bound to anything
            // other than exactly one address.
            server.Url = server.app.Urls.Single();
            return server;
        }

        /// <summary>
        /// A substring match across every queued message.
        /// </summary>
        public bool Logged(string text) => Log.Any(o => o.Contains(text));

        public async ValueTask DisposeAsync() => await app.DisposeAsync();

        /// <summary>
        /// Any other category gets the null logger, so only "BarcodeServer" messages reach the
        /// queue.
        /// </summary>
        ILogger ILoggerProvider.CreateLogger(string categoryName) => categoryName == "BarcodeServer" ? this : Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;

        /// <summary>
        /// Nothing to release; the queue stays readable after the factory lets go of the provider.
        /// </summary>
        void IDisposable.Dispose() { }

        IDisposable ILogger.BeginScope<TState>(TState state) => null;

        /// <summary>
        /// Every level is enabled, so every message from the kept category is queued.
        /// </summary>
        bool ILogger.IsEnabled(LogLevel logLevel) => true;

        void ILogger.Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => Log.Enqueue(formatter(state, exception));
    }
}

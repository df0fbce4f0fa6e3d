/*
 * Unit tests for the rules the client rests on. They cover discovering sections by attribute and
 * override, building ServiceException from server error bodies, formatting exception chains, the
 * HttpClient and NameValueCollection helpers, login failure, and settings persistence. The section
 * classes at the bottom exist only to be found by discovery. AnswerHandler answers requests in
 * memory, with no network.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using BarcodeClient.Sections;
using Garnovo.BarcodeClient;
using Garnovo.BarcodeClient.Configuration;
using Garnovo.BarcodeClient.Sections;
using Garnovo.BarcodeClient.Services;
using Xunit;

namespace BarcodeClient.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void SectionDiscovery_NeedsTheAttribute_AndAnOverrideReplacesOnlyItsSection()
        {
            // The "Test " prefix keeps only the sections declared in this file, from both of their
            // groups.
            var sections = new BarcodeSectionManager().Sections.Where(o => o.GroupName.StartsWith("Test ")).ToList();

            // NoAttributeSection is missing because it has no attribute, and ReplacedSection is
            // missing because overrides replace it. Both overriders stay, and OtherGroupSection
            // survives even though its name matches, since it is in another group. Ordering by a
            // bool puts false first, so OtherGroupSection sorts last while the rest keep their
            // discovery order.
            Assert.Equal(new[] { typeof(PlainSection), typeof(ReplacingSection), typeof(SecondReplacingSection), typeof(OtherGroupSection) },
                sections.Select(o => o.SectionType).OrderBy(o => o.Name == nameof(OtherGroupSection)).ToArray());
            Assert.True(sections.Single(o => o.SectionType == typeof(PlainSection)).AllowBreakTo);
        }

        /// <summary>
        /// The cases are: message plus exceptionMessage gives "message [exceptionMessage]"; the
        /// generic "An error has occurred." gives exceptionMessage alone; a "Message" key, capital
        /// M, keeps only its first line; a non-JSON body gives the path, reason phrase and body.
        /// </summary>
        [Theory]
        [InlineData("{\"message\":\"Bad input\",\"exceptionMessage\":\"Value too large\"}", "Bad input [Value too large]")]
        [InlineData("{\"message\":\"An error has occurred.\",\"exceptionMessage\":\"Value too large\"}", "Value too large")]
        [InlineData("{\"Message\":\"Value cannot be null.\\r\\nParameter name: id\"}", "Value cannot be null.")]
        [InlineData("Server down", "Error calling 'Plugins/Get'. Reason: 'Bad Gateway' [Server down]")]
        public async Task CreateServiceException_ReadsTheServerMessage(string body, string message)
        {
            var response = new HttpResponseMessage(HttpStatusCode.BadGateway) { Content = new StringContent(body) };

            var exception = await response.CreateServiceException("Plugins/Get");

            Assert.Equal(message, exception.Message);
            // The response's status code is carried onto the exception.
            Assert.Equal(HttpStatusCode.BadGateway, exception.StatusCode);
        }

        [Fact]
        public async Task CreateServiceException_FollowsNestedExceptions()
        {
            // The innermost empty object produces no further inner exception.
            var response = new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                Content = new StringContent("{\"ExceptionMessage\":\"Outer\",\"ExceptionType\":\"System.X\",\"InnerException\":{\"ExceptionMessage\":\"Inner\",\"InnerException\":{}}}")
            };

            var exception = await response.CreateServiceException("Plugins/Get");

            Assert.Equal(("Outer", "System.X", "Inner"), (exception.Message, exception.ExceptionType, exception.InnerException.Message));
            Assert.Null(exception.InnerException.InnerException);
            // Each message in the chain is followed by a newline.
            Assert.Equal($"Outer{Environment.NewLine}Inner{Environment.NewLine}", exception.FormatForMessage());
        }

        [Fact]
        public void FormatForMessage_SkipsALastRepeatedMessage()
        {
            // The third message repeats the second, so FormatForMessage drops it.
            var exception = new Exception("Outer", new Exception("Inner", new Exception("Inner")));

            Assert.Equal($"Outer{Environment.NewLine}Inner{Environment.NewLine}", exception.FormatForMessage());
            Assert.Equal(string.Empty, ((Exception) null).FormatForMessage());
        }

        [Fact]
        public async Task HttpClientHelpers_DecompressBytesAndThrowOnlyWhenAsked()
        {
            byte[] packed;
            using (var stream = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray so that its trailer is written to
                // the buffer.
                using (var gzip = new GZipStream(stream, CompressionMode.Compress))
                {
                    gzip.Write(new byte[] { 1, 2, 3 });
                }
                packed = stream.ToArray();
            }
            // A GET receives the gzip bytes, and any other method receives a 409 with a JSON
            // "Message".
            var client = new HttpClient(new AnswerHandler(request => request.Method == HttpMethod.Get
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(packed) }
                : new HttpResponseMessage(HttpStatusCode.Conflict) { Content = new StringContent("{\"Message\":\"Taken\"}") }))
            { BaseAddress = new Uri("http://127.0.0.1/") };

            Assert.Equal(new byte[] { 1, 2, 3 }, await client.GetByteArrayAsync("Labels/1", decompress: true));
            // With throwOnFail false, the failed response is returned rather than thrown.
            Assert.Equal(HttpStatusCode.Conflict, (await client.PutJsonAsync("Labels/1", 5, throwOnFail: false)).StatusCode);
            // By default a failure throws ServiceException, with the message read from the body.
            Assert.Equal("Taken", (await Assert.ThrowsAsync<ServiceException>(() => client.PostJsonAsync<int, int>("Labels", 5))).Message);
        }

        [Fact]
        public void NameValueCollection_AddsNumbersInvariantAndSkipsNull()
        {
            var collection = new NameValueCollection();
            // de-DE writes 2.5 as "2,5", so a result of "2.5" proves invariant formatting.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            collection.Add("weight", (double?) 2.5);
            // A null value adds no key at all, so AllKeys holds only "weight".
            collection.Add("count", (int?) null);

            Assert.Equal("weight=2.5", string.Join(",", collection.AllKeys.Select(o => o + "=" + collection[o])));
        }

        [Fact]
        public async Task Login_ToAnUnreachableServer_FailsWithTheRequest()
        {
            // ServiceFactory.ConfigurationSettings is static, shared by every test in the process.
            ServiceFactory.ConfigurationSettings = new ConfigurationSettings { BaseUrl = "http://127.0.0.1:9", DeviceId = "device" };
            var service = new AuthenticationService(ServiceFactory.CreateClient());

            // Assert.ThrowsAsync matches the exact type, so the connection failure must leave
            // LoginAsync as a bare HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => service.LoginAsync("operator", "barcode"));
        }

        [Fact]
        public void Settings_KeepTheDeviceIdAcrossManagers()
        {
            // A new empty folder ensures no earlier settings exist, so IsSet starts false.
            string folder = Path.Combine(Path.GetTempPath(), "BarcodeClient.Tests." + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);

            // A new manager is used for each step, so saved values must come back from storage
            // rather than from a manager's memory. A DeviceId appears even though only BaseUrl was
            // set, and it survives the save and reload.
            var settings = new ConfigurationSettingsManager().GetSettings();
            Assert.False(settings.IsSet());
            settings.BaseUrl = "https://server";
            new ConfigurationSettingsManager().SaveSettings(settings);
            var saved = new ConfigurationSettingsManager().GetSettings();

            Assert.True(saved.IsSet());
            Assert.Equal((settings.BaseUrl, settings.DeviceId), (saved.BaseUrl, saved.DeviceId));
            Assert.False(string.IsNullOrEmpty(saved.DeviceId));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Answers synchronously through Task.FromResult and ignores the cancellation token.
        /// </summary>
        private class AnswerHandler : HttpMessageHandler
        {
            private readonly Func<HttpRequestMessage, HttpResponseMessage> answer;

            public AnswerHandler(Func<HttpRequestMessage, HttpResponseMessage> answer) => this.answer = answer;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) => Task.FromResult(answer(request));
        }
    }

    [BarcodeSection("Test Group", "Plain", AllowBreakTo = true)]
    public class PlainSection : TestSection { }

    /// <summary>
    /// Has no attribute, so discovery must not list it.
    /// </summary>
    public class NoAttributeSection : TestSection { }

    /// <summary>
    /// Hidden by the two overrides below, which share its group and name.
    /// </summary>
    [BarcodeSection("Test Group", "Replaced")]
    public class ReplacedSection : TestSection { }

    [BarcodeSection("Test Group", "Replaced", IsOverride = true)]
    public class ReplacingSection : TestSection { }

    [BarcodeSection("Test Group", "Replaced", IsOverride = true)]
    public class SecondReplacingSection : TestSection { }

    /// <summary>
    /// Same name as the replaced section but in a different group, so the overrides must not touch
    /// it.
    /// </summary>
    [BarcodeSection("Test Other Group", "Replaced")]
    public class OtherGroupSection : TestSection { }

    /// <summary>
    /// RunAsync does nothing; these types exist only to be discovered.
    /// </summary>
    public abstract class TestSection : IBarcodeSection
    {
        public Task RunAsync(BarcodeSectionPage page) => Task.CompletedTask;
    }
}

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Garnovo.BarcodeClient.Configuration;
using Newtonsoft.Json.Linq;

namespace Garnovo.BarcodeClient.Services
{
    /// <summary>
    /// The client of the barcode server: its address comes from the settings, and every call carries
    /// the device id, the client version and, once authenticated, the server's token.
    /// </summary>
    public class ServiceClient : HttpClient
    {
        public ServiceClient(ConfigurationSettings settings, string clientVersion)
            : base(new HttpClientHandler
            {
                // Without a callback only a valid certificate is accepted.
                ServerCertificateCustomValidationCallback = (requestMessage, certificate, chain, sslErrors) =>
                    ServerCertificateCustomValidationCallback?.Invoke(requestMessage, certificate, chain, sslErrors) ?? sslErrors == SslPolicyErrors.None
            })
        {
            // A trailing slash keeps a path in the Base URL when the relative routes are added.
            BaseAddress = new Uri(settings.BaseUrl.TrimEnd('/') + "/");
            DefaultRequestHeaders.Add("DeviceId", settings.DeviceId);
            DefaultRequestHeaders.Add("ClientVersion", clientVersion);
        }

        public static Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> ServerCertificateCustomValidationCallback { get; set; }

        /// <summary>
        /// Keeps the server's token for later calls; a refusal throws AuthenticationException with
        /// the server's message.
        /// </summary>
        public async Task AuthenticateAsync(string userName, string password)
        {
            const string requestUri = "Token";
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", userName },
                { "password", password },
            });

            var response = await PostAsync(requestUri, content);
            if (!response.IsSuccessStatusCode)
            {
                throw new AuthenticationException((await response.CreateServiceException(requestUri)).Message);
            }

            var token = JObject.Parse(await response.Content.ReadAsStringAsync()).Value<string>("access_token");
            DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
    }
}

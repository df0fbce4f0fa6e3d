/*
 * Wraps the account calls of the barcode service. LoginAsync hands the credentials to the shared
 * ServiceClient, while SignIn and SignOut post to routes built from the Account prefix.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Garnovo.BarcodeClient.Services
{
    public class AuthenticationService : ServiceBase
    {
        public AuthenticationService(ServiceClient client)
            : base(client)
        {
        }

        protected override string RoutePrefix
        {
            get { return "Account"; }
        }

        /// <summary>
        /// Authentication itself happens in the ServiceClient; this method only forwards the
        /// credentials.
        /// </summary>
        public async Task LoginAsync(string userName, string password)
        {
            await Client.AuthenticateAsync(userName, password);
        }

        public async Task SignIn()
        {
            string requestUri = BuildRequestUrl("SignIn");
            await Client.PostJsonAsync<object>(requestUri, null);
        }
        /// <summary>
        /// Unlike SignIn, which sends a null value through PostJsonAsync, SignOut uses the plain
        /// PostAsync with no content.
        /// </summary>
        public async Task SignOut()
        {
            string requestUri = BuildRequestUrl("SignOut");
            await Client.PostAsync(requestUri, null);
        }
    }
}

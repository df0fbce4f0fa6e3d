/*
 * Base of the server services. BuildRequestUrl joins each subclass's route prefix to an action,
 * giving for example "Plugins/GetExcludedClientSections", a URL relative to the client's base
 * address.
 */
namespace Garnovo.BarcodeClient.Services
{
    public abstract class ServiceBase
    {
        protected ServiceBase(ServiceClient client)
        {
            Client = client;
        }

        protected ServiceClient Client { get; }

        protected abstract string RoutePrefix { get; }

        protected string BuildRequestUrl(string action)
        {
            return RoutePrefix + "/" + action;
        }
    }
}

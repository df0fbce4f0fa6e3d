using System.Collections.Generic;
using System.Threading.Tasks;
using Garnovo.BarcodeClient.Sections;

namespace Garnovo.BarcodeClient.Services
{
    public class PluginsService : ServiceBase
    {
        public PluginsService(ServiceClient client)
            : base(client)
        {
        }

        protected override string RoutePrefix
        {
            get { return "Plugins"; }
        }

        /// <summary>
        /// The sections, by group and section name, that the server keeps from this client.
        /// </summary>
        public async Task<IList<BarcodeSectionDetail>> GetExcludedClientSections()
        {
            return await Client.GetJsonAsync<List<BarcodeSectionDetail>>(BuildRequestUrl("GetExcludedClientSections"));
        }
    }
}

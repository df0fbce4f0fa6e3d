/*
 * Declares a single asynchronous load operation that yields a boolean result.
 */
using System.Threading.Tasks;

namespace BarcodeClient
{
    public interface IPluginLoader
    {
        Task<bool> LoadAsync();
    }
}

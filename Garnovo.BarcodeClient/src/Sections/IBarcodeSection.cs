using System.Threading.Tasks;

namespace Garnovo.BarcodeClient.Sections
{
    /// <summary>
    /// A barcode section; plug-ins mark their sections with BarcodeSectionAttribute.
    /// </summary>
    public interface IBarcodeSection
    {
        Task RunAsync(BarcodeSectionPage page);
    }
}

// Stand-in for the add-on modules (plug-ins) that offer the barcode sections, which are not part of
// this code: a few small sections in two groups. "Move Stock" is replaced by its override, and the
// barcode server stand-in excludes "Returns".
using System.Threading.Tasks;
using Garnovo.BarcodeClient.Controls;
using Garnovo.BarcodeClient.Sections;
using Garnovo.BarcodeClient.Views;
using Xamarin.Forms;

namespace SampleSections
{
    [BarcodeSection("Goods In", "Receive")]
    public class ReceiveSection : IBarcodeSection
    {
        public Task RunAsync(BarcodeSectionPage page)
        {
            int count = 0;
            var received = new Label { Text = "Received: 0" };
            var barcode = new Entry { Placeholder = "Barcode" };
            CameraScanEntryBehavior.SetAttachBehavior(barcode, true);
            barcode.Completed += async (sender, e) =>
            {
                received.Text = $"Received: {++count}";
                await page.ShowNotification($"Received {barcode.Text}");
            };
            page.Screen = new StackLayout { Children = { new Label { Text = "Scan the delivery label" }, barcode, received } };
            return Task.CompletedTask;
        }
    }

    [BarcodeSection("Goods In", "Returns")]
    public class ReturnsSection : IBarcodeSection
    {
        public Task RunAsync(BarcodeSectionPage page)
        {
            page.Screen = new Label { Text = "Scan the returned item" };
            return Task.CompletedTask;
        }
    }

    [BarcodeSection("Stock", "Move Stock")]
    public class MoveStockSection : IBarcodeSection
    {
        public Task RunAsync(BarcodeSectionPage page)
        {
            page.Screen = new Label { Text = "Scan the item to move" };
            return Task.CompletedTask;
        }
    }

    [BarcodeSection("Stock", "Move Stock", IsOverride = true)]
    public class MoveStockToBinSection : IBarcodeSection
    {
        public Task RunAsync(BarcodeSectionPage page)
        {
            var item = new Entry { Placeholder = "Item" };
            var bin = new Entry { Placeholder = "Bin" };
            var move = new Button { Text = "Move" };
            move.Clicked += async (sender, e) => await page.ShowInformation($"{item.Text} moved to bin {bin.Text}");
            page.Screen = new StackLayout { Children = { item, bin, move } };
            return Task.CompletedTask;
        }
    }

    [BarcodeSection("Stock", "Stock Count")]
    public class StockCountSection : IBarcodeSection
    {
        public Task RunAsync(BarcodeSectionPage page)
        {
            var countDate = new NullableDatePicker();
            var quantity = new Entry { Placeholder = "Quantity" };
            var count = new Button { Text = "Count" };
            count.Clicked += async (sender, e) => await page.ShowInformation($"{quantity.Text} counted on {countDate.NullableDate:dd MMM yyyy}");
            page.Screen = new StackLayout { Children = { new Label { Text = "Count date" }, countDate, quantity, count } };
            return Task.CompletedTask;
        }
    }
}

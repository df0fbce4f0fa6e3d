namespace Garnovo.BarcodeClient.Views
{
    /// <summary>
    /// Optional platform support for the back button.
    /// </summary>
    public interface IBackButtonSupport
    {
        void Initialize();
    }
}

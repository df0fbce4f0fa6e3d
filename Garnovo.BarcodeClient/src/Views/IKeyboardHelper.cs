namespace Garnovo.BarcodeClient.Views
{
    /// <summary>
    /// Optional platform helper for the soft keyboard.
    /// </summary>
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}

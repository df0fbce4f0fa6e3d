namespace Garnovo.BarcodeClient.Views
{
    /// <summary>
    /// The device's notifications, registered in the DependencyService by the platform.
    /// </summary>
    public interface INotification
    {
        void Show(string message);

        void Show(string message, bool isWarning);

        void PlayWarning();

        void VibrateWarning();

        void PlayError();

        void VibrateError();
    }
}

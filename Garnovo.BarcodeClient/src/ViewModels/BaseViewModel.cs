/*
 * Base view model with a page title and a busy flag. Both setters go through the SetProperty
 * helper inherited from NotifyPropertyChangedBase.
 */
namespace Garnovo.BarcodeClient.ViewModels
{
    public class BaseViewModel : NotifyPropertyChangedBase
    {
        private string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

    }
}

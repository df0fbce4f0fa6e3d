using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Garnovo.BarcodeClient.Controls
{
    /// <summary>
    /// Flips HidePassword on each click and shows the matching icon on the button; a password entry
    /// binds its IsPassword to HidePassword by reference.
    /// </summary>
    public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged
    {
        private bool hidePassword = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ShowIcon { get; set; }

        public string HideIcon { get; set; }

        public bool HidePassword
        {
            get => hidePassword;
            set
            {
                hidePassword = value;
                OnPropertyChanged();
            }
        }

        protected override void Invoke(ImageButton sender)
        {
            HidePassword = !HidePassword;
            sender.Source = HidePassword ? HideIcon : ShowIcon;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

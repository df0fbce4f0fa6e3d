/*
 * Lets the user edit configuration settings and saves them once the base URL passes validation.
 * The constructor loads the current settings, builds the save and cancel commands, and makes the
 * page its own binding context. Each change to a settings property re-evaluates both commands and
 * the insecure-HTTP flag. Saving stops with a warning at the first failed check, otherwise stores
 * the settings and closes the page.
 */
using System;
using System.Threading.Tasks;
using Garnovo.BarcodeClient.Configuration;
using Garnovo.BarcodeClient.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeClient.Sections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationSettingsPage : ContentPage
    {
        bool isInsecureHttpField;

        public ConfigurationSettingsPage()
        {
            InitializeComponent();
            Title = "Settings";

            Settings = new ConfigurationSettingsManager().GetSettings();
            
            // Save is disabled while busy or while the base URL is blank; the full URL checks run
            // only when saving.
            SaveCommand = new Command(OnSaveSettings, () => !IsBusy && !string.IsNullOrWhiteSpace(Settings.BaseUrl));
            CancelCommand = new Command(async () => await OnClose(), () => !IsBusy);
            
            // Each settings property change re-runs RefreshCanExecutes, so button states and
            // IsInsecureHttp follow edits as they are typed.
            Settings.PropertyChanged += (o, e) => RefreshCanExecutes();
            BindingContext = this;
            
            // Sets IsInsecureHttp and the command states for the loaded settings before any edit.
            RefreshCanExecutes();
        }

        public System.Windows.Input.ICommand SaveCommand { get; }

        public System.Windows.Input.ICommand CancelCommand { get; }

        public ConfigurationSettingsModel Settings { get; }

        public bool IsInsecureHttp
        {
            get => isInsecureHttpField;
            private set
            {
                // Notifies only on a real change, since RefreshCanExecutes assigns this on every
                // settings edit.
                if (isInsecureHttpField != value)
                {
                    isInsecureHttpField = value;
                    OnPropertyChanged();
                }
            }
        }

        async void OnSaveSettings()
        {
            await this.TryActionAsync(async () =>
            {
                // Validation and saving use the converted ConfigurationSettings value, not the
                // bound model.
                var settings = (ConfigurationSettings)Settings;
                if (string.IsNullOrWhiteSpace(settings.BaseUrl))
                {
                    await this.ShowWarning("Base URL is required.");
                    return;
                }
                
                if (!Uri.IsWellFormedUriString(settings.BaseUrl, UriKind.Absolute))
                {
                    await this.ShowWarning("Invalid format for Base URL.");
                    return;
                }
                
                if (!settings.BaseUrl.StartsWith(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) && 
                    !settings.BaseUrl.StartsWith(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                {
                    await this.ShowWarning($"Invalid scheme for Base URL. Must be {Uri.UriSchemeHttp} or {Uri.UriSchemeHttps}.");
                    return;
                }

				new ConfigurationSettingsManager().SaveSettings(settings);
                await OnClose();
            });
        }

        void RefreshCanExecutes()
        {
            _ = Uri.TryCreate(Settings.BaseUrl, UriKind.Absolute, out Uri uri);
            IsInsecureHttp = uri != null && string.Compare(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) == 0;

            ((Command)SaveCommand).ChangeCanExecute();
            ((Command)CancelCommand).ChangeCanExecute();
        }

        async Task OnClose()
        {
            await Navigation.PopLastAsync();
        }
    }
}

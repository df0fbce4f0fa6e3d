/*
 * Login screen for the barcode client, with the page serving as its own binding context. Each time
 * it appears, it signs out any authenticated principal, clears the credentials, checks whether
 * configuration settings are stored, and focuses the username field. The Login command is enabled
 * only when the page is not busy, both fields are non-blank and settings are present. A successful
 * login passes the settings and client version to ServiceFactory, authenticates through the
 * service, installs a claims principal, and then navigates to the sections menu.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Garnovo.BarcodeClient;
using Garnovo.BarcodeClient.Configuration;
using Garnovo.BarcodeClient.Services;
using Garnovo.BarcodeClient.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeClient.Sections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Defaults to true, so Login starts disabled until OnAppearing confirms that settings are
        /// stored.
        /// </summary>
        public static readonly BindableProperty ConfigurationSettingsRequiredProperty = BindableProperty.Create(nameof(ConfigurationSettingsRequired), typeof(bool), typeof(LoginPage), true, BindingMode.OneWay);

        string _fileVersion;
        
        #region Properties
        public LoginModel Model { get; } = new LoginModel();

        public ICommand ConfigurationSettingsCommand { get; }

        public ICommand LoginCommand { get; }

        public bool IsTestVersion
        {
            get
            {
                return false;
            }
        }

        public string FileVersion
        {
            get { return _fileVersion; }
            private set
            {
                // Change notification is raised only when the value actually differs.
                if (_fileVersion != value)
                {
                    _fileVersion = value;
                    OnPropertyChanged(nameof(FileVersion));
                }
            }
        }

        public bool ConfigurationSettingsRequired
        {
            get { return (bool)GetValue(ConfigurationSettingsRequiredProperty); }
            set { SetValue(ConfigurationSettingsRequiredProperty, value); }
        }
        #endregion

        public LoginPage()
        {
            this.InitializeComponent();

            this.ConfigurationSettingsCommand = new Command(OnEditConfigurationSettings,
                () => !IsBusy);

            this.LoginCommand = new Command(OnLogin,
                () =>
                {
                    return (!IsBusy
                            && !String.IsNullOrWhiteSpace(Model.Username)
                            && !String.IsNullOrWhiteSpace(Model.Password)
                            && !ConfigurationSettingsRequired);
                });

            // Any model property change re-queries both commands, so typing a username or password
            // can enable Login.
            Model.PropertyChanged += (sender, args) => RefreshCanExecutes();

            this.FileVersion = this.GetFileVersion();
                
            // Binding to the page itself lets the XAML reach Model, the commands and FileVersion
            // directly.
            this.BindingContext = this;

            if (this.IsTestVersion)
                this.BackgroundColor = Color.HotPink;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Reaching this page while still authenticated, for example after navigating back from
            // the menu, ends the server session first. Service and HTTP failures are swallowed so
            // that the local sign-out still happens.
            if (Thread.CurrentPrincipal.Identity.IsAuthenticated)
            {
                try
                {
                    var authService = new AuthenticationService(ServiceFactory.CreateClient());
                    await authService.SignOut();
                }
                catch (ServiceException)
                {
                }
                catch (System.Net.Http.HttpRequestException)
                {
                }

                // The principal is replaced on the main thread so that later reads of the
                // current principal from UI code see the signed-out identity, even when the server
                // could not be reached.
                await Device.InvokeOnMainThreadAsync<IPrincipal>(() =>
                {
                    // A GenericIdentity with an empty name reports IsAuthenticated as false, and
                    // the principal has no roles.
                    var newIdentity = new GenericIdentity(String.Empty);
                    var newPrincipal = new GenericPrincipal(newIdentity, Enumerable.Empty<string>().ToArray());
                    Thread.CurrentPrincipal = newPrincipal;
                    return newPrincipal;
                });
            }

            Model.Username = String.Empty;
            Model.Password = String.Empty;


            // True when the stored settings report they are not set, which keeps the Login command
            // disabled.
            this.ConfigurationSettingsRequired = !new ConfigurationSettingsManager().GetSettings().IsSet();

            // Focus is requested after a 50 ms pause. The keyboard helper call is skipped when no
            // IKeyboardHelper is registered, because the null-conditional call does nothing.
            await Task.Delay(50);
            this.UsernameEntry.Focus();
            await Device.InvokeOnMainThreadAsync(() => DependencyService.Get<IKeyboardHelper>()?.HideKeyboard());
        }






        void Password_OnCompleted(object sender, EventArgs e)
        {
            // The keyboard's completion action logs in only when the command's conditions
            // currently hold.
            if (this.LoginCommand.CanExecute(null))
                this.LoginCommand.Execute(null);
        }
        async void OnEditConfigurationSettings()
        {
            await this.TryActionAsync(async () =>
            {
                await Navigation.PushAsync(new ConfigurationSettingsPage());
            });
        }
        async void OnLogin()
        {
            await this.TryActionAsync(async () =>
            {
                try
                {
                    // Settings are re-read on every attempt, so changes saved on the configuration
                    // page apply without restarting.
                    ServiceFactory.ConfigurationSettings = new ConfigurationSettingsManager().GetSettings();
                    ServiceFactory.ClientVersion = this.FileVersion;

                    var authService = new AuthenticationService(ServiceFactory.CreateClient());
                    await authService.LoginAsync(Model.Username, Model.Password);

                    // The non-empty authentication type "Password" makes IsAuthenticated true,
                    // which OnAppearing later relies on to trigger sign-out.
                    var newPrincipal = new ClaimsPrincipal(new ClaimsIdentity(new[]
                    {
                        new Claim(ClaimTypes.Name, Model.Username)
                    },
                    "Password"));
                    await Device.InvokeOnMainThreadAsync<IPrincipal>(() =>
                    {
                        Thread.CurrentPrincipal = newPrincipal;
                        return newPrincipal;
                    });

                    // The principal is also set on the thread running this continuation, not only
                    // on the main thread.
                    Thread.CurrentPrincipal = newPrincipal;

                    await Navigation.PushAsync(new BarcodeSectionsMenuPage());
                }
                catch (System.InvalidOperationException ex)
                {
                    // Only these three exception types become a "Login Failed" alert here; other
                    // exceptions pass out to TryActionAsync.
                    await this.ShowError("Login Failed", ex.Message);
                }
                catch (AuthenticationException ex)
                {
                    await this.ShowError("Login Failed", ex.Message);
                }
                catch (System.Net.Http.HttpRequestException ex)
                {
                    await this.ShowError("Login Failed", ex.Message);
                }
            });
        }
        /// <summary>
        /// Returns the assembly's file version attribute value. A missing attribute, a blank value
        /// or any exception while reading it yields "UNKNOWN".
        /// </summary>
        string GetFileVersion()
        {
            string fileVersion = null;
            
            try
            {
                var attribute = Assembly.GetExecutingAssembly()
                    .GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)
                    .FirstOrDefault() as AssemblyFileVersionAttribute;
                if (attribute != null)
                    fileVersion = attribute.Version;
            }
            catch
            {
            }

            if (!String.IsNullOrWhiteSpace(fileVersion))
                return fileVersion;

            return "UNKNOWN";
        }
        /// <summary>
        /// The casts rely on both commands being the Command instances created in the constructor.
        /// </summary>
        void RefreshCanExecutes()
        {
            ((Command)this.ConfigurationSettingsCommand).ChangeCanExecute();
            ((Command)this.LoginCommand).ChangeCanExecute();
        }
    }
}

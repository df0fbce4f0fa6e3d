/*
 * Sets up the app: it installs a certificate check for the service client, opens a login page,
 * signs the user out when the app sleeps, and signs them back in on start or resume. The
 * certificate callback accepts a chain with no errors. It also accepts a single-element, currently
 * valid certificate whose issuer names the request host. Any other certificate is put to the user
 * on the main thread, and approved ones are remembered while the app runs. OnSleep records whether
 * the principal was authenticated, and SignIn acts only on that flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Garnovo.BarcodeClient;
using Garnovo.BarcodeClient.Services;
using Garnovo.BarcodeClient.Views;
using Garnovo.Barcoding;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeClient
{
  public partial class App : Application
  {
    /// <summary>
    /// Guards validatedCertificates, because the callback can run for several requests at once.
    /// </summary>
    private static readonly object LockObject = new object();
    private bool isAuthenticated;
    /// <summary>
    /// Holds the ToString text of each certificate the user approved; the shown code only adds
    /// entries.
    /// </summary>
    private readonly Collection<string> validatedCertificates = new Collection<string>();
    public App()
    {
      this.InitializeComponent();
      ServiceClient.ServerCertificateCustomValidationCallback = (HttpRequestMessage requestMessage, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslErrors) =>
      {
        // Certificate is valid
        if (sslErrors == SslPolicyErrors.None)
        {
          return true;
        }

        // Remote Server with invalid certificate, but from own development machine
        if (sslErrors == SslPolicyErrors.RemoteCertificateChainErrors &&
          chain.ChainElements.Count == 1 &&
          (certificate.NotAfter > DateTime.Now) &&
          (certificate.NotBefore < DateTime.Now) &&
          certificate.Issuer.StartsWith("CN=", StringComparison.Ordinal) &&
          string.Equals(certificate.Issuer, "CN=" + requestMessage.RequestUri.Host, StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }

        // Invalid certificate, ask user if it should be trusted
        var certificateValue = certificate.ToString();
        var trustCertificate = false;

        // Check if user has already checked this certificate
        lock (LockObject)
        {
          if (this.validatedCertificates.Contains(certificateValue))
          {
            trustCertificate = true;
          }
        }

        if (trustCertificate)
        {
          return true;
        }

        var question = "Issuer: '{0}'\nFrom: '{1}\nTo: '{2}\n\nDo you want to continue?".Format(certificate.Issuer, certificate.NotBefore.ToString("dd MMM yyyy HH:mm"), certificate.NotAfter.ToString("dd MMM yyyy HH:mm"));
        // The dialog must run on the main thread, and this request thread blocks until the user
        // answers.
        Task<bool> task = Device.InvokeOnMainThreadAsync<bool>(() =>
        {
          return this.MainPage.AskQuestion("Invalid SSL Certificate", question);
        });
        if (task.GetAwaiter().GetResult())
        {
          lock (LockObject)
          {
            // Two requests with the same certificate can both prompt before either adds, which
            // leaves a duplicate entry; Contains still matches it.
            this.validatedCertificates.Add(certificateValue);
          }
          return true;
        }
        return false;
      };

      MainPage = new NavigationPage(new Sections.LoginPage());
    }

    protected override async void OnStart()
    {
      // Handle when your app starts

      await this.SignIn();
    }

    protected override async void OnSleep()
    {
      // Handle when your app sleeps
      this.isAuthenticated = Thread.CurrentPrincipal.Identity.IsAuthenticated;
      if (this.isAuthenticated)
      {
        try
        {
          var authenticationService = new AuthenticationService(ServiceFactory.CreateClient());
          await authenticationService.SignOut();
        }
        catch (HttpRequestException)
        {
          // The server is out of reach; resume signs in again.
        }
      }
    }

    protected override async void OnResume()
    {
      // Handle when your app resumes
      await this.SignIn();
    }

    private async Task SignIn()
    {
      // The flag is false on a fresh launch, so the call from OnStart sends nothing until an
      // authenticated OnSleep has set it.
      if (this.isAuthenticated)
      {
        try
        {
          var authenticationService = new AuthenticationService(ServiceFactory.CreateClient());
          await authenticationService.SignIn();
        }
        catch (Exception ex) when (ex is ServiceException || ex is HttpRequestException)
        {
          // The error is shown rather than rethrown because the callers are async void handlers,
          // and no caller can catch an exception from them.
          await this.MainPage.DisplayAlert("Sign In Error", ex.Message, "OK");
        }
      }
    }
  }
}

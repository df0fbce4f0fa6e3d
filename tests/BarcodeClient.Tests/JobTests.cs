using System.Linq;
using System.Threading.Tasks;
using Garnovo.BarcodeClient.Configuration;
using Garnovo.BarcodeClient.Services;
using Xamarin.Forms;
using Xunit;

namespace BarcodeClient.Tests
{
    /// <summary>
    /// The jobs, as a user does them: the app in the phone stand-in against the barcode server stand-in.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public async Task Start_ShowsLoginThatNeedsSettings()
        {
            await using var session = await PhoneSession.StartAsync();

            // Both credentials are filled in, so Login staying disabled is down to the missing
            // settings that the message names.
            string screen = session.Run("type Username operator", "type Password barcode");

            Assert.StartsWith("== Login ==", screen);
            Assert.Contains("Version: 1.0.0.0", screen);
            Assert.Contains("Configuration settings must be entered before logging in", screen);
            Assert.Contains("(Login) (disabled)", screen);
            // Single also checks that there is just one toolbar item. The cast fails unless its
            // icon is a stream image source, and that stream must open.
            var icon = (IStreamImageSource) session.CurrentPage.ToolbarItems.Single().IconImageSource;
            using var iconStream = await icon.GetStreamAsync();
            Assert.NotNull(iconStream);
        }

        [Fact]
        public async Task Settings_RefuseBadAddressesAndKeepTheSavedOne()
        {
            await using var session = await PhoneSession.StartAsync();
            // Execute trims the trailing space, so the argument equals the placeholder and the URL
            // entry is emptied. With no address, Save stays disabled.
            session.Run("tap Settings", "type Barcode Server URL ");
            Assert.Contains("(Save) (disabled)", session.Screen);

            Assert.Contains("!! Settings: Invalid format for Base URL.", session.Run("type Barcode Server URL server/scan", "tap Save"));
            Assert.Contains("!! Settings: Invalid scheme for Base URL. Must be http or https.", session.Run("ok", "type Barcode Server URL ftp://127.0.0.1", "tap Save"));
            // A plain http address gets through with only a warning. Advanced is tapped to show
            // the Device Id, which must be the one already stored and must survive the save.
            string screen = session.Run("ok", "type Barcode Server URL http://127.0.0.1:5000", "tap Advanced");
            Assert.Contains("This connection is not secure. HTTPS should be used instead.", screen);
            string deviceId = new ConfigurationSettingsManager().GetSettings().DeviceId;
            Assert.Contains("Device Id" + System.Environment.NewLine + deviceId, screen);

            screen = session.Run("tap Save");

            Assert.StartsWith("== Login ==", screen);
            Assert.DoesNotContain("Configuration settings must be entered", screen);
            var settings = new ConfigurationSettingsManager().GetSettings();
            Assert.Equal(("http://127.0.0.1:5000", deviceId), (settings.BaseUrl, settings.DeviceId));
        }

        [Fact]
        public async Task Login_RefusedThenAccepted_ListsTheGroupedSections()
        {
            await using var session = await PhoneSession.StartAsync();

            Assert.Contains("!! Login Failed: The user name or password is incorrect.", session.LogIn(password: "wrong"));
            // visibility_off is the image button's file name. Tapping it shows barcode in plain
            // text and turns the button into visibility. Tapping that masks the password again as
            // seven asterisks, one per letter.
            session.Run("ok", "type Password barcode", "tap visibility_off");
            Assert.Contains("[Password] barcode", session.Screen);
            Assert.Contains("(image visibility)", session.Screen);
            Assert.Contains("[Password] *******", session.Run("tap visibility"));
            session.Run("type Username operator");
            var userName = session.CurrentPage.FindByName<Entry>("UsernameEntry");
            // After typing, the whole name must be selected: position 0 with a length of 8, the
            // letters of operator.
            Assert.Equal((0, 8), (userName.CursorPosition, userName.SelectionLength));

            string screen = session.Run("enter Password");

            // Groups show as # lines, with their sections under them as indented lines that join
            // group and name with a bar. Move Stock shows once though two sections claim it.
            Assert.Contains(string.Join(System.Environment.NewLine, "== Sections ==", "# Goods In", "  - Goods In | Receive", "# Stock",
                "  - Stock | Move Stock", "  - Stock | Stock Count"), screen);
            Assert.DoesNotContain("Returns", screen);
        }

        [Fact]
        public async Task OpenSection_RunsItWithTheSectionHeaderUntilBack()
        {
            await using var session = await PhoneSession.StartAsync();
            session.LogIn();

            Assert.Contains("[Item]", session.Run("tap Move Stock"));
            await new PluginsService(ServiceFactory.CreateClient()).GetExcludedClientSections();
            Assert.True(session.Server.Logged("section 'Move Stock'"));
            // Receive's Barcode entry has the camera-scan behavior attached; tapping it twice must
            // raise an alert naming BindableOnLongClicked.
            Assert.Contains("!! CameraScanEntryBehavior: BindableOnLongClicked", session.Run("back", "tap Receive", "tap Barcode", "tap Barcode"));
            // With that alert open, back answers it as its cancel button would and stays on
            // Receive, so no alert is left on the screen.
            string screen = session.Run("back");
            Assert.StartsWith("== Receive ==", screen);
            Assert.DoesNotContain("!!", screen);

            // Today is the picker's own Date: choosing it selects nothing, yet the date is set.
            Assert.Contains("[date] <not set>", session.Run("back", "tap Stock Count"));
            string today = System.DateTime.Today.ToString("dd MMM yyyy");
            Assert.Contains("[date] " + today, session.Run("date " + System.DateTime.Today.ToString("yyyy-MM-dd"), "type Quantity 5", "tap Count"));
            Assert.Contains("5 counted on " + today, session.Output.ToString());

            session.Run("back");

            Assert.StartsWith("== Sections ==", session.Screen);
            Assert.False(ServiceFactory.CreateClient().DefaultRequestHeaders.Contains("Section"));

            // Back from a page that the section pushed, before it has finished, does not run it again.
            Assert.StartsWith("== Bin ==", session.Run("tap Pick Bin"));
            Assert.StartsWith("== Pick Bin ==", session.Run("back"));
        }

        [Fact]
        public async Task LogOut_AsksThenSignsOutOnTheServer()
        {
            await using var session = await PhoneSession.StartAsync();
            session.LogIn();

            Assert.Contains("!! Log Out: Do you want to log out?", session.Run("back"));
            Assert.StartsWith("== Sections ==", session.Run("no"));
            // The sleep after logging out must not sign out again: Single wants exactly one
            // SignOut for operator.
            string screen = session.Run("back", "yes", "sleep");

            Assert.StartsWith("== Login ==", screen);
            Assert.Contains("(Login) (disabled)", screen);
            Assert.Single(session.Server.Log, o => o.StartsWith("POST /Account/SignOut user 'operator'"));
        }

        [Fact]
        public async Task SleepAndResume_SignOutAndInAgain()
        {
            await using var session = await PhoneSession.StartAsync();
            session.LogIn();

            session.Run("sleep");
            Assert.True(session.Server.Logged("POST /Account/SignOut user 'operator'"));
            session.Run("resume");
            Assert.True(session.Server.Logged("POST /Account/SignIn user 'operator'"));

            // A server out of reach fails the sign-in, and one that has forgotten the session refuses it.
            string url = session.Server.Url;
            // The address is kept so that a new server can come up on it. The first resume finds
            // nothing listening, and the second meets a server that holds no session for the user.
            await session.Server.DisposeAsync();
            Assert.Contains("!! Sign In Error: Connection refused", session.Run("sleep", "resume"));
            session.Server = await TestServer.StartAsync(url);
            Assert.Contains("!! Sign In Error: Authorization has been denied for this request.", session.Run("ok", "sleep", "resume"));
            Assert.DoesNotContain("!! unhandled exception", session.Output.ToString());
        }

        [Fact]
        public async Task Certificates_OwnHostAcceptedOthersAsked()
        {
            // Port 0 asks for any free port, so the one in use is read back from the server's Url.
            await using var session = await PhoneSession.StartAsync("https://127.0.0.1:0");
            string port = session.Server.Url.Split(':').Last();

            Assert.StartsWith("== Sections ==", session.LogIn("https://localhost:" + port));
            session.Run("back", "yes");

            // The same server reached by IP address asks about the certificate. Answering no fails
            // the login, and yes on a second try lets it through.
            Assert.Contains("!! Invalid SSL Certificate: Issuer: 'CN=localhost'", session.LogIn("https://127.0.0.1:" + port));
            Assert.Contains("!! Login Failed", session.Run("no"));
            session.Run("ok", "tap Login");
            Assert.StartsWith("== Sections ==", session.Run("yes"));
            // Once accepted, the certificate is not asked about again on the next login to that
            // address.
            Assert.StartsWith("== Sections ==", session.Run("back", "yes", "type Username operator", "type Password barcode", "tap Login"));
        }
    }

    /// <summary>
    /// A section that asks for a bin on a page of its own and goes on once one is picked there.
    /// </summary>
    [Garnovo.BarcodeClient.Sections.BarcodeSection("Transfers", "Pick Bin")]
    public class PickBinSection : Garnovo.BarcodeClient.Sections.IBarcodeSection
    {
        public async Task RunAsync(Garnovo.BarcodeClient.Sections.BarcodeSectionPage page)
        {
            var picked = new TaskCompletionSource<string>();
            var bin = new Button { Text = "A1" };
            bin.Clicked += (sender, e) => picked.TrySetResult(bin.Text);
            await page.Navigation.PushAsync(new ContentPage { Title = "Bin", Content = bin });
            // The screen is set only after the bin page has given its pick, so back on that page
            // leaves the section still waiting.
            page.Screen = new Label { Text = "Bin " + await picked.Task };
        }
    }
}

/*
 * Hosts one barcode section and runs it. The constructor binds the page to a required view model
 * and copies its title. On the first appearance, the page appends one asterisk to the title for
 * each other section page on the navigation stack and reports the title as the section name to the
 * service client. It then creates the section type through reflection and awaits its RunAsync with
 * this page. Later appearances only report the name again, and disappearing clears it. The back
 * button can be redirected to a custom action.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Garnovo.BarcodeClient.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Garnovo.BarcodeClient.Sections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay,nq}")]
    public partial class BarcodeSectionPage : ContentPage
    {
        public static readonly BindableProperty EnableBackButtonOverrideProperty =
            BindableProperty.Create(nameof(EnableBackButtonOverride), typeof(bool), typeof(BarcodeSectionPage), false);

        /// <summary>
        /// Guards the one-time setup in OnAppearing so the section is created and run at most once
        /// per page.
        /// </summary>
        private bool isInitialized;

        public BarcodeSectionPage(BarcodeSectionViewModel viewModel)
        {
            BarcodeSectionViewModel = viewModel ?? throw new System.ArgumentNullException(nameof(viewModel));

            InitializeComponent();

            BindingContext = BarcodeSectionViewModel;
            Title = viewModel.Title;
        }

        public BarcodeSectionViewModel BarcodeSectionViewModel { get; }

        /// <summary>
        /// Swaps whatever is shown inside the ContentView element declared in the XAML.
        /// </summary>
        public View Screen
        {
            get => ContentView.Content;
            set => ContentView.Content = value;
        }

        public System.Action CustomBackButtonAction { get; set; }

        public bool EnableBackButtonOverride
        {
            get => (bool) GetValue(EnableBackButtonOverrideProperty);
            set => SetValue(EnableBackButtonOverrideProperty, value);
        }

        #region Debugging

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string DebuggerDisplay => System.FormattableString.Invariant($"SectionName=\"{BarcodeSectionViewModel.SectionDetail.SectionName}\" : {GetType()}");

        #endregion

        #region Events

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (isInitialized)
            {
                SetSectionName();
                return;
            }

            if (Navigation?.NavigationStack != null)
            {
                // Subtracts one for this page, which is expected to be on the stack already; with
                // three section pages stacked, the title gets " **".
                int instanceCount = Navigation.NavigationStack.OfType<BarcodeSectionPage>().Count() - 1;
                if (instanceCount > 0) Title += " " + new string('*', instanceCount);
            }

            SetSectionName();

            // Set before RunAsync, so a reappearance while the section is still running (back from
            // a page it pushed) does not start it again.
            isInitialized = true;

            // SectionType must implement IBarcodeSection and be constructible without arguments,
            // or the activation or the cast throws.
            var instance = (IBarcodeSection) System.Activator.CreateInstance(BarcodeSectionViewModel.SectionDetail.SectionType);
            await instance.RunAsync(this);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Passing true sends null, so the name is cleared while the page is hidden and
            // reported again on the next appearance.
            SetSectionName(true);
        }

        protected override bool OnBackButtonPressed()
        {
            // Both the flag and an action are required; returning true marks the press as handled,
            // so the page is not popped.
            if (EnableBackButtonOverride && CustomBackButtonAction != null)
            {
                CustomBackButtonAction.Invoke();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        #endregion

        #region Functions

        private void SetSectionName(bool reset = false) => ServiceFactory.CreateClient().SetSectionName(reset ? null : Title);

        #endregion
    }
}

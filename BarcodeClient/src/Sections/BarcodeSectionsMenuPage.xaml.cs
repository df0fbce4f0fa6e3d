/*
 * Shows a menu of barcode sections and loads it only the first time the page appears. Loading
 * first tries to load plug-ins, then takes the section manager's sections sorted by group and then
 * name, and removes those a plugins service reports as excluded. The rest fill a flat list and a
 * grouped list, both bound to the page. Choosing a section opens a page for it, and the back
 * button asks whether to log out rather than closing the app.
 */
using Garnovo.Barcoding;
using Garnovo.BarcodeClient;
using Garnovo.BarcodeClient.Sections;
using Garnovo.BarcodeClient.Services;
using Garnovo.BarcodeClient.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeClient.Sections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeSectionsMenuPage : ContentPage
    {
        /// <summary>
        /// Flat list of the sections left after filtering; it is also passed to each section's view
        /// model.
        /// </summary>
        public ObservableCollection<BarcodeSectionDetail> Sections { get; } = new ObservableCollection<BarcodeSectionDetail>();
        /// <summary>
        /// Groups keep the sorted order, so sections (B,x),(A,z),(A,y) give group A holding y then
        /// z, followed by group B holding x.
        /// </summary>
        public ObservableCollection<IGrouping<string, BarcodeSectionDetail>> SectionGroups { get; } = new ObservableCollection<IGrouping<string, BarcodeSectionDetail>>();

        /// <summary>
        /// Set after the first appearance, so coming back from a section page does not load again.
        /// </summary>
        private bool isInitialized;
        private BarcodeSectionManager barcodeSectionManager;

        public BarcodeSectionsMenuPage()
        {
            InitializeComponent();
            BindingContext = this;           
        }

        /// <summary>
        /// A new command is built on every read, and it cannot run while IsBusy is set.
        /// </summary>
        public ICommand DisplaySectionCommand => new Command<BarcodeSectionDetail>(async (item) => await OnDisplaySection(item), (item) => !IsBusy);

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (isInitialized)
            {
                return;
            }
            // The null-conditional call skips setup when no implementation is registered.
            DependencyService.Get<IBackButtonSupport>()?.Initialize();
            RefreshSections();
            isInitialized = true;            
        }

        protected override bool OnBackButtonPressed()
        {
            // The method returns true at once; the question is asked later, and only a yes pops
            // the page.
            Device.BeginInvokeOnMainThread(async () => 
            {
                if (await this.AskQuestion("Log Out", "Do you want to log out?"))
                {
                    await Navigation.PopAsync();
                }
            });
            return true; // do not perform default action (i.e. close app)
        }

        private async Task OnDisplaySection(BarcodeSectionDetail section)
        {
            if (section == null)
            {
                return;
            }
            await this.TryActionAsync(async () => 
            {                
                try
                {
                    await Navigation.PushAsync(new BarcodeSectionPage(new BarcodeSectionViewModel(section, Sections)));
                }
                catch (Exception e)
                {
                    // Navigation errors are shown with the section's name rather than passed on.
                    await this.ShowError($"Error in {section.SectionName}", e.Message);
                }
            });
        }

        /// <summary>
        /// Because this is async void, OnAppearing does not wait, and isInitialized is set before
        /// loading finishes.
        /// </summary>
        private async void RefreshSections()
        {
            await this.TryActionAsync(async () => 
            {
                // A non-null manager means loading already ran; returning here avoids adding
                // duplicate groups, since SectionGroups is never cleared.
                if (barcodeSectionManager != null)
                {
                    return;
                }
                try
                {
                    await LoadPlugins();

                    barcodeSectionManager = new BarcodeSectionManager();
                    Sections.Clear();
                    IList<BarcodeSectionDetail> sections = barcodeSectionManager.Sections.OrderBy((o) => o.GroupName).ThenBy((o) => o.SectionName).ToList();
                    // Filtering keeps the sorted order, because kept sections are added in the
                    // order they are read.
                    sections = await RemoveExcludedSections(sections);

                    foreach (var section in sections)
                    {
                        Sections.Add(section);
                    }

                    var groups = sections.GroupBy((o) => o.GroupName);
                    foreach (var group in groups)
                    {
                        SectionGroups.Add(group);                        
                    }
                }
                catch (Exception e)
                {
                    await this.ShowError("Error loading barcode sections.", e.FormatForMessage());
                }
            });
        }

        private async Task LoadPlugins()
        {
            var pluginLoader = Xamarin.Forms.DependencyService.Get<IPluginLoader>();
            if (pluginLoader != null)
            {
                try
                {
                    // A false result only shows a message; sections are still loaded afterwards.
                    if (!await pluginLoader.LoadAsync())
                    {
                        await this.ShowError("The plug-ins could not be loaded.");
                    }
                }
                catch (Exception e)
                {
                    await this.ShowError(e);
                }
            }
        }

        private async Task<IList<BarcodeSectionDetail>> RemoveExcludedSections(IList<BarcodeSectionDetail> allSections)
        {
            List<BarcodeSectionDetail> filteredSections = new List<BarcodeSectionDetail>();
            var pluginsService = new PluginsService(ServiceFactory.CreateClient());
            var excludedSections = await pluginsService.GetExcludedClientSections();            

            foreach (var section in allSections)
            {
                // A section is dropped if any excluded entry matches it through IsEqualTo.
                var isExcluded = excludedSections.Any((o) => o.IsEqualTo(section));
                if (!isExcluded)
                {
                    filteredSections.Add(section);
                }
            }
            return filteredSections;
        }
    }
}

// Part of the phone stand-in: it does the platform's part, as the phone's main activity does: gives
// Xamarin.Forms its platform services, registers the device's services, creates the App on the main
// thread and starts it, and shows its pages as a renderer would (pages appear and disappear on push
// and pop, alerts are shown and answered, list items are realised under their CollectionView).
// The screen is text, and a command a line drives it: type, enter, tap, date, back, yes, no, ok,
// sleep, resume, quit. An open alert is modal: back answers it as its cancel button does, and the
// page under it takes no typing, taps or dates until it is answered.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using BarcodeClient;
using Garnovo.BarcodeClient.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public sealed class Phone : IDisposable
    {
        private readonly TextWriter output;
        private readonly MainThread mainThread;
        private readonly ConcurrentQueue<AlertArguments> alerts = new ConcurrentQueue<AlertArguments>();
        private readonly HashSet<VisualElement> knownElements = new HashSet<VisualElement>();
        private readonly Dictionary<CollectionView, List<(object Item, View View, bool IsGroup)>> realisedItems = new Dictionary<CollectionView, List<(object, View, bool)>>();
        private VisualElement focusedElement;
        private App app;

        public Phone(TextWriter output, string pluginFolder)
        {
            this.output = TextWriter.Synchronized(output);
            mainThread = new MainThread(e => this.output.WriteLine("!! unhandled exception: " + e));
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.UnauthenticatedPrincipal);

            var platform = new PlatformServices(mainThread, () => IsClosed = true);
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            DependencyService.RegisterSingleton<INotification>(new Notification(this.output));
            DependencyService.RegisterSingleton<IPluginLoader>(new PluginLoader(pluginFolder));
            // Only alerts are caught here. Nothing subscribes to the action sheet or prompt
            // signals, so DisplayActionSheet and DisplayPromptAsync never show and their tasks
            // never complete. Xamarin.Forms on Android opens a dialog for each.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alerts.Enqueue(alert));
        }

        public bool IsClosed { get; private set; }

        public App App => app;

        /// <summary>
        /// Creates the App on the main thread, shows its main page and sends start; returns the screen.
        /// </summary>
        public string Start()
        {
            mainThread.Invoke(() =>
            {
                app = new App();
                var navigationPage = (NavigationPage) app.MainPage;
                navigationPage.Pushed += (sender, e) =>
                {
                    var pages = navigationPage.Navigation.NavigationStack;
                    pages[pages.Count - 2].SendDisappearing();
                    Show(e.Page);
                };
                navigationPage.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    Show(navigationPage.CurrentPage);
                };
                navigationPage.IsPlatformEnabled = true;
                navigationPage.CurrentPage.IsPlatformEnabled = true;
                Show(navigationPage);
                app.SendStart();
            });
            return Settle();
        }

        /// <summary>
        /// Runs one command, waits until the app has settled and returns the screen.
        /// </summary>
        public string Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 2);
            string argument = words.Length > 1 ? words[1] : string.Empty;
            if (!alerts.IsEmpty && new[] { "type", "enter", "tap", "date" }.Contains(words[0]))
            {
                output.WriteLine("an alert is open: answer it first");
                return Settle();
            }
            switch (words[0])
            {
                case "type": mainThread.Invoke(() => Type(argument)); break;
                case "enter": mainThread.Invoke(() => FindEntry(argument, out _)?.SendCompleted()); break;
                case "tap": mainThread.Invoke(() => Tap(argument)); break;
                case "date": mainThread.Invoke(() => PickDate(argument)); break;
                case "back" when !alerts.IsEmpty: Answer(false); break;
                case "back": mainThread.Invoke(() => IsClosed |= !app.MainPage.SendBackButtonPressed()); break;
                case "yes": Answer(true); break;
                case "no": Answer(false); break;
                case "ok": Answer(null); break;
                case "sleep": mainThread.Invoke(() => app.SendSleep()); break;
                case "resume": mainThread.Invoke(() => app.SendResume()); break;
                case "quit": IsClosed = true; return string.Empty;
                case "": break;
                default: output.WriteLine("unknown command: " + words[0]); break;
            }
            if (IsClosed)
            {
                output.WriteLine("(app closed)");
                return string.Empty;
            }
            return Settle();
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            mainThread.Dispose();
        }

        private void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            Walk(page, (element, line) => { });
            page.SendAppearing();
        }

        private void Answer(bool? accept)
        {
            if (!alerts.TryDequeue(out AlertArguments alert))
            {
                output.WriteLine("no alert to answer");
                return;
            }
            alert.SetResult(accept ?? alert.Accept != null);
        }

        private Entry FindEntry(string argument, out string text)
        {
            // The placeholder may hold spaces: the longest one that starts the argument wins.
            text = null;
            Entry found = null;
            foreach (var entry in Elements().OfType<Entry>().Where(o => o.Placeholder != null))
            {
                if ((argument == entry.Placeholder || argument.StartsWith(entry.Placeholder + " ", StringComparison.Ordinal))
                    && (found == null || entry.Placeholder.Length > found.Placeholder.Length))
                {
                    found = entry;
                }
            }
            if (found == null)
            {
                output.WriteLine("no entry: " + argument);
                return null;
            }
            text = argument.Length > found.Placeholder.Length ? argument.Substring(found.Placeholder.Length + 1) : string.Empty;
            return found;
        }

        private void Type(string argument)
        {
            var entry = FindEntry(argument, out string text);
            if (entry != null)
            {
                SetFocus(entry, true);
                entry.Text = text;
            }
        }

        private void PickDate(string argument)
        {
            var picker = Elements().OfType<DatePicker>().FirstOrDefault();
            if (picker == null || !DateTime.TryParse(argument, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                output.WriteLine(picker == null ? "no date picker" : "not a date: " + argument);
                return;
            }
            // The date dialog opens with the picker focused, and closes with it unfocused once a date is chosen.
            SetFocus(picker, true);
            ((IElementController) picker).SetValueFromRenderer(DatePicker.DateProperty, date);
            SetFocus(picker, false);
        }

        private void Tap(string text)
        {
            var page = CurrentPage;
            var elements = Elements().ToList();
            var button = elements.OfType<Button>().FirstOrDefault(o => o.Text == text);
            var toolbarItem = page.ToolbarItems.FirstOrDefault(o => o.Text == text);
            var imageButton = elements.OfType<ImageButton>().FirstOrDefault(o => SourceName(o.Source) == text);
            if (button != null || toolbarItem != null || imageButton != null)
            {
                if (!(button?.IsEnabled ?? toolbarItem?.IsEnabled ?? imageButton.IsEnabled))
                {
                    output.WriteLine("disabled: " + text);
                }
                else if (button != null) button.SendClicked();
                else if (toolbarItem != null) ((IMenuItemController) toolbarItem).Activate();
                else imageButton.SendClicked();
                return;
            }

            // Else the nearest element with a tap gesture that holds the text.
            foreach (var element in elements.Where(o => HoldsText(o, text)))
            {
                for (Element parent = element; parent != null && parent != page; parent = parent.Parent)
                {
                    if (parent is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    {
                        foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        {
                            // Every tap recognizer on the view fires here, whatever its
                            // NumberOfTapsRequired. On Android, a recognizer that wants two taps
                            // fires only on a double tap.
                            gesture.SendTapped(view);
                        }
                        return;
                    }
                }
            }
            output.WriteLine("nothing to tap: " + text);
        }

        private void SetFocus(VisualElement element, bool focus)
        {
            if (focus && focusedElement != null && focusedElement != element)
            {
                ((IVisualElementController) focusedElement).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
            focusedElement = focus ? element : null;
            ((IVisualElementController) element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focus);
        }

        /// <summary>
        /// Only the NavigationPage's current page is shown, so a page pushed with PushModalAsync
        /// never appears here. Android shows such a page above the stack.
        /// </summary>
        private Page CurrentPage => ((NavigationPage) app.MainPage).CurrentPage;

        private List<VisualElement> Elements()
        {
            var elements = new List<VisualElement>();
            Walk(CurrentPage, (element, line) => elements.Add(element));
            return elements;
        }

        /// <summary>
        /// Visits the visible elements in order, with the line each shows on the screen, as a
        /// renderer would: each gets focus handling, and list items are realised.
        /// </summary>
        private void Walk(Element element, Action<VisualElement, string> visit)
        {
            if (element is VisualElement visualElement)
            {
                if (!visualElement.IsVisible)
                {
                    return;
                }
                if (knownElements.Add(visualElement))
                {
                    visualElement.FocusChangeRequested += (sender, e) =>
                    {
                        SetFocus((VisualElement) sender, e.Focus);
                        e.Result = true;
                    };
                }
                visit(visualElement, LineOf(visualElement));
            }

            if (element is CollectionView collectionView)
            {
                foreach (var (item, view, isGroup) in Realise(collectionView))
                {
                    // An item shows as one line of its texts; its elements are still visited.
                    var children = new List<VisualElement>();
                    var texts = new List<string>();
                    Walk(view, (child, line) =>
                    {
                        children.Add(child);
                        if (line != null) texts.Add(line);
                    });
                    visit(view, (isGroup ? "# " : "  - ") + string.Join(" | ", texts));
                    children.Skip(1).ToList().ForEach(child => visit(child, null));
                }
                return;
            }

            foreach (var child in ((IElementController) element).LogicalChildren.ToList())
            {
                Walk(child, visit);
            }
        }

        private List<(object Item, View View, bool IsGroup)> Realise(CollectionView collectionView)
        {
            var items = new List<(object Item, bool IsGroup)>();
            foreach (object item in collectionView.ItemsSource ?? Array.Empty<object>())
            {
                if (collectionView.IsGrouped)
                {
                    items.Add((item, true));
                    items.AddRange(((IEnumerable) item).Cast<object>().Select(o => (o, false)));
                }
                else items.Add((item, false));
            }

            realisedItems.TryGetValue(collectionView, out var realised);
            if (realised == null || !realised.Select(o => o.Item).SequenceEqual(items.Select(o => o.Item)))
            {
                foreach (var old in realised ?? Enumerable.Empty<(object, View View, bool)>())
                {
                    collectionView.RemoveLogicalChild(old.View);
                }
                realised = new List<(object, View, bool)>();
                foreach (var (item, isGroup) in items)
                {
                    var template = isGroup ? collectionView.GroupHeaderTemplate : collectionView.ItemTemplate;
                    // With no ItemTemplate this fails on the null template, where Xamarin.Forms on
                    // Android shows each item's ToString text. EmptyView, Header, Footer and
                    // GroupFooterTemplate are never realised here, though Android shows them.
                    // Every item is realised at once, not only those on screen.
                    var view = (View) template.CreateContent();
                    view.BindingContext = item;
                    collectionView.AddLogicalChild(view);
                    realised.Add((item, view, isGroup));
                }
                realisedItems[collectionView] = realised;
            }
            return realised;
        }

        private static bool HoldsText(VisualElement element, string text)
        {
            return element is Label label ? label.Text == text : element is Entry entry && (entry.Placeholder == text || entry.Text == text);
        }

        private static string SourceName(ImageSource source) => source is FileImageSource file ? file.File : source?.ToString();

        private static string LineOf(VisualElement element)
        {
            switch (element)
            {
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? null : label.Text.Replace("\r", string.Empty).Replace("\n", " ");
                case Entry entry:
                    string text = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                    return $"[{entry.Placeholder}] {text}";
                case Button button:
                    return $"({button.Text})" + (button.IsEnabled ? string.Empty : " (disabled)");
                case ImageButton imageButton:
                    return $"(image {SourceName(imageButton.Source)})";
                case Image image:
                    return $"<image {SourceName(image.Source)}>";
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "(busy...)" : null;
                case DatePicker datePicker:
                    return $"[date] {datePicker.Date.ToString(datePicker.Format)}";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Waits until the main thread is idle (or waits for the user) and no page is busy, or an
        /// alert waits for an answer, then prints the current page.
        /// </summary>
        private string Settle()
        {
            var clock = Stopwatch.StartNew();
            int quietChecks = 0;
            while (quietChecks < 5 && clock.Elapsed < TimeSpan.FromSeconds(60))
            {
                Thread.Sleep(10);
                bool busy = mainThread.Probe(() => app.MainPage.Navigation.NavigationStack.Any(o => o.IsBusy));
                quietChecks = !alerts.IsEmpty || ((mainThread.IsIdle || mainThread.IsWaitingForUser) && !busy) ? quietChecks + 1 : 0;
            }

            string screen = mainThread.Invoke(() =>
            {
                var page = CurrentPage;
                var text = new StringBuilder();
                text.AppendLine($"== {page.Title} ==");
                foreach (var toolbarItem in page.ToolbarItems)
                {
                    text.AppendLine($"[toolbar: {toolbarItem.Text}]");
                }
                Walk(page, (element, line) => { if (line != null) text.AppendLine(line); });
                if (alerts.TryPeek(out AlertArguments alert))
                {
                    text.AppendLine($"!! {alert.Title}: {alert.Message}");
                    text.AppendLine(alert.Accept == null ? $"   [{alert.Cancel}]" : $"   [{alert.Accept}] [{alert.Cancel}]");
                }
                return text.ToString();
            });
            output.Write(screen);
            return screen;
        }
    }
}

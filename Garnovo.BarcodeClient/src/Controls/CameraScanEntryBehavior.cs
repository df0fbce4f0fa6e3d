/*
 * Lets an Entry react to a single tap by showing an alert on the page that contains it. The
 * behavior can be switched on from XAML through the AttachBehavior attached property. Its change
 * callback adds a new instance of this behavior to the Entry's Behaviors when the value becomes
 * true, and removes the first instance it finds when the value becomes false. On attach, the
 * behavior registers a one-tap recognizer on the Entry, and on detach it removes a one-tap
 * recognizer again.
 */
using System.Linq;
using Garnovo.BarcodeClient.Views;
using Xamarin.Forms;

namespace Garnovo.BarcodeClient.Controls
{
    public class CameraScanEntryBehavior : Behavior<Entry>
    {
        /// <summary>
        /// The default is false, so an Entry gets the behavior only once the property is set to
        /// true and the change callback runs.
        /// </summary>
        public static readonly BindableProperty AttachBehaviorProperty =
            BindableProperty.Create("AttachBehavior", typeof(bool), typeof(CameraScanEntryBehavior), false,
                propertyChanged: OnAttachBehaviorPropertyChanged);

        public bool AttachBehavior
        {
            get => (bool) GetValue(AttachBehaviorProperty);
            set => SetValue(AttachBehaviorProperty, value);
        }

        public static bool GetAttachBehavior(BindableObject view) => (bool) view.GetValue(AttachBehaviorProperty);

        public static void SetAttachBehavior(BindableObject view, bool value) => view.SetValue(AttachBehaviorProperty, value);

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.GestureRecognizers.Add(new TapGestureRecognizer {NumberOfTapsRequired = 1, Command = new Command(() => { BindableOnLongClicked(bindable); })});
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            var tapGestureRecognizer = bindable.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(o => o.NumberOfTapsRequired == 1);
            if (tapGestureRecognizer != null) bindable.GestureRecognizers.Remove(tapGestureRecognizer);
        }

        private static void OnAttachBehaviorPropertyChanged(BindableObject view, object oldValue, object newValue)
        {
            // Targets that are not an Entry are ignored, so setting the property on another view
            // has no effect.
            if (!(view is Entry entry)) return;

            if ((bool) newValue)
            {
                entry.Behaviors.Add(new CameraScanEntryBehavior());
            }
            else
            {
                var behaviorToRemove = entry.Behaviors.FirstOrDefault(b => b is CameraScanEntryBehavior);
                if (behaviorToRemove != null) entry.Behaviors.Remove(behaviorToRemove);
            }
        }

        private void BindableOnLongClicked(Entry bindable)
        {
            // The alert is posted to the main thread; when FindParent yields null, the
            // null-conditional call shows nothing.
            Dispatcher.BeginInvokeOnMainThread(() => { bindable.FindParent<Page>()?.DisplayAlert("CameraScanEntryBehavior", "BindableOnLongClicked", "OK"); });
        }

        private void BindableOnFocused(object sender, FocusEventArgs e)
        {
            if (!(sender is Entry bindable)) return;

            // A null Text returns early because Text.Length below would throw.
            if (bindable.Text == null) return;

            // Selects all the text: for "ABC" the cursor goes to 0 and the selection length to 3.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                bindable.CursorPosition = 0;
                bindable.SelectionLength = bindable.Text.Length;
            });
        }
    }
}

/*
 * Lets XAML turn on select-all-on-focus for an Entry through the attached property AttachBehavior.
 * Setting it true adds a new behavior instance, and setting it false removes the first such
 * instance found. Each instance hooks the entry's Focused event and selects all of its text.
 */
using System.Linq;
using Xamarin.Forms;

namespace Garnovo.BarcodeClient.Controls
{
    public class SelectAllOnFocusBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty AttachBehaviorProperty =
            BindableProperty.CreateAttached("AttachBehavior", typeof(bool), typeof(SelectAllOnFocusBehavior), false,
                propertyChanged: OnAttachBehaviorPropertyChanged);

        public static bool GetAttachBehavior(BindableObject view) => (bool) view.GetValue(AttachBehaviorProperty);

        public static void SetAttachBehavior(BindableObject view, bool value) => view.SetValue(AttachBehaviorProperty, value);

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.Focused += BindableOnFocused;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.Focused -= BindableOnFocused;
        }

        private static void OnAttachBehaviorPropertyChanged(BindableObject view, object oldValue, object newValue)
        {
            // On anything other than an Entry, the property is stored but has no effect.
            if (!(view is Entry entry)) return;

            if ((bool) newValue)
            {
                entry.Behaviors.Add(new SelectAllOnFocusBehavior());
            }
            else
            {
                var behaviorToRemove = entry.Behaviors.FirstOrDefault(b => b is SelectAllOnFocusBehavior);
                if (behaviorToRemove != null) entry.Behaviors.Remove(behaviorToRemove);
            }
        }

        private static void BindableOnFocused(object sender, FocusEventArgs e)
        {
            // Null text has no length to select. Empty text gives a zero-length selection.
            if (!(sender is Entry bindable) || bindable.Text == null) return;

            // The selection is queued rather than set at once, so it runs after the Focused
            // handlers return. For example, text "1234" gets cursor 0 and selection length 4.
            bindable.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                bindable.CursorPosition = 0;
                bindable.SelectionLength = bindable.Text.Length;
            });
        }
    }
}

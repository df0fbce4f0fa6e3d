// Stand-in for Xamarin.CommunityToolkit's Expander (that package is not served here): a header that
// shows or hides its content when tapped.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null, propertyChanged: OnHeaderChanged);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), null, propertyChanged: OnContentChanged);

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((Expander) bindable).UpdateContent());

        private readonly TapGestureRecognizer headerTap;

        public Expander()
        {
            Spacing = 0;
            headerTap = new TapGestureRecognizer { Command = new Command(() => IsExpanded = !IsExpanded) };
        }

        public View Header
        {
            get => (View) GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View) GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool) GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        private static void OnHeaderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander) bindable;
            if (oldValue is View oldHeader)
            {
                oldHeader.GestureRecognizers.Remove(expander.headerTap);
                expander.Children.Remove(oldHeader);
            }
            if (newValue is View header)
            {
                header.GestureRecognizers.Add(expander.headerTap);
                // The header always goes first, above the content. The toolkit's Expander also
                // takes a Direction that can put the header below or beside the content.
                expander.Children.Insert(0, header);
            }
        }

        private static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander) bindable;
            if (oldValue is View oldContent)
            {
                expander.Children.Remove(oldContent);
            }
            if (newValue is View content)
            {
                expander.Children.Add(content);
                expander.UpdateContent();
            }
        }

        private void UpdateContent()
        {
            if (Content != null)
            {
                // The content shows or hides at once here, where the toolkit's Expander animates
                // the change.
                Content.IsVisible = IsExpanded;
            }
        }
    }
}

/*
 * XAML markup extension that turns an embedded resource name into an ImageSource loaded from the
 * assembly containing this class; a missing Source yields null.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Garnovo.BarcodeClient.Views
{
    /// <summary>
    /// ContentProperty lets the resource name be written as the extension's single unnamed value in
    /// XAML.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        // properties

        public string Source { get; set; }

        // methods

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}

/*
 * Walks up the element tree from a visual element's parent and returns the nearest ancestor of
 * type T, or null when there is none or the element is null.
 */
using Xamarin.Forms;

namespace Garnovo.BarcodeClient.Views
{
    public static class VisualElementExtensionMethods
    {
        public static T FindParent<T>(this VisualElement element) where T : VisualElement
        {
            if (element != null)
            {
                Element parent = element.Parent;

                while (parent != null)
                {
                    // Only ancestors are tested, never the element itself; e.g. a Label in a Grid
                    // in a ContentPage, asked for ContentPage, returns that page.
                    T parentOfT = parent as T;
                    if (parentOfT != null)
                    {
                        return parentOfT;
                    }

                    parent = parent.Parent;
                }
            }

            return null;
        }
    }
}

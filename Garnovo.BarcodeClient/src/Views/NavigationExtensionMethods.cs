/*
 * Pops whichever navigation level is on top: a modal page if the modal stack has any entries,
 * otherwise the top page of the regular navigation stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Garnovo.BarcodeClient.Views
{
    public static class NavigationExtensionMethods
    {
        // static methods

        public static async Task PopLastAsync(this INavigation navigation)
        {
            if (navigation == null)
            {
                throw new ArgumentNullException(nameof(navigation));
            }

            if (navigation.ModalStack.Count > 0)
                await navigation.PopModalAsync();
            else await navigation.PopAsync();
        }
    }
}

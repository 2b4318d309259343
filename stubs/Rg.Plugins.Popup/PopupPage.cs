// Stand-in for Rg.Plugins.Popup's PopupPage: a content page that PopupNavigation shows above the app's pages.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

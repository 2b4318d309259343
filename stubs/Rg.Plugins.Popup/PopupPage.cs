// Stand-in for Rg.Plugins.Popup's PopupPage: a content page that PopupNavigation shows above the app's pages.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

// The app imports these namespaces of the package and uses nothing in them; a namespace exists in an
// assembly only through a type, so each holds an empty internal one.
namespace Rg.Plugins.Popup.Animations
{
    static class Namespace
    {
    }
}

namespace Rg.Plugins.Popup.Enums
{
    static class Namespace
    {
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    static class Namespace
    {
    }
}

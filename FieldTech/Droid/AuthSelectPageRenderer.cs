using FieldTech.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(FieldTech.AuthSelectPage), typeof(AuthSelectPageRenderer))]
namespace FieldTech.Droid
{
    /// <summary>
    /// Starts AuthSelectPage's permission requests each time the page appears.
    /// </summary>
    public class AuthSelectPageRenderer : PageRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Appearing is raised after the page's OnAppearing has subscribed to the message.
            if (e.NewElement != null)
                e.NewElement.Appearing += (sender, args) => MessagingCenter.Send(this, "RequestLocationPermissions");
        }
    }
}

using FieldTech.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(FieldTech.AuthSelectPage), typeof(AuthSelectPageRenderer))]
namespace FieldTech.Droid
{
    /// <summary>
    /// Starts AuthSelectPage's permission requests when the page is put on screen.
    /// </summary>
    public class AuthSelectPageRenderer : PageRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
                MessagingCenter.Send(this, "RequestLocationPermissions");
        }
    }
}

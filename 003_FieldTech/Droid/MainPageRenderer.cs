using FieldTech.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(FieldTech.MainPage), typeof(MainPageRenderer))]
namespace FieldTech.Droid
{
    /// <summary>
    /// Asks MainPage for its work order list when the page is put on screen.
    /// </summary>
    public class MainPageRenderer : PageRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
                MessagingCenter.Send(this, "RetrieveWorkOrderList");
        }
    }
}

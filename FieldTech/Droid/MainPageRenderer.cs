using FieldTech.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(FieldTech.MainPage), typeof(MainPageRenderer))]
namespace FieldTech.Droid
{
    /// <summary>
    /// Asks MainPage for its work order list each time the page appears.
    /// </summary>
    public class MainPageRenderer : PageRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Appearing is raised after the page's OnAppearing has subscribed to the message.
            if (e.NewElement != null)
                e.NewElement.Appearing += (sender, args) => MessagingCenter.Send(this, "RetrieveWorkOrderList");
        }
    }
}

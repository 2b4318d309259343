using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocVwPage : ContentPage
    {
        /// <summary>
        /// Shows the work order's document at url.
        /// </summary>
        public DocVwPage(string url)
        {
            InitializeComponent();
            DocWebView.Source = url;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The callers push a busy popup just before this page; it is cleared once the page
            // shows.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAllAsync();
            }
        }
    }
}

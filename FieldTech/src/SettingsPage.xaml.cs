/*
 * A Xamarin.Forms page whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;

namespace FieldTech
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}

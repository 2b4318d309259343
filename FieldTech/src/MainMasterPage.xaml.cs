/*
 * Menu page that binds to itself, offering a command that closes the menu and pushes a TouPage
 * onto the detail navigation stack, and snapping slider values to multiples of five.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace FieldTech {

    public partial class MainMasterPage : ContentPage {

        public MainMasterPage() {
            InitializeComponent();
            BindingContext = this;
        }

        public ICommand ShowTouPage {
            get {
                return new Command(async () => {
                    // Does nothing unless the app's root page is a MainMasterDetailPage.
                    if (Application.Current.MainPage is MainMasterDetailPage) {
                        MainMasterDetailPage masterDetailPage = Application.Current.MainPage as MainMasterDetailPage;
                        masterDetailPage.IsPresented = false;
                        await (masterDetailPage.Detail as NavigationPage).Navigation.PushAsync(new TouPage());
                    }
                });
            }
        }

        public void OnSliderValueChanged(object sender, ValueChangedEventArgs e) {
            double step = 5;
            // For example, 12 gives 2.4, which rounds to 2, so the slider snaps to 10.
            double steps = Math.Round(e.NewValue / step);
            (sender as Slider).Value = steps * step;
        }
    }
}

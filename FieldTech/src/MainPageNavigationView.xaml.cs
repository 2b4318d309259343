/*
 * Code-behind for a compiled Xamarin.Forms view that forwards text-change events to its
 * MainPageViewModel to clear and reload the list.
 */
using System;
using FieldTech.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageNavigationView : ContentView
    {
        public MainPageNavigationView()
        {
            InitializeComponent();
        }

        public async void OnTextChangedEvent(object sender, EventArgs e)
        {
            // BindingContext must be a MainPageViewModel, or the as-cast yields null and this call
            // throws.
            await (BindingContext as MainPageViewModel).ClearAndReloadListViewElements();
        }
    }
}

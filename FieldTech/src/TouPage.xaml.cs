/*
 * Code-behind for a page whose web view shows terms of use loaded from a fixed address.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;
using Grid = Xamarin.Forms.Grid;
using Image = Xamarin.Forms.Image;
using Point = Xamarin.Forms.Point;
using Size = Xamarin.Forms.Size;

using FieldTech.Dal;
using FieldTech.Tables;
using Rg.Plugins.Popup.Pages;




namespace FieldTech
{
    public partial class TouPage : ContentPage
    {
		public TouPage()
		{
			InitializeComponent();
            // Must come after InitializeComponent, which creates TouWebView from the XAML.
            TouWebView.Source = "https://www.terms-provider.example/tou/";
		}
	}
}

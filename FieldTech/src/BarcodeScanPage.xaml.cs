/*
 * Publishes a scanned barcode's text via MessagingCenter as "BarcodeScanResult", then closes this
 * modal page; cancel closes it without sending.
 */
using System;
using Xamarin.Forms;
using ZXing;

namespace FieldTech
{
	public partial class BarcodeScanPage : ContentPage
	{
		public BarcodeScanPage()
		{
			InitializeComponent();
		}
		public void scanView_OnScanResult(Result result)
		{
			if (result == null)
				return;


			// Marshalled to the main thread because navigation must run there.
			Device.BeginInvokeOnMainThread(async () =>
			{
				MessagingCenter.Send<BarcodeScanPage, string>(this, "BarcodeScanResult", result.Text);
				await Navigation.PopModalAsync();
			});

		}

		public async void OnCancelButtonClicked(object sender, EventArgs e)
		{
			await Navigation.PopModalAsync();
		}
	}
}

/*
 * Shows the configured support number, dials it on tap, and passes this page's work order id on to
 * one of two follow-up pages.
 */
using FieldTech.Bll;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    public partial class WoAuthPage : ContentPage
    {
        int WorkOrderId;

        public ICommand OnSupportLabelTapped { get; set; }
        public WoAuthPage(int workOrderId)
        {
            InitializeComponent();
            WorkOrderId = workOrderId;
            SupportNumberLabel.Text = Settings.GetKey<string>("SupportNumber");
            OnSupportLabelTapped = new Command(obj =>
            {
                // Re-reads the setting at tap time, so the dialed number may differ from the
                // displayed label if the setting changed since construction.
                string phoneNumber = Settings.GetKey<string>("SupportNumber");
                Launcher.OpenAsync(new Uri("tel:" + phoneNumber));
            });
            // Set after the command is assigned: the property raises no change notification, so
            // bindings only see it if it exists here.
            BindingContext = this;
        }
        public async void DeficienciesRemain_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DefPage(WorkOrderId));
        }
        public async void ReturnTrip_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RetRrePage(WorkOrderId));
        }
    }
}

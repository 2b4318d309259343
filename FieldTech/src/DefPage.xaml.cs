/*
 * Closes out one work order. A tap on the support label dials the configured support number. OK
 * saves the note, the current GPS position, Completed status and a UTC checkout time, queues a
 * checkout marked "WaitingForQuote", then returns to the root page.
 */
using System.Windows.Input;
using FieldTech.Bll;
using FieldTech.Dal;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FieldTech
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefPage : ContentPage
    {
        public int WorkOrderId;

        public ICommand OnSupportLabelTapped { get; set; }

        public DefPage(int workOrderId)
        {
            InitializeComponent();
            WorkOrderId = workOrderId;
            SupportNumberLabel.Text = Settings.GetKey<string>("SupportNumber");
            // The number is read from settings again at tap time rather than taken from the label
            // text.
            OnSupportLabelTapped = new Command((obj) =>
            {
                var phoneNumber = Settings.GetKey<string>("SupportNumber");
                Xamarin.Essentials.Launcher.OpenAsync(new System.Uri("tel:" + phoneNumber));
            });

            // The command is assigned before BindingContext, so XAML bindings to this page can
            // find OnSupportLabelTapped when they first resolve.
            BindingContext = this;
        }

        public async void ButtonOK_Clicked(System.Object sender, System.EventArgs e)
        {
            //update work order with completed status and note and departure time
            var wods = new WorkOrderDataStore();
            var cf = new CfServicesHub();
            var wo = wods.Select(WorkOrderId);
            var gpsService = new GpsService();
            var gpsPosition = await gpsService.GetCurrentPositionForCheckInCheckOut();
            wods.Update(wo, new { Note = NoteEditor.Text, Latitude = gpsPosition.Latitude, Longitude = gpsPosition.Longitude, BusinessStatus = BusinessStatus.Completed, CheckOutTimestamp = System.DateTime.UtcNow });

            await cf.EnqueueCheckOut(wo, "WaitingForQuote");
            // The page is left only after the checkout has been queued.
            await Navigation.PopToRootAsync();
        }
    }
}

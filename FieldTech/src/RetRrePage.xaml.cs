/*
 * Records an incomplete check-out for one work order. The constructor shows the support number and
 * binds a tap command that dials it. On OK, the handler stores the note, current GPS position,
 * Open status and UTC check-out time on the local work order, queues an "Incomplete" check-out,
 * then returns to the root page.
 */
using System;
using System.Windows.Input;
using FieldTech.Bll;
using FieldTech.Dal;
using FieldTech.Tables;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FieldTech
{
    public partial class RetRrePage : ContentPage
    {
        public int WorkOrderId;

        public ICommand OnSupportLabelTapped { get; set; }
        public RetRrePage(int workOrderId)
        {
            InitializeComponent();

            WorkOrderId = workOrderId;

            SupportNumberLabel.Text = Settings.GetKey<string>("SupportNumber");

            // This is assigned before BindingContext is set because the property raises no change
            // notification.
            OnSupportLabelTapped = new Command((obj) =>
            {
                // The number is read again at tap time instead of being taken from the label.
                string phoneNumber = Settings.GetKey<string>("SupportNumber");
                Launcher.OpenAsync(new Uri("tel:" + phoneNumber));
            });

            BindingContext = this;
        }

        public async void ButtonOK_Clicked(object sender, EventArgs e)
        {
            var wods = new WorkOrderDataStore();
            var cf = new CfServicesHub();

            var wo = wods.Select(WorkOrderId);

            var gps = new GpsService();
            var position = await gps.GetCurrentPositionForCheckInCheckOut();
            var update = new { Note = NoteEditor.Text, Latitude = position.Latitude, Longitude = position.Longitude, BusinessStatus = BusinessStatus.Open, CheckOutTimestamp = DateTime.UtcNow };
            wods.Update(wo, update);

            await cf.EnqueueCheckOut(wo, "Incomplete");

            await Navigation.PopToRootAsync();
        }
    }
}

/*
 * Asks whether a work order is finished. Yes awaits a GPS fix, stores its coordinates, a UTC
 * check-out time and Completed status on the stored row, awaits queuing a "Completed" check-out,
 * then pops this page. No pushes WoAuthPage for the same record id.
 */
using System;

using FieldTech.Dal;
using FieldTech.Tables;

using Xamarin.Forms;
using FieldTech.Bll;
using Xamarin.Essentials;

namespace FieldTech
{

    public partial class WoDetCheckInPage : ContentPage
    {
        /// <summary>
        /// Id passed in by the caller, looked up by both button handlers.
        /// </summary>
        int WorkOrderRecordId;

        public WoDetCheckInPage(int workOrderRecordId)
        {
            InitializeComponent();
            WorkOrderRecordId = workOrderRecordId;

        }

        //getuserlocation is async,so this async. it needs to wait for action to complete before taking user to next page. 
        public async void Yes_Clicked(object sender, EventArgs e)
        {
            // update status from check in to completed
            WorkOrderDataStore dataStore = new WorkOrderDataStore();
            CfServicesHub cf = new CfServicesHub();


            var gps = new GpsService();
            var location = await gps.GetCurrentPositionForCheckInCheckOut();

            WorkOrderTable workOrderRowSelected = dataStore.Select(WorkOrderRecordId);

            dataStore.Update(workOrderRowSelected, new
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                CheckOutTimestamp = DateTime.UtcNow,
                BusinessStatus = BusinessStatus.Completed
            });



            await cf.EnqueueCheckOut(workOrderRowSelected, "Completed");



           


            // Runs only after the position, update and enqueue have finished.
            await Navigation.PopAsync();
        }

        public async void No_Clicked(object sender, EventArgs eventArgs)
        {
            await Navigation.PushAsync(new WoAuthPage(WorkOrderRecordId));
        }
    }
}

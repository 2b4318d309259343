namespace FieldTech {
    
    
    public partial class CheckInPopupPage : global::Rg.Plugins.Popup.Pages.PopupPage {

        /// <summary>
        /// The work order to check in; it must be set before a technician count is chosen, since it
        /// is updated and queued.
        /// </summary>
        public global::FieldTech.Tables.WorkOrderTable WorkOrderRecord;

        /// <summary>
        /// Runs after the popup closes on a completed check-in, so it must be set by then.
        /// </summary>
        public global::System.Action AfterCheckIn
        {
            get;set;
        }

        public CheckInPopupPage() {
            InitializeComponent();
        }

        private async void CancelCheckIn(object sender, global::System.EventArgs e) {
            await global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        private async void SelectNumberOfTechnicians(object sender, global::System.EventArgs e) {
            // Row 0 is collapsed on every selection change and shown again at automatic height
            // only when the chosen item is blank.
            Grid.RowDefinitions[0].Height = new global::Xamarin.Forms.GridLength(0, global::Xamarin.Forms.GridUnitType.Absolute);
            if (string.IsNullOrWhiteSpace(NumberOfTechnicians.SelectedItem as string)) {
                Grid.RowDefinitions[0].Height = global::Xamarin.Forms.GridLength.Auto;
            } else {
                object selected = NumberOfTechnicians.SelectedItem;
                // Disabling the picker stops further selections from starting a second check-in
                // while the awaits below run.
                NumberOfTechnicians.IsEnabled = false;
                global::FieldTech.Dal.WorkOrderDataStore dataStore = new global::FieldTech.Dal.WorkOrderDataStore();
                global::FieldTech.Bll.CfServicesHub servicesHub = new global::FieldTech.Bll.CfServicesHub();
                // The selected text must parse as an integer, or int.Parse throws before anything
                // is queued.
                dataStore.Update(WorkOrderRecord, new {
                    BusinessStatus = BusinessStatus.OnSite,
                    CheckInTimestamp = global::System.DateTime.UtcNow,
                    NumberOfTechnicians = int.Parse(selected as string)
                });
                // The local record is updated first, so the queued check-in carries the new
                // status, time and count.
                await servicesHub.EnqueueCheckIn(WorkOrderRecord);
                await global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                AfterCheckIn.Invoke();
            }
        }
    }
}

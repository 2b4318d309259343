namespace FieldTech
{
    using System;
    using FieldTech.Bll;
    using FieldTech.Dal;
    using Xamarin.Forms;
    using Xamarin.Essentials;

    /// <summary>
    /// Settings page data template selector, handles different cell templates
    /// </summary>
    public class SettingsDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the Work Orders item datatemplate
        /// </summary>
        public DataTemplate WorkOrdersTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Offers item datatemplate
        /// </summary>
        public DataTemplate OffersTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Account Information item datatemplate
        /// </summary>
        public DataTemplate AccountInformationTemplate { get; set; }

        /// <summary>
        /// Gets or sets the GPS item datatemplate
        /// </summary>
        public DataTemplate GpsTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Support item datatemplate
        /// </summary>
        public DataTemplate SupportTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Sync Log item data template
        /// </summary>
        public DataTemplate SyncLogViewTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Logout datatemplate
        /// </summary>
        public DataTemplate LogoutTemplate { get; set; }

        /// <summary>
        /// Gets or sets the Clear Cache datatemplate
        /// </summary>
        public DataTemplate ClearCacheTemplate { get; set; }

        /// <summary>
        /// Selects the data tempate
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="container">Container</param>
        /// <returns>Data Template</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Templates are chosen by the item's display title, so renaming a title in the
            // settings list without updating this switch throws. A null item, or one that is not a
            // SettingsPageItem, fails here with a NullReferenceException before any case is
            // tested.
            switch ((item as SettingsPageItem).Title)
            {
                case "Work Orders":
                    return this.WorkOrdersTemplate;
                case "Offers":
                    return this.OffersTemplate;
                case "Account Information":
                    return this.AccountInformationTemplate;
                case "Support":
                    return this.SupportTemplate;
                case "Logout":
                    return this.LogoutTemplate;
                case "View Sync Log":
                    return this.SyncLogViewTemplate;
                case "GPS":
                    return this.GpsTemplate;
                case "Clear Image Cache":
                    return this.ClearCacheTemplate;
                default:
                    // Every title in the settings list needs a case here; an unmatched title stops
                    // the list from rendering rather than falling back to a default cell.
                    throw new Exception("Unsupported Settings");
            }
        }
    }
}

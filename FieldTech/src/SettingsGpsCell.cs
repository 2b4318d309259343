namespace FieldTech
{
    using System;
    using FieldTech.Bll;
    using FieldTech.Dal;
    using FieldTech.Tables;
    using Xamarin.Forms;

    /// <summary>
    /// Settings Gps cell
    /// </summary>
    public class SettingsGpsCell : ViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsGpsCell"/> class
        /// </summary>
        public SettingsGpsCell()
        {
        }

        /// <summary>
        /// On child added
        /// </summary>
        /// <param name="child">Child</param>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is StackLayout)
            {
                // Relies on the third child of the StackLayout being the Slider; the handler is
                // attached once, when the layout is added to the cell.
                var gpsSlider = (child as StackLayout).Children[2] as Slider;
                gpsSlider.ValueChanged += (sender, e) =>
                {
                    var item = this.BindingContext as SettingsPageGpsItem;
                    var roundto = 5; // round to the nearest 5
                    // Snaps to multiples of 5, for example 12.4 gives 2.48, which rounds to 2, so
                    // 10. Math.Round uses banker's rounding, so 12.5 gives 2.5, which rounds to 2,
                    // so 10 rather than 15.
                    var rounded = Math.Round(e.NewValue / roundto);
                    // Setting Value fires ValueChanged again; the repeat sees an already-rounded
                    // value and produces no further change.
                    gpsSlider.Value = rounded * roundto;
                    item.GpsText = string.Format("Geofence Mile Radius: {0}", gpsSlider.Value);
                    // GpsText is a plain auto-property, so the binding only refreshes through this
                    // explicit notification.
                    item.OnPropertyChanged("GpsText");
                };
            }
        }

        /// <summary>
        /// On tap
        /// </summary>
        protected override void OnTapped()
        {
            base.OnTapped();
            this.ForceUpdateSize();
        }
    }
}

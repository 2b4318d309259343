namespace FieldTech
{
    using FieldTech.Dal;
    using FieldTech.Tables;
    using Xamarin.Forms;

    /// <summary>
    /// Settings cell
    /// </summary>
    public class SettingsCell : ViewCell
    {
        /// <summary>
        /// On tap
        /// </summary>
        protected override void OnTapped()
        {
            // Forcing a size update after the tap lets the row re-measure when its content has
            // expanded or changed height.
            base.OnTapped();
            this.ForceUpdateSize();
        }
    }
}

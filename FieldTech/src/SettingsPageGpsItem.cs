namespace FieldTech
{
    using System.Linq;
    using FieldTech.Dal;
    using FieldTech.Tables;
    using Xamarin.Forms;

    /// <summary>
    /// Settings page gps item
    /// </summary>
    public class SettingsPageGpsItem : SettingsPageItem
    {
        /// <summary>
        /// Gets or sets the gps text
        /// </summary>
        public string GpsText { get; set; } = "Work Order Radius: 10";

        /// <summary>
        /// Gets or sets the gps radius
        /// </summary>
        public double GpsRadius
        {
            get
            {
                // A key can be stored at several scopes; the row with the highest Scope value
                // wins.
                var setting = Dal.Orm.FieldTech.Table<SettingTable>().Where(v => v.Key == "Radius").OrderByDescending(v => v.Scope).FirstOrDefault();
                // Falls back to 15 when no row exists. Parsing uses the invariant culture, matching
                // the ToString used in the setter and the radius put into the server's paths.
                return double.Parse(setting?.Value ?? "15.0", System.Globalization.CultureInfo.InvariantCulture);
            }

            set
            {
                // Always writes at User scope; InsertOrReplace overwrites a row only when the
                // table's primary key matches.
                Dal.Orm.FieldTech.InsertOrReplace(new SettingTable { Scope = SettingScope.User, Key = "Radius", Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture) });
            }
        }
    }
}

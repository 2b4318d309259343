using System.Threading.Tasks;
using Xamarin.Essentials;

namespace FieldTech.Bll
{
    /// <summary>
    /// The phone's position through Xamarin.Essentials.
    /// </summary>
    public class GpsService
    {
        /// <summary>
        /// The position the last GetCurrentPosition call got.
        /// </summary>
        public Location LastKnownLocation { get; private set; }

        /// <summary>
        /// May throw when location is off or not permitted.
        /// </summary>
        public async Task<Location> GetCurrentPosition()
        {
            LastKnownLocation = await Geolocation.GetLocationAsync();
            return LastKnownLocation;
        }

        /// <summary>
        /// The best fix for a check-in or check-out, or the phone's last known position when none
        /// comes.
        /// </summary>
        public async Task<Location> GetCurrentPositionForCheckInCheckOut()
        {
            var location = await Geolocation.GetLocationAsync();
            return location ?? await Geolocation.GetLastKnownLocationAsync();
        }

        /// <summary>
        /// Never null: without a known position, the app's default position.
        /// </summary>
        public Location GetLastKnownLocation()
        {
            if (LastKnownLocation == null && HasLocationPermissions())
                LastKnownLocation = Geolocation.GetLastKnownLocationAsync().Result;
            return LastKnownLocation ?? new Location(35.3383434, -80.7650012);
        }

        public bool HasLocationPermissions()
        {
            return Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().Result == PermissionStatus.Granted;
        }

        public double GetMiles(Location from, double latitude, double longitude)
        {
            return Location.CalculateDistance(from, new Location(latitude, longitude), DistanceUnits.Miles);
        }
    }
}

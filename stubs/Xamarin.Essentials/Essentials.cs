// Stand-in for Xamarin.Essentials 1.8.1 (its netstandard build throws off the phone): the called members, with the
// signatures of 1.8.1, over the device that the FIELDTECH_* environment variables describe (read at each call).
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers, Miles }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class Location
    {
        const double EarthRadiusKilometers = 6371.0;
        const double KilometersPerMile = 1.609344;

        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units) =>
            CalculateDistance(locationStart.Latitude, locationStart.Longitude, locationEnd.Latitude, locationEnd.Longitude, units);

        /// <summary>Great-circle distance by the haversine formula on a sphere of the Earth's mean radius.</summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double halfLatitude = Radians(latitudeEnd - latitudeStart) / 2;
            double halfLongitude = Radians(longitudeEnd - longitudeStart) / 2;
            double a = Math.Sin(halfLatitude) * Math.Sin(halfLatitude)
                + Math.Cos(Radians(latitudeStart)) * Math.Cos(Radians(latitudeEnd)) * Math.Sin(halfLongitude) * Math.Sin(halfLongitude);
            double kilometers = EarthRadiusKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? kilometers / KilometersPerMile : kilometers;
        }

        static double Radians(double degrees) => degrees * Math.PI / 180;

        /// <summary>The position in FIELDTECH_LOCATION ("lat,lng"), or null when it is unset: the GPS has no fix.</summary>
        internal static Location FromDevice()
        {
            var text = Environment.GetEnvironmentVariable("FIELDTECH_LOCATION");
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var parts = text.Split(',');
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Location.FromDevice());

        public static Task<Location> GetLocationAsync()
        {
            var location = Location.FromDevice();
            if (location == null)
                return Task.FromException<Location>(new FeatureNotEnabledException("Location services are not enabled on device."));
            return Task.FromResult(location);
        }
    }

    public static partial class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
        }

        /// <summary>The user grants location whenever the device has a position to give.</summary>
        public class LocationWhenInUse : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(Location.FromDevice() == null ? PermissionStatus.Denied : PermissionStatus.Granted);
        }
    }

    public static class FileSystem
    {
        /// <summary>FIELDTECH_DATA, or LocalApplicationData/FieldTech under the user's home; created when missing.</summary>
        public static string AppDataDirectory
        {
            get
            {
                var directory = Environment.GetEnvironmentVariable("FIELDTECH_DATA");
                if (string.IsNullOrEmpty(directory))
                    directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "FieldTech");
                Directory.CreateDirectory(directory);
                return directory;
            }
        }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            Environment.GetEnvironmentVariable("FIELDTECH_OFFLINE") == "1" ? NetworkAccess.None : NetworkAccess.Internet;
    }

    /// <summary>The phone opens what it is given outside the app; here it prints the line "[phone] open …".</summary>
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.Out.WriteLine("[phone] open " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options) =>
            OpenAsync(location.Latitude, location.Longitude, options);

        /// <summary>Opens the phone's maps at the position as a geo: address, with the place's name.</summary>
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            var position = latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture);
            var uri = "geo:" + position + "?q=" + position;
            if (!string.IsNullOrEmpty(options?.Name))
                uri += "(" + options.Name + ")";
            return Launcher.OpenAsync(uri);
        }
    }
}

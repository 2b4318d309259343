// Stand-in for Plugin.Permissions' CrossPermissions (v3 API): the user grants camera and storage; location is granted
// only when the device has a position (FIELDTECH_LOCATION, as Xamarin.Essentials' location permission says).
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        public async Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            if (permission != Permission.Location)
                return PermissionStatus.Granted;
            var location = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
            return location == Xamarin.Essentials.PermissionStatus.Granted ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        /// <summary>The user answers each request as the device allows: the result is each permission's status.</summary>
        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
                results[permission] = await CheckPermissionStatusAsync(permission);
            return results;
        }

        /// <summary>True once the user has denied the permission, as Android asks for a reason then.</summary>
        public async Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
            await CheckPermissionStatusAsync(permission) == PermissionStatus.Denied;
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, Location, Storage }

    public enum PermissionStatus { Denied, Granted }
}

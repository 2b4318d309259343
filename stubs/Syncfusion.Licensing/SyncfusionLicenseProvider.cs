// Stand-in for Syncfusion.Licensing's SyncfusionLicenseProvider: it records the key the app registers, and nothing more
// (no key is made, nothing is checked).
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static string registeredLicenseKey;

        public static void RegisterLicense(string licenseKey)
        {
            registeredLicenseKey = licenseKey;
        }
    }
}

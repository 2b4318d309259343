// Stand-in for Syncfusion.Licensing's SyncfusionLicenseProvider: it takes the key the app registers and does nothing
// with it (no key is made, nothing is checked).
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}

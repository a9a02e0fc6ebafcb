// Stand-in for the third-party licensing library, which can't be had here. It stands for a licence
// check and always refuses: no product is licensed and no trial key is valid.
namespace Datapolis.Utilities.Licensing.ClientLicensing
{
    public static class ClientLicensingTool
    {
        public static bool DoesProductExists(string product)
        {
            return false;
        }

        public static bool VerifyTrialKey(string product, string account, string key)
        {
            return false;
        }
    }
}

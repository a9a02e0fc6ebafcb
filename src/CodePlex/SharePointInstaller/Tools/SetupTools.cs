using System;
using Microsoft.Win32;

namespace CodePlex.SharePointInstaller.Tools
{
    /// <summary>
    /// Finds the Contoso products installed on this system.
    /// </summary>
    public static class SetupTools
    {
        private const string ContosoKey = @"SOFTWARE\Contoso";
        private const string SCPStandardKey = "SharePoint Column Protector Standard";
        private const string WorkBoxKey = "WorkBox";
        /// <summary>
        /// WorkBox versions under this one carry the SCP Standard feature.
        /// </summary>
        private static readonly Version WorkBoxWithoutSCPStandard = new Version(1, 7);

        public enum ProductTypes
        {
            None,
            SCPStandard,
            WBAndSCPStandard,
            WBWithSCPStandardWSP
        }

        /// <summary>
        /// Reads HKLM\SOFTWARE\Contoso: a "SharePoint Column Protector Standard" key means SCP
        /// Standard is installed, a "WorkBox" key with a "Version" value means WorkBox is installed
        /// at that version.
        /// </summary>
        public static ProductTypes GetProductTypeFromRegistry()
        {
            bool scpStandard;
            string workBoxVersion = null;
            using (RegistryKey contoso = Registry.LocalMachine.OpenSubKey(ContosoKey))
            {
                if (contoso == null)
                    return ProductTypes.None;

                using (RegistryKey key = contoso.OpenSubKey(SCPStandardKey))
                    scpStandard = key != null;
                using (RegistryKey key = contoso.OpenSubKey(WorkBoxKey))
                {
                    if (key != null)
                        workBoxVersion = key.GetValue("Version") as string;
                }
            }

            if (workBoxVersion != null && new Version(workBoxVersion) < WorkBoxWithoutSCPStandard)
                return ProductTypes.WBWithSCPStandardWSP;
            if (workBoxVersion != null && scpStandard)
                return ProductTypes.WBAndSCPStandard;
            if (scpStandard)
                return ProductTypes.SCPStandard;
            return ProductTypes.None;
        }
    }
}

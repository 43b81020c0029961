using System;
using System.Linq;
using System.Security.Principal;
using System.Diagnostics;

namespace ExtraSteps
{
    static class PreviousSnagitDetection
    {
        // Upgrade Product Codes in Registry.
        static string[] PreviousSnagitVersions =
        {
            // Snagit 12 GOLD.
            "{B298CE4A-880B-4D6E-8987-2D8A616BF568}",
            // Snagit 12.1
            "{A232C484-23B5-4A2E-A317-A70EA1D1230D}",
            // Snagit 12.2
            "{FDEC2BE1-5F84-4249-943B-4364251A56BE}",
            // Snagit 12.2.1 32bit
            "{8E6DE599-17F0-431F-8D72-EF684397DAD5}",
            // Snagit 12.2.1 64bit
            "{979028FC-2DBF-4BB4-A9EC-4627A9D63D50}",
            // Snagit 12.3
            "{8E2CE66E-841B-444F-8A98-4B4D98863950}",
            // Snagit 12.3.1 32bit
            "{BCD4C446-A778-4B65-B9BC-2360ED5AA5E3}",
            // Snagit 12.3.1 64bit
            "{588591F5-74D7-4646-87C5-6A07E526F303}",
            // Snagit 12.4
            "{BDFD9ADC-3F97-4A8A-A533-987B21776449}"
        };

        /// <summary>
        /// Tries every code in list order and returns false on the first failed removal, leaving
        /// later releases in place. Releases that are not installed count as success, so an empty
        /// machine returns true.
        /// </summary>
        public static bool DetectAndUninstallPreviousVersions()
        {
            bool status = true;

            foreach (string productCode in PreviousSnagitVersions)
            {
                status = RunMsiExecUninstall(productCode);
                if (false == status)
                {
                    // Stop uninstalling previous Snagit versions if we fail one.
                    status = false;
                    break;
                }
            }

            return status;
        }


        #region Private Methods

        private const string HKLMUninstallRegKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";

        /// <summary>
        /// True only if an uninstall entry for this product code exists in the 32-bit registry view,
        /// or else in the 64-bit one, and has an UninstallString value. A missing key or value gives
        /// false, so an absent release is skipped rather than treated as a failure.
        /// </summary>
        private static Boolean CheckForUninstallString(string productCode)
        {
            using (var localKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
            using (var localKey64 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            {
                // The key name is the braced product code appended to the Uninstall path, so the
                // codes in the list must keep their braces.
                using (var productKey = localKey.OpenSubKey(HKLMUninstallRegKey + productCode) ??
                                        localKey64.OpenSubKey(HKLMUninstallRegKey + productCode))
                {
                    if (productKey != null)
                    {
                        var valueNames = productKey.GetValueNames().ToList();
                        if (valueNames.Contains("UninstallString"))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the product is not registered or msiexec exits with 0. Any other exit
        /// code or any exception gives false, which stops the whole removal loop.
        /// </summary>
        private static Boolean RunMsiExecUninstall(string productCode)
        {
            try
            {
                if (CheckForUninstallString(productCode))
                {
                    using (var process = new Process())
                    {
                        process.StartInfo.FileName = "msiexec.exe";
                        // /X removes the product and /qn runs with no UI, so nothing can prompt the
                        // user while the bundle waits.
                        process.StartInfo.Arguments = "/X " + productCode + " /qn";
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.Verb = "runas";
                        process.Start();
                        // Blocks until msiexec finishes so ExitCode is valid and removals never
                        // overlap.
                        process.WaitForExit();

                        if (process.ExitCode != 0)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}

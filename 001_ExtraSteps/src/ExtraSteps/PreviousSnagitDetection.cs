using System;
using System.Linq;
using System.Diagnostics;

using SnagitBA;

namespace ExtraSteps
{
    static class PreviousSnagitDetection
    {
        // Upgrade Product Codes in Registry.
        static string[] PreviousSnagitVersions =
        {
            // Snagit 12 GOLD.
            Constants.ProductCode12,
            // Snagit 12.1
            Constants.ProductCode12_1,
            // Snagit 12.2
            Constants.ProductCode12_2,
            // Snagit 12.2.1 32bit
            Constants.ProductCode12_2_1,
            // Snagit 12.2.1 64bit
            Constants.ProductCode12_2_2,
            // Snagit 12.3
            Constants.ProductCode12_3,
            // Snagit 12.3.1 32bit
            Constants.ProductCode12_3_1,
            // Snagit 12.3.1 64bit
            Constants.ProductCode12_3_2,
            // Snagit 12.4
            Constants.ProductCode12_4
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

/*
 * Holds the string constants shared by the bootstrapper and the ExtraSteps helper: names for
 * main-page elements, bundle and package variable names, internal install states, feature ids, the
 * ExtraSteps command-line argument and its values, and product codes. Of these, the shown
 * ExtraSteps code reads only the argument name, the install value and the older product codes.
 * Program matches the argument, and PreviousSnagitDetection passes each listed old code to its
 * registry check and silent msiexec removal.
 */
namespace SnagitBA
{
    /// <summary>
    /// All members are const, so the C# compiler copies their values into every assembly that
    /// references them; after a value changes, ExtraSteps and any other caller must be rebuilt or
    /// they keep the old string.
    /// </summary>
    public static class Constants
    {
        #region Snagit.BA

        // For customizing install directory through UI interactions.
        public const string DEFAULT_INSTALL_DIRECTORY  = "ObsaDex\\Snagit 12";
        /// <summary>
        /// Bracketed text is the Windows Installer syntax for a property reference, so this becomes
        /// the program files folder only where it passes through installer formatting.
        /// </summary>
        public const string PROGRAM_FILES_FOLDER = "[ProgramFilesFolder]";

        #region MainPageElementNames

        /// <summary>
        /// Each value in this region and the next repeats its constant's name exactly.
        /// </summary>
        public const string MainPage_InstallVisible = "MainPage_InstallVisible";
        public const string MainPage_ModifyRepairUninstallVisible = "MainPage_ModifyRepairUninstallVisible";
        public const string MainPage_ProgressVisible = "MainPage_ProgressVisible";
        public const string MainPage_SnagitIsRunningVisible = "MainPage_SnagitIsRunningVisible";
        public const string MainPage_ErrorVisible = "MainPage_ErrorVisible";
        public const string MainPage_FinishedVisible = "MainPage_FinishedVisible";
        public const string Install_InstallPanelVisible = "Install_InstallPanelVisible";
        public const string Install_OptionsPanelVisible = "Install_OptionsPanelVisible";
        public const string ModifyRepairUninstall_MainPageVisible = "ModifyRepairUninstall_MainPageVisible";
        public const string ModifyRepairUninstall_RemovePageVisible = "ModifyRepairUninstall_RemovePageVisible";
        public const string ModifyRepairUninstall_ModifyPageVisible = "ModifyRepairUninstall_ModifyPageVisible";

        #endregion

        #region Bundle Variables

        public const string INSTALLDIR = "INSTALLDIR";
        public const string TSC_START_NOW = "TSC_START_NOW";
        public const string TSC_DESKTOP_LINK = "TSC_DESKTOP_LINK";
        public const string TSC_START_AUTO = "TSC_START_AUTO";
        public const string TSC_DATA_STORE = "TSC_DATA_STORE";
        public const string TSC_TUDI_OPTIN = "TSC_TUDI_OPTIN";
        public const string TSC_BOOTSTRAPPER_INTERNAL_STATE = "TSC_BOOTSTRAPPER_INTERNAL_STATE";

        #endregion

        #region Custom Internal Install States

        /// <summary>
        /// These values are capitalised, while the ExtraSteps values below are lowercase; Program
        /// compares with ==, which is ordinal and case-sensitive, so passing "Install" as the
        /// ExtraSteps value would skip the removal step.
        /// </summary>
        public const string InternalState_Install = "Install";
        public const string InternalState_Uninstall = "Uninstall";
        public const string InternalState_Modify = "Modify";
        public const string InternalState_Repair = "Repair";
        public const string InternalState_Cancel = "Cancel";

        #endregion

        #endregion

        // Bundle Package Variables
        public const string TSC_FEATURE_PRINTER = "TSC_FEATURE_PRINTER";
        public const string TSC_FEATURE_EXPLORERMENU = "TSC_FEATURE_EXPLORERMENU";
        public const string TSC_FEATURE_SHARED_LIBRARY_ALLOW = "TSC_FEATURE_SHARED_LIBRARY_ALLOW";
        public const string TSC_FEATURE_WORDACCESSORY = "TSC_FEATURE_WORDACCESSORY";
        public const string TSC_FEATURE_EXCELACCESSORY = "TSC_FEATURE_EXCELACCESSORY";
        public const string TSC_FEATURE_POWERPOINTACCESSORY = "TSC_FEATURE_POWERPOINTACCESSORY";
        public const string TSC_FEATURE_SCREENCASTACCESSORY = "TSC_FEATURE_SCREENCASTACCESSORY";
        public const string TSC_FEATURE_CAMTASIASTUDIOACCESSORY = "TSC_FEATURE_CAMTASIASTUDIOACCESSORY";
        public const string TSC_FEATURE_YOUTUBEACCESSORY = "TSC_FEATURE_YOUTUBEACCESSORY";
        public const string TSC_FEATURE_GOOGLEDRIVEACCESSORY = "TSC_FEATURE_GOOGLEDRIVEACCESSORY";
        public const string TSC_FEATURE_DROPBOXACCESSORY = "TSC_FEATURE_DROPBOXACCESSORY";
        public const string TSC_FEATURE_ONENOTE2013ACCESSORY = "TSC_FEATURE_ONENOTE2013ACCESSORY";
        public const string TSC_FEATURE_RELAYACCESSORY = "TSC_FEATURE_RELAYACCESSORY";

        // Feature Ids
        public const string Images = "Images";
        public const string SnagIt_Printer_Files = "SnagIt_Printer_Files";
        public const string SnagIt_Printer = "SnagIt_Printer";
        public const string Explorer_Menu_Extension = "Explorer_Menu_Extension";
        public const string Allow_Shared_Library = "Allow_Shared_Library";
        public const string Accessory_Word = "Accessory_Word";
        public const string Accessory_Excel = "Accessory_Excel";
        public const string Accessory_PowerPoint = "Accessory_PowerPoint";
        public const string Accessory_Screencast = "Accessory_Screeencast";
        /// <summary>
        /// Feature id values do not always repeat the constant name: this one holds "Accessory_CS",
        /// so code that matches features must use the constant's value rather than its name.
        /// </summary>
        public const string Accessory_CamtasiaStudio = "Accessory_CS";
        public const string Accessory_YouTube = "Accessory_Youtube";
        public const string Accessory_GoogleDrive = "Accessory_GoogleDrive";
        public const string Accessory_Dropbox = "Accessory_Dropbox";
        public const string Accessory_OneNote2013 = "Accessory_OneNote2013";
        public const string Accessory_Relay = "Accessory_Relay";

        // For Upgrade
        public const string UPGRADINGPRODUCTCODE = "UPGRADINGPRODUCTCODE";
        public const string UPGRADE_1 = "UPGRADE_1";

        // Custom Command line interface for Snagit.BA
        public const string ExtraStepsState = "ExtraStepsState";
        /// <summary>
        /// Program runs the removal step only for the argument ExtraStepsState=install; an argument
        /// with an extra "=" is dropped by its two-part split, and any other value, including the
        /// two below, returns exit code 0 without doing anything.
        /// </summary>
        public const string ExtraStepsInstallState = "install";
        public const string ExtraStepsUninstallState = "uninstall";
        public const string ExtraStepsRepairState = "repair";

        // Snagit package Id.
        public const string SnagitInstallerPackageId = "SnagitInstaller";

        #region ProductCodes

        // Snagit package current Product Code.
        public const string ProductCode = "{4FC332FE-CBE3-4AE0-B531-35048FD81912}"; 

        // Snagit old version Product Codes.
        public const string ProductCode12 =   "{B298CE4A-880B-4D6E-8987-2D8A616BF568}";
        /// <summary>
        /// PreviousSnagitDetection removes the releases whose codes are listed here.
        /// </summary>
        public const string ProductCode12_1 = "{A232C484-23B5-4A2E-A317-A70EA1D1230D}";
        /// <summary>
        /// PreviousSnagitDetection tries these codes in its array's order and skips any with no
        /// UninstallString under the 32- or 64-bit Uninstall key. It stops at the first msiexec run
        /// that throws or exits non-zero, so a failure leaves later codes installed and makes
        /// ExtraSteps exit with 1.
        /// </summary>
        public const string ProductCode12_2 = "{FDEC2BE1-5F84-4249-943B-4364251A56BE}";
        public const string ProductCode12_2_1 = "{8E6DE599-17F0-431F-8D72-EF684397DAD5}";
        public const string ProductCode12_2_2 = "{979028FC-2DBF-4BB4-A9EC-4627A9D63D50}";
        public const string ProductCode12_3 = "{8E2CE66E-841B-444F-8A98-4B4D98863950}";
        public const string ProductCode12_3_1 = "{BCD4C446-A778-4B65-B9BC-2360ED5AA5E3}";
        public const string ProductCode12_3_2 = "{588591F5-74D7-4646-87C5-6A07E526F303}";
        /// <summary>
        /// A new older-release code is removed only if it is also added to the
        /// PreviousSnagitDetection array, which lists each code explicitly and ends with this one.
        /// </summary>
        public const string ProductCode12_4 = "{BDFD9ADC-3F97-4A8A-A533-987B21776449}";

        #endregion
    }
}

/*
 * Shared literal file names, extensions, the per-user uninstall registry path and the key names
 * looked up in the configuration JSON.
 */
namespace Updater.Library
{
    internal class ConstStrings
    {
        public const string ExeExtension = ".exe";
        public const string LnkExtension = ".lnk";

        /// <summary>
        /// Must match the key literal that SetLatestVersion writes into latest.json.
        /// </summary>
        public const string CurrentVersion = "currentVersion";
        public const string CurrentVersionFileName = "latest.json";

        public const string PrerequisitesScriptFile = "install_prerequisites.ps1";

        public const string UninstallRegistryKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        public const string ConfigJsonDownloadBaseUrl = "DownloadBaseUrl";
        public const string ConfigJsonInstallationPath = "InstallationPath";
        public const string ConfigJsonProductName = "ProductName";
        public const string ConfigJsonUpdaterName = "UpdaterName";
    }
}

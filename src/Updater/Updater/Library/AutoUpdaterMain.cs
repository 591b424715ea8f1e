/*
 * Drives one update run: it loads the embedded configuration, picks a version from the remote
 * manifest or from the locally recorded one, and launches that version if its folder already holds
 * the product executable. Otherwise it downloads and extracts the release archive, records the
 * version, removes a matching ClickOnce install, runs the prerequisites script and then launches.
 * Every later step reads ConfigManager.Config, so loading must come first.
 */
using System;
using System.Threading.Tasks;

namespace Updater.Library
{
    internal class AutoUpdaterMain
    {
        public static async Task<bool> Update(Type type, string resourceNamespace)
        {
            var loadConfiguration = await ConfigManager.LoadConfiguration(type.Assembly, resourceNamespace);
            if (!loadConfiguration)
                return false;

            // A manifest failure returns null, so the run can still start the last recorded
            // version offline.
            var version = await Downloader.GetVersionFromManifest();
            if (version == null)
            {
                version = ConfigManager.GetVersionFromLatestInstalled();
            }

            var destinationFolder = ConfigManager.GetDestinationFolder(version);

            if (destinationFolder == null)
                return false;

            
            // The shortcut is rewritten on every run and points into the chosen version folder,
            // even before that folder has been extracted.
            ShortcutManager.CreateShortcutToDesktop(destinationFolder);

            if (Launcher.VersionAlreadyExist(destinationFolder))
            {
                Logger.Log($"Found existing installation with version {version}, launching...");
                return Launcher.ExecuteProcess(destinationFolder);
            }

            var zippedFile = await Downloader.DownloadZip(version);

            if (zippedFile == null)
            {
                Logger.Log("Download failed, Press any key to close");
                Console.ReadLine();
                return false;
            }

            var unzipResult = Unpacker.Unzip(zippedFile, destinationFolder);

            if (!unzipResult)
            {
                Logger.Log("Unzip failed, Press any key to close");
                Console.ReadLine();
                return false;
            }

            // Recorded only after a successful extraction, so latest.json only names an unpacked
            // version; the results of the two following calls are ignored.
            ConfigManager.SetLatestVersion(version);

            ClickOnceUninstaller.Uninstall(ConfigManager.Config.ProductName);
            PrerequisiteChecker.Check(destinationFolder);

            return Launcher.ExecuteProcess(destinationFolder);
        }
    }
}

/*
 * Starts the product executable from a version folder after checking that the folder and
 * ProductName.exe exist. VersionAlreadyExist is also called on its own to decide whether a
 * download is needed.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Updater.Library
{
    public class Launcher
    {
        public static bool ExecuteProcess(string destinationFolder)
        {
            if (ConfigManager.Config == null || String.IsNullOrEmpty(ConfigManager.Config.ProductName))
                return false;

            if (!VersionAlreadyExist(destinationFolder))
                return false;

            var dorterixWebInstallerExe = Path.Combine(
                destinationFolder,
                ConfigManager.Config.ProductName + ConstStrings.ExeExtension);

            if (!File.Exists(dorterixWebInstallerExe))
            {
                Logger.Log($"Execute process failed, file {dorterixWebInstallerExe} does not exist");
                return false;
            }

            // The child process is not awaited; only the Process handle is disposed, and the
            // started program keeps running after the updater exits.
            Process.Start(dorterixWebInstallerExe)?.Dispose();
            return true;
        }

        internal static bool VersionAlreadyExist(string destinationFolder)
        {
            if (!Directory.Exists(destinationFolder))
                return false;

            // Config must already be loaded before this check runs.
            var dorterixWebInstallerExe = Path.Combine(
                destinationFolder,
                ConfigManager.Config.ProductName + ConstStrings.ExeExtension);

            if (!File.Exists(dorterixWebInstallerExe))
            {
                Logger.Log($"file {dorterixWebInstallerExe} does not exist");
                return false;
            }

            return true;
        }
    }
}

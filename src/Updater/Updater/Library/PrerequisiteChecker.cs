/*
 * Runs install_prerequisites.ps1 from a version folder through PowerShell with elevation, waits
 * for it, and returns true only on exit code 0. A missing script, missing configuration or failed
 * start returns false.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Updater.Library
{
    public class PrerequisiteChecker
    {
        public static bool Check(string destinationFolder)
        {
            if (ConfigManager.Config == null || String.IsNullOrEmpty(ConfigManager.Config.ProductName))
                return false;

            var prerequisitesScriptPath = Path.Combine(
                destinationFolder,
                ConstStrings.PrerequisitesScriptFile);

            if (!File.Exists(prerequisitesScriptPath))
            {
                Logger.Log($"no prerequisite file found, file {prerequisitesScriptPath}");
                return false;
            }

            // ExecutionPolicy Bypass lets the script run regardless of the machine policy, and the
            // runas verb with shell execute asks Windows for elevation.
            var startInfo = new ProcessStartInfo("powershell.exe", " -ExecutionPolicy Bypass -File \"" + prerequisitesScriptPath + "\"")
            {
                UseShellExecute = true,
                Verb = "runas"
            };
            
            try
            {
                // If the user declines the elevation prompt, Process.Start throws, and the catch
                // turns that into false.
                var process = Process.Start(startInfo);

                process.WaitForExit();
                return process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                Logger.Log($"prerequisite script not started, exception: {ex.Message}");
                return false;
            }
        }
    }
}

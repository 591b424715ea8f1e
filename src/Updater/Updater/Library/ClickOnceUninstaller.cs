/*
 * Finds the current user's uninstall registry entry whose DisplayName equals the product name and
 * runs its uninstall command, waiting until it finishes. Returns true when there is no uninstall
 * key or no matching entry.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace Updater.Library
{
    internal class ClickOnceUninstaller
    {
        public static bool Uninstall(string productName)
        {
            using (var uninstallKey = Registry.CurrentUser.OpenSubKey(ConstStrings.UninstallRegistryKey))
            {
                if (uninstallKey == null)
                    return true;

                foreach (var subKeyName in uninstallKey.GetSubKeyNames())
                {
                    using (var subKey = uninstallKey.OpenSubKey(subKeyName))
                    {
                        if ((string)subKey.GetValue("DisplayName") != productName)
                            continue;

                        var uninstallString = (string)subKey.GetValue("UninstallString");
                        // The string is split at the first space: "a.exe /x y" gives command
                        // "a.exe" and arguments "/x y", and with no space the whole string is the
                        // command.
                        var separator = uninstallString.IndexOf(' ');
                        var command = separator < 0 ? uninstallString : uninstallString.Substring(0, separator);
                        var arguments = separator < 0 ? "" : uninstallString.Substring(separator + 1);

                        Logger.Log($"Uninstalling ClickOnce installation of {productName}...");
                        // Only the first matching entry is handled, and the result is whether the
                        // uninstaller exited with code 0.
                        return ProcessUtils.ProcessRequest(new ProcessStartInfo(command, arguments), null);
                    }
                }
            }

            return true;
        }
    }
}

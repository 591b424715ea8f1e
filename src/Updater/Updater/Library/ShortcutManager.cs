/*
 * Creates or overwrites a desktop shortcut named after the product through the Windows Script Host
 * COM object. The shortcut targets the updater executable inside the given version folder with
 * that folder as working directory, so opening it runs the updater from there, and it borrows the
 * product executable's icon.
 */
using System;
using System.IO;
using IWshRuntimeLibrary;

namespace Updater.Library
{
    internal class ShortcutManager
    {
        public static void CreateShortcutToDesktop(string destinationFolder)
        {
            string shortcutAddress = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                ConfigManager.Config.ProductName + ConstStrings.LnkExtension);

            var executable = Path.Combine(
                destinationFolder,
                ConfigManager.Config.UpdaterName + ConstStrings.ExeExtension);

            var icon = Path.Combine(
                destinationFolder,
                ConfigManager.Config.ProductName + ConstStrings.ExeExtension);

            var shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutAddress);
            shortcut.Description = "DorterixWeb Installer";
            shortcut.WorkingDirectory = destinationFolder;
            shortcut.TargetPath = executable;
            shortcut.IconLocation = icon;
            shortcut.Save();
        }
    }
}

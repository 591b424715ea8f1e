/*
 * Extracts a downloaded archive into a version folder and then deletes the archive, reporting
 * success as a bool. Missing input and extraction errors are logged and return false, while a
 * failed delete is ignored.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Updater.Library
{
    public class Unpacker
    {
        public static bool Unzip(string file, string destinationFolder)
        {
            if (String.IsNullOrEmpty(file) || !File.Exists(file))
            {
                Logger.Log("Unzip: null or not existing file: " + file);
                return false;
            }
            if (destinationFolder == null)
            {
                Logger.Log("Unzip: empty destination folder");
                return false;
            }

            Logger.Log("Unzipping new version in " + destinationFolder + "...");
            try
            {
                // ExtractToDirectory throws if a file from the archive already exists in the
                // folder, and the catch turns that into a failure.
                ZipFile.ExtractToDirectory(file, destinationFolder);
            }
            catch (Exception ex)
            {
                Logger.Log($"exception unzipping file {file}: {ex.Message}");
                return false;
            }

            try
            {
                // The extracted files are already in place, so a failed cleanup of the archive
                // does not change the result.
                File.Delete(file);
            }
            catch (Exception)
            {
                //non blocking exception
            }

            Logger.Log("Unzip Completed");
            return true;
        }
    }
}

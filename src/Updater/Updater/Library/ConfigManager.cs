/*
 * Holds the configuration read from an embedded JSON resource in a static property that the other
 * classes read, and derives every URL and path from it. Values are pulled out of the JSON with one
 * regular expression per key rather than a full parser. The main install folder also holds
 * latest.json, which SetLatestVersion writes and GetVersionFromLatestInstalled reads to remember
 * the last extracted version.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Updater.Library
{
    public class ConfigModel
    {
        public string DownloadBaseUrl { get; set; }
        public string ProductName { get; set; }
        public string InstallationPath { get; set; }
        public string UpdaterName { get; set; }
    }

    internal class ConfigManager
    {
        public static ConfigModel Config { get; set; }

        public static string GetManifestUrl()
        {
            if (Config == null || String.IsNullOrEmpty(Config.DownloadBaseUrl))
            {
                Logger.Log("GetManifestUrl, unable to find configuration");
                return null;
            }

            // A fresh Unix-seconds query value makes each manifest URL distinct, so no cache along
            // the way can serve an older manifest.
            var unixTimestampInSeconds = ((DateTimeOffset)DateTime.UtcNow).ToUnixTimeSeconds();
           return $"{Config.DownloadBaseUrl}manifest.json?date={unixTimestampInSeconds}";
        }
        public static string GetVersionUrl(string version)
        {
            if (Config == null || String.IsNullOrEmpty(Config.DownloadBaseUrl))
            {
                Logger.Log("GetVersionUrl, unable to find configuration");
                return null;
            }

            // DownloadBaseUrl is concatenated directly, so it must end with a slash; product Foo
            // and version 1.2 give <base>releases/Foo_v1.2.zip.
            return $"{Config.DownloadBaseUrl}releases/{Config.ProductName}_v{version}.zip";
        }


        public static string GetDestinationMainFolder()
        {
            if (Config == null)
            {
                Logger.Log("GetDestinationFolder: Config not found");
                return null;
            }

            
            // An empty InstallationPath falls back to the machine-wide application data folder,
            // and the product name is always appended, e.g. "D:\Apps" and "Foo" give
            // "D:\Apps\Foo".
            var rootFolder = !string.IsNullOrEmpty(Config.InstallationPath)
                ? Config.InstallationPath
                : Environment.GetFolderPath(Environment.SpecialFolder
                    .CommonApplicationData);

            var destinationFolder =
                Path.Combine(rootFolder, Config.ProductName);

            return destinationFolder;
        }

        public static string GetDestinationFolder(string version)
        {
            // Each version gets its own subfolder, e.g. "D:\Apps\Foo\Foo_v1.2"; Config must be
            // loaded before this is called.
            return Path.Combine(GetDestinationMainFolder(), Config.ProductName + "_v" + version);
        }

        public static string GetCurrentVersionFileFullname(string destinationFolder)
        {
            return Path.Combine(destinationFolder, ConstStrings.CurrentVersionFileName);
        }

        public static async Task<bool> LoadConfiguration(Assembly assembly, string resourceNamespace)
        {

            Logger.Log("////////////////////////////////////////////////////");
            Logger.Log("//               DorterixWebInstaller                 //");
            Logger.Log("////////////////////////////////////////////////////");
            Logger.Log("");
            Logger.Log("Loading configuration...");

            try
            {
                string jsonContent;
                // A resource name that does not match yields a null stream; the reader then throws
                // and the catch reports failure.
                using (var stream = assembly.GetManifestResourceStream(resourceNamespace))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        jsonContent = await reader.ReadToEndAsync();
                    }
                }

                // Config stays null when a required key is missing, and the return below turns
                // that into false.
                Config = GetConfigFromJson(jsonContent);

            }
            catch (Exception ex)
            {
                Logger.Log($"LoadConfiguration exception {ex.Message}");

                return false;
            }

            return Config != null;

        }

        public static string GetVersionFromLatestInstalled()
        {
            // latest.json lives in the main folder, not in a version folder, so it persists across
            // versions.
            var filename = GetCurrentVersionFileFullname(GetDestinationMainFolder());
            if (!File.Exists(filename))
                return null;

            var content = File.ReadAllText(filename);

            var version = GetSingleJsonValue(content, ConstStrings.CurrentVersion);

            return version;
        }

        private static ConfigModel GetConfigFromJson(string res)
        {
            if (string.IsNullOrEmpty(res))
                return null;

            var downloadBaseUrl = GetSingleJsonValue(res, ConstStrings.ConfigJsonDownloadBaseUrl);
            var installationPath = GetSingleJsonValue(res, ConstStrings.ConfigJsonInstallationPath);
            var productName = GetSingleJsonValue(res, ConstStrings.ConfigJsonProductName);
            var updaterName = GetSingleJsonValue(res, ConstStrings.ConfigJsonUpdaterName);
            
            // A missing key yields an empty string from GetSingleJsonValue, so these IsNullOrEmpty
            // checks cover both absent and empty values.
            if (String.IsNullOrEmpty(downloadBaseUrl) ||  
                String.IsNullOrEmpty(productName)||
                String.IsNullOrEmpty(updaterName))
            {
                Logger.Log("Unable to load configuration");
                return null;
            }

            return new ConfigModel() { DownloadBaseUrl = downloadBaseUrl, InstallationPath = installationPath, ProductName = productName, UpdaterName = updaterName};
        }

        private static string GetSingleJsonValue(string json, string variable)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            // Matches the first "key" : "value" pair anywhere in the text, with any whitespace
            // around the colon; the value must be non-empty and contain no double quote, e.g.
            // {"ProductName": "Foo"} yields Foo.
            string regex = $"\"{variable}\"\\s*:\\s*\"([^\"]+)\"";
            var match = Regex.Match(json, regex);
            // When nothing matches, Groups[1].Value is an empty string, not null.
            return match.Groups[1].Value;
        }

        internal static void SetLatestVersion(string version)
        {
            try
            {
                var filename = GetCurrentVersionFileFullname(GetDestinationMainFolder());

                // The key written here must match ConstStrings.CurrentVersion, or
                // GetVersionFromLatestInstalled cannot read it back.
                var newContent = $@"{{
    ""currentVersion"":  ""{version}""
}}
";

                if (File.Exists(filename))
                    File.Delete(filename);

                File.WriteAllText(filename, newContent);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a run can finish without the version being
                // recorded.
                Logger.Log($"SetLatestVersion exception {ex.Message}");
            }
        }
    }
}

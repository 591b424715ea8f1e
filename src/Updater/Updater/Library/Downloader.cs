/*
 * Fetches the manifest to learn which version to install, then downloads that version's archive to
 * a temporary file with console progress. The manifest request uses one shared no-cache HttpClient
 * built in the static constructor, while the archive download goes through HttpDownload, which
 * owns its own client. Both methods build their URLs from ConfigManager and return null on failure
 * instead of throwing.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Updater.Library
{
    public class Downloader
    {
        /// <summary>
        /// Captures the first quoted string value of a "version" key in the manifest text.
        /// </summary>
        private const string jsonFindRegex = "\"version\"\\s*:\\s*\"([^\"]+)\"";

        private static HttpClient _client;
        static Downloader()
        {
            _client = new HttpClient();
            _client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
            {
                NoCache = true
            };
        }

        public static async Task<string> GetVersionFromManifest()
        {
            Logger.Log($"Checking manifest ...");
            try
            {
                var url = ConfigManager.GetManifestUrl();
                if (url == null)
                {
                    Logger.Log($"GetVersionFromManifest, unable to find configuration");
                    return null;
                }

                var request = new HttpRequestMessage(HttpMethod.Get, url);

                var response = await _client.SendAsync(request);

                response.EnsureSuccessStatusCode();

                // A non-success status code throws here and lands in the catch, so callers only
                // ever see a version string or null.
                return GetVersionFromJson(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                Logger.Log($"Unable to retrieve needed version from manifest, exception: {ex.Message}");
                return null;
            }
        }


        private static string GetVersionFromJson(string res)
        {
            Match match = Regex.Match(res, jsonFindRegex);
            return match.Success ? match.Groups[1].Value : null;
        }



        public static async Task<string> DownloadZip(string version)
        {
            Logger.Log($"Found new version {version}, downloading now...");

            var urlVersion = ConfigManager.GetVersionUrl(version);

            if (urlVersion == null)
                return null;

            int cursorLeft;
            int cursorTop;
            // GetTempFileName creates an empty file, which the download then overwrites.
            var destinationFilePath = System.IO.Path.GetTempFileName();

            using (var client = new HttpDownload(urlVersion, destinationFilePath))
            {
                client.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                {
                    // The cursor is saved before the line is written and restored afterwards, so
                    // the next progress message overwrites the same console line.
                    cursorLeft = Console.CursorLeft;
                    cursorTop = Console.CursorTop;
                    Logger.Log($"{progressPercentage}% ({totalBytesDownloaded}/{totalFileSize})");
                    Console.SetCursorPosition(cursorLeft, cursorTop);
                };

                // Returning inside the using still disposes the downloader and its HttpClient.
                if (!await client.StartDownload())
                    return null;
            }

            Logger.Log("---------  Download completed -----------");
            return destinationFilePath;
        }
    }
}

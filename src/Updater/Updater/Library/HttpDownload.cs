/*
 * Streams one URL into a file in 8 KB chunks while raising a progress event. StartDownload creates
 * a dedicated HttpClient with a one-day timeout, reads the headers first and then copies the body
 * stream. Dispose releases that client, so callers wrap the instance in using. Progress is
 * reported every hundred reads and once more at the end of the stream.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Updater.Library
{
    public class HttpDownload : IDisposable
    {
        /// <summary>
        /// totalFileSize is null when the server sent no Content-Length, and the percentage is then
        /// reported as 0.
        /// </summary>
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double progressPercentage);

        public event ProgressChangedHandler ProgressChanged;

        private readonly string _downloadUrl;
        private readonly string _destinationFilePath;

        private HttpClient _httpClient;

        public HttpDownload(string downloadUrl, string destinationFilePath)
        {
            _downloadUrl = downloadUrl;
            _destinationFilePath = destinationFilePath;
        }

        public async Task<bool> StartDownload()
        {
            // The one-day timeout keeps a long download from being cut off by HttpClient's default
            // 100-second limit.
            _httpClient = new System.Net.Http.HttpClient() { Timeout = TimeSpan.FromDays(1) };
            _httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
            {
                NoCache = true,
                NoStore = true
            };

            try
            {
                using (var response =
                       await _httpClient.GetAsync(_downloadUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();

                    var totalBytes = response.Content.Headers.ContentLength;

                    // A zero length aborts, but a missing length compares as false under the
                    // lifted operator, so the download proceeds.
                    if (totalBytes <= 0)
                        return false;

                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                        await ProcessContentStream(totalBytes, contentStream);
                }
            }
            catch(Exception ex)
            {
                Logger.Log($"StartDownload exception: {ex.Message}");
                return false;
            }

            return true;
        }

        private async Task ProcessContentStream(long? totalDownloadSize, Stream contentStream)
        {
            long totalBytesRead = 0L;
            long readCount = 0L;
            var buffer = new byte[8192];
            var moreToRead = true;

            // FileMode.Create truncates any existing file, such as the empty temp file, and the
            // last argument enables asynchronous I/O.
            using (var fileStream = new FileStream(_destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
            {
                do
                {
                    var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        moreToRead = false;
                        // This final event reports the full byte count, e.g. 100%, even when the
                        // last read was not a hundredth one.
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                        continue;
                    }

                    await fileStream.WriteAsync(buffer, 0, bytesRead);

                    totalBytesRead += bytesRead;
                    readCount += 1;

                    // With full 8192-byte reads, a 1,000,000-byte download reports once at 819,200
                    // bytes (81.92%) and then again at the end.
                    if (readCount % 100 == 0)
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                }
                while (moreToRead);
            }
        }

        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            if (ProgressChanged == null)
                return;

            double progressPercentage = totalDownloadSize.HasValue ? Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2) : 0;

            ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}

/*
 * Runs AutoUpdaterMain.Update end to end against a local HttpListener that serves a manifest and
 * release zips from an in-memory dictionary, with every request path recorded. The constructor
 * wipes install/TestProduct, so each test sets up its own state: Install fakes an earlier install,
 * Release builds a zip, and Serve must run before Update for any server to answer. Assertions then
 * check the requested paths, unpacked files, latest.json, marker files and the desktop shortcut.
 * The last test runs the ClickOnce uninstaller against a registry entry it creates and removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Updater.Library;
using Xunit;

namespace Updater.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Relative to the working directory, so the updater's install folder must resolve to the
        /// same place.
        /// </summary>
        private static readonly string MainFolder = Path.Combine("install", "TestProduct");
        private static readonly string LatestJson = Path.Combine(MainFolder, "latest.json");
        /// <summary>
        /// Copied in as TestProduct.exe, both into faked installs and into served zips.
        /// </summary>
        private static readonly string StandInExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorterixWebInstaller.exe");

        /// <summary>
        /// Keyed by file name only, so the server answers "/releases/TestProduct_v1.0.zip" from the
        /// entry "TestProduct_v1.0.zip" whatever the folder.
        /// </summary>
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        /// <summary>
        /// Holds every requested path in arrival order, misses included, so a test can prove that
        /// no download happened.
        /// </summary>
        private readonly List<string> _requests = new List<string>();
        /// <summary>
        /// Stays null in tests that never call Serve, which is why Dispose uses the
        /// null-conditional call.
        /// </summary>
        private HttpListener _listener;

        public UpdaterTests()
        {
            if (Directory.Exists(MainFolder))
                Directory.Delete(MainFolder, true);
            // Any read from standard input during a test then gets end of input at once instead of
            // blocking.
            Console.SetIn(new StringReader(""));
        }

        public void Dispose()
        {
            _listener?.Close();
        }

        /// <summary>
        /// For example, "1.0" gives install/TestProduct/TestProduct_v1.0.
        /// </summary>
        private static string VersionFolder(string version)
        {
            return Path.Combine(MainFolder, "TestProduct_v" + version);
        }

        private static bool Update(string resourceNamespace = "Test.Config.json")
        {
            // Blocks on the task, so an exception inside the update surfaces as an
            // AggregateException and fails the test.
            return AutoUpdaterMain.Update(typeof(UpdaterTests), resourceNamespace).Result;
        }

        private static void Install(string version)
        {
            Directory.CreateDirectory(VersionFolder(version));
            // File.Copy throws if the file exists, so each test installs a version at most once.
            File.Copy(StandInExe, Path.Combine(VersionFolder(version), "TestProduct.exe"));
            // Written in compact form; the updater's own form, checked in the first test, has
            // different spacing.
            File.WriteAllText(LatestJson, "{ \"currentVersion\": \"" + version + "\" }");
        }

        /// <summary>
        /// With withScript set, the zip gains install_prerequisites.ps1, which writes
        /// prerequisites.mark beside itself so a test can see that it ran.
        /// </summary>
        private static byte[] Release(bool withExe, bool withScript)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
                {
                    if (withExe)
                        zip.CreateEntryFromFile(StandInExe, "TestProduct.exe");
                    if (withScript)
                    {
                        using (var writer = new StreamWriter(zip.CreateEntry("install_prerequisites.ps1").Open()))
                            writer.Write("Set-Content -Path (Join-Path $PSScriptRoot prerequisites.mark) -Value done");
                    }
                }
                // Read only after the inner using ends, because the archive writes its central
                // directory when disposed; earlier bytes would be an incomplete zip.
                return memory.ToArray();
            }
        }

        private void Serve(string version, byte[] zip, bool chunked = false)
        {
            _files["manifest.json"] = Encoding.UTF8.GetBytes("{ \"version\": \"" + version + "\" }");
            // With zip null only the manifest is served, so the download gets a 404.
            if (zip != null)
                _files["TestProduct_v" + version + ".zip"] = zip;

            _listener = new HttpListener();
            // A fixed port; xUnit runs the tests of one class one at a time, so only one listener
            // holds it at once.
            _listener.Prefixes.Add("http://localhost:18080/");
            _listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    // Throws once Dispose closes the listener, which is the only way this loop
                    // ends.
                    var context = _listener.GetContext();
                    var name = Path.GetFileName(context.Request.Url.AbsolutePath);
                    _requests.Add(context.Request.Url.AbsolutePath);
                    byte[] content;
                    if (_files.TryGetValue(name, out content))
                    {
                        // Chunked responses carry no Content-Length, so the download must be read
                        // to end of stream without knowing its size.
                        context.Response.SendChunked = chunked;
                        if (!chunked)
                            context.Response.ContentLength64 = content.Length;
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NewVersionIsUnzippedRecordedPreparedAndStarted(bool chunked)
        {
            Serve("1.0", Release(true, true), chunked);

            Assert.True(Update());
            Assert.Contains("/releases/TestProduct_v1.0.zip", _requests);
            Assert.True(File.Exists(Path.Combine(VersionFolder("1.0"), "TestProduct.exe")));
            // Two spaces after the colon: this is the exact text the updater writes.
            Assert.Contains("\"currentVersion\":  \"1.0\"", File.ReadAllText(LatestJson));
            Assert.True(File.Exists(Path.Combine(VersionFolder("1.0"), "prerequisites.mark")));
        }

        [Fact]
        public void InstalledVersionNamedByManifestStartsWithoutDownload()
        {
            Install("1.0");
            Serve("1.0", Release(true, true));

            Assert.True(Update());
            // Only the manifest was fetched, because the installed version matched it.
            Assert.Equal(new[] { "/manifest.json" }, _requests);
        }

        [Fact]
        public void ManifestWithoutVersionStartsLatestInstalledVersion()
        {
            Install("1.0");
            Serve("1.0", null);
            // Takes effect though the listener already runs, as the dictionary is read on each
            // request.
            _files["manifest.json"] = Encoding.UTF8.GetBytes("{}");

            Assert.True(Update());
            Assert.Equal(new[] { "/manifest.json" }, _requests);
        }

        [Fact]
        public void UnreachableServerStartsLatestInstalledVersion()
        {
            // No Serve call, so nothing listens on the port and only the installed version can be
            // started.
            Install("1.0");

            Assert.True(Update());
        }

        [Fact]
        public void UnreachableServerWithNothingInstalledFails()
        {
            Assert.False(Update());
        }

        [Fact]
        public void DesktopShortcutTargetsUpdaterInVersionFolder()
        {
            var shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "TestProduct.lnk");
            // Deleted first so a shortcut left from an earlier run cannot make the assertions
            // pass.
            File.Delete(shortcut);
            Install("1.0");

            Update();
            var lines = File.ReadAllLines(shortcut);
            Assert.Contains("TargetPath=" + Path.Combine(VersionFolder("1.0"), "TestUpdater.exe"), lines);
            Assert.Contains("IconLocation=" + Path.Combine(VersionFolder("1.0"), "TestProduct.exe"), lines);
        }

        [Fact]
        public void ManifestVersionWithoutZipFailsAndInstallsNothing()
        {
            Serve("2.0", null);
            var stdout = Console.Out;
            var output = new StringWriter();
            // Captures console output to look for the failure message; the finally block restores
            // stdout even when the assertion throws.
            Console.SetOut(output);

            try
            {
                Assert.False(Update());
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("Download failed", output.ToString());
            // Nothing is left behind on failure: neither a version folder nor latest.json.
            Assert.False(Directory.Exists(VersionFolder("2.0")));
            Assert.False(File.Exists(LatestJson));
        }

        [Fact]
        public void ReleaseWithoutProductExeIsNotStarted()
        {
            Serve("1.0", Release(false, true));

            Assert.False(Update());
        }

        [Fact]
        public void ReleaseWithoutPrerequisitesScriptIsStillStarted()
        {
            Serve("1.0", Release(true, false));

            Assert.True(Update());
        }

        [Fact]
        public void PrerequisitesScriptThatCannotStartStillStartsProduct()
        {
            var path = Environment.GetEnvironmentVariable("PATH");
            // PATH is process-wide, so the saved value is put back in finally even when the
            // assertion fails.
            Environment.SetEnvironmentVariable("PATH", "/usr/bin:/bin");
            Serve("1.0", Release(true, true));

            try
            {
                Assert.True(Update());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void ConfigurationWithoutProductNameStops()
        {
            Assert.False(Update("NoProductName.Config.json"));
        }

        [Fact]
        public void ClickOnceUninstallEntryOfTheProductIsRun()
        {
            var mark = Path.Combine(Path.GetTempPath(), "Updater.Tests.clickonce.mark");
            File.Delete(mark);
            // A subkey of the uninstall key under HKCU, named for these tests and deleted in
            // finally whatever the outcome.
            var keyName = ConstStrings.UninstallRegistryKey + @"\Updater.Tests";
            using (var key = Registry.CurrentUser.CreateSubKey(keyName))
            {
                key.SetValue("DisplayName", "ClickOnceTestProduct");
                // Running this uninstall command creates the mark file, which proves the command
                // was run.
                key.SetValue("UninstallString", "touch " + mark);
            }

            try
            {
                Assert.True(ClickOnceUninstaller.Uninstall("ClickOnceTestProduct"));
                Assert.True(File.Exists(mark));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyName);
            }
        }
    }
}

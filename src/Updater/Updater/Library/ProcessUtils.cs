/*
 * Runs an external process to completion and reports whether it exited with code 0. When neither a
 * window nor shell execution is requested, standard output and error are redirected and forwarded
 * line by line to Logger. GetExactPathName normalises a working folder to its on-disk casing
 * before that folder is applied.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Updater.Library
{
    internal class ProcessUtils
    {
        public static bool ProcessRequest(ProcessStartInfo info, string workspaceFolder, string workingFolder = "", bool createWindow = false, bool useShellExecute=false)
        {
            Process p = null;
            try
            {
                // Redirection requires UseShellExecute to be false, which holds whenever this
                // branch runs.
                if (!createWindow && !useShellExecute)
                {
                    info.RedirectStandardOutput = true;
                    info.RedirectStandardError = true;
                }

                info.UseShellExecute = useShellExecute;
                info.CreateNoWindow = !createWindow;

                if (!string.IsNullOrEmpty(workingFolder))
                    info.WorkingDirectory = GetExactPathName(workingFolder);

                using (p = Process.Start(info))
                {
                    if (!createWindow && !useShellExecute)
                    {
                        p.OutputDataReceived += (object sender, DataReceivedEventArgs e) => {   Logger.Log(e.Data); };
                        p.ErrorDataReceived += (object sender, DataReceivedEventArgs e) => {   Logger.Log(e.Data); };
                        // Reading starts only after the handlers are attached, so no early line is
                        // lost; WaitForExit then also waits for the redirected streams to drain.
                        p.BeginErrorReadLine();
                        p.BeginOutputReadLine();
                    }
                    
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                // Any failure to start or wait, such as a missing executable, is logged and
                // reported as false.
                Logger.Log($"exception during process execution {ex.Message}");
                return false;
            }
            finally
            {
                if (p != null && !createWindow)
                {
                    p.OutputDataReceived -= (object sender, DataReceivedEventArgs e) => {   Logger.Log(e.Data); };
                    p.ErrorDataReceived -= (object sender, DataReceivedEventArgs e) => {   Logger.Log(e.Data); };
                }
            }
        }

        /// <summary>
        /// Rebuilds the path from the root down, taking each segment's name as stored on disk, e.g.
        /// "c:\temp\foo" becomes "C:\Temp\Foo" if the folders are named that way. The root name is
        /// upper-cased, and a path that does not exist, or any error, returns the input unchanged.
        /// </summary>
        private static string GetExactPathName(string pathName)
        {
            try
            { 
                if (!(File.Exists(pathName) || Directory.Exists(pathName)))
                    return pathName;

                var di = new DirectoryInfo(pathName);

                if (di.Parent != null)
                {
                    return Path.Combine(
                        GetExactPathName(di.Parent.FullName),
                        di.Parent.GetFileSystemInfos(di.Name)[0].Name);
                }
                else
                {
                    return di.Name.ToUpper();
                }
            }
            catch
            {
                return pathName;
            }
        }
    }
}

// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which Mono does not have.
// It holds only what the updater calls; Save writes the shortcut as a small text file of its four values.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// Any path is accepted here, unlike the Windows Script Host, which rejects a shortcut path
        /// that does not end in .lnk or .url.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _pathLink;

        public WshShortcut(string pathLink)
        {
            _pathLink = pathLink;
        }

        public string Description { get; set; }
        public string WorkingDirectory { get; set; }
        public string TargetPath { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_pathLink));
            File.WriteAllLines(_pathLink, new[]
            {
                "Description=" + Description,
                "WorkingDirectory=" + WorkingDirectory,
                "TargetPath=" + TargetPath,
                "IconLocation=" + IconLocation
            });
        }
    }
}

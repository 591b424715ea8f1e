using IWshRuntimeLibrary;
using Updater.Library;

namespace Updater
{
    internal class Program
    {
        static void Main(string[] args)
        {
            var result = AutoUpdaterMain.Update(typeof(Program), "Updater.Config.json").Result;
        }
    }
}

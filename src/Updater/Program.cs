/*
 * Runs the whole update sequence synchronously with the embedded configuration resource.
 */
using Updater.Library;

namespace Updater
{
    internal class Program
    {
        static void Main(string[] args)
        {
            AutoUpdaterMain.Update(typeof(Program), "Updater.Config.json").Wait();
        }
    }
}

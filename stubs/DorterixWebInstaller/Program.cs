// Stand-in for the product DorterixWebInstaller, which the updater installs and starts:
// it only says that it started, and from which folder.
using System;

namespace DorterixWebInstaller
{
    internal class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("DorterixWebInstaller started from " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}

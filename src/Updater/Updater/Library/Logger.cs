/*
 * Writes every log message as one line to the console.
 */
using System;

namespace Updater.Library
{
    internal class Logger
    {
        public static void Log(string message)
        {
            Console.WriteLine(message);
        }
    }
}

// Stand-in for SimHub's log: writes to the console.
using System;

namespace SimHub
{
    public static class Logging
    {
        /// <summary>
        /// Here this is a console writer, where SimHub gives a log4net logger.
        /// </summary>
        public static Log Current { get; } = new Log();

        public sealed class Log
        {
            public void Info(string message) => Console.WriteLine("INFO  " + message);
            public void Warn(string message) => Console.WriteLine("WARN  " + message);
            public void Error(string message, Exception exception) => Console.WriteLine("ERROR " + message + ": " + exception);
        }
    }
}

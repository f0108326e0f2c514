/*
 * Writes each log level to the console in the same way, with nothing in the output to tell debug,
 * error, info or warning apart.
 */
using System;

namespace FentaVex.Core.Services
{
    public class Logger : ILogger
    {
        public void d(string message)
        {
            Console.WriteLine(message);
        }

        public void e(string message)
        {
            Console.WriteLine(message);
        }

        public void i(string message)
        {
            Console.WriteLine(message);
        }

        public void w(string message)
        {
            Console.WriteLine(message);
        }
    }
}

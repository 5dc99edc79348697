// Stand-in for the host program's Log (common controls): each call writes one line with the
// time, level, module and message to standard error.
using System;

namespace Bravevia.Laser.CommonControls
{
    public static class Log
    {
        public static void Error(string message, string module = null)
        {
            Write("Error", message, module);
        }

        public static void Inner(string message, string module = null)
        {
            Write("Inner", message, module);
        }

        public static void Information(string message, string module = null)
        {
            Write("Information", message, module);
        }

        private static void Write(string level, string message, string module)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, level, module, message);
        }
    }
}

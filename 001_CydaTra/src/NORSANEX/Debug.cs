using System.Diagnostics;

namespace NORSANEX
{
    public static class Debug
    {
        /// <summary>
        /// Writes the message to the trace listeners (the debugger output by default).
        /// </summary>
        public static void Log(string message)
        {
            Trace.WriteLine(message);
        }
    }
}

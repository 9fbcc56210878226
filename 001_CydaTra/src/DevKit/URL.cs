using System.Diagnostics;

namespace DevKit
{
    public static class URL
    {
        /// <summary>
        /// Opens the address with the program the system has for it (the browser for web pages).
        /// </summary>
        public static void Open(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}

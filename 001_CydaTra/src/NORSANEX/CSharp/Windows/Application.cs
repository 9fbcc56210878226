using System.Reflection;

namespace NORSANEX.CSharp.Windows
{
    public static class Application
    {
        /// <summary>
        /// The version of the running program, e.g. "1.2.0.0".
        /// </summary>
        public static string ApplicationVersionString() => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
    }
}

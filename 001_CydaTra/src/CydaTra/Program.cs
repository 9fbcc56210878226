using System;

namespace CydaTra
{
    /// <summary>
    /// The program's start: creates the tray application and runs it.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }
    }
}

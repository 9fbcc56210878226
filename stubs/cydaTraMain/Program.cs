// Stand-in for the full main application: it prints the messages the tray program sends it and
// sends the tray program the messages typed on its console.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace CydaTraMain
{
    static class Program
    {
        static string Pipe(string channel) => "PrivaZa." + channel + "." + Process.GetCurrentProcess().SessionId;

        static void Main(string[] args)
        {
            foreach (var arg in args)
            {
                if (arg.StartsWith("--start-options:"))
                    Console.WriteLine("start options: " + Encoding.UTF8.GetString(Convert.FromBase64String(arg.Substring("--start-options:".Length))));
            }

            new Thread(Receive) { IsBackground = true }.Start();

            Console.WriteLine("Commands: popover | restart | exit | update <udid> | removed <uid> | tracking on|off | quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 2);
                var value = words.Length > 1 ? words[1] : "";
                switch (words[0])
                {
                    case "popover": Send("ShowPopover", "YES"); break;
                    case "restart": Send("Restart", "YES"); break;
                    case "exit": Send("Exit", "YES"); break;
                    case "update": Send("UpdateInfoForDeviceWithUDID", value); break;
                    case "removed": Send("DeviceRemoved", value); break;
                    case "tracking": WriteTrackingConsent(value == "on"); break;
                    case "quit": return;
                    default: Console.WriteLine("?"); break;
                }
            }
        }

        /// <summary>
        /// One message per connection: the MessageDictionary XML the tray program reads.
        /// </summary>
        static void Send(string key, string value)
        {
            var xml = new XElement("MessageDictionary",
                new XElement("item", new XAttribute("key", key), new XAttribute("type", "System.String"), value)).ToString();
            try
            {
                using (var pipe = new NamedPipeClientStream(".", Pipe("cydaTra.Mini"), PipeDirection.Out))
                {
                    pipe.Connect(1000);
                    var bytes = Encoding.UTF8.GetBytes(xml);
                    pipe.Write(bytes, 0, bytes.Length);
                }
                Console.WriteLine("sent " + key);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                Console.WriteLine("the tray program is not running");
            }
        }

        static void Receive()
        {
            while (true)
            {
                using (var server = new NamedPipeServerStream(Pipe("cydaTra"), PipeDirection.In))
                {
                    server.WaitForConnection();
                    using (var reader = new StreamReader(server, Encoding.UTF8))
                        Console.WriteLine("received: " + reader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Stores the analytics consent where the tray program reads it: the user.config of this
        /// application for the tray program's version.
        /// </summary>
        static void WriteTrackingConsent(bool allow)
        {
            var tray = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CydaTra.exe");
            var version = System.Reflection.AssemblyName.GetAssemblyName(tray).Version.ToString();
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrivaZa", "cydaTra.exe_Url_standin", version);
            Directory.CreateDirectory(folder);
            var config = new XElement("configuration",
                new XElement("userSettings",
                    new XElement("DevKit.Properties.Settings",
                        new XElement("setting", new XAttribute("name", "DevKitAllowTracking"), new XAttribute("serializeAs", "String"),
                            new XElement("value", allow ? "True" : "False")))));
            File.WriteAllText(Path.Combine(folder, "user.config"), config.ToString(), new UTF8Encoding(false));
            Console.WriteLine("tracking consent stored in " + folder);
        }
    }
}

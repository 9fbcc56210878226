using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CydaTra.Helpers
{
    /// <summary>
    /// Messages between this program and the full main application on the same machine. Each
    /// program has an inbox, a named pipe of the current Windows session; a message is one
    /// connection carrying a MessageDictionary as UTF-8 XML.
    /// </summary>
    public static class IPC
    {
        /// <summary>Process and executable name of the full main application.</summary>
        public const string MainApplicationName = "cydaTraMain";

        const string MiniSuffix = ".Mini";

        static string PipeName(string channel) =>
            "PrivaZa." + channel + "." + Process.GetCurrentProcess().SessionId;

        public static bool IscydaTraRunning()
        {
            var processes = Process.GetProcessesByName(MainApplicationName);
            var sessionId = Process.GetCurrentProcess().SessionId;
            foreach (var process in processes)
            {
                if (process.SessionId == sessionId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the full application found next to this program. The options, if any, are
        /// passed as --start-options: (Base64 of the UTF-8 XML of the dictionary).
        /// </summary>
        public static void StartCydaTra(bool minimized, Messenger.MessageDictionary options = null)
        {
            var folder = Path.GetDirectoryName(typeof(IPC).Assembly.Location);
            var startInfo = new ProcessStartInfo(Path.Combine(folder, MainApplicationName + ".exe"))
            {
                UseShellExecute = true,
                WindowStyle = minimized ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal
            };
            if (options != null && options.Count > 0)
                startInfo.Arguments = "--start-options:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(options.ToXml()));
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception e)
            {
                Trace.WriteLine("IPC: cannot start " + startInfo.FileName + ": " + e.Message);
            }
        }

        public static bool SendMessageTocydaTra(string key, object value, bool startIfNeeded = false) =>
            SendMessageTocydaTra(new Messenger.MessageDictionary { { key, value } }, startIfNeeded);

        /// <summary>
        /// Delivers the message to the running full application. When it is not running and
        /// startIfNeeded is set, it is started with the message as its start options.
        /// </summary>
        public static bool SendMessageTocydaTra(Messenger.MessageDictionary message, bool startIfNeeded = false)
        {
            if (Send("cydaTra", message))
                return true;
            if (startIfNeeded && !IscydaTraRunning())
                StartCydaTra(false, message);
            return false;
        }

        public static bool SendMessageTocydaTraMini(string key, object value, bool startIfNeeded = false)
        {
            var message = new Messenger.MessageDictionary { { key, value } };
            if (Send("cydaTra" + MiniSuffix, message))
                return true;
            if (startIfNeeded)
                Process.Start(typeof(IPC).Assembly.Location, "--start-options:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(message.ToXml())));
            return false;
        }

        static bool Send(string channel, Messenger.MessageDictionary message)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName(channel), PipeDirection.Out))
                {
                    pipe.Connect(500);
                    var bytes = Encoding.UTF8.GetBytes(message.ToXml());
                    pipe.Write(bytes, 0, bytes.Length);
                    pipe.Flush();
                    return true;
                }
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// The receiving end of a channel: messages sent to this program on it raise Received,
        /// on the thread (dispatcher) that first asked for the messenger.
        /// </summary>
        public class Messenger
        {
            public delegate void MessageDelegate(MessageDictionary info);

            public event MessageDelegate Received;

            static readonly Dictionary<string, Messenger> Messengers = new Dictionary<string, Messenger>();

            readonly string Pipe;
            readonly SynchronizationContext Context;

            /// <summary>
            /// The messenger for messages from the named program, or null when its inbox cannot
            /// be opened (another instance of this program already holds it).
            /// </summary>
            public static Messenger MessengerFor(string name)
            {
                lock (Messengers)
                {
                    if (Messengers.TryGetValue(name, out var messenger))
                        return messenger;
                    messenger = new Messenger(PipeName(name + MiniSuffix), SynchronizationContext.Current);
                    if (!messenger.Listen())
                        messenger = null;
                    Messengers[name] = messenger;
                    return messenger;
                }
            }

            Messenger(string pipe, SynchronizationContext context)
            {
                Pipe = pipe;
                Context = context;
            }

            NamedPipeServerStream NewServer() =>
                new NamedPipeServerStream(Pipe, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            bool Listen()
            {
                NamedPipeServerStream server;
                try
                {
                    server = NewServer();
                }
                catch (IOException)
                {
                    return false;
                }

                var thread = new Thread(() =>
                {
                    while (true)
                    {
                        try
                        {
                            server.WaitForConnection();
                            string xml;
                            using (var reader = new StreamReader(server, Encoding.UTF8))
                                xml = reader.ReadToEnd();
                            server.Dispose();
                            server = NewServer();
                            Deliver(MessageDictionary.FromXml(xml));
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("IPC: message dropped: " + e.Message);
                            try { server.Dispose(); server = NewServer(); } catch (IOException) { return; }
                        }
                    }
                })
                { IsBackground = true, Name = "IPC " + Pipe };
                thread.Start();
                return true;
            }

            void Deliver(MessageDictionary info)
            {
                if (Context != null)
                    Context.Post(_ => Received?.Invoke(info), null);
                else
                    Received?.Invoke(info);
            }

            /// <summary>
            /// String keys to string, integer, floating point or boolean values. Written by
            /// XmlSerializer as &lt;MessageDictionary&gt;&lt;item key=".." type=".."&gt;value&lt;/item&gt;...
            /// </summary>
            [XmlRoot("MessageDictionary")]
            public class MessageDictionary : Dictionary<string, object>, IXmlSerializable
            {
                public XmlSchema GetSchema() => null;

                public void ReadXml(XmlReader reader)
                {
                    var empty = reader.IsEmptyElement;
                    reader.ReadStartElement();
                    if (empty)
                        return;
                    while (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        var key = reader.GetAttribute("key");
                        // Only primitive values travel; any other type name is read as a string.
                        var type = Type.GetType(reader.GetAttribute("type") ?? "", false);
                        if (type == null || !type.IsPrimitive)
                            type = typeof(string);
                        var text = reader.ReadElementContentAsString();
                        this[key] = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                    }
                    reader.ReadEndElement();
                }

                public void WriteXml(XmlWriter writer)
                {
                    foreach (var pair in this)
                    {
                        writer.WriteStartElement("item");
                        writer.WriteAttributeString("key", pair.Key);
                        writer.WriteAttributeString("type", (pair.Value ?? "").GetType().FullName);
                        writer.WriteString(Convert.ToString(pair.Value ?? "", CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                }

                public string ToXml()
                {
                    using (var writer = new StringWriter())
                    {
                        new XmlSerializer(typeof(MessageDictionary)).Serialize(writer, this);
                        return writer.ToString();
                    }
                }

                public static MessageDictionary FromXml(string xml)
                {
                    using (var reader = new StringReader(xml))
                        return (MessageDictionary)new XmlSerializer(typeof(MessageDictionary)).Deserialize(reader);
                }
            }
        }
    }
}

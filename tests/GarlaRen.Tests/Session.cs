using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using GarlaRen;
using GarlaRen.PipeClient;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using OfficeStandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GarlaRen.Tests
{
    /// <summary>
    /// One Office stand-in with the add-in loaded as Office loads it, the agent's registry key present,
    /// and what the add-in sends to the pipes, read from its log.
    /// </summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// One appender serves all three host loggers, so every message sent lands in the same
        /// list.
        /// </summary>
        private readonly MemoryAppender log = new MemoryAppender();
        /// <summary>
        /// Each session gets its own folder, which Dispose deletes.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "garlaren-" + Guid.NewGuid().ToString("N"));
        private bool quit;

        public Session(string program)
        {
            // The default pipe is written before the add-in starts. Tests change or delete this
            // value between construction and start().
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Calrofen\DI", "DI41", AgentPipeClient.PIPE_NAME);
            Directory.CreateDirectory(folder);
            // The host is built here but started only by start(), so tests can hook its events
            // first.
            Host = new Host(program);
            // the add-in sends through the logger of its host; configuring log4net leaves those alone
            foreach (string name in loggers)
            {
                ((Logger)LogManager.GetLogger(name).Logger).AddAppender(log);
            }
        }

        private static readonly string[] loggers = { Loggers.LOGGER_WORDAPP, Loggers.LOGGER_EXCELAPP, Loggers.LOGGER_POWERPOINTAPP };

        public Host Host { get; private set; }

        public AbstractAppHandler Handler
        {
            get { return (AbstractAppHandler)field(Host.AddIn, "appHandler"); }
        }

        public AgentPipeServer Server
        {
            get { return (AgentPipeServer)field(Handler.AgentConnection, "pipeServer"); }
        }

        /// <summary>Loads the add-in as Office does.</summary>
        public Session start()
        {
            Host.start();
            return this;
        }

        public void stop()
        {
            // Set first, so Dispose does not quit the host a second time.
            quit = true;
            Host.quit();
        }

        public string file(string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            return path;
        }

        public string run(string action)
        {
            return Host.run(action);
        }

        /// <summary>The messages of that type sent so far, oldest first.</summary>
        public List<XElement> sent(string type)
        {
            // A log line reads "Sending on pipe P message *<m type="FILE_OPENED"/>". That yields
            // the pipe "P" and the XML after the marker.
            const string sending = "Sending on pipe ", marker = " message *";
            return log.GetEvents()
                .Select(e => e.RenderedMessage)
                .Where(m => m.StartsWith(sending) && m.Contains(marker))
                .Select(m =>
                {
                    XElement message = XElement.Parse(m.Substring(m.IndexOf(marker) + marker.Length));
                    // the pipe it went to
                    message.SetAttributeValue("pipe", m.Substring(sending.Length, m.IndexOf(marker) - sending.Length));
                    return message;
                })
                .Where(x => (string)x.Attribute("type") == type)
                .ToList();
        }

        /// <summary>Waits until count messages of that type were sent; returns them.</summary>
        public List<XElement> waitFor(string type, int count = 1)
        {
            // The count includes messages of this type sent before the call.
            Assert(() => sent(type).Count >= count, type + " x" + count);
            // This can return more than count messages.
            return sent(type);
        }

        /// <summary>Waits up to ten seconds for the condition.</summary>
        public static void Assert(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is checked every 50 ms; the wait fails once more than 10000 ms
                // have passed.
                if (watch.ElapsedMilliseconds > 10000)
                {
                    throw new Xunit.Sdk.XunitException("Timed out waiting for " + what);
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>Lets the window handlers poll twice.</summary>
        public static void settle()
        {
            Thread.Sleep(2500);
        }

        public static object field(object target, string name)
        {
            // A wrong name, or a field that is not private to an instance, makes GetField return
            // null, so this throws.
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public void Dispose()
        {
            if (!quit)
            {
                stop();
            }
            // the windows live on in this process: the next session must not find these
            foreach (OfficeDocument document in Host.Application.getDocuments())
            {
                Host.Application.close(document);
            }
            foreach (string name in loggers)
            {
                ((Logger)LogManager.GetLogger(name).Logger).RemoveAppender(log);
            }
            // a test may have changed or removed the agent's key
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Calrofen\DI", "DI41", AgentPipeClient.PIPE_NAME);
            // This runs after the documents whose files lie in this folder have been closed.
            Directory.Delete(folder, true);
        }
    }
}

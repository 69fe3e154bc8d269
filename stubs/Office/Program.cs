// Stand-in for the Office program that loads the add-in: it creates Word, Excel or PowerPoint, creates
// GarlaRen.Connect and calls what Office calls, opens the files given, then carries out typed actions.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Threading;
using Extensibility;
using GarlaRen;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    public class Host
    {
        private Array custom = new object[0];

        public Host(string program)
        {
            // loads stubs/win32's ole32 before the first COM object, so that Mono's own CoCreateInstance finds it
            Native.CoInitialize(IntPtr.Zero);
            switch (program)
            {
                case "word":
                    Application = new WordApplication();
                    RibbonID = "Microsoft.Word.Document";
                    break;
                case "excel":
                    Application = new ExcelApplication();
                    RibbonID = "Microsoft.Excel.Workbook";
                    break;
                case "powerpoint":
                    Application = new PowerPointApplication();
                    RibbonID = "Microsoft.PowerPoint.Presentation";
                    break;
                default:
                    throw new ArgumentException("Unknown program: " + program);
            }
            AddIn = new Connect();
        }

        public OfficeApplication Application { get; private set; }

        public Connect AddIn { get; private set; }

        private string RibbonID { get; set; }

        public void start()
        {
            ((IDTExtensibility2)AddIn).OnConnection(Application, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            ((IRibbonExtensibility)AddIn).GetCustomUI(RibbonID);
            ((IDTExtensibility2)AddIn).OnStartupComplete(ref custom);
        }

        public void quit()
        {
            ((IDTExtensibility2)AddIn).OnBeginShutdown(ref custom);
            // The Excel and PowerPoint handlers release the application, then Connect releases it again. Windows
            // ignores a final release of an object already released; Mono's FinalReleaseComObject loops until the
            // count is 0 again. While the add-in disconnects, the application gets its count back when it is 0.
            FieldInfo count = typeof(object).Assembly.GetType("Mono.Interop.ComInteropProxy")
                .GetField("ref_count", BindingFlags.Instance | BindingFlags.NonPublic);
            object proxy = RemotingServices.GetRealProxy(Application);
            using (ManualResetEvent disconnected = new ManualResetEvent(false))
            {
                Thread revive = new Thread(() =>
                {
                    while (!disconnected.WaitOne(1))
                    {
                        if ((int)count.GetValue(proxy) == 0)
                        {
                            count.SetValue(proxy, 1);
                        }
                    }
                });
                revive.Start();
                try
                {
                    ((IDTExtensibility2)AddIn).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
                }
                finally
                {
                    disconnected.Set();
                    revive.Join();
                }
            }
        }

        /// <summary>Carries out one typed action; returns what went wrong, or null.</summary>
        public string run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return null;
            }
            try
            {
                if (words[0] == "open" && words.Length == 2)
                {
                    Application.open(words[1]);
                    return null;
                }
                if (words[0] != "edit" && words[0] != "save" && words[0] != "close" && words[0] != "saveas"
                    || words.Length != (words[0] == "saveas" ? 3 : 2))
                {
                    return "Unknown action: " + line;
                }
                OfficeDocument document = Application.find(words[1]);
                if (document == null)
                {
                    return "Not open: " + words[1];
                }
                switch (words[0])
                {
                    case "edit":
                        Application.edit(document);
                        break;
                    case "save":
                        Application.save(document, null);
                        break;
                    case "saveas":
                        Application.save(document, words[2]);
                        break;
                    default:
                        Application.close(document);
                        break;
                }
                return null;
            }
            catch (Exception e) when (e is COMException || e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return e.Message;
            }
        }

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: OfficeStandIn word|excel|powerpoint [file ...]");
                return 2;
            }
            Host host = new Host(args[0]);
            host.start();
            for (int i = 1; i < args.Length; i++)
            {
                report(host.run("open " + args[i]));
            }
            Console.WriteLine("actions: open F, edit F, save F, saveas F G, close F, quit");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                report(host.run(line));
            }
            host.quit();
            // Office ends its process here, and with it any thread an add-in left running.
            Environment.Exit(0);
            return 0;
        }

        private static void report(string error)
        {
            if (error != null)
            {
                Console.WriteLine(error);
            }
        }
    }
}

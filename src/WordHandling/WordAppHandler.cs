/*
 * Tracks Word documents for the window-handler and agent machinery, in the same way the Excel
 * handler does. Each opened document is tied to a top-level Word window, found among all top-level
 * windows by class OpusApp and a caption starting with the document name, and to a _WwB child
 * window under it with the same caption prefix. The pair of handles selects or creates an
 * IWindowHandler, a WordDocument is added to it, and the agent is told the file opened. Saves are
 * reported the same way after the window search is repeated. start replays documentOpened for
 * documents under user control, stop halts every handler, and the server-side methods open or
 * close documents.
 */
using System;
using System.Text;
using System.Windows.Forms;
using GarlaRen.PipeClient;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;
using System.IO;
using System.Reflection;
using System.Drawing;
using GarlaRen.Properties;

namespace GarlaRen.WordHandling
{
    partial class WordAppHandler : AbstractAppHandler
    {
        /// <summary>
        /// Returned by isRunning; volatile makes each read see the latest write from any thread.
        /// </summary>
        private volatile bool running;

        public Word.Application wordApp
        {
            get;
            private set;
        }

        private volatile bool logFound = true;

        public WordAppHandler(Connect connect)
            : base(connect)
        {
            // The as-cast yields null when the host application is not Word; start then returns
            // before touching any document.
            wordApp = connect.ApplicationInstance as Word.Application;
        }

        /// <summary>
        /// Opens the document..
        /// </summary>
        /// <param name="Doc"></param>
        public void documentOpened(Word.Document Doc)
        {

            if (Doc == null)
            {
                logger.Error("Cannot open document, object NULL reference, aborting");
                return;
            }

            IntPtr windowHWND;
            IntPtr documentHWND;
            // Both handles stay IntPtr.Zero unless found; the two warnings below tell whether the
            // main window or the document window was missing.
            findDocumentWindows(Doc, out windowHWND, out documentHWND);

            if (windowHWND != IntPtr.Zero)
            {
                if (documentHWND != IntPtr.Zero)
                {
                    // The key is the document's own OpusApp window, so documents shown in
                    // different Word windows get different handlers.
                    IWindowHandler windowHandler = findWindowHandler(windowHWND);

                    if (windowHandler == null)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug("Creating new WindowHandler...");
                        }

                        windowHandler = new WordWindowHandler(this, new HwndWindowWrapper(windowHWND), true);

                        addWindowHandler(windowHandler);

                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug("WindowHandler created");
                        }
                    }
                    else
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug("WindowHandler found for windowId=" + windowHWND);    
                        }
                       
                        // A handler that already exists is paused while the document is added and
                        // resumed afterwards; a newly created handler is only resumed.
                        windowHandler.pause();
                    }

                    // Every document handled here starts as STATUS_SAVED and carries its _WwB
                    // window and the owning handler.
                    WordDocument document = new WordDocument(Doc, DocumentStatus.STATUS_SAVED,
                        new HwndWindowWrapper(documentHWND), windowHandler, logger);

                    windowHandler.addDocument(document);
            
                    windowHandler.resume();

                    

                    // The agent is notified only after the document is registered, so
                    // documentBeforeSave can later find it through findDocument.
                    agentConnection.sendFileOpened(document);


                    logger.Info(string.Format("Document {0} opened successfully", document.DocumentName));
                }
                else
                    logger.Warn(string.Format("Document not enumerated correctly. Window: {0}", windowHWND));
            }
            else
                logger.Warn("Window not enumerated correctly.");
        }


        /// <summary>
        /// Two-stage search: a top-level OpusApp window whose caption starts with the document
        /// name, then a _WwB descendant of it with the same prefix. The GCHandle carries the shared
        /// data to both callbacks and is freed in finally.
        /// </summary>
        private void findDocumentWindows(Word.Document Doc, out IntPtr windowHWND, out IntPtr documentHWND)
        {
            windowHWND = IntPtr.Zero;
            documentHWND = IntPtr.Zero;

            EnumChildWindowsData enumChildWindowsData = new EnumChildWindowsData();
            GCHandle gcHandle = GCHandle.Alloc(enumChildWindowsData);

            try
            {
                // For example, a document named "Report.docx" gives the prefix "Report".
                enumChildWindowsData.Name = Path.GetFileNameWithoutExtension(Doc.Name);

                if (logger.IsDebugEnabled)
                {
                    logger.Debug(string.Format("Finding the main window for document {0}...", Doc.FullName));
                }

                // A zero parent makes EnumChildWindows walk all top-level windows, so the first
                // OpusApp window with a matching caption is taken, whichever process owns it.
                Win32API.EnumChildWindows(IntPtr.Zero, EnumChildWindowsCallback_MainWindow, GCHandle.ToIntPtr(gcHandle));

                if (enumChildWindowsData.Handle != IntPtr.Zero)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(string.Format("Main window for document {0} found, hwnd={1}", Doc.FullName, enumChildWindowsData.Handle));
                    }

                    windowHWND = enumChildWindowsData.Handle;

                    // Handle is reset so that only the _WwB pass can set it again.
                    enumChildWindowsData.Handle = IntPtr.Zero;

                    // find child document into main window
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(string.Format("Finding child document window for document {0}...", Doc.FullName)); 
                    }
                    
                    Win32API.EnumChildWindows(windowHWND, EnumChildWindowsCallback_DocumentWindow, GCHandle.ToIntPtr(gcHandle));
                    if (enumChildWindowsData.Handle != IntPtr.Zero)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug(string.Format("Child document window for document {0} found, hwnd={1}",
                            Doc.FullName, enumChildWindowsData.Handle));
                        }
                        documentHWND = enumChildWindowsData.Handle;
                    }
                    else
                    {
                        logger.Warn(string.Format("Child document window for document {0} not found",
                            Doc.FullName));
                    }
                }
                else
                {
                    logger.Warn(string.Format("Main window for document {0} not found",
                            Doc.FullName));
                }
            }
            finally
            {
                gcHandle.Free();
            }
        }

        /// <summary>
        /// Returns false to stop the walk at the first OpusApp window whose caption starts with
        /// data.Name. A failed GetClassName, or a zero result from GetWindowText (which includes an
        /// empty caption), is logged with the last Win32 error, and the walk continues.
        /// </summary>
        private bool EnumChildWindowsCallback_MainWindow(IntPtr hwnd, IntPtr lParam)
        {
            StringBuilder buffer = new StringBuilder(1000);
            if (Win32API.GetClassName(hwnd, buffer, buffer.Capacity) > 0)
            {
                if ("OpusApp".Equals(buffer.ToString()))
                {
                    GCHandle gcHandle;

                    gcHandle = GCHandle.FromIntPtr(lParam);
                    EnumChildWindowsData data = gcHandle.Target as EnumChildWindowsData;

                    buffer = new StringBuilder(1000);
                    if (Win32API.GetWindowText(hwnd, buffer, buffer.Capacity) > 0)
                    {
                        if (buffer.ToString().StartsWith(data.Name))
                        {
                            data.Handle = hwnd;
                            return false;
                        }
                    }
                    else
                    {
                        logger.Error("WINAPI error while calling GetWindowText, last error=" + Marshal.GetLastWin32Error());
                    }

                }
            }
            else
            {
                logger.Error("WINAPI error while calling GetClassName, last error=" + Marshal.GetLastWin32Error());
            }
            return true;

        }

        /// <summary>
        /// Accepts the first _WwB window under the main window whose caption starts with data.Name;
        /// any other window continues the walk.
        /// </summary>
        private bool EnumChildWindowsCallback_DocumentWindow(IntPtr hwnd, IntPtr lParam)
        {
            StringBuilder buffer = new StringBuilder(1000);
            if (Win32API.GetClassName(hwnd, buffer, buffer.Capacity) > 0)
            {
                if ("_WwB".Equals(buffer.ToString()))
                {
                    GCHandle gcHandle;

                    gcHandle = GCHandle.FromIntPtr(lParam);
                    EnumChildWindowsData data = gcHandle.Target as EnumChildWindowsData;



                    buffer.Clear();
                    if (Win32API.GetWindowText(hwnd, buffer, buffer.Capacity) > 0)
                    {
                        if (buffer.ToString().StartsWith(data.Name))
                        {
                            data.Handle = hwnd;

                            return false;
                        }
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Empty handler: Cancel is left unchanged, so the close proceeds and nothing is reported.
        /// </summary>
        public void documentBeforeClose(Word.Document Doc, ref Boolean Cancel)
        {
        }

        /// <summary>
        /// Repeats the window search on every save. A message is sent only when both handles are
        /// found, a handler exists for the main window, and it knows the _WwB window. SaveAsUI and
        /// Cancel are left unchanged.
        /// </summary>
        public void documentBeforeSave(Word.Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            IntPtr windowHWND, documentHWND;
            findDocumentWindows(Doc, out windowHWND, out documentHWND);

            if (windowHWND != IntPtr.Zero && documentHWND != IntPtr.Zero)
            {

                IWindowHandler windowHandler = findWindowHandler(windowHWND);

                if (windowHandler != null)
                {
                    IOfficeDocument calrofenDocument = windowHandler.findDocument(documentHWND);

                    if (calrofenDocument != null)
                    {
                        agentConnection.sendFileSaved(calrofenDocument, windowHWND);  
                    }
                }
            }
        }

        /// <summary>
        /// Empty; calling it has no effect.
        /// </summary>
        public void documentChanged()
        {
        }


        public override void start()
        {
            // base.start runs on every call, before the running check; running is then set to true
            // even if wordApp is null.
            base.start();

            if (running)
                return;

            running = true;

            if (wordApp == null)
                return;

           

            // Existing handlers are resumed first. Then only documents with UserControl true are
            // passed to documentOpened.
            foreach (var windowHandler in getWindowHandlers())
            {
                windowHandler.resume();
            }

            foreach (Word.Document Doc in wordApp.Documents)
            {
                if (Doc.UserControl)
                    documentOpened(Doc);
            }
        }

        public override void stop()
        {
            logger.Info("Stopping wordAppHandler...");

            // Cleared before the handlers are stopped; base.stop runs last.
            running = false;

          



            foreach (var windowHandler in getWindowHandlers())
            {
                windowHandler.stop();
            }

            base.stop();
        }


        protected override bool isRunning()
        {
            return running;
        }


        protected override int getOpenedDocumentCount()
        {
            // Counts entries in Word's Windows collection, so a document shown in two windows
            // counts twice.
            return wordApp.Windows.Count;
        }

        protected override Bitmap getDocumentImage()
        {
            return Resources.WordDocumentIcon;
        }

        protected override int getActiveDocumentIndex()
        {
            // Word's window Index starts at 1; subtracting 1 gives a zero-based index, so the
            // first window gives 0.
            return wordApp.ActiveWindow.Index - 1;
        }


        /// <summary>
        /// Linear search comparing handles as 32-bit integers; returns the first match, or null.
        /// </summary>
        public override IWindowHandler findWindowHandler(IntPtr hwnd)
        {
            foreach (var windowHandler in getWindowHandlers())
            {
                if( windowHandler.Window.Handle.ToInt32().Equals(hwnd.ToInt32()))
                    return windowHandler;
            }
            return null;
        }

        /// <summary>
        /// Matches a _WwB window whose caption starts with data.Name and whose handle equals
        /// data.Handle, storing it in HandleOut and stopping the walk.
        /// </summary>
        private bool EnumChildWindowsCallback_findWordDocument(IntPtr hwnd, IntPtr lParam)
        {
            StringBuilder buffer = new StringBuilder(1000);
            if (Win32API.GetClassName(hwnd, buffer, buffer.Capacity) > 0)
            {
                if ("_WwB".Equals(buffer.ToString()))
                {
                    GCHandle gcHandle;

                    gcHandle = GCHandle.FromIntPtr(lParam);
                    EnumChildWindowsSearchData data = gcHandle.Target as EnumChildWindowsSearchData;

                    buffer.Clear();
                    if (Win32API.GetWindowText(hwnd, buffer, buffer.Capacity) > 0)
                    {
                        if (buffer.ToString().StartsWith(data.Name) && hwnd == data.Handle)
                        {
                            data.HandleOut = hwnd;
                            return false;
                        }
                    }
                }
            }
            return true;
        }


        public override void ActivateDocument(int index)
        {
        }



        /// <summary>
        /// Closes the document returned by findWordDocument without saving; when that returns null,
        /// nothing happens.
        /// </summary>
        public override void CloseDocument(IntPtr windowId, IntPtr documentId)
        {
            Word._Document doc = findWordDocument(windowId, documentId);
            if (doc != null)
            {
                doc.Close(Word.WdSaveOptions.wdDoNotSaveChanges, Missing.Value, Missing.Value);
            }
        }
        
        /// <summary>
        /// Opens a document by path, leaving every optional argument at Word's default via
        /// Missing.Value; the returned document is not kept.
        /// </summary>
        public override void OpenDocument(string filePathName)
        {
            Word.Documents docs = wordApp.Documents;

            docs.Open(filePathName, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
            Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
 
        }


        public override OfficeApplicationType getApplicationType()
        {
            return OfficeApplicationType.WINWORD;
        }

        /// <summary>
        /// Name is the input caption prefix; Handle receives the result of each pass and is reset
        /// between passes.
        /// </summary>
        private class EnumChildWindowsData
        {
            public IntPtr Handle { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Name and Handle are inputs (the caption prefix and the wanted _WwB handle); HandleOut
        /// receives the match.
        /// </summary>
        private class EnumChildWindowsSearchData
        {
            public IntPtr Handle { get; set; }
            public IntPtr HandleOut { get; set; }
            public string Name { get; set; }
        }
    }
}

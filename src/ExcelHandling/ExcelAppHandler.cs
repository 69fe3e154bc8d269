/*
 * Connects Excel workbooks to the window-handler and agent machinery. When a workbook opens, the
 * main Excel window handle is mapped to a registered IWindowHandler, which is created the first
 * time that handle is seen. The workbook's own child window is then found by walking native window
 * classes, and an ExcelDocument wrapping both is added to the handler and reported to the agent.
 * findDocumentWindows and findExcelWorkbook both hand a small data object to EnumChildWindows
 * through a GCHandle: first they find the XLDESK child, then an EXCEL7 window beneath it whose
 * caption begins with the workbook name. start replays documentOpened for workbooks already open,
 * stop halts every handler and releases the Excel COM object, and the server-side methods open or
 * close workbooks by path or by native handles.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GarlaRen.PipeClient;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;
using System.Reflection;
using System.Drawing;
using GarlaRen.Properties;

namespace GarlaRen.ExcelHandling
{
    /// <summary>
    /// Excel variant of AbstractAppHandler; ExcelApplication can be null when
    /// connect.ApplicationInstance is not an Excel.Application, and then start returns without
    /// doing anything.
    /// </summary>
    class ExcelAppHandler : AbstractAppHandler
    {
        /// <summary>
        /// Set to true only at the end of a successful start and cleared first in stop; isRunning
        /// returns it, and volatile makes each read see the latest write from any thread.
        /// </summary>
        private volatile bool running;
        /// <summary>
        /// Controls the debug messages in findExcelWorkbook. A successful lookup clears it and any
        /// miss sets it back. For example, three successful lookups in a row log only for the first
        /// one, and after one miss the next lookup logs again.
        /// </summary>
        private volatile bool logFound = true;

        public ExcelAppHandler(Connect connect)
            : base(connect)
        {
            // The as-cast yields null instead of throwing when the host application is of another
            // type.
            ExcelApplication = connect.ApplicationInstance as Excel.Application;
        }

        public Excel.Application ExcelApplication
        {
            get;
            private set;
        }

        public void documentOpened(Excel.Workbook Wb)
        {
            // Skipped entirely when UserControl is false, before Wb is even checked for null.
            if (!ExcelApplication.UserControl)
            {
                logger.Warn(string.Format("documentOpened: ExcelApplication.UserControl false, exiting..."));
                return;
            }

            if (Wb == null)
            {
                logger.Error("Cannot open workbook, object NULL reference, aborting");
                return;
            }

            // The handler key is the main Excel window from Wb.Application.Hwnd, so every workbook
            // of one Excel instance shares the same IWindowHandler.
            IntPtr windowHWND = new IntPtr(Wb.Application.Hwnd);

            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Format("Main window for excel workbook '{0}' found, hwnd={1}",
                    Wb.FullName, windowHWND.ToString()));
            }

            IWindowHandler windowHandler = findWindowHandler(windowHWND);

            IntPtr documentHWND;

            try
            {
                if (windowHandler == null)
                {
                    logger.Info(string.Format("Window handler for hwnd={0} not found...",
                        windowHWND.ToString()));

                    // The new handler is registered before the document window is searched, so it
                    // stays registered even when no document window is found below.
                    windowHandler = new ExcelWindowHandler(this, new HwndWindowWrapper(windowHWND), true);

                    addWindowHandler(windowHandler);

                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(string.Format("WindowHandler created for window hwnd={0}",
                            windowHWND.ToString()));
                    }
                }
                else
                {
                    logger.Info(string.Format("Window handler for hwnd={0} found, attaching workbook '{1}' to it...",
                        windowHWND.ToString(), Wb.FullName));
                }

                // documentHWND stays IntPtr.Zero when either search stage fails; in that case no
                // document is added and nothing is sent, apart from the warnings logged by
                // findDocumentWindows.
                findDocumentWindows(Wb, windowHWND, out documentHWND);

                if (documentHWND != IntPtr.Zero)
                {
                    // Each workbook handled here is recorded as STATUS_SAVED; the document pairs
                    // the workbook with its EXCEL7 window and the owning handler.
                    ExcelDocument document = new ExcelDocument(Wb, DocumentStatus.STATUS_SAVED,
                    new HwndWindowWrapper(documentHWND), windowHandler, logger);

                    windowHandler.addDocument(document);

                    // resume runs after addDocument, so the handler continues with the new
                    // document already added.
                    windowHandler.resume();

                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(string.Format("Document created id={0}, sending message to agent.",
                            documentHWND.ToString()));
                    }

                    // The agent is notified only after registration, which lets a later
                    // documentBeforeSave find this document through findDocument.
                    agentConnection.sendFileOpened(document);

                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(string.Format("Workbook '{0}' opened successfully", document.DocumentName));
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from COM or handler calls is logged and swallowed; a handler
                // registered before the failure stays registered.
                logger.Error("Error opening Excel workbook", e);
                return;
            }
        }

        /// <summary>
        /// Two-stage search for a workbook's native window, with the result in documentHWND
        /// (IntPtr.Zero if not found). The GCHandle gives both callbacks a stable IntPtr to the
        /// same data object, and the finally block frees it even if enumeration throws.
        /// </summary>
        private void findDocumentWindows(Excel.Workbook Wb, IntPtr windowHWND, out IntPtr documentHWND)
        {
            documentHWND = IntPtr.Zero;
            EnumChildWindowsData enumChildWindowsData = new EnumChildWindowsData();
            GCHandle gcHandle = GCHandle.Alloc(enumChildWindowsData);
            try
            {
                // The callbacks compare captions against this prefix; for example, a workbook
                // named "Budget.xlsx" gives the prefix "Budget".
                enumChildWindowsData.Name = Path.GetFileNameWithoutExtension(Wb.Name);
                // EnumChildWindows visits every descendant of the main window; the callback stops
                // the walk at the first window of class XLDESK.
                Win32API.EnumChildWindows(windowHWND, EnumChildWindowsCallback_ImmediateWindow, GCHandle.ToIntPtr(gcHandle));

                if (enumChildWindowsData.Handle != IntPtr.Zero)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug(string.Format("Immediate window for workbook '{0}' found, hwnd={1}",
                        Wb.FullName, enumChildWindowsData.Handle));
                    }

                    IntPtr immediateWindowHWND = enumChildWindowsData.Handle;
                    // Handle is reset before the second pass, so a nonzero value afterwards can
                    // only come from the EXCEL7 callback.
                    enumChildWindowsData.Handle = IntPtr.Zero;

                    // The second walk is limited to descendants of the XLDESK window found above.
                    Win32API.EnumChildWindows(immediateWindowHWND, EnumChildWindowsCallback_DocumentWindow, GCHandle.ToIntPtr(gcHandle));
                    if (enumChildWindowsData.Handle != IntPtr.Zero)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug(string.Format("Child document window for workbook '{0}' found, hwnd={1}",
                            Wb.FullName, enumChildWindowsData.Handle));
                        }
                        documentHWND = enumChildWindowsData.Handle;
                    }
                    else
                    {
                        logger.Warn(string.Format("Child document window for workbook '{0}' not found",
                            Wb.FullName));
                    }
                }
                else
                {
                    logger.Warn(string.Format("Immediate window for workbook '{0}' not found",
                            Wb.FullName));
                }
            }
            finally
            {
                gcHandle.Free();
            }
        }

        /// <summary>
        /// Returning false stops EnumChildWindows once an XLDESK window is stored in the shared
        /// data; true continues with the next window.
        /// </summary>
        private bool EnumChildWindowsCallback_ImmediateWindow(IntPtr hwnd, IntPtr lParam)
        {
            StringBuilder buffer = new StringBuilder(1000);
            if (Win32API.GetClassName(hwnd, buffer, buffer.Capacity) > 0)
            {
                if ("XLDESK".Equals(buffer.ToString()))
                {
                    GCHandle gcHandle;

                    gcHandle = GCHandle.FromIntPtr(lParam);
                    EnumChildWindowsData data = gcHandle.Target as EnumChildWindowsData;

                    data.Handle = hwnd;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts the first EXCEL7 window whose caption starts with data.Name, in enumeration
        /// order. A window with an empty caption or another class is skipped, and the walk
        /// continues.
        /// </summary>
        private bool EnumChildWindowsCallback_DocumentWindow(IntPtr hwnd, IntPtr lParam)
        {
            StringBuilder buffer = new StringBuilder(1000);
            if (Win32API.GetClassName(hwnd, buffer, buffer.Capacity) > 0)
            {
                if ("EXCEL7".Equals(buffer.ToString()))
                {
                    GCHandle gcHandle;

                    gcHandle = GCHandle.FromIntPtr(lParam);
                    EnumChildWindowsData data = gcHandle.Target as EnumChildWindowsData;

                    // The buffer is cleared so it can be reused for the caption, keeping its
                    // capacity of 1000.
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
        /// Empty handler: Cancel is left unchanged, so the close goes ahead and nothing is
        /// reported.
        /// </summary>
        public void documentBeforeClose(Excel.Workbook Wb, ref Boolean Cancel)
        {
        }

        /// <summary>
        /// Repeats the native window search on every save instead of using a stored handle.
        /// SaveAsUI and Cancel are not touched, so the save always proceeds.
        /// </summary>
        public void documentBeforeSave(Excel.Workbook Wb, bool SaveAsUI, ref bool Cancel)
        {
            IntPtr windowHWND = new IntPtr(Wb.Application.Hwnd);
            IntPtr documentHWND;

            findDocumentWindows(Wb, windowHWND, out documentHWND);

            if (windowHWND != IntPtr.Zero && documentHWND != IntPtr.Zero)
            {
                IWindowHandler windowHandler = findWindowHandler(windowHWND);

                if (windowHandler != null)
                {
                    // The lookup uses the EXCEL7 window handle; if documentOpened never registered
                    // a document for it, no save message is sent.
                    IOfficeDocument calrofenDocument = windowHandler.findDocument(documentHWND);

                    if (calrofenDocument != null)
                    {
                        agentConnection.sendFileSaved(calrofenDocument, windowHWND);     
             
                    }
                }
            }
        }


        #region AbstractAppHandler abstract methods

        protected override bool isRunning()
        {
            return running;
        }

        public override void start()
        {
            // A second call while running returns at once, so handlers are not resumed twice and
            // workbooks are not reported again.
            if (running)
                return;

            if (ExcelApplication == null)
                return;


            // Same UserControl gate as documentOpened; when it is false, running stays false.
            if (!ExcelApplication.UserControl)
            {
                logger.Warn(string.Format("start: ExcelApplication.UserControl false, exiting..."));
                return;
            }

            logger.Info(string.Format("ExcelApplication.Creator: {0}", ExcelApplication.Creator));

            // base.start runs before running is set, so isRunning still returns false while it
            // executes.
            base.start();

            running = true;

           



            // Handlers that already exist are resumed first. Then each workbook that was open
            // before start is passed to documentOpened, which reuses the handler matching the
            // Excel window.
            foreach (var windowHandler in getWindowHandlers())
            {
                windowHandler.resume();
            }

            foreach (Excel.Workbook Wb in ExcelApplication.Workbooks)
            {
                documentOpened(Wb);
            }

        }


        public override void stop()
        {
            // Cleared first, so isRunning returns false while the handlers are being stopped.
            running = false;

            foreach (var windowHandler in getWindowHandlers())
            {
                windowHandler.stop();
            }

            if (ExcelApplication != null)
            {
                // FinalReleaseComObject drops the wrapper's reference count to zero however many
                // references were taken. Afterwards ExcelApplication is null, so a later start
                // returns early.
                Marshal.FinalReleaseComObject(ExcelApplication);
                ExcelApplication = null;
                // force final cleanup!
                GC.WaitForPendingFinalizers();
            }

            // base.stop runs last, after every handler has stopped and the COM object has been
            // released.
            base.stop();
        }


        /// <summary>
        /// Always reports zero.
        /// </summary>
        protected override int getOpenedDocumentCount()
        {
            return 0;
        }

        protected override Bitmap getDocumentImage()
        {
            // Returns the embedded Excel icon from the resources.
            return Resources.ExcelDocumentIcon;
        }

        protected override int getActiveDocumentIndex()
        {
            // Always reports index zero.
            return 0;
        }

        /// <summary>
        /// No-op for Excel.
        /// </summary>
        public override void ActivateDocument(int index)
        {

        }

        public override OfficeApplicationType getApplicationType()
        {
            return OfficeApplicationType.EXCEL;
        }

        
        #endregion


        /// <summary>
        /// Linear search that compares handles as 32-bit integers; returns the first matching
        /// handler, or null if none matches.
        /// </summary>
        public override IWindowHandler findWindowHandler(IntPtr hwnd)
        {
            foreach (var windowHandler in getWindowHandlers())
            {
                if (windowHandler.Window.Handle.ToInt32().Equals(hwnd.ToInt32()))
                    return windowHandler;
            }
            return null;
        }

        #region methods used by the server only.
        /// <summary>
        /// Closes the matching workbook without saving, then releases its wrapper, which
        /// findExcelWorkbook hands over unreleased. If nothing matches, nothing happens.
        /// </summary>
        public override void CloseDocument(IntPtr windowId, IntPtr documentId)
        {
            Excel.Workbook wb = findExcelWorkbook(windowId, documentId);
            if (wb != null)
            {
                ((Excel._Workbook)wb).Close(Word.WdSaveOptions.wdDoNotSaveChanges, Missing.Value, Missing.Value);
                Marshal.ReleaseComObject(wb);
            }
        }

        /// <summary>
        /// Resolves a pair of native handles back to a live Workbook. The window handle must belong
        /// to a registered handler. Then, for each open workbook, it checks whether an EXCEL7
        /// window under XLDESK both has a caption starting with that workbook's name and has
        /// exactly the handle documentHWND. The caller owns the returned workbook and must release
        /// it.
        /// </summary>
        public Excel.Workbook findExcelWorkbook(IntPtr windowHWND, IntPtr documentHWND)
        {
            if (logger.IsDebugEnabled && logFound)
            {
                logger.Debug(string.Format("Finding native document for windowId:{0} and documentId:{1}...",
                    windowHWND.ToString(), documentHWND.ToString()));
            }

            IWindowHandler windowHandler = findWindowHandler(windowHWND);

            if (windowHandler != null)
            {
                Excel.Workbooks workbooks = ExcelApplication.Workbooks;

                try
                {
                    foreach (Excel.Workbook wb in workbooks)
                    {
                        // Each workbook gets its own data object and GCHandle; the inner finally
                        // frees the handle before the workbook is released or returned.
                        EnumChildWindowsSearchData enumChildWindowsData = new EnumChildWindowsSearchData();
                        enumChildWindowsData.Name = Path.GetFileNameWithoutExtension(wb.Name);

                        GCHandle gcHandle = GCHandle.Alloc(enumChildWindowsData);

                        try
                        {
                            Win32API.EnumChildWindows(windowHWND, EnumChildWindowsCallback_findImmediateWindow, GCHandle.ToIntPtr(gcHandle));

                            if (enumChildWindowsData.HandleOut != IntPtr.Zero)
                            {
                                IntPtr immediateWindowHWND = enumChildWindowsData.HandleOut;
                                // From here Handle acts as an input filter carrying the wanted
                                // document handle; HandleOut is cleared so that only the second
                                // pass can set it.
                                enumChildWindowsData.Handle = documentHWND;
                                enumChildWindowsData.HandleOut = IntPtr.Zero;

                                Win32API.EnumChildWindows(immediateWindowHWND, EnumChildWindowsCallback_findWorkbookWindow, GCHandle.ToIntPtr(gcHandle));
                                if (enumChildWindowsData.HandleOut != IntPtr.Zero)
                                {
                                    if (logger.IsDebugEnabled && logFound)
                                    {
                                        // Clears logFound so that further successful lookups stay
                                        // silent until a miss, as traced at the field.
                                        logFound = false;
                                        logger.Debug(string.Format("Native workbook for windowId:{0} and documentId:{1} found",
                                        windowHWND.ToString(), documentHWND.ToString()));
                                    }

                                    // Returning here skips the ReleaseComObject below, so
                                    // ownership of wb passes to the caller; the outer finally
                                    // still releases the Workbooks collection.
                                    return wb;
                                }
                            }
                        }
                        finally
                        {
                            gcHandle.Free();
                        }

                        // Each workbook that does not match is released before the loop moves on.
                        Marshal.ReleaseComObject(wb);
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(workbooks);
                }
            }

            // Reached on every miss, including when no handler matches windowHWND; it re-enables
            // the debug messages.
            logFound = true;
            return null;
        }

        /// <summary>
        /// Same XLDESK test as EnumChildWindowsCallback_ImmediateWindow, but it writes HandleOut of
        /// the search data.
        /// </summary>
        private bool EnumChildWindowsCallback_findImmediateWindow(IntPtr hwnd, IntPtr lParam)
        {
            StringBuilder buffer = new StringBuilder(1000);
            if (Win32API.GetClassName(hwnd, buffer, buffer.Capacity) > 0)
            {
                if ("XLDESK".Equals(buffer.ToString()))
                {
                    GCHandle gcHandle;

                    gcHandle = GCHandle.FromIntPtr(lParam);
                    EnumChildWindowsSearchData data = gcHandle.Target as EnumChildWindowsSearchData;

                    data.HandleOut = hwnd;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A window matches only when its class is EXCEL7, its caption starts with data.Name, and
        /// its handle equals data.Handle; the match is stored in HandleOut.
        /// </summary>
        private bool EnumChildWindowsCallback_findWorkbookWindow(IntPtr hwnd, IntPtr lParam)
        {
            StringBuilder buffer = new StringBuilder(1000);
            if (Win32API.GetClassName(hwnd, buffer, buffer.Capacity) > 0)
            {
                if ("EXCEL7".Equals(buffer.ToString()))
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


        /// <summary>
        /// Name is the input caption prefix; Handle is both the output of each pass and the value
        /// reset between passes.
        /// </summary>
        private class EnumChildWindowsData
        {
            public IntPtr Handle { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Name and Handle are inputs (the caption prefix and the wanted document handle), and
        /// HandleOut receives the result of each pass.
        /// </summary>
        private class EnumChildWindowsSearchData
        {
            public IntPtr Handle { get; set; }
            public IntPtr HandleOut { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Opens a workbook by path with every optional argument left at Excel's default via
        /// Missing.Value. The returned workbook is not kept, and the Workbooks collection is
        /// released in finally even if Open throws.
        /// </summary>
        public override void OpenDocument(string filePathName)
        {
            Excel.Workbooks workbooks = ExcelApplication.Workbooks;
            try
            {
                workbooks.Open(filePathName, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            }
            finally
            {
                Marshal.ReleaseComObject(workbooks);
            }
        }
        #endregion

    }
}

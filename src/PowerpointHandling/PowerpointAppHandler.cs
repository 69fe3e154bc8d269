/*
 * Tracks PowerPoint presentations on behalf of the agent. Each presentation is mapped to the main
 * application window and to the MDI document window that hosts it, with one window handler per
 * main window; opens, saves and closes are reported through the agent pipe connection. Each event
 * method first resolves both window handles with findDocumentWindows, which walks native child
 * windows through EnumChildWindows, then looks up the window handler and its document. start
 * replays every presentation that is already open through documentOpened, and stop halts the
 * handlers and releases the application COM object. Agent requests to open or close documents go
 * back through the PowerPoint object model.
 */
using System;
using System.Text;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

using GarlaRen.PipeClient;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GarlaRen.PowerpointHandling
{
    public class PowerpointAppHandler : AbstractAppHandler
    {
        /// <summary>
        /// The host application taken from Connect. The as-cast leaves it null when the host is not
        /// PowerPoint, and stop sets it to null.
        /// </summary>
        public Application pptApp { get; private set; }
        /// <summary>
        /// Set by start and cleared by stop; volatile so that a change made on one thread is seen
        /// by readers on another.
        /// </summary>
        private volatile Boolean running = false;
        /// <summary>
        /// Throttles debug logging in findPresentation. It is cleared after the first logged hit
        /// and reset only when a lookup ends without a match, so a run of successful lookups logs
        /// once.
        /// </summary>
        private volatile Boolean logFound = true;
        public PowerpointAppHandler(Connect connect) : base(connect)
        {
            this.pptApp = connect.ApplicationInstance as Application;
        }

        /// <summary>
        /// Reports a save to the agent only when both window handles resolve and a handler and
        /// document are already registered; otherwise the save goes unreported. Cancel is never
        /// changed, so the save always proceeds.
        /// </summary>
        public void documentBeforeSave(Presentation ppt, ref bool Cancel)
        {

            IntPtr windowHWND = new IntPtr(ppt.Application.HWND);
            IntPtr documentHWND;

            this.findDocumentWindows(ppt, windowHWND, out documentHWND);

            if (windowHWND != IntPtr.Zero && documentHWND != IntPtr.Zero)
            {
                IWindowHandler winHandler = this.findWindowHandler(windowHWND);
                if (winHandler != null)
                {
                    var doc = winHandler.findDocument(documentHWND);
                    if (doc != null)
                    {
                        this.agentConnection.sendFileSaved(doc, windowHWND);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same lookup as documentBeforeSave but sends a closed notification; the
        /// document is not removed from its window handler here.
        /// </summary>
        public void documentCloseFinal(Presentation ppt)
        {
            IntPtr windowHWND = new IntPtr(ppt.Application.HWND);
            IntPtr documentHWND;

            this.findDocumentWindows(ppt, windowHWND, out documentHWND);

            if (windowHWND != IntPtr.Zero && documentHWND != IntPtr.Zero)
            {
                IWindowHandler winHandler = this.findWindowHandler(windowHWND);
                if (winHandler != null)
                {
                    var doc = winHandler.findDocument(documentHWND);
                    if (doc != null)
                    {
                        this.agentConnection.sendFileClosed(doc, windowHWND);
                    }
                }
            }
        }

        public void documentOpened(Presentation ppt)
        {
            if (ppt == null)
            {
                logger.Error("Cannot open presentation, object NULL reference, aborting");
                return;
            }
            // Application.HWND is the PowerPoint main window, which is the same for every
            // presentation, so all presentations are keyed on one window handler.
            IntPtr windowHWND = new IntPtr(ppt.Application.HWND);
            if (logger.IsDebugEnabled) logger.Debug(string.Format("Main window for powerpoint presentation '{0}' found, hwnd={1}", ppt.FullName, windowHWND.ToString()));
            
            IntPtr documentHWND;
            this.findDocumentWindows(ppt, windowHWND, out documentHWND);

            //search window handler
            IWindowHandler winHandler = this.findWindowHandler(windowHWND);
            try
            {
                if (winHandler == null)
                {
                    if (logger.IsDebugEnabled) logger.Debug(string.Format("Window handler for hwnd={0} not found...creating new one...", windowHWND.ToString()));
                    winHandler = new PowerpointWindowHandler(this, new HwndWindowWrapper(windowHWND), true);
                    this.addWindowHandler(winHandler);
                }
                else
                {
                    logger.Warn(string.Format("Window handler for hwnd={0} found, illegall state", windowHWND.ToString()));
                }


                // Without a document window there is no handle to key the document on, so the
                // presentation is neither registered nor reported. A window handler created just
                // above still stays in the set.
                if (documentHWND != IntPtr.Zero)
                {
                    // Registered as STATUS_SAVED, and this includes presentations replayed by
                    // start.
                    PowerpointDocument doc = new PowerpointDocument(ppt, DocumentStatus.STATUS_SAVED, new HwndWindowWrapper(documentHWND), winHandler, this.logger);

                    winHandler.addDocument(doc);
                    winHandler.resume();

                    if (logger.IsDebugEnabled) logger.Debug("WindowHandler created, sending message to agent.");

                    this.agentConnection.sendFileOpened(doc);
                    
                    if (logger.IsDebugEnabled) logger.Debug(string.Format("Presentation '{0}' opened successfully", doc.DocumentName));
                }
            }
            catch (Exception ex)
            {
                // Any failure while creating, registering or reporting is logged and not rethrown,
                // so it does not propagate to the caller.
                logger.Error("Error opening Powerpoint presentation", ex);
            }
        }

        /// <summary>
        /// Resolves the document window in two passes: first the MDIClient child of the main
        /// window, then the mdiClass child of that client. EnumChildWindows also visits
        /// descendants, so each pass stops at the first window of the wanted class. documentHWND
        /// stays IntPtr.Zero when either pass finds nothing.
        /// </summary>
        private void findDocumentWindows(Presentation ppt, IntPtr windowHWND, out IntPtr documentHWND)
        {
            EnumChildWindowsData data = new EnumChildWindowsData();
            documentHWND = IntPtr.Zero;

            // The GCHandle lets the managed data object travel through the native lParam, so the
            // callbacks can write the found handle back into it. The finally block frees it even
            // when enumeration throws.
            var dataHandle = GCHandle.Alloc(data);

            try
            {
                data.Name = ppt.Name;
                Win32API.EnumChildWindows(windowHWND, new Win32API.Win32Callback(this.EnumChildWindowsCallback_ImmediateWindow), GCHandle.ToIntPtr(dataHandle));
                if (data.Handle != IntPtr.Zero)
                {
                    if (logger.IsDebugEnabled) logger.Debug(string.Format("Immediate window for presentation '{0}' found, hwnd={1}", ppt.FullName, data.Handle.ToString()));
                    
                    IntPtr immediateHwnd = data.Handle;
                    // Cleared so that the second pass's result is not confused with the MDIClient
                    // handle found by the first pass.
                    data.Handle = IntPtr.Zero;
                    Win32API.EnumChildWindows(immediateHwnd, new Win32API.Win32Callback(this.EnumChildWindowsCallback_DocumentWindow), GCHandle.ToIntPtr(dataHandle));
                    if (data.Handle != IntPtr.Zero)
                    {
                        if (logger.IsDebugEnabled) logger.Debug(string.Format("Child document window for presentation '{0}' found, hwnd={1}", ppt.FullName, data.Handle.ToString()));
                        documentHWND = data.Handle;
                    }
                    else
                    {
                        logger.Warn(string.Format("Child document window for presentation '{0}' not found", ppt.FullName));
                    }
                }
                else
                {
                    logger.Warn(string.Format("Immediate window for presentation '{0}' not found", ppt.FullName));
                }
            }
            finally
            {
                dataHandle.Free();
            }
        }

        private Boolean EnumChildWindowsCallback_ImmediateWindow(IntPtr hwnd, IntPtr lParam)
        {
            // GetClassName copies up to Capacity characters and returns the name's length, or zero
            // on failure. The class-name comparison is exact and case-sensitive.
            StringBuilder classText = new StringBuilder(1000);
            if ((Win32API.GetClassName(hwnd, classText, classText.Capacity) > 0) &&
                 "MDIClient".Equals(classText.ToString()))

            {
                var data = GCHandle.FromIntPtr(lParam).Target as EnumChildWindowsData;
                data.Handle = hwnd;
                // Returning false stops EnumChildWindows at this first match; returning true keeps
                // it enumerating.
                return false;
            }
            return true;
        }

        private Boolean EnumChildWindowsCallback_DocumentWindow(IntPtr hwnd, IntPtr lParam)
        {
            StringBuilder classText = new StringBuilder(1000);
            if ((Win32API.GetClassName(hwnd, classText, classText.Capacity) > 0) &&
                 "mdiClass".Equals(classText.ToString()))
            {
                var data = GCHandle.FromIntPtr(lParam).Target as EnumChildWindowsData;
                data.Handle = hwnd;
                return false;
            }
            return true;
        }

        protected override bool isRunning()
        {
            return this.running;
        }

        public override void start()
        {
            // The base start runs first, so the agent connection is started even when the handler
            // is already running or has no application.
            base.start();
            if (this.isRunning())
            {
                return;
            }
            this.running = true;
            // After stop releases pptApp it is null, so a later start marks the handler running
            // but registers nothing.
            if (this.pptApp == null)
            {
                return;
            }

            ///let each win hadler inform
            ///about opened docs
            foreach (var handler in this.getWindowHandlers())
            {
                handler.resume();
            }

            // Replays presentations that were opened before startup, so the agent learns of each
            // one as if it had just opened.
            foreach (Presentation doc in this.pptApp.Presentations)
            {
                this.documentOpened(doc);
            }
        }

        public override void stop()
        {
            // Cleared first so that isRunning reports false while the handlers are being stopped.
            this.running = false;

            foreach (var handler in this.getWindowHandlers())
            {
                handler.stop();
            }

            if (this.pptApp != null)
            {
                // Releases the application wrapper completely. pptApp is set to null so that no
                // later call uses the released object.
                Marshal.FinalReleaseComObject(this.pptApp);
                this.pptApp = null;
            }
            base.stop();
        }

        protected override int getOpenedDocumentCount()
        {
            // Always zero, so Connect's getGLDocumentsEnabled keeps the document gallery disabled
            // for PowerPoint.
            return 0;
        }

        protected override Bitmap getDocumentImage()
        {
            return GarlaRen.Properties.Resources.PowerpointDocumentIcon;
        }

        protected override int getActiveDocumentIndex()
        {
            return 0;

        }

        public override void ActivateDocument(int index)
        {
        }

        public override OfficeApplicationType getApplicationType()
        {
            return OfficeApplicationType.POWERPOINT;
        }

        /// <summary>
        /// Linear search over the handler snapshot for the handler whose window handle equals hwnd;
        /// returns null when none matches.
        /// </summary>
        public override IWindowHandler findWindowHandler(IntPtr hwnd)
        {
            foreach (var h in this.getWindowHandlers())
            {
                if (h.Window.Handle.ToInt32().Equals(hwnd.ToInt32()))
                {
                    return h;
                }
            }
            return null;
        }

        public override void CloseDocument(IntPtr windowId, IntPtr documentId)
        {
            // Nothing happens when the presentation cannot be found. When it is found, its wrapper
            // is released after closing.
            Presentation doc = this.findPresentation(windowId, documentId);
            if (doc != null)
            {
                doc.Close();
                Marshal.ReleaseComObject(doc);
            }
        }

        /// <summary>
        /// First checks that a handler exists for the main window, then scans PowerPoint's document
        /// windows for one whose HWND equals documentHWND. Each window wrapper is released as the
        /// loop moves past it, and the collection is released in finally. Errors are logged, and
        /// the method then returns null.
        /// </summary>
        public Presentation findPresentation(IntPtr windowHWND, IntPtr documentHWND)
        {
            try
            {
                if (logger.IsDebugEnabled && logFound) logger.Debug(string.Format("Finding window handler for windowId:{0}", windowHWND.ToString()));
                IWindowHandler wh = this.findWindowHandler(windowHWND);
                if (wh != null)
                {
                    if (logger.IsDebugEnabled && logFound) logger.Debug(string.Format("Finding native document for windowId:{0} and documentId:{1}...", windowHWND.ToString(), documentHWND.ToString()));
                    DocumentWindows windows = this.pptApp.Windows;
                    try
                    {
                        foreach (DocumentWindow w in windows)
                        {
                            if (new IntPtr(w.HWND) == documentHWND)
                            {
                                if (logger.IsDebugEnabled && logFound)
                                {
                                    logFound = false;
                                    logger.Debug(string.Format("Native document for windowId:{0} and documentId:{1} found", windowHWND.ToString(), documentHWND.ToString()));
                                }
                                // Presentation is read before w is released, because the window
                                // wrapper cannot be used after release.
                                Presentation result = w.Presentation;
                                Marshal.ReleaseComObject(w);
                                return result;
                            }
                            Marshal.ReleaseComObject(w);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(string.Format("Finding native document for windowId:{0} and documentId:{1} failed, message: {2}", windowHWND.ToString(), documentHWND.ToString(), ex.Message));
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(windows);
                    }
                }
                else
                {
                    logger.Info(string.Format("Powerpoint handler for windowId:{0} not found", windowHWND.ToString()));
                }

                logger.Info(string.Format("Native document for windowId:{0} and documentId:{1} not found", windowHWND.ToString(), documentHWND.ToString()));
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Finding native document for windowId:{0} and documentId:{1} failed, message: {2}", windowHWND.ToString(), documentHWND.ToString(), ex.Message));
            }
            logFound = true;
            return null;
        }

        public override void OpenDocument(string filePathName)
        {
            Presentations presentations = this.pptApp.Presentations;
            try
            {
                // The arguments are ReadOnly false, Untitled false and WithWindow true, so the
                // file opens editable in a visible window.
                presentations.Open(filePathName, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
            }
            finally
            {
                Marshal.ReleaseComObject(presentations);
            }
        }

        /// <summary>
        /// Carried through lParam to the enumeration callbacks; Handle receives the matched window.
        /// </summary>
        private class EnumChildWindowsData
        {
            public IntPtr Handle { get; set; }

            public string Name { get; set; }
        }
    }
}

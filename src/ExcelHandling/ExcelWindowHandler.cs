/*
 * Watches the workbooks shown in one Excel window on a background STA thread and reports their
 * changes to the agent connection. Callers register documents with addDocument. The thread copies
 * the list and looks each workbook up again through the application handler. It compares the
 * workbook's path and saved flag with the stored document to send saved-as, edited or closed
 * notices, then waits a second before the next pass. Documents found closed are dropped, and once
 * none remain the handler removes itself from the application handler. pause, resume and stop
 * drive the thread through two events, and when stop wakes it, it reports the remaining documents
 * as closed before ending.
 */
using Microsoft.Office.Interop.Excel;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GarlaRen.ExcelHandling
{
    /// <summary>
    /// Handles all changes in one Window.
    /// </summary>
    class ExcelWindowHandler : IWindowHandler
    {
        private readonly ILog logger;

        private readonly ExcelAppHandler excelAppHandler;
        /// <summary>
        /// Shared with the polling thread; every access locks the list's SyncRoot, so that object
        /// is the single lock of this handler.
        /// </summary>
        private readonly IList<ExcelDocument> calrofenDocuments = new List<ExcelDocument>();
        private readonly Thread thread;
        /// <summary>
        /// Set only by stop, and being a manual-reset event it stays set, so every later wait on it
        /// returns true at once and the thread ends; the 1000 and 500 ms waits on it double as the
        /// pauses of the polling loop.
        /// </summary>
        private readonly ManualResetEvent waitevent = new ManualResetEvent(false);
        /// <summary>
        /// Open while running; pause closes it, so the thread blocks at the top of its next polling
        /// pass rather than in the middle of one.
        /// </summary>
        private readonly ManualResetEvent pauseevent = new ManualResetEvent(true);

        public IWin32Window Window { get; private set; }

        /// <summary>
        /// With paused true the thread starts blocked until resume or stop. With a null window no
        /// thread is created and the handler only stores documents.
        /// </summary>
        public ExcelWindowHandler(ExcelAppHandler excelAppHandler, IWin32Window window, bool paused)
        {
            this.excelAppHandler = excelAppHandler;
            this.Window = window;
            logger = excelAppHandler.Connect.Logger;

            if (paused)
                pauseevent.Reset();

            if (Window != null)
            {
                thread = new Thread(new ThreadStart(run));
                thread.Name = "ExcelWindowHandler:" + window.Handle;
                // Runs in a single-threaded apartment; all COM calls made in run come from this
                // thread.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        /// <summary>
        /// A document that is not an ExcelDocument is ignored without notice. A document added
        /// during a polling pass is first checked on the next pass, because each pass works on a
        /// copy of the list.
        /// </summary>
        public void addDocument(IOfficeDocument document)
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                if (document is ExcelDocument)
                    calrofenDocuments.Add((ExcelDocument)document);
            }
        }

        /// <summary>
        /// Polling loop of the handler thread. An exception not handled inside reaches the outer
        /// catch, which shows the configured error message over the window and ends the thread; the
        /// message filter is revoked on every way out.
        /// </summary>
        private void run()
        {
            try
            {
                COMMessageFilter.Register();

                while (true)
                {
                    while (true)
                    {
                        try
                        {
                            // Blocks here while paused; an interrupt of the thread is handled like
                            // a stop.
                            pauseevent.WaitOne();
                        }
                        catch (ThreadInterruptedException)
                        {
                            sendFilesClosed();
                            return;
                        }

                        // While Excel's UserControl flag is false the pass is skipped: the thread
                        // waits one second, logs a warning and checks again, and a stop during
                        // that wait ends it.
                        if (excelAppHandler.ExcelApplication.UserControl)
                            break;
                        else
                        {
                            if (waitevent.WaitOne(1000))
                            {
                                sendFilesClosed();
                                return;
                            }
                            logger.Warn(String.Format("startAppHandler: Excel.Application.UserControl false, skipping..."));
                        }
                    }

                    IList<ExcelDocument> documents;
                    lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
                    {
                        // The copy is taken under the lock so the lock is not held during the slow
                        // COM calls below and addDocument is not blocked meanwhile.
                        documents = calrofenDocuments.ToList();
                    }

                    var documentsToRemove = new LinkedList<ExcelDocument>();

                    foreach (var document in documents)
                    {
                        Workbook nativeDocument = null;
                        int i = 0;

                        // Up to five lookups: i is tested at 0 through 4 before each increment, so
                        // the logged iteration runs from 1 to 5. A lookup that returns null
                        // without throwing is retried at once, without a wait.
                        while (i++ < 5 && nativeDocument == null)
                        {
                            try
                            {
                                nativeDocument = excelAppHandler.findExcelWorkbook(Window.Handle, document.Window.Handle);
                            }
                            catch (COMException cex)
                            {
                                logger.Error("COM Error while finding the native document, iteration=" + i, cex);
                                try
                                {
                                    // Half a second between failed lookups; a stop in that time
                                    // ends the thread after reporting every document as closed.
                                    if (waitevent.WaitOne(500))
                                    {
                                        sendFilesClosed();
                                        return;
                                    }
                                }
                                catch (ThreadInterruptedException)
                                {
                                    sendFilesClosed();
                                    return;
                                }
                            }
                        }

                        // A workbook still null after all tries is reported as closed by the else
                        // branch below.
                        if (nativeDocument != null)
                        {
                            try
                            {
                                // A changed path means the workbook was saved under another name:
                                // the copy keeps the old name and path for sendFileSavedAs, and
                                // updateData stores the new ones with the saved status. Since this
                                // runs before the saved check, a workbook that is also unsaved
                                // gets an edited notice in the same pass.
                                if (!nativeDocument.FullName.Equals(document.FullPathName))
                                {
                                    var oldDocument = new ExcelDocument(document);

                                    document.updateData(nativeDocument, DocumentStatus.STATUS_SAVED);

                                    excelAppHandler.AgentConnection.sendFileSavedAs(oldDocument, document, Window.Handle);
                                }

                                if (!nativeDocument.Saved)
                                {
                                    // The edited notice is sent only on the change from saved to
                                    // edited. Example: an edit sends it and sets EDITED, a further
                                    // edit sends nothing, a save returns to SAVED silently, and
                                    // the next edit sends it again.
                                    if (document.DocumentStatus == DocumentStatus.STATUS_SAVED)
                                        excelAppHandler.AgentConnection.sendFileEdited(document, Window.Handle);
                                    document.DocumentStatus = DocumentStatus.STATUS_EDITED;
                                }
                                else if (document.DocumentStatus == DocumentStatus.STATUS_EDITED)
                                {
                                    // A save made inside Excel returns the status to saved without
                                    // a notice, so the next edit is reported again.
                                    document.DocumentStatus = DocumentStatus.STATUS_SAVED;
                                }
                            }
                            catch (COMException cex)
                            {
                                // Either of these two COM error codes is handled as the workbook
                                // being gone: the document is reported closed and removed after
                                // the loop. Any other COM error is rethrown to the outer catch,
                                // which ends the thread.
                                if (cex.ErrorCode == -2147417848
                                    || cex.ErrorCode == -2146822463)
                                {
                                    excelAppHandler.AgentConnection.sendFileClosed(document, Window.Handle);
                                    documentsToRemove.AddLast(document);
                                }
                                else
                                    throw cex;
                            }
                            finally
                            {
                                // Releases the reference from the lookup on every path, the
                                // rethrow included.
                                Marshal.ReleaseComObject(nativeDocument);
                            }
                        }
                        else
                        {
                            excelAppHandler.AgentConnection.sendFileClosed(document, Window.Handle);
                            documentsToRemove.AddLast(document);
                        }
                    }
                    // Removal happens here under the lock, because the loop ran over the copy.
                    lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
                    {
                        foreach (var document in documentsToRemove)
                            calrofenDocuments.Remove(document);

                        // With no documents left the handler unregisters itself and ends; a closed
                        // notice was already sent for each removed document, so sendFilesClosed is
                        // not needed here.
                        if (calrofenDocuments.Count == 0)
                        {
                            excelAppHandler.removeWindowHandler(this);
                            return;
                        }
                    }

                    try
                    {
                        // One second between passes; a stop ends the thread here after reporting
                        // every remaining document as closed.
                        if (waitevent.WaitOne(1000))
                        {
                            sendFilesClosed();
                            return;
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                        sendFilesClosed();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window, excelAppHandler.Connect.Configuration.InternalErrorMessage, "Internal Error");
                logger.Error("Error in handler", ex);
            }
            finally
            {
                COMMessageFilter.Revoke();
            }
        }

        /// <summary>
        /// Sends a closed notice for each tracked document while holding the list lock, so
        /// addDocument, getDocuments and findDocument wait until all are sent. The documents stay
        /// in the list.
        /// </summary>
        private void sendFilesClosed()
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                foreach (var document in calrofenDocuments)
                {
                    excelAppHandler.AgentConnection.sendFileClosed(document, Window.Handle);
                }
            }
        }

        public IOfficeDocument[] getDocuments()
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                // Returns a copy, so callers can iterate it without the lock.
                return calrofenDocuments.ToArray();
            }
        }

        public void pause()
        {
            // Takes effect at the check at the top of the loop; a pass already running completes
            // first.
            pauseevent.Reset();
        }

        public void resume()
        {
            pauseevent.Set();
        }

        /// <summary>
        /// Sets waitevent before pauseevent, so a paused thread that wakes meets the stop at its
        /// next wait; if UserControl is true it still runs one full pass first. Waits up to five
        /// seconds for the thread and only logs if it is still running.
        /// </summary>
        public void stop()
        {
            logger.Info(String.Format("Stopping excel window handler {0}...", WindowID));
            waitevent.Set();
            pauseevent.Set();

            if (thread != null)
            {
                if (!thread.Join(5000))
                    logger.Warn(String.Format("Failed to stop ExcelWindowHandler {0}", WindowID));
                else
                    logger.Info(String.Format("window handler {0} stopped successfully", WindowID));
            }
        }

        /// <summary>
        /// Linear search on the document window handle; null when no tracked document has it.
        /// </summary>
        public IOfficeDocument findDocument(IntPtr id)
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                foreach (var document in calrofenDocuments)
                {
                    if (document.Window.Handle == id)
                        return document;
                }
            }
            return null;
        }

        public string WindowID
        {
            get
            {
                // Decimal text of the window handle, used in log lines.
                return Window.Handle.ToString();
            }
        }
    }
}

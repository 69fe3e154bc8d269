/*
 * Watches the Word documents of one native window on a dedicated STA thread and reports their
 * changes through the app handler's agent connection. The thread polls about once a second. It
 * waits while paused and skips rounds while the app's UserControl is false. It then looks up each
 * tracked document's native object and sends saved-as, edited or closed notices. The shared
 * document list is locked on its SyncRoot by every member, and stop signals the thread and joins
 * it.
 */
using Microsoft.Office.Interop.Word;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GarlaRen.WordHandling
{
    /// <summary>
    /// Handles all changes in one Window.
    /// </summary>
    class WordWindowHandler : IWindowHandler
    {
        private readonly ILog logger;

        private readonly WordAppHandler wordAppHandler;
        /// <summary>
        /// Every read and write of this list, on the polling thread or from outside callers, locks
        /// its non-generic SyncRoot.
        /// </summary>
        private readonly IList<WordDocument> calrofenDocuments = new List<WordDocument>();
        private readonly Thread thread;
        /// <summary>
        /// Starts unset, and stop sets it for good, so each timed WaitOne in run acts as a sleep
        /// that returns true at once when stopping.
        /// </summary>
        private readonly ManualResetEvent waitevent = new ManualResetEvent(false);
        /// <summary>
        /// Starts set, meaning running; resetting it blocks the thread at the top of its next round
        /// until resume or stop sets it again.
        /// </summary>
        private readonly ManualResetEvent pauseevent = new ManualResetEvent(true);

        public IWin32Window Window { get; private set; }

        public WordWindowHandler(WordAppHandler wordAppHandler, IWin32Window window, bool paused)
        {
            this.wordAppHandler = wordAppHandler;
            this.Window = window;
            logger = wordAppHandler.Connect.Logger;

            // Resetting before Start means a handler created paused runs no poll until resume is
            // called.
            if (paused)
                pauseevent.Reset();

            if (Window != null)
            {
                thread = new Thread(new ThreadStart(run));
                thread.Name = "WordWindowHandler:" + window.Handle;
                // The apartment can only be set before Start; all of the thread's COM calls to
                // Word run in this single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        /// <summary>
        /// Silently ignores anything that isn't a WordDocument and allows duplicates; the thread
        /// sees a new document in its next round's snapshot.
        /// </summary>
        public void addDocument(IOfficeDocument document)
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                if (document is WordDocument)
                    calrofenDocuments.Add((WordDocument)document);
            }
        }

        /// <summary>
        /// Returns on stop, on interrupt, on an emptied list or on an unexpected exception; finally
        /// revokes the COMMessageFilter registration on every path.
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
                            // An interrupt during this wait sends closed notices for all tracked
                            // documents and ends the thread.
                            pauseevent.WaitOne();
                        }
                        catch (ThreadInterruptedException)
                        {
                            sendFilesClosed();
                            return;
                        }

                        // While UserControl is false, the round is skipped and checked again after
                        // one second unless stop comes first.
                        if (wordAppHandler.wordApp.UserControl)
                            break;
                        else
                        {
                            if (waitevent.WaitOne(1000))
                            {
                                sendFilesClosed();
                                return;
                            }
                            logger.Warn(String.Format("startAppHandler: Word.Application.UserControl false, skipping..."));
                        }
                    }

                    IList<WordDocument> documents;
                    lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
                    {
                        // Copying the list lets the slow COM calls below run without the lock, so
                        // addDocument and the lookups aren't blocked.
                        documents = calrofenDocuments.ToList();
                    }

                    var documentsToRemove = new LinkedList<WordDocument>();

                    foreach (var document in documents)
                    {
                        Microsoft.Office.Interop.Word.Document nativeDocument = null;
                        // i is tested before it is incremented, so at most 5 lookups run, logged
                        // as iterations 1 to 5; a null result retries at once, while a
                        // COMException waits 500 ms first.
                        int i = 0;

                        while (i++ < 5 && nativeDocument == null)
                        {
                            try
                            {
                                nativeDocument = wordAppHandler.findWordDocument(Window.Handle, document.Window.Handle);
                            }
                            catch (COMException cex)
                            {
                                logger.Error("COM Error while finding the native document, iteration=" + i, cex);
                                try
                                {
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

                        if (nativeDocument != null)
                        {
                            try
                            {
                                // A different full path means the document was saved under a new
                                // name. The old state is copied before updateData overwrites it,
                                // so sendFileSavedAs receives both the old and the updated
                                // document.
                                if (!nativeDocument.FullName.Equals(document.FullPathName))
                                {
                                    var oldDocument = new WordDocument(document);

                                    document.updateData(nativeDocument, DocumentStatus.STATUS_SAVED);

                                    wordAppHandler.AgentConnection.sendFileSavedAs(oldDocument, document, Window.Handle);
                                }

                                // Only the change from SAVED to EDITED sends a notice. If Saved
                                // stays false for three rounds, the first round sends
                                // sendFileEdited and the next two only keep EDITED. Once Saved
                                // turns true, the status goes back to SAVED without a notice,
                                // ready for the next edit.
                                if (!nativeDocument.Saved)
                                {
                                    if (document.DocumentStatus == DocumentStatus.STATUS_SAVED)
                                        wordAppHandler.AgentConnection.sendFileEdited(document, Window.Handle);
                                    document.DocumentStatus = DocumentStatus.STATUS_EDITED;
                                }
                                else if (document.DocumentStatus == DocumentStatus.STATUS_EDITED)
                                {
                                    document.DocumentStatus = DocumentStatus.STATUS_SAVED;
                                }
                            }
                            catch (COMException cex)
                            {
                                // These two COM error codes count as the document being gone, so
                                // it is reported closed and dropped; any other COMException
                                // reaches the outer catch and ends the thread.
                                if (cex.ErrorCode == -2147417848
                                    || cex.ErrorCode == -2146822463)
                                {
                                    wordAppHandler.AgentConnection.sendFileClosed(document, Window.Handle);
                                    documentsToRemove.AddLast(document);
                                }
                                else
                                    throw cex;
                            }
                            finally
                            {
                                // Releases this round's COM reference whether the round succeeds
                                // or fails; the next round looks the document up again.
                                Marshal.ReleaseComObject(nativeDocument);
                            }
                        }
                        else
                        {
                            wordAppHandler.AgentConnection.sendFileClosed(document, Window.Handle);
                            documentsToRemove.AddLast(document);
                        }
                    }
                    lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
                    {
                        foreach (var document in documentsToRemove)
                            calrofenDocuments.Remove(document);

                        // Once nothing is tracked, the handler removes itself from the app handler
                        // and the thread ends without sending more notices.
                        if (calrofenDocuments.Count == 0)
                        {
                            wordAppHandler.removeWindowHandler(this);
                            return;
                        }
                    }

                    try
                    {
                        // One-second gap between rounds; a stop cuts it short and reports every
                        // remaining document closed.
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
                // Any other exception shows the configured internal error message, owned by the
                // window, and logs it; no closed notices are sent on this path.
                MessageBox.Show(Window, wordAppHandler.Connect.Configuration.InternalErrorMessage, "Internal Error");
                logger.Error("Error in handler", ex);
            }
            finally
            {
                COMMessageFilter.Revoke();
            }
        }

        /// <summary>
        /// Reports every tracked document closed, under the lock, but leaves the list unchanged.
        /// </summary>
        private void sendFilesClosed()
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                foreach (var document in calrofenDocuments)
                {
                    wordAppHandler.AgentConnection.sendFileClosed(document, Window.Handle);
                }
            }
        }

        /// <summary>
        /// Returns a snapshot; the array is really a WordDocument[], so storing another
        /// IOfficeDocument type into it throws ArrayTypeMismatchException.
        /// </summary>
        public IOfficeDocument[] getDocuments()
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                return calrofenDocuments.ToArray();
            }
        }

        public void pause()
        {
            pauseevent.Reset();
        }

        public void resume()
        {
            pauseevent.Set();
        }

        /// <summary>
        /// waitevent is set before pauseevent, so a paused thread released by the second Set finds
        /// the stop already signaled at its next timed wait. Join waits up to 5 seconds and only
        /// logs if the thread is still running.
        /// </summary>
        public void stop()
        {
            logger.Info(String.Format("Stopping word window handler {0}...", WindowID));
            waitevent.Set();
            pauseevent.Set();

            if (thread != null)
            {
                if (!thread.Join(5000))
                    logger.Warn(String.Format("Failed to stop WordWindowHandler {0}", WindowID));
                else
                    logger.Info(String.Format("window handler {0} stopped successfully", WindowID));
            }
        }

        /// <summary>
        /// Linear search by document window handle that returns the first match, or null.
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

        /// <summary>
        /// The window handle's numeric value as text, used to name this handler in log messages.
        /// </summary>
        public string WindowID
        {
            get
            {
                return Window.Handle.ToString();
            }
        }
    }
}

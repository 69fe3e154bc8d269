/*
 * Watches the PowerPoint presentations shown in one window on a dedicated STA thread and reports
 * saves, save-as, edits and closes through the app handler's agent connection. addDocument
 * registers documents. Then, about once a second, the thread copies the list, looks each
 * presentation up through the app handler, and compares its native path and Saved flag with the
 * stored document. Closed presentations are removed, and once none remain the handler unregisters
 * itself from the app handler and the thread exits. pause and resume gate the loop through a
 * manual-reset event, stop sets both events and waits for the thread, and every access to the
 * document list locks the list's SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Threading;

namespace GarlaRen.PowerpointHandling
{
    public class PowerpointWindowHandler : IWindowHandler
    {

        private readonly ILog logger;

        private readonly PowerpointAppHandler appHandler;

        /// <summary>
        /// Documents associated with the window
        /// </summary>
        private readonly IList<PowerpointDocument> calrofenDocuments = new List<PowerpointDocument>();


        /// <summary>
        /// Used to notify the thread that it should stop waiting
        /// </summary>
        private readonly ManualResetEvent waitevent = new ManualResetEvent(false);


        /// <summary>
        /// Used to notify the thread that it should pause/resume
        /// </summary>
        private readonly ManualResetEvent pauseevent = new ManualResetEvent(true);


        /// <summary>
        /// Thread handler that handles the documents
        /// </summary>
        private readonly Thread thread;


        /// <summary>
        /// Window associated with the window handler
        /// </summary>
        public IWin32Window Window { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appHandler"></param>
        /// <param name="window"></param>
        /// <param name="paused">Should the window be paused</param>
        public PowerpointWindowHandler(PowerpointAppHandler appHandler, IWin32Window window, bool paused)
        {
            this.appHandler = appHandler;
            this.Window = window;
            logger = appHandler.Connect.Logger;
            // A handler created paused blocks at the pause wait before its first poll, and stays
            // there until resume or stop sets the event.
            if (paused)
            {
                // pause the window
                pauseevent.Reset();
            }

            // With a null window no thread is created, so nothing is polled and stop skips the
            // join.
            if (Window != null)
            {
                thread = new Thread(run);
                thread.Name = "PowerpointWindow:" + window.Handle.ToString();
                // Sets the single-threaded apartment that a COM message filter needs, since run
                // registers one before calling into PowerPoint.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }


        /// <summary>
        /// Adds document handling to the window handler
        /// </summary>
        /// <param name="document"></param>
        public void addDocument(IOfficeDocument document)
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                // Documents of any other type are ignored without notice.
                if (document is PowerpointDocument)
                {
                    calrofenDocuments.Add((PowerpointDocument)document);
                }
            }
        }


        /// <summary>
        /// Returns all the documents that are being handled by the window handler
        /// </summary>
        /// <returns></returns>
        public IOfficeDocument[] getDocuments()
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                // Returns a copy, so callers can iterate without holding the lock.
                return calrofenDocuments.ToArray();
            }
        }


        private void run()
        {
            try
            {
                COMMessageFilter.Register();
                while (true)
                {
                    try
                    {
                        // While paused, the loop stops here before each pass; resume sets the
                        // event, and so does stop.
                        pauseevent.WaitOne(); // Throws ThreadInterruptedException if the thread is interrupted while paused
                           
                    }
                    catch (ThreadInterruptedException)
                    {
                        sendFilesClosed();
                        return;
                    }
                    IList<PowerpointDocument> documents;
                    lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
                    {
                        // The loop works on a snapshot, so the slow COM lookups run without
                        // holding the lock and addDocument is not blocked meanwhile.
                        documents = calrofenDocuments.ToList();
                    }
                    LinkedList<PowerpointDocument> closeddocs = new LinkedList<PowerpointDocument>();
                    foreach (PowerpointDocument document in documents)
                    {
                        // A null result means the presentation is no longer open in this window,
                        // so it is treated as closed.
                        Presentation nativeDocument = appHandler.findPresentation(Window.Handle, document.Window.Handle);
                        if(nativeDocument != null)
                        {
                            // A different native path means a save-as. The copy keeps the previous
                            // name and path so the agent receives both, and the document is then
                            // marked saved.
                            if(!nativeDocument.FullName.Equals(document.FullPathName))
                            {
                                PowerpointDocument old = new PowerpointDocument(document);
                                document.updateData(nativeDocument, DocumentStatus.STATUS_SAVED);
                                appHandler.AgentConnection.sendFileSavedAs(old,document,Window.Handle);
                            }
                            // An agent message is sent only on the change from SAVED to EDITED.
                            // Later unsaved polls keep the EDITED status without sending again,
                            // and a saved presentation moves from EDITED back to SAVED without any
                            // message.
                            if (nativeDocument.Saved == Office.MsoTriState.msoFalse)
                            {
                                if (document.DocumentStatus == DocumentStatus.STATUS_SAVED)
                                {
                                    appHandler.AgentConnection.sendFileEdited(document, Window.Handle);
                                }
                                document.DocumentStatus = DocumentStatus.STATUS_EDITED;
                            }
                            else
                            {
                                if (document.DocumentStatus == DocumentStatus.STATUS_EDITED)
                                {
                                    document.DocumentStatus = DocumentStatus.STATUS_SAVED;
                                }
                            }
                            // Releasing the COM object after every pass stops the once-a-second
                            // lookups from piling up references to the presentation.
                            Marshal.ReleaseComObject(nativeDocument);
                        }
                        else
                        {
                            // The close is reported at once, but removal is deferred to the locked
                            // section below, because the snapshot is being iterated.
                            appHandler.AgentConnection.sendFileClosed(document, Window.Handle);
                            closeddocs.AddLast(document);
                        }
                    }
                    lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
                    {
                        foreach (PowerpointDocument document in closeddocs)
                        {
                            calrofenDocuments.Remove(document);
                        }
                        // An empty list unregisters the handler and ends the thread. This also
                        // happens on a pass that runs before any document has been added.
                        if (calrofenDocuments.Count == 0)
                        {
                            appHandler.removeWindowHandler(this);
                            return;
                        }
                    }
                    try
                    {
                        // Returns true only when stop has set the event, which ends monitoring. A
                        // timeout after 1000 ms starts the next poll.
                        if (waitevent.WaitOne(1000)) // Throws ThreadInterruptedException if interrupted while waiting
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
            catch (COMException ee)
            {
                // Both codes are handled as PowerPoint being gone: every remaining document is
                // reported closed and no error dialog is shown.
                if (ee.ErrorCode == -2147417848 || ee.ErrorCode == -2146822463) // RPC Server died or Automation server
                {
                    sendFilesClosed();
                    return;
                }
                else
                {
                    // Any other COM error ends the thread after logging and showing the configured
                    // message. The remaining documents are not reported closed.
                    logger.Error("COM Error in handler", ee);
                    MessageBox.Show(Window, appHandler.Connect.Configuration.InternalErrorMessage, "Internal Error");
                    return;
                }
            }
            catch (Exception e)
            {
                logger.Error("Error in handler", e);
                MessageBox.Show(Window, appHandler.Connect.Configuration.InternalErrorMessage, "Internal Error");
                return;
            }
            finally
            {
                // Runs on every exit path and pairs with the Register call at the top.
                COMMessageFilter.Revoke();
            }
        }


        /// <summary>
        /// Sends a close message for each document still listed while holding the lock. The list
        /// itself is left unchanged.
        /// </summary>
        private void sendFilesClosed()
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                foreach (PowerpointDocument document in calrofenDocuments)
                {
                    appHandler.AgentConnection.sendFileClosed(document, Window.Handle);
                }
            }
        }


        /// <summary>
        /// Pause the handler (i.e. GUI is closed handling should not occur)
        /// </summary>
        public void pause()
        {
            // Takes effect at the next pause wait, so a poll already in progress and its
            // one-second wait finish first.
            pauseevent.Reset();
        }


        /// <summary>
        /// Resume the handler (i.e. GUI is open, handling should resume)
        /// </summary>
        public void resume()
        {
            pauseevent.Set();
        }


        /// <summary>
        /// Stop the handler synchronously
        /// </summary>
        public void stop()
        {
            logger.Info(string.Format("Stopping powerpoint window handler {0}...",WindowID));
            // Both events are set so a paused thread wakes up, runs one more poll pass, and then
            // finds waitevent already set. The remaining documents are then reported closed.
            waitevent.Set();
            pauseevent.Set();
            if (thread != null)
            {
                // If the thread has not exited after 5000 ms, a warning is logged and the method
                // returns while the thread keeps running.
                if(!thread.Join(5000))
                {
                    logger.Warn(string.Format("Failed to stop PPTWindowHandler {0}",WindowID));
                    return;
                }
                logger.Info(string.Format("window handler {0} stopped successfully",WindowID));
            }
        }

        /// <summary>
        /// Returns the first listed document whose window handle equals id, or null when none
        /// matches.
        /// </summary>
        public IOfficeDocument findDocument(IntPtr id)
        {
            lock (((System.Collections.IList)calrofenDocuments).SyncRoot)
            {
                foreach (IOfficeDocument doc  in calrofenDocuments)
                {
                    if (doc.Window.Handle == id) return doc;
                }
            }
            return null;
        }

        /// <summary>
        /// The decimal string of the window handle, the same format ExcelDocument uses for
        /// DocumentID.
        /// </summary>
        public string WindowID
        {
            get { return Window.Handle.ToString(); }
        }
    }
}

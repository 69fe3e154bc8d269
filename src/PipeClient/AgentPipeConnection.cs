/*
 * Ties one application handler to its pipe server and pipe client, and turns add-in events into
 * outgoing messages. Each send method builds a message with AgentMessageBuilder and passes it to
 * AgentPipeClient.queueMessage, which does not wait for any answer. Loaded and unloaded messages
 * go to the client's fixed pipe name; document events go to the pipe named by the document's
 * ClientPipeName. start and stop set the order of client, server and the loaded and unloaded
 * announcements.
 */
using System;

namespace GarlaRen.PipeClient
{
    public class AgentPipeConnection
    {
        private readonly AbstractAppHandler appHandler;
        private readonly AgentPipeServer pipeServer;
        private readonly AgentPipeClient pipeClient;
        private readonly String pipeServerName;

        public AgentPipeConnection(AbstractAppHandler app)
        {
            this.appHandler = app;
            // Name built from the application type's text and sent in the pipeName element of
            // every message; for example, type text X gives GarlaRen-X.
            this.pipeServerName = "GarlaRen-" + app.getApplicationType();
            // Both pipe objects receive this instance while it is still being constructed.
            // AgentPipeClient's constructor reads AppHandler, which is why appHandler is assigned
            // first.
            pipeServer = new AgentPipeServer(this);
            pipeClient = new AgentPipeClient(this);
        }

        public String PipeServerName
        {
            get { return pipeServerName; }
        }

        public AbstractAppHandler AppHandler
        {
            get { return appHandler; }
        }

        /// <summary>
        /// Starts the client and then the server, and only then announces the add-in.
        /// </summary>
        public void start()
        {
            pipeClient.start();
            pipeServer.start();
            sendAddinLoaded();
        }

        public void sendAddinLoaded()
        {
            pipeClient.queueMessage(AgentMessageBuilder.AddinLoaded(this), AgentPipeClient.PIPE_NAME);
        }

        public void sendAddinUnloaded()
        {
            pipeClient.queueMessage(AgentMessageBuilder.AddinUnloaded(this), AgentPipeClient.PIPE_NAME);
        }

        public void sendFileOpened(IOfficeDocument doc)
        {
            pipeClient.queueMessage(AgentMessageBuilder.FileOpened(this, doc), doc.ClientPipeName);
        }

        public void sendFileClosed(IOfficeDocument doc, IntPtr windowHwnd)
        {
            pipeClient.queueMessage(AgentMessageBuilder.FileClosed(this, windowHwnd, doc), doc.ClientPipeName);
        }

        public void sendFileEdited(IOfficeDocument doc, IntPtr windowHwnd)
        {
            pipeClient.queueMessage(AgentMessageBuilder.FileEdited(this, windowHwnd, doc), doc.ClientPipeName);
        }

        public void sendFileSaved(IOfficeDocument doc, IntPtr windowHwnd)
        {
            pipeClient.queueMessage(AgentMessageBuilder.FileSaved(this, windowHwnd, doc), doc.ClientPipeName);
        }

        public void sendFileSavedAs(IOfficeDocument docOld, IOfficeDocument docNew, IntPtr windowHwnd)
        {
            // A rename is reported on the old document's client pipe.
            pipeClient.queueMessage(AgentMessageBuilder.FileSavedAs(this, windowHwnd, docOld, docNew), docOld.ClientPipeName);
        }

        /// <summary>
        /// The lock, update and dialog messages use window handles, not the DocumentID and WindowID
        /// strings. The window handler's window handle becomes the window id, and the document's
        /// own window handle becomes the document id.
        /// </summary>
        public void sendFilelockRequested(IOfficeDocument doc)
        {
            pipeClient.queueMessage(AgentMessageBuilder.FileLockRequested(this, doc.WindowHandler.Window.Handle, doc.Window.Handle), doc.ClientPipeName);
        }

        public void sendFilelockAlways(IOfficeDocument doc)
        {
            pipeClient.queueMessage(AgentMessageBuilder.FileLockAlways(this, doc.WindowHandler.Window.Handle, doc.Window.Handle), doc.ClientPipeName);
        }

        public void sendFilelockCanceled(IOfficeDocument doc)
        {
            pipeClient.queueMessage(AgentMessageBuilder.FileLockCanceled(this, doc.WindowHandler.Window.Handle, doc.Window.Handle), doc.ClientPipeName);
        }

        public void sendFilelockIgnored(IOfficeDocument doc)
        {
            pipeClient.queueMessage(AgentMessageBuilder.FileLockIgnored(this, doc.WindowHandler.Window.Handle, doc.Window.Handle), doc.ClientPipeName);
        }

        public void sendFileUpdateOK(IOfficeDocument doc)
        {
            pipeClient.queueMessage(AgentMessageBuilder.FileUpdateOK(this, doc.WindowHandler.Window.Handle, doc.Window.Handle), doc.ClientPipeName);
        }

        public void sendFileUpdateIgnored(IOfficeDocument doc)
        {
            pipeClient.queueMessage(AgentMessageBuilder.FileUpdateIgnore(this, doc.WindowHandler.Window.Handle, doc.Window.Handle), doc.ClientPipeName);
        }

        public void sendDialogResult(IOfficeDocument doc, System.Windows.Forms.DialogResult dr)
        {
            pipeClient.queueMessage(AgentMessageBuilder.DialogResultMessage(this, doc.WindowHandler.Window.Handle, doc.Window.Handle, dr), doc.ClientPipeName);
        }

        /// <summary>
        /// The unloaded message is sent first because pipeClient.stop sets the shutdown flag, after
        /// which queueMessage drops messages.
        /// </summary>
        public void stop()
        {
            sendAddinUnloaded();
            pipeClient.stop();
            pipeServer.stop();
        }
    }
}

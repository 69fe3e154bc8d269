/*
 * Records what is known about one open PowerPoint presentation: its status, name, path, window,
 * owning window handler and the pipe name used for it. The pipe name is read once at construction
 * from a per-user registry value, with the default pipe name as fallback. The copy constructor
 * takes the current values as a snapshot. updateData and the DocumentStatus property change the
 * status under a lock.
 */
using System;
using log4net;

using Microsoft.Win32;
using System.Windows.Forms;
using Microsoft.Office.Interop.PowerPoint;

namespace GarlaRen.PowerpointHandling
{
    class PowerpointDocument : IOfficeDocument
    {
        private readonly ILog logger;

        /// <summary>
        /// Guards the status, and the name and path while updateData replaces them.
        /// </summary>
        private readonly object _lock = new object();

        private DocumentStatus status;

        private string documentName;

        private string fullName;

        private readonly IWin32Window documentWindow;

        private readonly IWindowHandler windowHandler;

        private readonly string clientPipeName;

        public PowerpointDocument(Presentation ppt, DocumentStatus documentStatus, IWin32Window documentWindow, IWindowHandler windowHandler, ILog logger)
        {
            status = documentStatus;
            documentName = ppt.Name;
            fullName = ppt.FullName;
            this.documentWindow = documentWindow;
            this.windowHandler = windowHandler;
            // The default stays unless the registry value below is found.
            clientPipeName = GarlaRen.PipeClient.AgentPipeClient.PIPE_NAME;
            this.logger = logger;
            try
            {
                // A missing key or value leaves the default. Any exception while reading also
                // falls back to the default and is logged as a warning. The chosen name is logged
                // at debug level only when the key exists.
                RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Calrofen\\DI");
                if (regkey != null)
                {
                    object obj = regkey.GetValue("DI41");
                    regkey.Close();
                    clientPipeName = (obj != null) ? obj.ToString() : GarlaRen.PipeClient.AgentPipeClient.PIPE_NAME;
                    logger.Debug("Associated pipe '" + clientPipeName + "' with document id=" + documentWindow.Handle.ToString());
                }
            }
            catch (Exception)
            {
                clientPipeName = GarlaRen.PipeClient.AgentPipeClient.PIPE_NAME;
                logger.Warn("Associated default pipe '" + clientPipeName + "' with document id=" + documentWindow.Handle.ToString());
            }
        }

        /// <summary>
        /// Copies the values as they are now; later updateData calls on the original leave the copy
        /// unchanged.
        /// </summary>
        public PowerpointDocument(PowerpointDocument originalDoc)
        {
            status = originalDoc.status;
            documentName = originalDoc.DocumentName;
            fullName = originalDoc.FullPathName;
            documentWindow = originalDoc.Window;
            windowHandler = originalDoc.WindowHandler;
            clientPipeName = originalDoc.ClientPipeName;
        }

        /// <summary>
        /// The new status, name and path are set together under the lock.
        /// </summary>
        public void updateData(Presentation doc, DocumentStatus status)
        {
            lock (_lock)
            {
                this.status = status;
                documentName = doc.Name;
                fullName = doc.FullName;
            }
        }

        public string ClientPipeName
        {
            get
            {
                return clientPipeName;
            }
        }

        public DocumentStatus DocumentStatus
        {
            get
            {
                lock (_lock)
                {
                    return status;
                }
            }
            set
            {
                lock (_lock)
                {
                    status = value;
                }
            }
        }

        public string DocumentID
        {
            // Decimal text of the document window's handle.
            get { return documentWindow.Handle.ToString(); }
        }

        public string DocumentName
        {
            get { return documentName; }
        }

        public IWin32Window Window
        {
            get { return documentWindow; }
        }

        public string FullPathName
        {
            get { return fullName; }
        }

        public IWindowHandler WindowHandler
        {
            get { return windowHandler; }
        }
    }
}

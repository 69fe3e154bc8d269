/*
 * Represents one Word document as an IOfficeDocument. It holds a snapshot of the document's name,
 * full path and status, the native document window whose handle string serves as DocumentID, the
 * owning window handler, and the name of the pipe used to reach the agent. The pipe name is read
 * once in the constructor from a per-user registry value and falls back to
 * AgentPipeClient.PIPE_NAME. Status changes and updateData go through a private lock.
 */
using System;
using System.Diagnostics;
using GarlaRen.PipeClient;
using System.Windows.Forms;
using Microsoft.Win32;

using Word = Microsoft.Office.Interop.Word;

using log4net;

namespace GarlaRen.WordHandling
{
    class WordDocument : IOfficeDocument
    {

        private DocumentStatus status;
        private string documentName;
        private string fullName;
        private readonly IWindowHandler windowHandler;

        private readonly IWin32Window documentWindow;
        private readonly ILog logger;
        private readonly string clientPipeName;

        /// <summary>
        /// Guards status, and in updateData it also keeps the name and path changing together with
        /// status.
        /// </summary>
        private readonly Object _lock = new Object();

        public WordDocument(Word.Document doc, DocumentStatus documentStatus,
            IWin32Window documentWindow, IWindowHandler windowHandler, ILog logger)
        {
            status = documentStatus;
            documentName = doc.Name;
            fullName = doc.FullName;
            this.documentWindow = documentWindow;
            this.windowHandler = windowHandler;

            // The default is set first, so it stays in place when the registry key does not exist.
            this.clientPipeName = AgentPipeClient.PIPE_NAME;
            this.logger = logger;
            try
            {
                RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Calrofen\DI");

                if (key != null)
                {
                    Object o = key.GetValue("DI41");
                    key.Close();
                    // A missing value yields the default name; any other value is used through
                    // ToString.
                    this.clientPipeName = o != null ? o.ToString() : AgentPipeClient.PIPE_NAME;

                    logger.Debug("Associated pipe '" + this.clientPipeName + "' with document id=" + documentWindow.Handle.ToString());
                }
            }
            catch (Exception)
            {
                // Any exception while reading the registry falls back to the default pipe name and
                // logs a warning.
                this.clientPipeName = AgentPipeClient.PIPE_NAME;
                logger.Warn("Associated default pipe '" + this.clientPipeName + "' with document id=" + documentWindow.Handle.ToString());
            }
        }

        /// <summary>
        /// Copies the current values of another instance, including its already resolved pipe name,
        /// without reading the registry again.
        /// </summary>
        public WordDocument(WordDocument originalDoc)
        {
            status = originalDoc.status;
            documentName = originalDoc.DocumentName;
            fullName = originalDoc.FullPathName;
            this.documentWindow = originalDoc.Window;
            this.windowHandler = originalDoc.WindowHandler;
            this.clientPipeName = originalDoc.ClientPipeName;
        }

        /// <summary>
        /// Refreshes the name, path and status from the live document under the lock, so they
        /// change as one step with respect to DocumentStatus.
        /// </summary>
        public void updateData(Word.Document doc, DocumentStatus status)
        {
            lock (_lock)
            {
                this.status = status;
                documentName = doc.Name;
                fullName = doc.FullName;
            }
        }

        #region IOfficeDocument
        public string ClientPipeName
        {
            get { return this.clientPipeName; }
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
            get
            {
                // The window handle in decimal; for example, handle 0x1A2B gives "6699".
                return documentWindow.Handle.ToString();
            }
        }

        public string DocumentName
        {
            get { return documentName; }
        }

        public IWin32Window Window
        {
            get { return documentWindow; }
        }

        public IWindowHandler WindowHandler
        {
            get { return windowHandler; }
        }

        public string FullPathName
        {
            get { return fullName; }
        }

        #endregion
    }
}

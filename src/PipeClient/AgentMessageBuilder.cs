/*
 * Builds the text messages the add-in sends to the agent over named pipes. Every public method
 * follows one pattern. A StringBuilder starts with an asterisk and an XmlTextWriter writes into it
 * through a StringWriter. createMessageHeader opens a message element with type and application
 * attributes, the private tag helpers add a fixed sequence of child elements, and the message
 * element is then closed. The result is the asterisk followed by one XML element with no XML
 * declaration, for example *<message type="..."
 * application="..."><pipeName>...</pipeName></message>. AgentPipeConnection chooses the builder
 * for each event, and AgentPipeClient or StateReplyMessage delivers the string.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace GarlaRen.PipeClient
{
    class AgentMessageBuilder
    {
        private const string VERSION = "1.0";

        /// <summary>
        /// Announces that the add-in is loaded. It carries only the header and the pipe name built
        /// in AgentPipeConnection, so no document is needed.
        /// </summary>
        public static String AddinLoaded(AgentPipeConnection apc)
        {
            // The asterisk is placed in the builder before any XML is written, so it is always the
            // first character of the returned string and the writer appends after it.
            StringBuilder sb = new StringBuilder("*");
            // Disposing the writer at the end of the using block closes it and flushes anything it
            // still buffers into sb. That is why sb is read only after the block.
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.ADDIN_LOADED, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                // Closes the message element that createMessageHeader left open. Each builder
                // needs exactly one such call after its child tags.
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same shape as AddinLoaded, with the unloaded type.
        /// </summary>
        public static String AddinUnloaded(AgentPipeConnection apc)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.ADDIN_UNLOADED, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reports an opened document with the full path, the document's DocumentID and its window
        /// handler's WindowID (both already strings), then the pipe name, in that element order.
        /// </summary>
        public static String FileOpened(AgentPipeConnection apc, IOfficeDocument doc)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILE_OPENED, xw);
                createFileTag(doc.FullPathName, xw);
                createDocumentIdTag(doc.DocumentID, xw);
                createWindowIdTag(doc.WindowHandler.WindowID, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same elements and order as FileOpened with the closed type. The ids come from doc and
        /// its window handler.
        /// </summary>
        public static String FileClosed(AgentPipeConnection apc, IntPtr windowHwnd, IOfficeDocument doc)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILE_CLOSED, xw);
                createFileTag(doc.FullPathName, xw);
                createDocumentIdTag(doc.DocumentID, xw);
                createWindowIdTag(doc.WindowHandler.WindowID, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as FileOpened with the edited type.
        /// </summary>
        public static String FileEdited(AgentPipeConnection apc, IntPtr windowHwnd, IOfficeDocument doc)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILE_EDITED, xw);
                createFileTag(doc.FullPathName, xw);
                createDocumentIdTag(doc.DocumentID, xw);
                createWindowIdTag(doc.WindowHandler.WindowID, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as FileOpened with the saved type.
        /// </summary>
        public static String FileSaved(AgentPipeConnection apc, IntPtr windowHwnd, IOfficeDocument doc)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILE_SAVED, xw);
                createFileTag(doc.FullPathName, xw);
                createDocumentIdTag(doc.DocumentID, xw);
                createWindowIdTag(doc.WindowHandler.WindowID, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// A rename carries both paths, as documentFullNameOld and documentFullNameNew. The
        /// document id and window id are taken from docOld, not from docNew.
        /// </summary>
        public static String FileSavedAs(AgentPipeConnection apc, IntPtr windowHwnd, IOfficeDocument docOld, IOfficeDocument docNew)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILE_SAVED_AS, xw);
                createOldFileNameTag(docOld.FullPathName, xw);
                createNewFileNameTag(docNew.FullPathName, xw);
                createDocumentIdTag(docOld.DocumentID, xw);
                createWindowIdTag(docOld.WindowHandler.WindowID, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }
        /// <summary>
        /// The lock and update builders share one layout: header, pipe name, then documentId and
        /// windowId. Both ids are made from IntPtr values with ToString, which gives the handle as
        /// a decimal number; for example, handle 0x1A2B becomes 6699. Here the pipe name comes
        /// before the ids, unlike in the file builders.
        /// </summary>
        public static String FileLockRequested(AgentPipeConnection apc, IntPtr windowHwnd, IntPtr documentId)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILELOCK_REQUESTED, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                createDocumentIdTag(documentId.ToString(), xw);
                createWindowIdTag(windowHwnd.ToString(), xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same layout as FileLockRequested with the always type.
        /// </summary>
        public static String FileLockAlways(AgentPipeConnection apc, IntPtr windowHwnd, IntPtr documentId)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILELOCK_ALWAYS, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                createDocumentIdTag(documentId.ToString(), xw);
                createWindowIdTag(windowHwnd.ToString(), xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same layout as FileLockRequested with the ignored type.
        /// </summary>
        public static String FileLockIgnored(AgentPipeConnection apc, IntPtr windowHwnd, IntPtr documentId)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILELOCK_IGNORED, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                createDocumentIdTag(documentId.ToString(), xw);
                createWindowIdTag(windowHwnd.ToString(), xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same layout as FileLockRequested with the canceled type.
        /// </summary>
        public static String FileLockCanceled(AgentPipeConnection apc, IntPtr windowHwnd, IntPtr documentId)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILELOCK_CANCELED, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                createDocumentIdTag(documentId.ToString(), xw);
                createWindowIdTag(windowHwnd.ToString(), xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as FileLockRequested, for an accepted update.
        /// </summary>
        public static String FileUpdateOK(AgentPipeConnection apc, IntPtr windowHwnd, IntPtr documentId)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILEUPDATE_OK, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                createDocumentIdTag(documentId.ToString(), xw);
                createWindowIdTag(windowHwnd.ToString(), xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as FileLockRequested, for an ignored update; the type written is
        /// FILEUPDATE_IGNORED.
        /// </summary>
        public static String FileUpdateIgnore(AgentPipeConnection apc, IntPtr windowHwnd, IntPtr documentId)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.FILEUPDATE_IGNORED, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                createDocumentIdTag(documentId.ToString(), xw);
                createWindowIdTag(windowHwnd.ToString(), xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reports how a dialog was closed. dialogResult holds the DialogResult enum name, such as
        /// OK or Ignore, and is written between the pipe name and the two ids.
        /// </summary>
        public static String DialogResultMessage(AgentPipeConnection apc, IntPtr windowHwnd, IntPtr documentId, 
            DialogResult dr)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.DIALOG_CLOSED, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                createDialogResultTag(dr, xw);
                createDocumentIdTag(documentId.ToString(), xw);
                createWindowIdTag(windowHwnd.ToString(), xw);
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Snapshot of the open documents: one document element for each document of each window
        /// handler that appHandler returns, nested inside the message. With no windows or no
        /// documents, only the header and the pipe name are written. The header's application type
        /// is read from apc and the documents from appHandler; both callers in this code pass the
        /// connection's own handler for both.
        /// </summary>
        public static String StateRestoreMessage(AgentPipeConnection apc, AbstractAppHandler appHandler)
        {
            StringBuilder sb = new StringBuilder("*");
            using (XmlTextWriter xw = new XmlTextWriter(new System.IO.StringWriter(sb)))
            {
                createMessageHeader(apc.AppHandler.getApplicationType(), AgentMessageTypeOut.STATE_RESTORE, xw);
                createPipeNameTag(apc.PipeServerName, xw);
                foreach (IWindowHandler w in appHandler.getWindowHandlers())
                {
                    foreach (IOfficeDocument d in w.getDocuments())
                    {
                        createDocumentStateTag(w, d, xw);
                    }
                }
                xw.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Opens the message element and leaves it open: the caller writes children into it and
        /// must close it with WriteEndElement. Both attributes hold the ToString text of their
        /// arguments.
        /// </summary>
        private static void createMessageHeader(OfficeApplicationType app, AgentMessageTypeOut type, XmlTextWriter w)
        {
            w.WriteStartElement("message");
            w.WriteAttributeString("type", type.ToString());
            w.WriteAttributeString("application", app.ToString()); 
        }

        /// <summary>
        /// Writes the path as element text. XmlTextWriter escapes characters such as &amp; and
        /// &lt;, so a path cannot break the markup.
        /// </summary>
        private static void createFileTag(String filePath, XmlTextWriter w)
        {
            w.WriteStartElement("documentFullName");
            w.WriteString(filePath);
            w.WriteEndElement(); 
        }

        private static void createPipeNameTag(String pipeName, XmlTextWriter w)
        {
            w.WriteStartElement("pipeName");
            w.WriteString(pipeName);
            w.WriteEndElement();
        }

        private static void createDialogResultTag(DialogResult dr, XmlTextWriter w)
        {
            w.WriteStartElement("dialogResult");
            w.WriteString(dr.ToString());
            w.WriteEndElement();
        }

        /// <summary>
        /// Takes the id already as a string, so callers convert handles or ids themselves before
        /// passing them.
        /// </summary>
        private static void createWindowIdTag(String hwnd, XmlTextWriter w)
        {
            w.WriteStartElement("windowId");
            w.WriteString(hwnd);
            w.WriteEndElement();
        }

        private static void createDocumentIdTag(String documentId, XmlTextWriter w)
        {
            w.WriteStartElement("documentId");
            w.WriteString(documentId);
            w.WriteEndElement();
        }

        /// <summary>
        /// Writes the DocumentStatus value as its ToString text.
        /// </summary>
        private static void createDocumentStatusTag(DocumentStatus ds, XmlTextWriter w)
        {
            w.WriteStartElement("documentStatus");
            w.WriteString(ds.ToString());
            w.WriteEndElement();
        }

        /// <summary>
        /// Used only by FileSavedAs for the path before the rename.
        /// </summary>
        private static void createOldFileNameTag(String filePath, XmlTextWriter w)  
        {
            w.WriteStartElement("documentFullNameOld");
            w.WriteString(filePath);
            w.WriteEndElement();
        }

        private static void createNewFileNameTag(String filePath, XmlTextWriter w)
        {
            w.WriteStartElement("documentFullNameNew");
            w.WriteString(filePath);
            w.WriteEndElement();
        }

        /// <summary>
        /// Groups one document's id, its window's id, its path and its status inside a document
        /// element. The window id comes from the handler the document was enumerated under, not
        /// from the document itself.
        /// </summary>
        private static void createDocumentStateTag(IWindowHandler window, IOfficeDocument document, XmlTextWriter w)
        {
            w.WriteStartElement("document");
            createDocumentIdTag(document.DocumentID, w);
            createWindowIdTag(window.WindowID, w);
            createFileTag(document.FullPathName, w);
            createDocumentStatusTag(document.DocumentStatus, w);
            w.WriteEndElement();
        }
    }
}

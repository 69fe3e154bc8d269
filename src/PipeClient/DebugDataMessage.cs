/*
 * Answers a debug request from the agent with a snapshot of the add-in's internal state. The
 * message carries no payload and does nothing when executed; all the work happens in getReply.
 * getReply walks the app handler's window handlers and their documents, then the threads of the
 * current process, and writes them as hand-indented XML after a leading asterisk.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace GarlaRen.PipeClient
{
    public class DebugDataMessage : AgentMessage
    {
        /// <summary>
        /// The XML node is ignored because this request takes no parameters.
        /// </summary>
        public DebugDataMessage(OfficeApplicationType appType, XmlNode node)
            : base(appType)
        {
        }

        protected override void handleMessage(AgentPipeServer pipeServer)
        {
        }

        protected override bool isValid()
        {
            // Always valid, so executeMessage calls the empty handleMessage; the reply content
            // comes only from the getReply override.
            return true;
        }

        public override string messageOperationContext()
        {
            return "debug";
        }

        public override string getReply(AgentPipeServer pipeServer)
        {
            // The leading asterisk stays at the front of every reply, including error replies. The
            // XmlTextWriter appends after it through a StringWriter that wraps the same builder.
            StringBuilder builder = new StringBuilder("*");
            try
            {
                // WriteStartDocument is never called, so no XML declaration is written and the
                // reply holds a single debug element. The indentation is produced by hand with
                // WriteWhitespace.
                using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(builder)))
                {
                    writer.WriteStartElement("debug");

                    writer.WriteWhitespace(Environment.NewLine);
                    writer.WriteWhitespace("\t");
                    writer.WriteStartElement("winhandlers");
                    writer.WriteWhitespace(Environment.NewLine);
                    // getWindowHandlers returns a copied array, so handlers added or removed while
                    // this runs do not disturb the loop.
                    IWindowHandler[] winHandlers = pipeServer.AgentConnection.AppHandler.getWindowHandlers();

                    foreach (var winHandler in winHandlers)
                    {
                        writer.WriteWhitespace("\t\t");
                        writer.WriteStartElement("winhandler");
                        writer.WriteAttributeString("id", winHandler.WindowID);
                        // Records the concrete handler class name, for example
                        // PowerpointWindowHandler.
                        writer.WriteAttributeString("type", winHandler.GetType().Name);

                        writer.WriteWhitespace(Environment.NewLine);
                        writer.WriteWhitespace("\t\t\t");
                        writer.WriteStartElement("documents");
                        writer.WriteWhitespace(Environment.NewLine);

                        var documents = winHandler.getDocuments();
                        foreach (var doc in documents)
                        {
                            writer.WriteWhitespace("\t\t\t\t");
                            writer.WriteStartElement("document");
                            writer.WriteAttributeString("id", doc.DocumentID);
                            writer.WriteWhitespace(Environment.NewLine);

                            writer.WriteWhitespace("\t\t\t\t\t");
                            writer.WriteStartElement("fullName");
                            writer.WriteString(doc.FullPathName);
                            writer.WriteEndElement();
                            writer.WriteWhitespace(Environment.NewLine);

                            writer.WriteWhitespace("\t\t\t\t\t");
                            writer.WriteStartElement("status");
                            writer.WriteString(doc.DocumentStatus.ToString());
                            writer.WriteEndElement();
                            writer.WriteWhitespace(Environment.NewLine);

                            writer.WriteWhitespace("\t\t\t\t");
                            writer.WriteEndElement();
                            writer.WriteWhitespace(Environment.NewLine);
                        }

                        writer.WriteWhitespace("\t\t\t");
                        writer.WriteEndElement();
                        writer.WriteWhitespace(Environment.NewLine);
                        writer.WriteWhitespace("\t\t");
                        writer.WriteEndElement();
                        writer.WriteWhitespace(Environment.NewLine);
                    }

                    writer.WriteWhitespace("\t");
                    writer.WriteEndElement();
                    writer.WriteWhitespace(Environment.NewLine);

                    writer.WriteWhitespace("\t");
                    writer.WriteStartElement("threads");
                    writer.WriteWhitespace(Environment.NewLine);

                    // Lists the operating-system threads of the current process. Each thread is
                    // written with its numeric Id in the name element and its ThreadState in the
                    // status element.
                    var applicationThreads = System.Diagnostics.Process.GetCurrentProcess().Threads;

                    foreach (ProcessThread thread in applicationThreads)
                    {
                        writer.WriteWhitespace("\t\t");
                        writer.WriteStartElement("thread");
                        writer.WriteWhitespace(Environment.NewLine);

                        writer.WriteWhitespace("\t\t\t");
                        writer.WriteStartElement("name");
                        writer.WriteString(thread.Id.ToString());
                        writer.WriteEndElement();
                        writer.WriteWhitespace(Environment.NewLine);

                        writer.WriteWhitespace("\t\t\t");
                        writer.WriteStartElement("status");
                        writer.WriteString(thread.ThreadState.ToString());
                        writer.WriteEndElement();
                        writer.WriteWhitespace(Environment.NewLine);
                        writer.WriteWhitespace("\t\t");
                        writer.WriteEndElement();
                        writer.WriteWhitespace(Environment.NewLine);
                    }

                    writer.WriteWhitespace("\t");
                    writer.WriteEndElement();
                    writer.WriteWhitespace(Environment.NewLine);

                    // Closes the root debug element; disposing the writer at the end of the using
                    // block flushes its output into builder.
                    writer.WriteEndElement();
                }
            }
            catch (Exception ex)
            {
                // The error text is appended after whatever the writer had already put into
                // builder, so the reply may contain partial XML before it.
                builder.Append("Error retrieving debug data, message: " + ex.Message);
            }
            return builder.ToString();
        }
    }
}

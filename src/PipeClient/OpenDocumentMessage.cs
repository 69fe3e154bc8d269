/*
 * Agent request to open a file. The constructor keeps the text of the last documentFullName child,
 * the message is valid only if one was present, and the path is then passed to the application
 * handler.
 */
using System;
using System.Xml;

namespace GarlaRen.PipeClient
{
    public class OpenDocumentMessage : AgentMessage
    {
        public string FilePath { get; private set; }

        public OpenDocumentMessage(OfficeApplicationType type, XmlNode xml) : base(type) {
            foreach (XmlNode node in xml.ChildNodes)
            {
                if ("documentFullName".Equals(node.Name))
                {
                    this.FilePath = node.InnerText;
                }
            }
        }

        protected override bool isValid()
        {
            return (null != FilePath);
        }

        protected override void handleMessage(AgentPipeServer pipeServer)
        {
            pipeServer.AgentConnection.AppHandler.OpenDocument(FilePath);
        }
    }
}

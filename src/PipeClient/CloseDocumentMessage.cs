/*
 * Incoming message that asks the application handler to close the document given by its inherited
 * WindowId and DocumentId.
 */
using System.Xml;

namespace GarlaRen.PipeClient
{
    public class CloseDocumentMessage : WindowDocumentMessage
    {
        public CloseDocumentMessage(OfficeApplicationType type, XmlNode xml) : base(type, xml)
        { }

        protected override void handleMessage(AgentPipeServer pipeServer)
        {
            pipeServer.AgentConnection.AppHandler.CloseDocument(WindowId, DocumentId);
        }
    }
}

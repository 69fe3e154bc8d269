/*
 * Shows an OK-only message box over the Office window named in the message, only when both that
 * window's handler and the document are found; the result is not sent back.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace GarlaRen.PipeClient
{
    public class FileLockedAlertMessage : ShowWindowMessage
    {
        public FileLockedAlertMessage(OfficeApplicationType type, XmlNode xml) : base(type, xml)
        {
        }

        protected override void handleMessage(AgentPipeServer pipeServer)
        {
            IWindowHandler window = pipeServer.AgentConnection.AppHandler.findWindowHandler(WindowId);
            if (window != null)
            {
                IOfficeDocument document = window.findDocument(DocumentId);
                if (document != null)
                {
                    showMessageBox(window.Window, MessageBoxButtons.OK);
                }
            }
        }
    }
}

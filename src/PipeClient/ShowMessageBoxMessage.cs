/*
 * Shows a message box with the button set named in the message and sends the pressed button back
 * to the agent as a dialog result.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace GarlaRen.PipeClient
{
    public class ShowMessageBoxMessage : ShowWindowMessage
    {
        private readonly MessageBoxButtons buttons = MessageBoxButtons.OK;

        public ShowMessageBoxMessage(OfficeApplicationType type, XmlNode xml) : base(type, xml)
        {
            foreach (XmlNode node in xml.ChildNodes)
            {
                // The text must be an exact member name of MessageBoxButtons such as YesNoCancel;
                // a number, other casing or an unknown name leaves OK.
                if ("buttons".Equals(node.Name) && Enum.IsDefined(typeof(MessageBoxButtons), node.InnerText))
                {
                    buttons = (MessageBoxButtons)Enum.Parse(typeof(MessageBoxButtons), node.InnerText);
                }
            }
        }

        protected override void handleMessage(AgentPipeServer pipeServer)
        {
            IWindowHandler window = pipeServer.AgentConnection.AppHandler.findWindowHandler(WindowId);
            if (window != null)
            {
                IOfficeDocument document = window.findDocument(DocumentId);
                if (document != null)
                {
                    DialogResult result = showMessageBox(window.Window, buttons);
                    pipeServer.AgentConnection.sendDialogResult(document, result);
                }
            }
        }
    }
}

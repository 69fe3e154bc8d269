/*
 * Handles the agent's notice that a document was updated while it was unmodified in the
 * application. It shows a modal dialog that offers to continue editing or to reload, and reports
 * the choice back. Caption, text, icon, window id and document id come from ShowWindowMessage;
 * only the two button texts are read here.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using log4net;

namespace GarlaRen.PipeClient
{
    public class FileUnmodifiedUpdatedNotificationMessage : ShowWindowMessage
    {
        private string continueButtonText;
        private string reloadButtonText;

        public FileUnmodifiedUpdatedNotificationMessage(OfficeApplicationType type, XmlNode xml) : base(type, xml)
        {            
            foreach (XmlNode node in xml.ChildNodes)
            {
                if ("continueButton".Equals(node.Name))
                {
                    continueButtonText = node.InnerText;
                }
                else if ("reloadButton".Equals(node.Name))
                {
                    reloadButtonText = node.InnerText;
                }
            }
            // A missing or empty button element falls back to a fixed English label.
            if (string.IsNullOrEmpty(continueButtonText))
            {
                continueButtonText = "Continue Editing";
            }
            if (string.IsNullOrEmpty(reloadButtonText))
            {
                reloadButtonText = "Discard and Reload";
            }
        }

        protected override void handleMessage(AgentPipeServer pipeServer)
        {
            IWindowHandler window = pipeServer.AgentConnection.AppHandler.findWindowHandler(WindowId);
            // If the window or the document cannot be found, no dialog appears and nothing is sent
            // back.
            if (window != null)
            {
                IOfficeDocument document = window.findDocument(DocumentId);
                if (document != null)
                {
                    ReloadUnmodifiedDocumentForm dialog = new ReloadUnmodifiedDocumentForm();
                    dialog.Icon = CaptionIcon;
                    dialog.Text = Caption;
                    dialog.MessageText = Text;
                    dialog.ContinueButtonText = continueButtonText;
                    dialog.ReloadButtonText = reloadButtonText;
                    dialog.StartPosition = FormStartPosition.CenterParent;
                    dialog.ShowInTaskbar = false;
                    // When a window is available, the dialog is owned by it and centred over it;
                    // otherwise the dialog is shown without an owner.
                    DialogResult result = window.Window != null ? dialog.ShowDialog(window.Window) : dialog.ShowDialog();
                    dialog.Dispose();
                    // Only Ignore and OK are reported, as update ignored and update OK. Any other
                    // result sends nothing.
                    if (DialogResult.Ignore == result)
                    {
                        pipeServer.AgentConnection.sendFileUpdateIgnored(document);
                    } else if (DialogResult.OK == result)
                    {
                        pipeServer.AgentConnection.sendFileUpdateOK(document);
                    }
                }
            }
        }
    }
}

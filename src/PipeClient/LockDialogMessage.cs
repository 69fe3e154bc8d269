/*
 * Asks the user how to handle a file lock and reports the answer to the agent. The constructor
 * reads optional labels for four buttons from the message XML and falls back to English defaults.
 * handleMessage looks up the window handler and the document, shows a modal dialog built by
 * createDialog, and turns the chosen button into one of four lock requests.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

namespace GarlaRen.PipeClient
{
    public class LockDialogMessage : ShowWindowMessage
    {
        private string lockButtonText;
        private string alwaysLockButtonText;
        private string ignoreButtonText;
        private string cancelButtonText;

        public LockDialogMessage(OfficeApplicationType type, XmlNode xml) : base(type, xml)
        {
            // Only direct child elements with exactly these case-sensitive names are read; when a
            // name repeats, the last one wins.
            foreach (XmlNode node in xml.ChildNodes)
            {
                if ("lockButton".Equals(node.Name))
                {
                    lockButtonText = node.InnerText;
                }
                else if ("alwaysLockButton".Equals(node.Name))
                {
                    alwaysLockButtonText = node.InnerText;
                }
                else if ("ignoreButton".Equals(node.Name))
                {
                    ignoreButtonText = node.InnerText;
                }
                else if ("cancelButton".Equals(node.Name))
                {
                    cancelButtonText = node.InnerText;
                }
            }
            // An element that is missing or empty gets the default label.
            if (string.IsNullOrEmpty(lockButtonText))
            {
                lockButtonText = "Lock";
            }
            if (string.IsNullOrEmpty(alwaysLockButtonText))
            {
                alwaysLockButtonText = "Always Lock";
            }
            if (string.IsNullOrEmpty(ignoreButtonText))
            {
                ignoreButtonText = "Ignore";
            }
            if (string.IsNullOrEmpty(cancelButtonText))
            {
                cancelButtonText = "Cancel";
            }
        }

        protected override void handleMessage(AgentPipeServer pipeServer)
        {
            // Nothing is shown when either the window handler or the document is not found.
            IWindowHandler window = pipeServer.AgentConnection.AppHandler.findWindowHandler(WindowId);
            if (window != null)
            {
                IOfficeDocument document = window.findDocument(DocumentId);
                if (document != null)
                {
                    DialogResult result;
                    using (Form dialog = createDialog())
                    {
                        // The dialog is owned by the Office window when there is one, so
                        // CenterParent places it over that window. It is disposed before the
                        // answer is sent.
                        result = window.Window != null ? dialog.ShowDialog(window.Window) : dialog.ShowDialog();
                    }
                    // OK, Yes, Ignore and Cancel come from the Lock, Always Lock, Ignore and
                    // Cancel buttons. Closing the dialog by its close box or Escape also gives
                    // Cancel, so it is reported as canceled; any other result sends nothing.
                    if (DialogResult.OK == result)
                    {
                        pipeServer.AgentConnection.sendFilelockRequested(document);
                    }
                    else if (DialogResult.Yes == result)
                    {
                        pipeServer.AgentConnection.sendFilelockAlways(document);
                    }
                    else if (DialogResult.Ignore == result)
                    {
                        pipeServer.AgentConnection.sendFilelockIgnored(document);
                    }
                    else if (DialogResult.Cancel == result)
                    {
                        pipeServer.AgentConnection.sendFilelockCanceled(document);
                    }
                }
            }
        }

        private Form createDialog()
        {
            // Form, panels and buttons all auto-size with GrowAndShrink, so the dialog fits the
            // text and labels of any length.
            Form dialog = new Form();
            dialog.Text = Caption;
            dialog.Icon = CaptionIcon;
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.ShowInTaskbar = false;
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.MaximizeBox = false;
            dialog.MinimizeBox = false;
            dialog.AutoSize = true;
            dialog.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.FlowDirection = FlowDirection.TopDown;
            panel.WrapContents = false;
            panel.AutoSize = true;
            panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel.Padding = new Padding(10);

            Label label = new Label();
            label.Text = Text;
            label.AutoSize = true;
            // Wraps the text at 400 pixels wide; a height of 0 leaves the height unlimited.
            label.MaximumSize = new Size(400, 0);
            label.Margin = new Padding(3, 3, 3, 12);
            panel.Controls.Add(label);

            FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
            buttonPanel.AutoSize = true;
            buttonPanel.WrapContents = false;
            buttonPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Created first so it can become the form's CancelButton, but added last, so the
            // buttons read Lock, Always Lock, Ignore, Cancel from left to right.
            Button cancelButton = createButton("cancelButton", cancelButtonText, DialogResult.Cancel);
            buttonPanel.Controls.Add(createButton("lockButton", lockButtonText, DialogResult.OK));
            buttonPanel.Controls.Add(createButton("alwaysLockButton", alwaysLockButtonText, DialogResult.Yes));
            buttonPanel.Controls.Add(createButton("ignoreButton", ignoreButtonText, DialogResult.Ignore));
            buttonPanel.Controls.Add(cancelButton);
            panel.Controls.Add(buttonPanel);

            dialog.Controls.Add(panel);
            dialog.CancelButton = cancelButton;
            return dialog;
        }

        /// <summary>
        /// A button with a DialogResult closes the modal dialog with that result when clicked.
        /// </summary>
        private static Button createButton(string name, string text, DialogResult result)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.DialogResult = result;
            button.AutoSize = true;
            return button;
        }
    }
}

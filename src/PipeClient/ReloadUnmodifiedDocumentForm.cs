/*
 * Dialog with a wrapped message and two buttons, Continue and Reload, whose texts the caller sets
 * through the three properties before showing it. Continue closes it with DialogResult.Ignore and
 * Reload with DialogResult.OK. The form sets no caption and no cancel button of its own.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarlaRen.PipeClient
{
    public class ReloadUnmodifiedDocumentForm : Form
    {
        private readonly Label messageLabel = new Label();
        private readonly Button continueButton = new Button();
        private readonly Button reloadButton = new Button();

        public ReloadUnmodifiedDocumentForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.FlowDirection = FlowDirection.TopDown;
            panel.WrapContents = false;
            panel.AutoSize = true;
            panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel.Padding = new Padding(10);

            messageLabel.AutoSize = true;
            // Text wraps at 400 pixels; a height of 0 leaves the label's height free.
            messageLabel.MaximumSize = new Size(400, 0);
            messageLabel.Margin = new Padding(3, 3, 3, 12);
            panel.Controls.Add(messageLabel);

            continueButton.Name = "continueButton";
            // The caller tells the two answers apart by these results; closing by the close box
            // gives Cancel instead.
            continueButton.DialogResult = DialogResult.Ignore;
            continueButton.AutoSize = true;
            reloadButton.Name = "reloadButton";
            reloadButton.DialogResult = DialogResult.OK;
            reloadButton.AutoSize = true;

            FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
            buttonPanel.AutoSize = true;
            buttonPanel.WrapContents = false;
            buttonPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Continue is placed left of Reload.
            buttonPanel.Controls.Add(continueButton);
            buttonPanel.Controls.Add(reloadButton);
            panel.Controls.Add(buttonPanel);

            Controls.Add(panel);
        }

        /// <summary>
        /// The three properties pass straight through to the controls, so they can be set before or
        /// after the form is shown.
        /// </summary>
        public string MessageText
        {
            get { return messageLabel.Text; }
            set { messageLabel.Text = value; }
        }

        public string ContinueButtonText
        {
            get { return continueButton.Text; }
            set { continueButton.Text = value; }
        }

        public string ReloadButtonText
        {
            get { return reloadButton.Text; }
            set { reloadButton.Text = value; }
        }
    }
}

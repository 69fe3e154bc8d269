/*
 * Base for messages that show a window over an Office window. It reads caption, text and icon from
 * the message XML and offers showMessageBox, plus a matching title-bar icon for custom forms.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

namespace GarlaRen.PipeClient
{
    public abstract class ShowWindowMessage : WindowDocumentMessage
    {
        public string Caption { get; private set; }
        public string Text { get; private set; }
        protected MessageBoxIcon MessageIcon { get; private set; }

        protected ShowWindowMessage(OfficeApplicationType type, XmlNode xml) : base(type, xml)
        {
            // Information unless a valid icon element is found; a missing caption or text stays
            // null.
            MessageIcon = MessageBoxIcon.Information;
            foreach (XmlNode node in xml.ChildNodes)
            {
                if ("caption".Equals(node.Name))
                {
                    Caption = node.InnerText;
                }
                else if ("text".Equals(node.Name))
                {
                    Text = node.InnerText;
                }
                else if ("icon".Equals(node.Name) && Enum.IsDefined(typeof(MessageBoxIcon), node.InnerText))
                {
                    MessageIcon = (MessageBoxIcon)Enum.Parse(typeof(MessageBoxIcon), node.InnerText);
                }
            }
        }

        public Icon CaptionIcon
        {
            get
            {
                // Hand and Stop equal Error, Exclamation equals Warning, Asterisk equals Information
                switch (MessageIcon)
                {
                    case MessageBoxIcon.Error:
                        return SystemIcons.Error;
                    case MessageBoxIcon.Question:
                        return SystemIcons.Question;
                    case MessageBoxIcon.Warning:
                        return SystemIcons.Warning;
                    case MessageBoxIcon.Information:
                        return SystemIcons.Information;
                    // None, and any other value, gets the generic application icon.
                    default:
                        return SystemIcons.Application;
                }
            }
        }

        protected DialogResult showMessageBox(IWin32Window owner, MessageBoxButtons buttons)
        {
            // Mono's MessageBox.Show(owner, ...) throws NullReferenceException when owner is not a Windows Forms control
            if (Type.GetType("Mono.Runtime") != null)
            {
                // The box then has no owner and is not tied to the Office window.
                return MessageBox.Show(Text, Caption, buttons, MessageIcon);
            }
            return MessageBox.Show(owner, Text, Caption, buttons, MessageIcon);
        }
    }
}

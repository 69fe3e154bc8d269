/*
 * Base for messages aimed at one document in one Office window: it reads the windowId and
 * documentId child elements and counts as valid only when both parse as numbers.
 */
using System;
using System.Xml;

namespace GarlaRen.PipeClient
{
    public abstract class WindowDocumentMessage : AgentMessage
    {
        private readonly bool idsGiven;

        public IntPtr WindowId { get; private set; }
        public IntPtr DocumentId { get; private set; }

        protected WindowDocumentMessage(OfficeApplicationType type, XmlNode xml) : base(type)
        {
            string windowId = null;
            string documentId = null;
            foreach (XmlNode node in xml.ChildNodes)
            {
                if ("windowId".Equals(node.Name))
                {
                    windowId = node.InnerText;
                }
                else if ("documentId".Equals(node.Name))
                {
                    documentId = node.InnerText;
                }
            }
            // the add-in sends its handles as IntPtr.ToString(): decimal numbers
            long window;
            long document;
            // A missing element leaves null, which TryParse rejects. Both must parse: with
            // windowId 1234 and documentId abc the message is invalid and both ids stay
            // IntPtr.Zero. In a 32-bit process a value beyond the 32-bit range makes the IntPtr
            // constructor throw.
            if (long.TryParse(windowId, out window) && long.TryParse(documentId, out document))
            {
                WindowId = new IntPtr(window);
                DocumentId = new IntPtr(document);
                idsGiven = true;
            }
        }

        protected override bool isValid()
        {
            return idsGiven;
        }
    }
}

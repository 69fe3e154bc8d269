using System.Xml;

namespace GarlaRen.PipeClient
{
    /// <summary>
    /// The document's file changed on the server: the same choice, form and answers as
    /// FileUnmodifiedUpdatedNotificationMessage.
    /// </summary>
    public class FileUpdatedNotificationMessage : FileUnmodifiedUpdatedNotificationMessage
    {
        /// <summary>
        /// Only the type differs; parsing and handling all come from
        /// FileUnmodifiedUpdatedNotificationMessage.
        /// </summary>
        public FileUpdatedNotificationMessage(OfficeApplicationType type, XmlNode xml) : base(type, xml)
        {
        }
    }
}

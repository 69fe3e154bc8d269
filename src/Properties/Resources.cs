/*
 * Serves the add-in's resources. log4net returns the text of the embedded resource
 * GarlaRen.Properties.log4net.xml, and each image getter builds a new empty bitmap on every call:
 * 32 by 32 for CalrofenLogo and 16 by 16 for the rest.
 */
using System.Drawing;
using System.IO;

namespace GarlaRen.Properties
{
    /// <summary>
    /// The add-in's resources: the log4net configuration (Properties/log4net.xml, embedded)
    /// and its images, which are blank placeholders.
    /// </summary>
    internal class Resources
    {
        internal static string log4net
        {
            get
            {
                // If the resource name does not match, GetManifestResourceStream returns null and
                // the StreamReader constructor throws ArgumentNullException.
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("GarlaRen.Properties.log4net.xml"))
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        internal static Bitmap CalrofenLogo
        {
            // Nothing here caches or disposes the bitmap, so each caller holds a separate
            // instance.
            get { return new Bitmap(32, 32); }
        }

        internal static Bitmap LockedNone
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap WordDocumentIcon
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap ExcelDocumentIcon
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap PowerpointDocumentIcon
        {
            get { return new Bitmap(16, 16); }
        }
    }
}

/*
 * Contract for one tracked Office document: its IDs, name, path, save status, window and window
 * handler.
 */
using System.Windows.Forms;

namespace GarlaRen
{
    public interface IOfficeDocument
    {
        string ClientPipeName { get; }

        DocumentStatus DocumentStatus { get; set; }

        string DocumentID { get; }

        string DocumentName { get; }

        IWin32Window Window { get; }

        IWindowHandler WindowHandler { get; }

        string FullPathName { get; }
    }
}

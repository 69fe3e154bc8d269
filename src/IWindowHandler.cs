/*
 * Contract for one window's handler: it holds its documents, finds one by IntPtr id, and pauses,
 * resumes or stops.
 */
using System;
using System.Windows.Forms;

namespace GarlaRen
{
    public interface IWindowHandler
    {
        IWin32Window Window { get; }

        string WindowID { get; }

        void addDocument(IOfficeDocument document);

        IOfficeDocument[] getDocuments();

        IOfficeDocument findDocument(IntPtr id);

        void pause();

        void resume();

        void stop();
    }
}

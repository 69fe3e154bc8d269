// Stand-in for Microsoft PowerPoint: its application, presentations and document windows as the add-in sees
// them. Per presentation a frame window holding MDIClient, holding mdiClass (its DocumentWindow.HWND);
// Application.HWND answers the active presentation's frame.
using System;
using System.Collections;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace OfficeStandIn
{
    public class PowerPointApplication : OfficeApplication, Application
    {
        public PowerPointApplication() : base(unchecked((int)0x80004005))
        {
        }

        public event EApplication_PresentationOpenEventHandler PresentationOpen;
        public event EApplication_PresentationBeforeSaveEventHandler PresentationBeforeSave;
        public event EApplication_PresentationCloseFinalEventHandler PresentationCloseFinal;

        public Presentations Presentations
        {
            get { return new PowerPointPresentations(this); }
        }

        public DocumentWindows Windows
        {
            get { return new PowerPointDocumentWindows(this); }
        }

        public int HWND
        {
            get { return Active == null ? 0 : ((PowerPointPresentation)Active).Frame.ToInt32(); }
        }

        protected override OfficeDocument create(string fullName)
        {
            return new PowerPointPresentation(this, fullName);
        }

        protected override void opened(OfficeDocument document)
        {
            PresentationOpen?.Invoke((Presentation)document);
        }

        protected override bool beforeSave(OfficeDocument document, bool saveAsUI)
        {
            bool cancel = false;
            PresentationBeforeSave?.Invoke((Presentation)document, ref cancel);
            return cancel;
        }

        protected override void closeFinal(OfficeDocument document)
        {
            PresentationCloseFinal?.Invoke((Presentation)document);
        }
    }

    public class PowerPointPresentation : OfficeDocument, Presentation
    {
        private readonly PowerPointApplication application;
        private readonly IntPtr client;

        public PowerPointPresentation(PowerPointApplication application, string fullName) : base(fullName)
        {
            this.application = application;
            Frame = Native.createWindow("PPTFrameClass", Name + " - PowerPoint", IntPtr.Zero);
            client = Native.createWindow("MDIClient", "", Frame);
            DocumentWindow = Native.createWindow("mdiClass", Name, client);
        }

        internal IntPtr Frame { get; private set; }

        internal IntPtr DocumentWindow { get; private set; }

        public Application Application
        {
            get { return application; }
        }

        MsoTriState Presentation.Saved
        {
            get { return Saved ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
        }

        public void Close()
        {
            application.close(this);
        }

        public override void renamed()
        {
            Native.SetWindowText(Frame, Name + " - PowerPoint");
            Native.SetWindowText(DocumentWindow, Name);
        }

        public override void destroyWindows()
        {
            Native.DestroyWindow(Frame);
        }
    }

    public class PowerPointPresentations : ComObject, Presentations
    {
        private readonly PowerPointApplication application;

        public PowerPointPresentations(PowerPointApplication application)
        {
            this.application = application;
        }

        public IEnumerator GetEnumerator()
        {
            return application.getDocuments().Cast<Presentation>().GetEnumerator();
        }

        /// <summary>
        /// ReadOnly, Untitled and WithWindow are ignored, so every presentation opens with its
        /// windows. PowerPoint honours them, for instance opening without a window for WithWindow
        /// msoFalse.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            return (Presentation)application.open(FileName);
        }
    }

    public class PowerPointDocumentWindows : ComObject, DocumentWindows
    {
        private readonly PowerPointApplication application;

        public PowerPointDocumentWindows(PowerPointApplication application)
        {
            this.application = application;
        }

        public IEnumerator GetEnumerator()
        {
            return application.getDocuments().Select(p => new PowerPointDocumentWindow((PowerPointPresentation)p)).GetEnumerator();
        }
    }

    public class PowerPointDocumentWindow : ComObject, DocumentWindow
    {
        private readonly PowerPointPresentation presentation;

        public PowerPointDocumentWindow(PowerPointPresentation presentation)
        {
            this.presentation = presentation;
        }

        public Presentation Presentation
        {
            get { return presentation; }
        }

        public int HWND
        {
            get { return presentation.DocumentWindow.ToInt32(); }
        }
    }
}

// Stand-in for Microsoft Word: its application, documents and windows as the add-in sees them. Per document a
// top-level OpusApp window titled "<name> - Word" holding a _WwB window titled with the document's name.
using System;
using System.Collections;
using System.Linq;
using Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
    public class WordApplication : OfficeApplication, Application
    {
        public WordApplication() : base(unchecked((int)0x800A1436))
        {
        }

        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;

        public Documents Documents
        {
            get { return new WordDocuments(this); }
        }

        public Windows Windows
        {
            get { return new WordWindows(getDocuments().Length); }
        }

        public Window ActiveWindow
        {
            // With no document open this gives a window of Index 0, whereas Word raises an error.
            get { return new WordWindow(Array.IndexOf(getDocuments(), Active) + 1); }
        }

        public bool UserControl
        {
            // Fixed true here and on each document, whereas Word gives false when the application
            // or document was created or opened by a program.
            get { return true; }
        }

        protected override OfficeDocument create(string fullName)
        {
            return new WordDocument(this, fullName);
        }

        protected override void opened(OfficeDocument document)
        {
            DocumentOpen?.Invoke((Document)document);
            DocumentChange?.Invoke();
        }

        protected override bool beforeSave(OfficeDocument document, bool saveAsUI)
        {
            bool cancel = false;
            // A handler's change to saveAsUI is dropped here, whereas Word then shows the Save As
            // dialog.
            DocumentBeforeSave?.Invoke((Document)document, ref saveAsUI, ref cancel);
            return cancel;
        }

        protected override bool beforeClose(OfficeDocument document)
        {
            bool cancel = false;
            DocumentBeforeClose?.Invoke((Document)document, ref cancel);
            return cancel;
        }

        protected override void closed(OfficeDocument document)
        {
            DocumentChange?.Invoke();
        }
    }

    public class WordDocument : OfficeDocument, Document
    {
        private readonly WordApplication application;
        private readonly IntPtr frame;
        private readonly IntPtr body;

        public WordDocument(WordApplication application, string fullName) : base(fullName)
        {
            this.application = application;
            frame = Native.createWindow("OpusApp", Name + " - Word", IntPtr.Zero);
            body = Native.createWindow("_WwB", Name, frame);
        }

        public bool UserControl
        {
            get { return true; }
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            // Only wdSaveChanges saves, and the other arguments are ignored; wdPromptToSaveChanges
            // closes without asking here, whereas Word asks the user.
            if (SaveChanges is WdSaveOptions && (WdSaveOptions)SaveChanges == WdSaveOptions.wdSaveChanges)
            {
                application.save(this, null);
            }
            application.close(this);
        }

        public override void renamed()
        {
            Native.SetWindowText(frame, Name + " - Word");
            Native.SetWindowText(body, Name);
        }

        public override void destroyWindows()
        {
            Native.DestroyWindow(frame);
        }
    }

    public class WordDocuments : ComObject, Documents
    {
        private readonly WordApplication application;

        public WordDocuments(WordApplication application)
        {
            this.application = application;
        }

        public IEnumerator GetEnumerator()
        {
            return application.getDocuments().Cast<Document>().GetEnumerator();
        }

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return (Document)application.open((string)FileName);
        }
    }

    public class WordWindows : ComObject, Windows
    {
        public WordWindows(int count)
        {
            Count = count;
        }

        public int Count { get; private set; }
    }

    public class WordWindow : ComObject, Window
    {
        public WordWindow(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }
}

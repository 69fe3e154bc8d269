// Stand-in for Microsoft Excel: its application and workbooks as the add-in sees them. One XLMAIN window
// (Application.Hwnd) holding XLDESK, holding one EXCEL7 window per workbook titled with its name.
using System;
using System.Collections;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    public class ExcelApplication : OfficeApplication, Application
    {
        private readonly IntPtr main;

        public ExcelApplication() : base(unchecked((int)0x800A03EC))
        {
            main = Native.createWindow("XLMAIN", "Excel", IntPtr.Zero);
            Desk = Native.createWindow("XLDESK", "", main);
            UserControl = true;
        }

        internal IntPtr Desk { get; private set; }

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;

        public XlCreator Creator
        {
            get { return XlCreator.xlCreatorCode; }
        }

        public Workbooks Workbooks
        {
            get { return new ExcelWorkbooks(this); }
        }

        public bool UserControl { get; set; }

        public string Version
        {
            // Fixed at "16.0" here, whereas Excel reports the version actually installed.
            get { return "16.0"; }
        }

        public int Hwnd
        {
            get { return main.ToInt32(); }
        }

        protected override OfficeDocument create(string fullName)
        {
            return new ExcelWorkbook(this, fullName);
        }

        protected override void opened(OfficeDocument document)
        {
            WorkbookOpen?.Invoke((Workbook)document);
        }

        protected override bool beforeSave(OfficeDocument document, bool saveAsUI)
        {
            bool cancel = false;
            WorkbookBeforeSave?.Invoke((Workbook)document, saveAsUI, ref cancel);
            return cancel;
        }

        protected override bool beforeClose(OfficeDocument document)
        {
            bool cancel = false;
            WorkbookBeforeClose?.Invoke((Workbook)document, ref cancel);
            return cancel;
        }
    }

    public class ExcelWorkbook : OfficeDocument, Workbook
    {
        private readonly ExcelApplication application;
        private readonly IntPtr window;

        public ExcelWorkbook(ExcelApplication application, string fullName) : base(fullName)
        {
            this.application = application;
            window = Native.createWindow("EXCEL7", Name, application.Desk);
        }

        public Application Application
        {
            get { return application; }
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            // Filename and RouteWorkbook are ignored, and an omitted SaveChanges closes without
            // saving. Excel instead saves under Filename, and asks the user when SaveChanges is
            // omitted and the workbook has changes.
            if (SaveChanges is bool && (bool)SaveChanges)
            {
                application.save(this, null);
            }
            application.close(this);
        }

        public override void renamed()
        {
            Native.SetWindowText(window, Name);
        }

        public override void destroyWindows()
        {
            Native.DestroyWindow(window);
        }
    }

    public class ExcelWorkbooks : ComObject, Workbooks
    {
        private readonly ExcelApplication application;

        public ExcelWorkbooks(ExcelApplication application)
        {
            this.application = application;
        }

        public IEnumerator GetEnumerator()
        {
            return application.getDocuments().Cast<Workbook>().GetEnumerator();
        }

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            // Only Filename is used here; Excel also honours the rest, such as ReadOnly and
            // Password.
            return (Workbook)application.open(Filename);
        }
    }
}

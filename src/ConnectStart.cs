/*
 * Chooses a logger and handler for whichever of Word, Excel or PowerPoint is the host, subscribes
 * the handler's methods to that host's document events, then starts the handler. Any other host
 * only gets a warning: no logger or handler is set and start is not called.
 */
using log4net;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;
using GarlaRen.ExcelHandling;
using GarlaRen.PowerpointHandling;
using GarlaRen.WordHandling;

namespace GarlaRen
{
    public partial class Connect
    {
        /// <summary>
        /// Makes the handler for the host application, wires the host's document events to it and starts it.
        /// </summary>
        private void startAppHandler()
        {
            // The first matching type test wins; each branch casts because the events exist only
            // on the host-specific interop type.
            if (this.applicationObject is Word.Application)
            {
                this.appLogger = LogManager.GetLogger(Loggers.LOGGER_WORDAPP);
                Word.Application app = (Word.Application)this.applicationObject;
                WordAppHandler handler = new WordAppHandler(this);
                app.DocumentOpen += new Word.ApplicationEvents4_DocumentOpenEventHandler(handler.documentOpened);
                app.DocumentBeforeClose += new Word.ApplicationEvents4_DocumentBeforeCloseEventHandler(handler.documentBeforeClose);
                app.DocumentBeforeSave += new Word.ApplicationEvents4_DocumentBeforeSaveEventHandler(handler.documentBeforeSave);
                // Only Word gets DocumentChange wired in addition to open, before-close and
                // before-save.
                app.DocumentChange += new Word.ApplicationEvents4_DocumentChangeEventHandler(handler.documentChanged);
                this.appHandler = handler;
            }
            else if (this.applicationObject is Excel.Application)
            {
                this.appLogger = LogManager.GetLogger(Loggers.LOGGER_EXCELAPP);
                Excel.Application app = (Excel.Application)this.applicationObject;
                ExcelAppHandler handler = new ExcelAppHandler(this);
                app.WorkbookOpen += new Excel.AppEvents_WorkbookOpenEventHandler(handler.documentOpened);
                // Excel gets open, before-close and before-save, with no change event wired.
                app.WorkbookBeforeClose += new Excel.AppEvents_WorkbookBeforeCloseEventHandler(handler.documentBeforeClose);
                app.WorkbookBeforeSave += new Excel.AppEvents_WorkbookBeforeSaveEventHandler(handler.documentBeforeSave);
                this.appHandler = handler;
            }
            else if (this.applicationObject is PowerPoint.Application)
            {
                this.appLogger = LogManager.GetLogger(Loggers.LOGGER_POWERPOINTAPP);
                PowerPoint.Application app = (PowerPoint.Application)this.applicationObject;
                PowerpointAppHandler handler = new PowerpointAppHandler(this);
                app.PresentationOpen += new PowerPoint.EApplication_PresentationOpenEventHandler(handler.documentOpened);
                app.PresentationBeforeSave += new PowerPoint.EApplication_PresentationBeforeSaveEventHandler(handler.documentBeforeSave);
                // PowerPoint is wired to PresentationCloseFinal rather than a before-close event,
                // so its handler hears of a close only once it can no longer be cancelled.
                app.PresentationCloseFinal += new PowerPoint.EApplication_PresentationCloseFinalEventHandler(handler.documentCloseFinal);
                this.appHandler = handler;
            }
            else
            {
                logger.Warn("GarlaRen loaded by an unknown application, no handler started");
                // Returning here skips start, since this method made no handler.
                return;
            }

            // Reached only after a branch has stored its new handler, with all of that host's
            // events already subscribed.
            this.appHandler.start();
        }
    }
}

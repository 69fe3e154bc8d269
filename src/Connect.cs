/*
 * Acts as the COM add-in entry point for Word, Excel or PowerPoint and serves the ribbon
 * callbacks. Office calls OnConnection first, which stores the host application object and
 * configures log4net from an embedded XML resource. OnStartupComplete then starts the application
 * handler, and OnDisconnection stops it and releases the host COM object. Every ribbon getter
 * reads its value from appHandler, so the ribbon shows the handler's running state, document count
 * and active index. AxHostConverter turns System.Drawing images into the IPictureDisp type that
 * ribbon image callbacks must return.
 */
using Extensibility;
using Microsoft.Office.Core;
using stdole;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Word;
using MSO = Microsoft.Office.Core;

using log4net;
using log4net.Config;
using log4net.Appender;
using GarlaRen.PowerpointHandling;

namespace GarlaRen
{
    /// <summary>
    /// These are the logger names passed to LogManager.GetLogger. A name that is configured in the
    /// embedded log4net XML gets those settings; any other name falls back to the root logger.
    /// </summary>
    public class Loggers
    {
        public const string LOGGER_WORDAPP = "WordLogger";
        public const string LOGGER_EXCELAPP = "ExcelLogger";
        public const string LOGGER_POWERPOINTAPP = "PowerPointLogger";
        public const string LOGGER_DEFAULT = "DefaultLogger";
    }
    [ComVisible(true), Guid("3EA6A749-9EC9-43A1-84AF-A97258E098F8"), ProgId("GarlaRen.Connect")]
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        #region FIELDS
        public static readonly ILog logger = LogManager.GetLogger(Loggers.LOGGER_DEFAULT);
        /// <summary>
        /// Held as object because the same class serves three host applications; OnConnection
        /// type-tests it to log which one loaded the add-in.
        /// </summary>
        private volatile object applicationObject;
        private volatile Object addInInstance;
        private AbstractAppHandler appHandler;
        private volatile ILog appLogger;
        private readonly DateTime timecreated;
        private PluginConfig configuration = new PluginConfig();
        private MSO.IRibbonUI ribbon;
        #endregion

        #region PROPERTIES
        public PluginConfig Configuration
        {
            get { return this.configuration; }
        }
        #endregion

        #region CONSTRUCTORS
        public Connect()
        {
            this.timecreated = DateTime.Now;
        }
        #endregion

        #region EVENT IMPLEMENTATIONS

        public void OnConnection(Object application, Extensibility.ext_ConnectMode connectMode, Object addInInst, ref System.Array custom)
        {
            this.applicationObject = application;
            this.addInInstance = addInInst;

            // Configured before the host checks below, so those Info lines already go through the
            // loaded log4net settings.
            this.configureLogger();
            
            if (this.applicationObject is Microsoft.Office.Interop.Word.Application)
            {
                logger.Info("GarlaRen connected for word");
            }
            else if (this.applicationObject is Microsoft.Office.Interop.Excel.Application)
            {
                logger.Info("GarlaRen connected for excel");
            }
            else if (this.applicationObject is Microsoft.Office.Interop.PowerPoint.Application)
            {
                logger.Info("GarlaRen connected for powerpoint");
            }

            logger.Info("OnConnection connectmode: " + connectMode);
        }

        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            if (this.appHandler != null)
            {
                this.appHandler.stop();
            }

            // Releases every runtime-callable-wrapper reference to the host application at once.
            // It runs after appHandler.stop, so the handler's own COM cleanup happens first.
            Marshal.FinalReleaseComObject(this.applicationObject);

            logger.Info("GarlaRen disconnected...");
        }

        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        public void OnStartupComplete(ref System.Array custom)
        {
            // Deferred to OnStartupComplete, which Office raises once the host has finished
            // starting, so the handler begins against a fully loaded application.
            this.startAppHandler();
        }

        public void OnBeginShutdown(ref System.Array custom)
        {
        }

        public Object ApplicationInstance { get { return this.applicationObject; } }

        private void configureLogger()
        {
            try
            {
                var xmlText = GarlaRen.Properties.Resources.log4net;
                XmlDocument log4netConfig = new XmlDocument();
                log4netConfig.LoadXml(xmlText);

                XmlConfigurator.Configure(log4netConfig.DocumentElement);
                logger.Info("Logger initialized successfully");
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so the add-in still connects with log4net
                // left unconfigured.
                logger.Error("Error initializing logger", ex);
            }

        }

        public ILog Logger
        {
            get { return this.appLogger; }
        }

        public String GetCustomUI(String RibbonID)
        {
            try
            {
                // An empty string supplies no ribbon XML for the requested RibbonID.
                return "";
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public void invalidateRibbonControl()
        {
            this.invalidateGLDocuments();
            this.invalidateLBRunning();
            this.invalidateCBEnabled();
        }

        public void invalidateLBRunning()
        {
        }

        public void invalidateGLDocuments()
        {
        }

        public void invalidateCBEnabled()
        {
        }

        public void calrofenRibbonLoad(IRibbonUI ribbon)
        {
            // Keeps the IRibbonUI that Office passes at ribbon load; it is the object through
            // which ribbon controls can be invalidated.
            this.ribbon = ribbon;
        }

        /// <summary>
        /// Derives from AxHost only to reach its protected static picture-conversion helpers. The
        /// private constructor prevents instances, and the empty string is the CLSID argument that
        /// AxHost's constructor requires.
        /// </summary>
        internal class AxHostConverter : System.Windows.Forms.AxHost
        {
            private AxHostConverter()
                : base(String.Empty)
            {
            }

            public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
            {
                return (stdole.IPictureDisp)(System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image));
            }

            public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp pictureDisp)
            {
                return System.Windows.Forms.AxHost.GetPictureFromIPicture(pictureDisp);
            }
        }

        #region RibbonCallbacks

        public IPictureDisp getGLDocumentsImage(MSO.IRibbonControl control)
        {
            // Converts the handler's bitmap to IPictureDisp, the image type that ribbon callbacks
            // must hand back to Office.
            return AxHostConverter.ImageToPictureDisp(this.appHandler.DocumentImage);
        }

        public int getGLDocumentsItemCount(MSO.IRibbonControl control)
        {
            return this.appHandler.OpenedDocumentCount;
        }

        public void GLDocumentsAction(MSO.IRibbonControl control, string selectedId, int selectedIndex)
        {
            // Marks the gallery for refresh before switching, then asks the handler to activate
            // the document at the chosen gallery position.
            invalidateGLDocuments();
            this.appHandler.ActivateDocument(selectedIndex);
        }

        public string getLBRunningLabel(MSO.IRibbonControl control)
        {
            return this.appHandler.Running ? "Running" : "Idle";
        }

        public Boolean getCBEnabledPressed(MSO.IRibbonControl control)
        {
            return this.appHandler.Running;
        }

        public Boolean getGLDocumentsEnabled(MSO.IRibbonControl control)
        {
            // Disables the document gallery whenever the handler reports zero open documents.
            return this.appHandler.OpenedDocumentCount > 0;
        }

        public int getGLDocumentsSelectedIndex(MSO.IRibbonControl control)
        {
            return this.appHandler.ActiveDocumentIndex;
        }

        public IPictureDisp getBTNCalrofenImage(IRibbonControl control)
        {
            return AxHostConverter.ImageToPictureDisp(GarlaRen.Properties.Resources.CalrofenLogo);
        }

        public string getCBEnabledLabel(MSO.IRibbonControl control)
        {
            return this.appHandler.Running ? "On" : "Off";
        }

        public IPictureDisp getGLDocumentsItemImage(MSO.IRibbonControl control, int index)
        {
            return AxHostConverter.ImageToPictureDisp(GarlaRen.Properties.Resources.LockedNone);
        }

        public Boolean getGroup4MultidocVisible(IRibbonControl control)
        {
            // Because isMultidocumentWindow is non-virtual and returns false, this group is always
            // hidden and the single-document group below is always shown.
            return this.appHandler.isMultidocumentWindow();
        }

        public Boolean getGroup4SingledocVisible(IRibbonControl control)
        {
            return !this.appHandler.isMultidocumentWindow();
        }

        public Boolean getGroup3Visible(IRibbonControl control)
        {
            // Hidden unconditionally.
            return false;
       }
        #endregion


    }
    #endregion
}

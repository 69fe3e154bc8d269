/*
 * Provides the shared base for per-application handlers. It owns the agent pipe connection and a
 * lock-guarded set of window handlers, and it exposes ribbon-facing properties that forward to
 * abstract hooks each subclass fills in. Callers use start to open the agent connection and stop
 * to close it, and PowerpointAppHandler's overrides call through to these base versions.
 * HwndWindowWrapper turns a raw window handle into an IWin32Window, so a handle can be stored
 * wherever a window object is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using log4net;

using GarlaRen.PipeClient;
using System.Drawing;

namespace GarlaRen
{
    public abstract class AbstractAppHandler
    {
        #region FIELDS

        protected readonly Connect connect;
        /// <summary>
        /// Guards every access to winhandlers, since HashSet is not safe for concurrent use.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Set semantics: adding a handler that is already present does nothing, and so does
        /// removing one that is absent.
        /// </summary>
        private readonly ISet<IWindowHandler> winhandlers = new HashSet<IWindowHandler>();
        
        protected readonly AgentPipeConnection agentConnection;

        protected readonly ILog logger;


        #endregion

        #region CONSTRUCTORS

        public AbstractAppHandler(Connect connect)
        {
            this.connect = connect;
            // The connection is given this handler so that it can reach back to it;
            // DebugDataMessage reads it through pipeServer.AgentConnection.AppHandler.
            this.agentConnection = new AgentPipeConnection(this);
            this.logger = connect.Logger;
        }

        #endregion

        #region METHODS

        public void addWindowHandler(IWindowHandler handler)
        {
            lock (_lock)
            {
                winhandlers.Add(handler);
            }
        }

        public void removeWindowHandler(IWindowHandler handler)
        {
            lock (_lock)
            {
                winhandlers.Remove(handler);
            }
        }

        #endregion

        #region PROPERTIES

        public AgentPipeConnection AgentConnection
        {
            get { return this.agentConnection; }
        }

        public Connect Connect { get { return connect; } }

        public int OpenedDocumentCount
        {
            get { return this.getOpenedDocumentCount(); }
        }

        public Bitmap DocumentImage
        {
            get { return this.getDocumentImage(); }
        }

        public int ActiveDocumentIndex
        {
            get { return this.getActiveDocumentIndex(); }
        }

        /// <summary>
        /// Returns a snapshot copy taken under the lock. Callers can iterate it, or add and remove
        /// handlers while iterating, without holding the lock and without a modified-collection
        /// error.
        /// </summary>
        public IWindowHandler[] getWindowHandlers()
        {
            lock (_lock)
            {
                return winhandlers.ToArray<IWindowHandler>();
            }
        }

        public Boolean Running
        {
            get { return this.isRunning(); }
        }

        #endregion

        #region ABSTRACT METHODS

        protected abstract Boolean isRunning();

        protected abstract int getOpenedDocumentCount();

        protected abstract int getActiveDocumentIndex();

        public abstract void ActivateDocument(int index);

        public abstract OfficeApplicationType getApplicationType();

        protected abstract Bitmap getDocumentImage();

        public abstract IWindowHandler findWindowHandler(IntPtr hwnd);

        public abstract void CloseDocument(IntPtr windowId, IntPtr documentId);

        public abstract void OpenDocument(string filePathName);

        #endregion

        #region VIRTUAL METHODS

        public virtual void start()
        {
            this.agentConnection.start();
            
            if (logger.IsDebugEnabled) logger.Debug("Apphandler started...");
        }

        public virtual void stop()
        {
            logger.Info("Stopping base appHandler...");
            this.agentConnection.stop();
            
            if (logger.IsDebugEnabled) logger.Debug("Apphandler stopped...");
        }

        #endregion

        /// <summary>
        /// This method is non-virtual and always returns false, so every handler reached through an
        /// AbstractAppHandler reference reports single-document windows. Connect uses the result to
        /// choose which ribbon group to show.
        /// </summary>
        public bool isMultidocumentWindow()
        {
            return false;
        }
    }
    public class HwndWindowWrapper : IWin32Window
    {
        private IntPtr _hwnd;
        /// <summary>
        /// The wrapped handle can be replaced later through the Handle setter, and IntPtr.Zero is
        /// accepted as is.
        /// </summary>
        public HwndWindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
            set { _hwnd = value; }
        }
    }
}

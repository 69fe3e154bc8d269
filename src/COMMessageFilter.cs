/*
 * Installs a COM message filter on the calling thread so that a call Office turns away as busy is
 * retried. Register puts a new instance in place and Revoke removes it. COM then calls the three
 * interface methods itself while calls are in flight.
 */
using System;
using System.Runtime.InteropServices;

namespace GarlaRen
{
    /// <summary>
    /// Retries the calls that Office rejects while it is busy, for the thread that registers it.
    /// </summary>
    public class COMMessageFilter : IOleMessageFilter
    {
        private const int SERVERCALL_ISHANDLED = 0;
        private const int SERVERCALL_RETRYLATER = 2;
        private const int PENDINGMSG_WAITDEFPROCESS = 2;

        public static void Register()
        {
            IOleMessageFilter oldFilter;
            // The filter being replaced is discarded, so Revoke leaves the thread with no filter
            // rather than restoring the earlier one.
            CoRegisterMessageFilter(new COMMessageFilter(), out oldFilter);
        }

        public static void Revoke()
        {
            IOleMessageFilter oldFilter;
            CoRegisterMessageFilter(null, out oldFilter);
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            return SERVERCALL_ISHANDLED;
        }

        /// <summary>
        /// COM reads a return from 0 to 99 as retry at once and -1 as cancel, after which the call
        /// fails.
        /// </summary>
        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // retry at once while the server is busy, cancel any other rejection
            return dwRejectType == SERVERCALL_RETRYLATER ? 99 : -1;
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            return PENDINGMSG_WAITDEFPROCESS;
        }

        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);
    }

    /// <summary>
    /// The Guid is COM's interface ID for IMessageFilter, so the method order must match its
    /// vtable. PreserveSig hands each int back raw instead of turning it into an exception.
    /// </summary>
    [ComImport, Guid("00000016-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleMessageFilter
    {
        [PreserveSig]
        int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);

        [PreserveSig]
        int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

        [PreserveSig]
        int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }
}
